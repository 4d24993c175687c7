/*
 * Pools enemy instances by integer enemy id in the same way as the effect pool: instances are
 * pre-created in Awake, spawned from a queue that grows on demand, optionally returned by a timer
 * guarded by a per-object spawn count, and returned through ReturnToPool. Returning also removes
 * the enemy's EnemyManager from ScenePlayerData.enemies, so a returned enemy is no longer listed
 * there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Order -1001 still runs this Awake before default-order scripts, but after the effect pool's
/// -1200.
/// </summary>
[System.Serializable]
[DefaultExecutionOrder(-1001)]
public class EnemyPool : UISingleton<EnemyPool>
{
/// <summary>
/// 对象池配置类，用于定义每种怪物的对象池参数
/// </summary>
[System.Serializable]
public class Pool
{
    [SerializeField]string title;
    [SerializeField] [Header("怪物ID")] int enemyId;
    [SerializeField] [Header("自动回收时间,0不回收手动回收")] float duration;
    [SerializeField] [Header("缓存个数")] int poolSize;    // 初始创建的对象数量

   
    [SerializeField] GameObject prefab;    // 要实例化的预制体
    public int EnemyId { get => enemyId; }
    public float Duration { get => duration; }
    public int PoolSize { get => poolSize; }
    public GameObject Prefab { get => prefab; }

}

    /// 在Unity编辑器中配置的对象池列表
    public List<Pool> pools;
    private Dictionary<int, Queue<GameObject>> poolDictionary;    // 运行时使用的对象池字典，键为怪物ID
    Dictionary<int, Pool> dataDictionary = new Dictionary<int, Pool>();
    Dictionary<GameObject, int> spawnIds = new Dictionary<GameObject, int>();    // 每个对象的生成次数

    /// <summary>
    /// 初始化对象池系统，根据配置创建所有需要的对象池
    /// </summary>
    protected override void Awake()
    {
        base.Awake();    // 调用基类（Singleton）的Awake方法

        poolDictionary = new Dictionary<int, Queue<GameObject>>();    // 初始化字典和队列
        foreach (Pool pool in pools)
        {
            Queue<GameObject> objectPool = new Queue<GameObject>();
            for (int i = 0; i < pool.PoolSize; i++)    // 预创建指定数量的对象
            {
                GameObject obj = Instantiate(pool.Prefab, transform);
                obj.SetActive(false);    // 创建后隐藏
                objectPool.Enqueue(obj);    // 加入队列
            }

            // A duplicate enemy id in pools throws here.
            dataDictionary.Add(pool.EnemyId,pool);
            poolDictionary.Add(pool.EnemyId, objectPool);    // 注册到字典
        }
    }

    /// <summary>
    /// 从对象池生成指定怪物ID的对象
    /// </summary>
    /// <param name="tag">怪物ID，对应要生成的怪物类型</param>
    /// <returns>返回从池中取出或新创建的激活状态的游戏对象</returns>
    public GameObject SpawnEnmey(int tag, float returnTime = 0)
    {
        if (!poolDictionary.ContainsKey(tag))
        {
            return null;    // 检查标签是否存在
        }

        // 如果对象池为空，创建新的对象
        if (poolDictionary[tag].Count == 0)
        {
            // Looks up the prefab by id in the configured list, the same entry that Awake
            // registered.
            GameObject newObj = Instantiate(
                pools.Find(p => p.EnemyId == tag).Prefab,
                transform
            );
            newObj.SetActive(false);

            poolDictionary[tag].Enqueue(newObj);
        }

        // 从对象池取出对象并激活
        GameObject spawnObj = poolDictionary[tag].Dequeue();
        spawnIds.TryGetValue(spawnObj, out int lastId);
        spawnIds[spawnObj] = lastId + 1;

        spawnObj.SetActive(true);

        // A returnTime above zero wins over the configured Duration; when both are zero, recycling
        // is left to the caller.
        if (returnTime > 0)
        {
            StartCoroutine(ReturnToPoolAfter(spawnObj,tag, returnTime));
        }else
        {
            Pool pool = dataDictionary[tag];

            if (pool.Duration > 0)
            {
                StartCoroutine(ReturnToPoolAfter(spawnObj, tag, pool.Duration));
            }

        }

        return spawnObj;
    }

  

    // 延迟回收的协程
    private IEnumerator ReturnToPoolAfter(GameObject obj,int tag, float delay)
    {
        spawnIds.TryGetValue(obj, out int spawnId);
        yield return new WaitForSeconds(delay);
        // Exits when the object has been spawned again since this timer started, so a later use is
        // not cut short.
        if (spawnIds.TryGetValue(obj, out int currentId) && currentId != spawnId) yield break;
        ReturnToPool(obj,tag);
    }


    // 将对象返回池中
    public void ReturnToPool(GameObject obj, int tag)
    {
        if (!obj) return;
        // Runs before deactivation and on every return, including a repeated one; GetComponent
        // gives null when the object has no EnemyManager.
        ScenePlayerData.enemies.Remove(obj.GetComponent<EnemyManager>());
        obj.SetActive(false);

        // The deactivation above always happens; only the enqueue is skipped when the object is
        // already queued.
        if (!poolDictionary[tag].Contains(obj))
        {
            poolDictionary[tag].Enqueue(obj);

        }
    }
}
