/*
 * Describes one inventory prop as serialized configuration. PropCraftingData is a single recipe
 * line made of a material id and a count. PropData holds a prop's localized texts, type flags,
 * icons, timing values and a list of stat bonuses, all in private serialized fields behind
 * read-only properties. Its two overrides turn that bonus list into stat effects: GetStatsBonus
 * sums the matching raw bonuses, and GetStatsAdd passes a base value through
 * AppData.GetAffixesBonusValue once per matching bonus. Both rely on
 * AppData.GetAffixesRelatedTypes to decide which bonus types count toward a requested stat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class PropCraftingData
{
    [Header("需要的材料ID")]
    [SerializeField] private int materailId;
    [Header("需要的数量")]
    [SerializeField] private int num;

    public int MaterailId => materailId;
    public int Num => num;
}

[Serializable]
public class PropData : BagItemBase
{
    [SerializeField] private int id;
    [Header("道具名称")]
    [SerializeField] private LocalizedText name;
    [Header("道具描述")]
    [SerializeField] private LocalizedText desc;
    [Header("类型描述")]
    [SerializeField] private LocalizedText typeDesc;
    [Header("道具类型")]
    [SerializeField] private PropType propType;
    [Header("是否需要充能生效")]
    [SerializeField] private bool requiresCharge;
    [Header("是否需要武器生效")]
    [SerializeField] private bool requiresWeapon;
    [Header("是否需要无物品生效")]
    [SerializeField] private bool requiresNone;
    [Header("是否受到伤害消失")]
    [SerializeField] private bool isRemovedByHit;
    [Header("是否是充能道具")]
    [SerializeField] private bool isChargeItem;
    [Header("效果描述")]
    [SerializeField] private LocalizedText effectDesc;
    [Header("材料品质")]
    [SerializeField] private QualityType quality;
    [Header("星星占位作用目标")]
    [SerializeField] private StarEffectTarget starEffectTarget;
    [Header("星星占位作用加成")]
    [SerializeField] private List<float> starEffectBonus;
    [Header("是否随时间变化生效")]
    [SerializeField] private TimedItemType timedType;
    [Header("生效时长（针对时间道具）")]
    [SerializeField] private float effectDuration;

    [Header("道具加层类型")]
    [SerializeField] private List<MaterialBonus> bonusList;
    [Header("需要合成的材料")]
    [SerializeField] private List<PropCraftingData> propCraftingDatas;
    [Header("是否是合成材料")]
    [SerializeField] private bool isCraftMaterial;
    [Header("是否是图纸")]
    [SerializeField] private bool isBlueprint;
    [Header("是否可以放到快捷栏使用")]
    [SerializeField] private bool isQuickUse;
    [Header("是否是连接器")]
    [SerializeField] private bool isConnector;

    [Header("道具背包中外形图片")]
    [SerializeField] private Sprite icon;
    [Header("激活的图片")]
    [SerializeField] private Sprite activeIcon;
    [Header("主界面时间Icon")]
    [SerializeField] private Sprite timerIcon;

    public int Id => id;
    /// <summary>
    /// Calls GetText on every read rather than storing a string; LocalizedName hands out the
    /// underlying LocalizedText instead.
    /// </summary>
    public string Name => name.GetText();
    public LocalizedText LocalizedName => name;
    public string Desc => desc.GetText();
    public string TypeDesc => typeDesc.GetText();
    public PropType PropType => propType;
    public bool RequiresCharge => requiresCharge;
    public bool RequiresWeapon => requiresWeapon;
    public bool RequiresNone => requiresNone;
    public bool IsRemovedByHit => isRemovedByHit;
    public bool IsChargeItem => isChargeItem;
    public string EffectDesc => effectDesc.GetText();
    public QualityType Quality => quality;
    public StarEffectTarget StarEffectTarget => starEffectTarget;
    public List<float> StarEffectBonus => starEffectBonus;
    public TimedItemType TimedType => timedType;
    public float EffectDuration => effectDuration;
    public List<MaterialBonus> BonusList => bonusList;
    public List<PropCraftingData> PropCraftingDatas => propCraftingDatas;
    public bool IsCraftMaterial => isCraftMaterial;
    public bool IsBlueprint => isBlueprint;
    public bool IsQuickUse => isQuickUse;
    public bool IsConnector => isConnector;

    public Sprite Icon => icon;
    public Sprite ActiveIcon => activeIcon;
    public Sprite TimerIcon => timerIcon;

    public override float GetStatsAdd(float baseValue, WeaponAffixesType type)
    {
        // Each matching bonus replaces baseValue with the result of GetAffixesBonusValue, so
        // bonuses apply one after another in list order, each output feeding the next; with no
        // match the input comes back unchanged.
        for (int i = 0; i < BonusList.Count; i++)
        {
            MaterialBonus materialBonus = BonusList[i];
            if(AppData.GetAffixesRelatedTypes(type).Contains(materialBonus.Type))
            {
                baseValue = AppData.GetAffixesBonusValue(baseValue, materialBonus.Bonus, materialBonus.Type);
            }
        }
        return baseValue;
    }

    public override float GetStatsBonus(WeaponAffixesType type, AffixesBonusType computeType)
    {
        float bonus = 0;
        for (int i = 0; i < BonusList.Count; i++)
        {
            MaterialBonus materialBonus = BonusList[i];
            // A bonus is summed only when its affix's ComputeType equals computeType and its Type
            // relates to the requested one; for example, two qualifying Bonus values of 5 and 3
            // give 8. If an entry's Type has no record in the affix database, GetData throws
            // KeyNotFoundException.
            if (Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(materialBonus.Type).ComputeType == computeType &&
                AppData.GetAffixesRelatedTypes(type).Contains(materialBonus.Type))
            {
                bonus += materialBonus.Bonus;
            }
        }

        return bonus;
    }
}
