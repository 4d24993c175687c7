/*
 * Serializable base stat sheet for one character, filled in the inspector and readable at runtime
 * only through getter properties. It groups combat stats, survival and regeneration, movement and
 * pickup, experience and gold rates, favor with three NPC roles, and a prefab reference. Other
 * code reads these as starting values. CharactersAdvManager, for example, passes Hp through the
 * stat system before it applies advancement bonuses.
 */
using UnityEngine;

/// <summary>
/// 角色数据类
/// </summary>
[System.Serializable]
public class CharacterData
{
    [SerializeField]
    private int id;
    public int Id { get { return id; } }

    /// <summary>
    /// Base health. The Hp advancement bonus is computed from this value through the stat system's
    /// final-value calculation.
    /// </summary>
    [Header("活力")]
    [SerializeField]
    private float hp;
    public float Hp { get { return hp; } }

    [Header("力量")]
    [SerializeField]
    private float attack;
    public float Attack { get { return attack; } }

    [Header("伤害加成")]
    [SerializeField]
    private float damage;
    public float Damage { get { return damage; } }


    [Header("防御力")]
    [SerializeField]
    private float defense;
    public float Defense { get { return defense; } }

    /// <summary>
    /// Chance and bonus values are plain floats, and no range is enforced here.
    /// </summary>
    [Header("暴击几率")]
    [SerializeField]
    private float critChance;  // 暴击几率
    public float CritChance { get { return critChance; } }

    [Header("暴击伤害")]
    [SerializeField]
    private float critDamage;   // 暴击伤害
    public float CritDamage { get { return critDamage; } }

    [Header("多重攻击")]
    [SerializeField]
    private float multiAttack;  // 多重攻击几率
    public float MultiAttack { get { return multiAttack; } }

    /// <summary>
    /// Attack count, luck, penetration, revive count and the favor values are whole numbers; the
    /// other stats are floats.
    /// </summary>
    [Header("攻击次数")]
    [SerializeField]
    private int attackCount;  // 攻击次数
    public int AttackCount { get { return attackCount; } }

    [Header("攻击速度（次/秒）")]
    [SerializeField]
    private float attackInterval;  // 攻击间隔
    public float AttackInterval { get { return attackInterval; } }

    [Header("施法速度（次/秒）")]
    [SerializeField]
    private float castSpeed;    // 施法速度
    public float CastSpeed { get { return castSpeed; } }

    [Header("幸运值")]
    [SerializeField]
    private int luck;           // 幸运值
    public int Luck { get { return luck; } }

    [Header("闪避几率")]
    [SerializeField]
    private float dodgeChance;  // 闪避概率
    public float DodgeChance { get { return dodgeChance; } }

    [Header("格挡强度")]
    [SerializeField]
    private float blockStrength;    // 格挡强度
    public float BlockStrength { get { return blockStrength; } }

    [Header("移动速度")]
    [SerializeField]
    private float moveSpeed;  // 移动速度
    public float MoveSpeed { get { return moveSpeed; } }

    [Header("拾取范围")]
    [SerializeField]
    private float pickupRange;  // 拾取范围
    public float PickupRange { get { return pickupRange; } }

    [Header("经验获取倍率")]
    [SerializeField]
    private float expGainRate;   // 经验倍率
    public float ExpGainRate { get { return expGainRate; } }

    [Header("金币获取倍率")]
    [SerializeField]
    private float goldGainRate;   // 金币获取倍率
    public float GoldGainRate { get { return goldGainRate; } }

    [Header("攻击穿透")]
    [SerializeField]
    private int penetration;     // 穿透次数
    public int Penetration { get { return penetration; } }

    [Header("范围")]
    [SerializeField]
    private float attackRange;   // 攻击范围
    public float AttackRange { get { return attackRange; } }

    [Header("持续时间")]
    [SerializeField]
    private float attackDuration;   // 持续时间
    public float AttackDuration { get { return attackDuration; } }

    [Header("复活次数")]
    [SerializeField]
    private int reviveCount;   // 复活次数
    public int ReviveCount { get { return reviveCount; } }

    [Header("生命再生")]
    [SerializeField]
    private float lifeRegen;    // 生命再生
    public float LifeRegen { get { return lifeRegen; } }

    /// <summary>
    /// The physical and magic damage bonuses are kept separate from the general damage bonus above.
    /// </summary>
    [Header("物理伤害加成")]
    [SerializeField]
    private float physicalDamageBonus;
    public float PhysicalDamageBonus { get { return physicalDamageBonus; } }

    [Header("魔法伤害加成")]
    [SerializeField]
    private float magicDamageBonus;
    public float MagicDamageBonus { get { return magicDamageBonus; } }


    [Header("升级生命恢复")]
    [SerializeField]
    private float upgradeLifeRecovery = 10;
    public float UpgradeLifeRecovery { get { return upgradeLifeRecovery; } }

    /// <summary>
    /// Favor with the blacksmith, merchant and tailor is stored per character entry.
    /// </summary>
    [Header("铁匠好感度")]
    [SerializeField]
    private int blacksmithFavor;
    public int BlacksmithFavor { get { return blacksmithFavor; } }

    [Header("商人好感度")]
    [SerializeField]
    private int merchantFavor;
    public int MerchantFavor { get { return merchantFavor; } }

    [Header("裁缝好感度")]
    [SerializeField]
    private int tailorFavor;
    public int TailorFavor { get { return tailorFavor; } }

    /// <summary>
    /// 预设
    /// </summary>
    [Space]
    [SerializeField]
    private GameObject prefab;
    public GameObject Prefab { get { return prefab; } }
}
