/*
 * Fills a detail popup for a magic: its name, its description, the names of its tag flags and ten
 * fixed stat rows computed by BaseMagic, then opens it beside a target via ShowAni. Show runs
 * UpdateUI, which writes the texts and calls CreatePropertyItems. Each stat goes into a
 * preassigned GameObject in valuePrefabs, chosen by slot index. Awake records the panel's starting
 * size and substitutes defaults for non-positive dimensions.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
public class PannelUpgradeMagic : PannelDetailBase
{
    [Header("UI组件")]
    [SerializeField]
    private TextMeshProUGUI txtName;
    [SerializeField]
    private TextMeshProUGUI txtDetail;

    [Header("属性面板")]
    public GameObject ValueListPannel;

    private Vector2 originalSize; // 记录原始尺寸
    public GameObject tagLabelPrefab;


    public List<GameObject> valuePrefabs = new List<GameObject>();

    // 安全获取RectTransform的方法
    private RectTransform GetSafeRectTransform()
    {
        // 检查组件是否已被销毁
        if (this == null || this.gameObject == null)
            return null;

        RectTransform rt = GetComponent<RectTransform>();
        if (rt != null && rt.gameObject != null)
        {
            return rt;
        }
        return null;
    }

    void Awake()
    {
        // 在Awake中安全地获取初始尺寸
        RectTransform rt = GetSafeRectTransform();

        if (rt != null)
        {
            originalSize = rt.sizeDelta;

            // 设置默认值，防止高度为0
            if (originalSize.y <= 0)
                originalSize.y = 100f;

            if (originalSize.x <= 0)
                originalSize.x = 200f;
        }
        else
        {
            // 如果获取失败，设置默认值
            originalSize = new Vector2(200f, 100f);
        }
    }

    void Start()
    {

    }

    public void Show(RectTransform target, MagicData data)
    {
        UpdateUI(data);
        ShowAni(target);

    }
    
 
    void UpdateUI(MagicData magicData)
    {
        txtName.text = magicData.Name;
        // The name always uses the orange quality color, whatever the data holds.
        txtName.color = GetQualityColor(QualityType.Orange);
        txtDetail.text = magicData.Desc;

        var tags = System.Enum.GetValues(typeof(MagicTag))
            .Cast<MagicTag>()
            .Where(t => t != 0 && magicData.MagicTag.HasFlag(t))
            .ToList();
        string tagNames = "";
        foreach (MagicTag tag in tags)
        {
            var tagData = Singleton<DataSource>.Instance.magicTagsDatabase.GetData(tag);
            // Each name is followed by a space, so the joined string ends with a trailing space;
            // with no tags it stays empty.
            tagNames += $"{tagData.Name} ";
        }
        tagLabelPrefab.GetComponent<TextMeshProUGUI>().text = tagNames;
        CreatePropertyItems(magicData);
    }

    private string GetPropertyName(WeaponAffixesType propertyType)
    {
        var data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(propertyType);
        // A missing database entry falls back to the enum name, for example "CastSpeed".
        return data == null ? propertyType.ToString() : data.Name;
    }
    private void CreatePropertyItems(MagicData magicData)
    {
        // Slots 0 to 9 index valuePrefabs directly, so the list needs at least ten entries in this
        // order, each with a child named propertyName that holds a TextMeshProUGUI.
        CreatePropertyItem(0, BaseMagic.DamagePerTick(magicData), WeaponAffixesType.Damage);
        CreatePropertyItem(1, BaseMagic.DurationAdd(magicData), WeaponAffixesType.AttackDuration, "s");
        CreatePropertyItem(2, BaseMagic.CastSpeedAdd(magicData), WeaponAffixesType.CastSpeed);
        // Crit chance is passed as a fraction and formatted as a percentage; the duration and
        // interval rows append "s".
        CreatePropertyItem(3, BaseMagic.CritChanceAdd(magicData), WeaponAffixesType.CritChance, "", true);
        CreatePropertyItem(4, BaseMagic.AttackRangeAdd(magicData), WeaponAffixesType.AttackRange);
        
        CreatePropertyItem(5, BaseMagic.DamageIntervalAdd(magicData), WeaponAffixesType.DamageInterval, "s");
        CreatePropertyItem(6, BaseMagic.MulAttackAdd(magicData), WeaponAffixesType.MultiAttack);
        CreatePropertyItem(7, BaseMagic.AttackNumAdd(magicData), WeaponAffixesType.AttackCount);
        CreatePropertyItem(8, BaseMagic.PenValueAdd(magicData), WeaponAffixesType.Penetration);
        CreatePropertyItem(9, BaseMagic.MoveSpeedAdd(magicData), WeaponAffixesType.MoveSpeed);
    }

    private void CreatePropertyItem(int index, float value, WeaponAffixesType propertyType, string unit = "",
        bool isPercentage = false)
    {
        // 获取属性名称
        string propertyName = GetPropertyName(propertyType);

        // 获取属性项
        GameObject propertyItem = valuePrefabs[index];

        // 格式化属性值
        string formattedValue = isPercentage ? $"{value:P1}" : FormatValue(value);

        // 拼接完整文本：属性名 + ":" + 值 + 单位
        string fullText = $"{propertyName}:{formattedValue}{unit}";

        // 右边文本设置为完整文本
        TextMeshProUGUI nameText = propertyItem.transform.Find("propertyName").GetComponent<TextMeshProUGUI>();
        nameText.text = fullText;

    }

    private Color GetQualityColor(QualityType qualityType)
    {
        // 根据品质类型返回对应的颜色
        switch (qualityType)
        {
            case QualityType.White:
                return Color.white;
            case QualityType.Green:
                return Color.green;
            case QualityType.Blue:
                return Color.blue;
            case QualityType.Purple:
                return new Color(0.5f, 0f, 0.5f); // 紫色
            case QualityType.Orange:
                return new Color(1f, 0.5f, 0f); // 橙色
            default:
                return Color.white;
        }
    }
    
    private string FormatValue(float value)
    {
        // 如果值为0，直接返回"0"
        if (value == 0f)
        {
            return "0";
        }
        
        // 检查是否为特殊数值（NaN、Infinity等）
        if (float.IsNaN(value) || float.IsInfinity(value))
        {
            return "0";
        }
        
        // 检查是否为整数（在精度范围内）
        if (value == Mathf.Round(value))
        {
            // Whole values print without decimals, so 3.0 gives "3".
            return ((int)value).ToString();
        }
        else
        {
            // 保留3位小数，去掉末尾的0
            string formatted = value.ToString("F3");
            // 去掉末尾的0和小数点
            formatted = formatted.TrimEnd('0');
            // F3 rounds first, so trimming zeros can leave a bare point. For example, 1.25 becomes
            // "1.250" and then "1.25", while 1.0004 becomes "1.000", then "1.", then "1".
            if (formatted.EndsWith("."))
            {
                formatted = formatted.TrimEnd('.');
            }
            return formatted;
        }
    }
}
