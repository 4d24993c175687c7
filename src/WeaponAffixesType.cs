using System;
using Fungus;
using UnityEngine;

/// <summary>
/// Underlying values are implicit except Attack = 0 and MainWeaponDamageBonus = 100, so each
/// member's number comes from its position after the last explicit value. If a value is stored or
/// serialized as a number, inserting, removing or reordering members shifts every later number and
/// changes what saved data maps to; add new members at the end of a block.
/// </summary>
[Serializable]
public enum WeaponAffixesType
{
    /// <summary>
    /// 力量 
    /// </summary>
    [Header("力量")] 
    Attack = 0,
    /// <summary>
    /// 力量%
    /// </summary>
    [Header("力量%")]
    Attack_Ex,
    /// <summary>
    /// 伤害加成
    /// </summary>
    [Header("伤害加成")]
    Damage,
    /// <summary>
    /// 护甲
    /// </summary>
    [Header("护甲")]
    Defense,
    /// <summary>
    /// 护甲% 
    /// </summary>
    [Header("护甲%")]
    Defense_Ex,
    /// <summary>
    /// 暴击几率
    /// </summary>
    [Header("暴击几率")]
    CritChance,
    /// <summary>
    /// 活力
    /// </summary>
    [Header("活力")]
    Hp,
    /// <summary>
    /// 活力%
    /// </summary>
    [Header("活力%")]
    Hp_Ex,
    /// <summary>
    /// 暴击伤害
    /// </summary>
    [Header("暴击伤害")]
    CritDamage,
    /// <summary>
    /// 攻击速度（次/秒）
    /// </summary>
    [Header("攻击速度（次/秒）")]
    AttackInterval,
    /// <summary>
    /// 攻击速度（次/秒）%
    /// </summary>
    [Header("攻击速度（次/秒）%")]
    AttackInterval_Ex,
    /// <summary>
    /// 攻击次数
    /// </summary>
    [Header("攻击次数")]
    AttackCount,
    /// <summary>
    /// 闪避几率
    /// </summary>
    [Header("闪避几率")]
    DodgeChance,
    /// <summary>
    /// 多重攻击
    /// </summary>
    [Header("多重攻击")]
    MultiAttack,
    /// <summary>
    /// 幸运值
    /// </summary>
    [Header("幸运值")]
    Luck,
    /// <summary>
    /// 移动速度
    /// </summary>
    [Header("移动速度")]
    MoveSpeed,
    /// <summary>
    /// 施法速度
    /// </summary>
    [Header("施法速度")]
    CastSpeed,
    /// <summary>
    /// 格挡强度
    /// </summary>
    [Header("格挡强度")]
    BlockStrength,
    /// <summary>
    /// 拾取范围
    /// </summary>
    [Header("拾取范围")]
    PickupRange,
    /// <summary>
    /// 经验获取倍率
    /// </summary>
    [Header("经验获取倍率")]
    ExpGainRate,
    /// <summary>
    /// 金币获取倍率
    /// </summary>
    [Header("金币获取倍率")]
    GoldGainRate,
    /// <summary>
    /// 攻击穿透
    /// </summary>
    [Header("攻击穿透")]
    Penetration,
    /// <summary>
    /// 范围
    /// </summary>
    [Header("范围")]
    AttackRange,
    /// <summary>
    /// 持续时间
    /// </summary>
    [Header("持续时间")]
    AttackDuration,
    /// <summary>
    /// 复活次数
    /// </summary>
    [Header("复活次数")]
    ReviveCount,
    /// <summary>
    /// 铁匠好感度
    /// </summary>
    [Header("铁匠好感度")]
    BlacksmithFavor,
    /// <summary>
    /// 商人好感度
    /// </summary>
    [Header("商人好感度")]
    MerchantFavor,
    /// <summary>
    /// 裁缝好感度
    /// </summary>
    [Header("裁缝好感度")]
    TailorFavor,
    /// <summary>
    /// 伤害频率（%）
    /// </summary>
    [Header("伤害频率（%）")]
    DamageInterval,
    /// <summary>
    /// 生命再生
    /// </summary>
    [Header("生命再生")]
    LifeRegen,
    /// <summary>
    /// 升级生命恢复
    /// </summary>
    [Header("升级生命恢复")]
    UpgradeLifeRecovery,
    /// <summary>
    /// 物理伤害加成
    /// </summary>
    [Header("物理伤害加成")]
    PhysicalDamageBonus,
    /// <summary>
    /// 魔法伤害加成
    /// </summary>
    [Header("魔法伤害加成")]
    MagicDamageBonus,
    /// <summary>
    /// 主要武器伤害加成
    /// </summary>
    [Header("主要武器伤害加成")]
    MainWeaponDamageBonus = 100,
    /// <summary>
    /// 主要武器攻击次数
    /// </summary>
    [Header("主要武器攻击次数")]
    MainWeaponAttackCount,
    /// <summary>
    /// 主要武器暴击加成
    /// </summary>
    [Header("主要武器暴击加成")]
    MainWeaponCritBonus,
    /// <summary>
    /// 主要武器范围加成
    /// </summary>
    [Header("主要武器范围加成")]
    MainWeaponRangeBonus,
    /// <summary>
    /// 主要武器多重攻击加成
    /// </summary>
    [Header("主要武器多重攻击加成")]
    MainWeaponMultiAttackBonus,
    /// <summary>
    /// 法术伤害加成
    /// </summary>
    [Header("法术伤害加成")]
    SpellDamageBonus,
    /// <summary>
    /// 法术攻击次数
    /// </summary>
    [Header("法术攻击次数")]
    SpellAttackCount,
    /// <summary>
    /// 法术暴击加成
    /// </summary>
    [Header("法术暴击加成")]
    SpellCritBonus,
    /// <summary>
    /// 法术范围加成
    /// </summary>
    [Header("法术范围加成")]
    SpellRangeBonus,
    /// <summary>
    /// 法术多重攻击加成
    /// </summary>
    [Header("法术多重攻击加成")]
    SpellMultiAttackBonus,
    /// <summary>
    /// 素材掉落概率
    /// </summary>
    [Header("素材掉落概率")]
    MaterialDropChance,
    /// <summary>
    /// 主要武器掉落加成
    /// </summary>
    [Header("主要武器掉落加成")]
    MainWeaponDropBonus,
    /// <summary>
    /// 魔法掉落加成
    /// </summary>
    [Header("魔法掉落加成")]
    MagicDropBonus,
    /// <summary>
    /// 燃烧概率
    /// </summary>
    [Header("燃烧概率")]
    BurnProbability,
    /// <summary>
    /// 燃烧伤害
    /// </summary>
    [Header("燃烧伤害")]
    BurnDamage,
    /// <summary>
    ///  冻结概率
    /// </summary>
    [Header("冻结概率")]
    FreezeProbability,
    /// <summary>
    /// 冻结效果
    /// </summary>
    [Header("冻结效果")]
    FreezeEffect,
    /// <summary>
    /// 导电概率
    /// </summary>
    [Header("导电概率")]
    ConductProbability,
    /// <summary>
    /// 导电数量
    /// </summary>
    [Header("导电数量")]
    ConductCount,
    /// <summary>
    /// 疫病概率
    /// </summary>
    [Header("疫病概率")]
    PlagueProbability,
    /// <summary>
    /// 疫病效果
    /// </summary>
    [Header("疫病效果")]
    PlagueEffect,
    /// <summary>
    /// The special slots continue the numbering after PlagueEffect, so special1 is 100 plus its
    /// position in the second block: MainWeaponDamageBonus is 100, PlagueEffect is 120, and
    /// special1 through special8 are 121 to 128. They carry no Header label, unlike the members
    /// above.
    /// </summary>
    special1,
    special2,
    special3,
    special4,
    special5,
    special6,
    special7,
    special8,
  




}
