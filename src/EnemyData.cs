/*
 * Defines per-enemy settings edited in the inspector and exposed through read-only properties.
 * EnemiesDatabase stores them as an asset list and serves lookups by id through a dictionary
 * filled on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EnemyData
{
    [SerializeField] string title;
    [SerializeField] int id;
    [Header("是否是boss"), SerializeField] bool isBoss;
    [Header("是否是召唤物"), SerializeField] bool isSummoned;
    [Header("是否是精英"), SerializeField] bool isElte;
    [Header("是否是坦克"), SerializeField] bool isTank;
    [Header("是否是远程怪"), SerializeField] bool isRanged;
    /// <summary>
    /// Enemies can be knocked back unless this is cleared.
    /// </summary>
    [Header("是否可以被击退"), SerializeField] bool isCanKnock = true;
    [SerializeField] float hp;
    [Header("攻击力"), SerializeField] float attack;
    [Header("攻击间隔"), SerializeField] float attackCooldown;
    [Header("攻击距离 远程怪使用"), SerializeField] float attackDistance;
    [Header("防御力"), SerializeField] float defense;
    [Header("移动速度"), SerializeField] float moveSpeed;
    [Header("是否可以穿墙"), SerializeField] bool canCrossWall;
    [Header("掉落来源类型"), SerializeField] DropSourceSubType dropSourceSubType = DropSourceSubType.NormalMonster;

    public int Id => id;
    public bool IsBoss => isBoss;
    public bool IsSummoned => isSummoned;
    public bool IsElte => isElte;
    public bool IsTank => isTank;
    public bool IsRanged => isRanged;
    public bool IsCanKnock => isCanKnock;
    public float Hp => hp;
    public float Attack => attack;
    public float AttackCooldown => attackCooldown;
    public float AttackDistance => attackDistance;
    public float Defense => defense;
    public float MoveSpeed => moveSpeed;
    public bool CanCrossWall => canCrossWall;
    public DropSourceSubType DropSourceSubType => dropSourceSubType;
}

[CreateAssetMenu(fileName = "EnemiesDatabase", menuName = "Data/Enemies Database")]
public class EnemiesDatabase : ScriptableObject
{
    [SerializeField] List<EnemyData> datas = new List<EnemyData>();


    // datas中的关键数据，通过id获取索引的缓存
    Dictionary<int, EnemyData> cache = new Dictionary<int, EnemyData>();

    public int Count => datas.Count;

    public EnemyData GetData(int id)
    {
        // The cache is rebuilt only while it is empty; an empty datas list leaves it empty and is
        // scanned again on every call.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; ++i)
            {
                // For duplicate ids, the later list entry overwrites the earlier one.
                cache[datas[i].Id] = datas[i];
            }
        }

        // An id that is not in the cache throws KeyNotFoundException.
        return cache[id];
    }

    public List<EnemyData> GetDatas()
    {
        return datas;
    }
}
