/*
 * Defines a level's serialized difficulty data: per-difficulty rewards with drop tables and sword
 * blank ranges, adjustable difficulty factors with a value for each level, and mutation exp steps,
 * all grouped under MapLevelStageData. Rewards can also be built in code through the
 * MapLevelStageReward constructor, which MapLevelStageConfig uses for its default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One level of a factor: a signed change, negative for a penalty, and the mutation value it adds.
/// All three are public, writable fields.
/// </summary>
[Serializable]
public class MapLevelStageValue
{
    [Header("增减益级别")]
    public int level;
    [Header("增减益值（减益为负值）")]
    public float value;
    [Header("变异值（累加后逇）")]
    public int mutationValue;
}

/// <summary>
/// Drop chance is on a 0–100 scale, not 0–1, and nothing here checks that range.
/// </summary>
[Serializable]
public class MapLevelDropItem
{
    [Header("ID")]
    public int id;
    [Header("概率(0-100)")]
    public float rate;
}

/// <summary>
/// A factor type with a value entry for each level it can be set to.
/// </summary>
[Serializable]
public class MapLevelFactor
{
    [Header("因素类型")]
    public MapLevelFactorType type;
    [Header("所有级别数值")]
    public List<MapLevelStageValue> stageValues;
}

[Serializable]
public class MapLevelStageReward
{
    [SerializeField, Header("变异等级（重0开始）")]
    private int mutationLevel;

    [SerializeField, Header("剑胚力量范围")]
    private Vector2Int swordAttackRange;

    [SerializeField, Header("剑胚攻击间隔范围")]
    private Vector2 swordAttackIntervalRange;

    [SerializeField, Header("最低素材等级描述")]
    private LocalizedText minDesc;

    [SerializeField, Header("最高素材等级描述")]
    private LocalizedText maxDesc;

    [SerializeField, Header("可掉落的材料")]
    private List<MapLevelDropItem> dropMaterialIds;

    [SerializeField, Header("特产材料ID")]
    private List<int> specialMaterialIds;

    [SerializeField, Header("特产材料种类")]
    private List<MaterialType> specialMaterialTypes;

    [SerializeField, Header("特产材料提高概率")]
    private float specialMaterialRate;

    [SerializeField, Header("特产图纸")]
    private List<int> specialPropIds;

    [SerializeField, Header("特产图纸提高概率")]
    private float specialPropRate;

    [SerializeField, Header("废弃-最高稀有度")]
    private QualityType maxQualityType;

    [SerializeField, Header("金币掉落概率加成")]
    private float dropCoinBonus;

    [SerializeField, Header("物品掉落概率加成")]
    private float dropItemBonus;

    /// <summary>
    /// MinDesc and MaxDesc call GetText on every read instead of caching a string.
    /// </summary>
    public int MutationLevel => mutationLevel;
    public Vector2Int SwordAttackRange => swordAttackRange;
    public Vector2 SwordAttackIntervalRange => swordAttackIntervalRange;
    public string MinDesc => minDesc.GetText();
    public string MaxDesc => maxDesc.GetText();
    public List<MapLevelDropItem> DropMaterialIds => dropMaterialIds;
    public List<int> SpecialMaterialIds => specialMaterialIds;
    public List<MaterialType> SpecialMaterialTypes => specialMaterialTypes;
    public float SpecialMaterialRate => specialMaterialRate;
    public List<int> SpecialPropIds => specialPropIds;
    public float SpecialPropRate => specialPropRate;
    public QualityType MaxQualityType => maxQualityType;
    public float DropCoinBonus => dropCoinBonus;
    public float DropItemBonus => dropItemBonus;

    /// <summary>
    /// Sets only the sword ranges and the quality, so in a reward built this way the drop, special
    /// material and prop lists stay null and every rate and bonus stays zero.
    /// </summary>
    public MapLevelStageReward(Vector2Int swordAttackRange, Vector2 swordAttackIntervalRange, QualityType maxQualityType)
    {
        this.swordAttackRange = swordAttackRange;
        this.swordAttackIntervalRange = swordAttackIntervalRange;
        this.maxQualityType = maxQualityType;
    }
}

/// <summary>
/// Stores both a running total and a per-step amount. Nothing computes one from the other, so they
/// must be kept in step by hand; steps of 100 and 150 give totals of 100 and 250.
/// </summary>
[Serializable]
public class MapLevelStageExp
{
    [SerializeField, Header("关卡重1开始")]
    private int level;

    [SerializeField, Header("需要的总变异值")]
    private int exp;

    [SerializeField, Header("当前等级需要的变异值")]
    private int upgradeExp;

    public int Level => level;
    public int Exp => exp;
    public int UpgradeExp => upgradeExp;
}

/// <summary>
/// A level's difficulty table: one stage reward per difficulty (its index is the difficulty),
/// the factors the player can raise before a run, and the mutation exp steps of each difficulty.
/// Desc is a format string.
/// </summary>
[Serializable]
public class MapLevelStageData
{
    [SerializeField, Header("关卡（从1开始）")]
    private int level;

    [SerializeField, Header("关卡名称")]
    private LocalizedText name;

    [SerializeField, Header("关卡描述")]
    private LocalizedText desc;

    [SerializeField, Header("各难度奖励")]
    private List<MapLevelStageReward> stageRewards;

    [SerializeField, Header("难度因素")]
    private List<MapLevelFactor> levelFactors;

    [SerializeField, Header("难度变异值")]
    private List<MapLevelStageExp> levelStageExps;

    public int Level => level;
    public string Name => name.GetText();
    public string Desc => desc.GetText();
    public List<MapLevelStageReward> StageRewards => stageRewards;
    public List<MapLevelFactor> LevelFactors => levelFactors;
    public List<MapLevelStageExp> LevelStageExps => levelStageExps;
}
