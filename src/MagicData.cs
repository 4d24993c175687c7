/*
 * Holds per-spell settings serialized from the inspector behind read-only properties, plus a
 * ScriptableObject database. The database stores them as a list and answers Id lookups through a
 * lazily filled dictionary. GetDatas returns the full list, or in demo mode a filtered copy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class MagicData : UpgradeChoiceData
{
    // 法术类型, 效果类型
    
    [Header("法术标签")]
    [SerializeField] private MagicTag magicTag;
    [Header("是否会造成击退效果")]
    [SerializeField] private bool hasKnockback;
    [Header("伤害类型")]
    [SerializeField] private MagicDamageType damageType;
    // 持续时间
    [Header("持续时间")]
    [SerializeField] private float duration;
    // 冷却时间
    [Header("冷却时间")]
    [SerializeField] private float coolDown;
    // 暴击概率
    [Header("暴击概率")]
    [SerializeField] private float critChance;
    // 范围
    [Header("范围")]
    [SerializeField] private float attackRange;
    // 伤害间隔时间
    [Header("伤害间隔时间（秒）")]
    [SerializeField] private float damageInterval;
    // 单次伤害量
    [Header("单次伤害量")]
    [SerializeField] private float damagePerTick;
    // 触发Buff概率
    [Header("触发Buff概率")]
    [SerializeField] private float buffChance;
    // 触发Buff类型
    [Header("触发Buff类型")]
    [SerializeField] private BuffType buffType;
    // 多重攻击
    [Header("多重攻击")]
    [SerializeField] private float multiAttack;
    // 初始个数
    [Header("初始个数")]
    [SerializeField] private int initialCount;
    // 攻击穿透
    [Header("攻击穿透")]
    [SerializeField] private int penetration;
    // 飞行速度
    [Header("飞行速度")]
    [SerializeField] private float moveSpeed;


    /// <summary>
    /// The properties expose the private serialized fields read-only; nothing in this class writes
    /// them.
    /// </summary>
    public MagicTag MagicTag => magicTag;
    public bool HasKnockback  => hasKnockback;
    public MagicDamageType DamageType  => damageType;
    public float Duration => duration;
    public float CoolDown => coolDown;
    public float CritChance => critChance;
    public float AttackRange => attackRange;
    public float DamageInterval => damageInterval;
    // 单次伤害量
    public float DamagePerTick => damagePerTick;
    // 触发Buff概率
    public float BuffChance => buffChance;
    // 触发Buff类型
    public BuffType BuffType => buffType;
    // 多重攻击
    public float MultiAttack => multiAttack;
    // 初始个数
    public int InitialCount => initialCount;
    // 攻击穿透
    public int Penetration => penetration;
    // 飞行速度
    public float MoveSpeed => moveSpeed;
}

/// <summary>
/// 法术数据管理类
/// </summary>
[CreateAssetMenu(fileName = "MagicsDatabase", menuName = "Data/Magics Database")]
public class MagicsDatabase : ScriptableObject
{
    [SerializeField]
    private List<MagicData> datas = new List<MagicData>();

    /// <summary>
    /// Unity does not serialize a Dictionary, so this starts empty on load and is filled on the
    /// first GetData call.
    /// </summary>
    private Dictionary<int, MagicData> cache = new Dictionary<int, MagicData>();

    public int Count => datas.Count;

    public MagicData GetData(int id)
    {

        // Build cache if empty
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Id] = datas[i];
            }
        }

        // Try to get from cache first
        if (cache.ContainsKey(id))
        {
            return cache[id];
        }

        Debug.LogWarning($"MagicsDatabase: ID {id} not found in database");


        // Callers get null for an unknown Id and must check for it.
        return null;
    }

    public List<MagicData> GetDatas()
    {
        if (AppData.isDemo)
        {
            // Demo mode keeps Ids up to 104, plus 115, in a new list.
            return datas.Where(item => item.Id <= 104 || item.Id == 115).ToList();
        }

        // Returns the asset's own list, so any change a caller makes changes the database.
        return datas;
    }
}
