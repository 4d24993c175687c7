/*
 * Keeps per-effect-type queues of inactive instances created in Awake, hands them out through
 * SpawnEffect and takes them back through ReturnToPool. Spawned effects can be returned by a timed
 * coroutine, and weapon or magic effects get their sprite alpha from the saved opacity settings. A
 * per-object spawn count lets a stale timer see that its object was returned and handed out again,
 * so it leaves the newer use alone.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;


/// <summary>
/// A lower execution order runs this Awake before scripts with the default order, so the pools
/// exist before those scripts spawn from their own Awake.
/// </summary>
[DefaultExecutionOrder(-1200)]
/// <summary>
/// 对象池管理器，负责创建和管理游戏中的各种特效对象池
/// </summary>
public class EffectPool : UISingleton<EffectPool>
{
    /// <summary>
    /// 对象池配置类，用于定义每种特效的对象池参数
    /// </summary>
    [System.Serializable]
    public class Pool
    {
        [SerializeField] string name;     // 编辑器中显示的名称
        [SerializeField][Header("特效类型")] private EffectType effectTag;
        [SerializeField][Header("自动回收时间,0不回收手动回收")] private float duration;
        [SerializeField][Header("缓存个数")] private int poolSize;    // 初始创建的对象数量
        [SerializeField] GameObject prefab;    // 要实例化的预制体
        public EffectType EffectTag { get => effectTag; }
        public float Duration { get => duration; }
        public int PoolSize { get => poolSize; }
        public GameObject Prefab { get => prefab; }


    }

    // 在Unity编辑器中配置的对象池列表
    public List<Pool> pools;
    private Dictionary<EffectType, Queue<GameObject>> poolDictionary;    // 运行时使用的对象池字典，键为特效标签
    private Dictionary<EffectType, Pool> dataDictionary = new Dictionary<EffectType, Pool>();
    /// <summary>
    /// Never reset on return, so each count only grows; it is compared for change, not used as an
    /// index.
    /// </summary>
    private Dictionary<GameObject, int> spawnIds = new Dictionary<GameObject, int>();    // 每个对象的生成次数

    /// <summary>
    /// 初始化对象池系统，根据配置创建所有需要的对象池
    /// </summary>
    protected override void Awake()
    {
        base.Awake();    // 调用基类（Singleton）的Awake方法

        poolDictionary = new Dictionary<EffectType, Queue<GameObject>>();    // 初始化字典和队列
        foreach (Pool pool in pools)
        {
            Queue<GameObject> objectPool = new Queue<GameObject>();
            for (int i = 0; i < pool.PoolSize; i++)    // 预创建指定数量的对象
            {
                GameObject obj = Instantiate(pool.Prefab, transform);
                obj.SetActive(false);    // 创建后隐藏
                objectPool.Enqueue(obj);    // 加入队列
            }

            // Adding a second pool with the same EffectTag throws here, so each type can be
            // configured only once.
            dataDictionary.Add(pool.EffectTag, pool);

            poolDictionary.Add(pool.EffectTag, objectPool);    // 注册到字典
        }
    }

    /// <summary>
    /// 从对象池生成指定标签的对象
    /// </summary>
    /// <param name="tag">特效标签标识，对应要生成的特效类型</param>
    /// <returns>返回从池中取出或新创建的激活状态的游戏对象</returns>
    public GameObject SpawnEffect(EffectType tag, float returnTime = 0)
    {
        if (!poolDictionary.ContainsKey(tag))
        {
            return null;    // 检查标签是否存在
        }

        // 如果对象池为空，创建新的对象
        if (poolDictionary[tag].Count == 0)
        {
            // An empty queue grows by one new instance instead of failing, so PoolSize is a
            // starting size, not a cap.
            GameObject newObj = Instantiate(
                pools.Find(p => p.EffectTag == tag).Prefab,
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
        ApplyEffectOpacity(spawnObj, tag);

        // A positive returnTime overrides the pool's Duration; when both are zero the caller must
        // call ReturnToPool itself.
        if (returnTime > 0)
        {
            StartCoroutine(ReturnToPoolAfter(spawnObj, tag, returnTime));
        }
        else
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
    private IEnumerator ReturnToPoolAfter(GameObject obj, EffectType tag, float delay)
    {
        // StartCoroutine runs this up to the first yield at once, so the captured count is the one
        // set by the spawn that started it. Example: spawn sets 1, a manual return and respawn set
        // 2, and when this timer wakes it sees 2 ≠ 1 and does nothing.
        spawnIds.TryGetValue(obj, out int spawnId);
        yield return new WaitForSeconds(delay);
        if (spawnIds.TryGetValue(obj, out int currentId) && currentId != spawnId) yield break;
        ReturnToPool(obj, tag);
    }

    private void ApplyEffectOpacity(GameObject effect, EffectType tag)
    {
        float opacity = GetEffectOpacity(tag);
        if (opacity < 0)
        {
            return;
        }

        // Includes inactive children so sprites switched on later also get the alpha; only alpha
        // is replaced and RGB is kept.
        SpriteRenderer[] spriteRenderers = effect.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            Color color = spriteRenderers[i].color;
            color.a = opacity;
            spriteRenderers[i].color = color;
        }
    }

    private float GetEffectOpacity(EffectType tag)
    {
        string tagName = tag.ToString();
        // Weapon is tested first, so a name that contains Weapon and starts with Magic uses the
        // weapon setting; -1 means leave sprite colours unchanged.
        if (tagName.Contains("Weapon") || tag == EffectType.SwordWave0_0)
        {
            return AppData.saveData.weaponOpatic;
        }

        if (tagName.StartsWith("Magic"))
        {
            return AppData.saveData.magicOpatic;
        }

        return -1f;
    }

    // 将对象返回池中
    public void ReturnToPool(GameObject obj, EffectType tag)
    {
        if (!obj) return;

        // 确保在集合修改前停止所有动画
        obj.transform.DOKill();
        DOTween.Kill(obj);

        // The Contains check stops a repeated return from queueing the same object twice, which
        // would let two spawns share one instance.
        if (!poolDictionary[tag].Contains(obj))
        {
            obj.SetActive(false);
            poolDictionary[tag].Enqueue(obj);
        }
        else
        {
            obj.SetActive(false);
        }
    }
}
