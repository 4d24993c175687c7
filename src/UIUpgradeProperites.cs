/*
 * Drives a pop-up panel that shows one upgrade choice: its name coloured by quality, a description
 * with the choice's two extra values filled in, and, for spell-related choices, a tag line and one
 * animated row per non-zero spell stat. ShowProperties clears the previous content, grows the
 * panel in with a DOTween scale tween, fills text through UpdateUI, and one frame later builds the
 * stat rows through DelayedShowMagicProperties and CreatePropertyItems. HideProperties shrinks the
 * panel and then calls HideImmediately, which resets all state and deactivates the object.
 * lastDataId, currentData and isExpanded are shared across these calls so that a repeated show of
 * the same choice is skipped. Graphics and canvas groups are set not to catch raycasts, so the
 * panel never takes pointer input meant for objects beneath it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Diagnostics;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;

// 魔法属性面板UI控制器
public class UIUpgradeProperites : MonoBehaviour
{
    // 缓存上一次显示的数据Id，避免重复刷新
    private int lastDataId = -1;
    
    [Header("UI组件")]
    [SerializeField] private TextMeshProUGUI txtName;         // 词条名称
    [SerializeField] private TextMeshProUGUI txtDetail;       // 词条详细说明
    
    [Header("属性面板")]
    public GameObject ValueListPannel; // 属性列表面板
    public GameObject ValueListTxtPrefab; // 属性文本预制体
    
    // 当前显示的词条数据
    private UpgradeChoiceDataInfo currentData;
    
    // 是否已展开显示
    private bool isExpanded = false;
    
    // 原始尺寸
    private Vector2 originalSize;

    // 魔法标签
    public GameObject tagLabelPrefab;
    
    // 添加安全的RectTransform获取方法
    private RectTransform GetSafeRectTransform()
    {
        // Unity overloads == for destroyed objects, so these checks return null once the component
        // or its GameObject has been destroyed, not only when the reference is truly null.
        if (this == null || gameObject == null)
        {
            return null;
        }
        
        RectTransform rect = GetComponent<RectTransform>();
        if (rect != null && rect.gameObject != null)
        {
            return rect;
        }
        
        return null;
    }
    
    // 初始化
    private void Awake()
        {
        // 直接查找UI组件
        if (txtName == null)
        {
            // transform.Find matches direct children by name, so each fallback name is tried in
            // turn. The fields stay null if none match, and every later use checks for null first.
            txtName = transform.Find("txtName")?.GetComponent<TextMeshProUGUI>();
            if (txtName == null)
            {
                txtName = transform.Find("Name")?.GetComponent<TextMeshProUGUI>();
            }
            if (txtName == null)
            {
                txtName = transform.Find("Title")?.GetComponent<TextMeshProUGUI>();
            }
        }
        
        // 查找详情文本组件
        if (txtDetail == null)
        {
            txtDetail = transform.Find("txtDetail")?.GetComponent<TextMeshProUGUI>();
            if (txtDetail == null)
            {
                txtDetail = transform.Find("Detail")?.GetComponent<TextMeshProUGUI>();
            }
        }
        
        // 保存原始尺寸
        RectTransform rect = GetSafeRectTransform();
        if (rect != null)
        {
            // The size read here is reapplied on each show. Non-positive sizes, as a stretched
            // RectTransform can report, fall back to 200 by 100 so the stored size stays usable.
            originalSize = rect.sizeDelta;
            
            // 确保基础尺寸有效
            if (originalSize.y <= 0)
            {
                originalSize.y = 100f;
            }
            
            if (originalSize.x <= 0)
            {
                originalSize.x = 200f;
            }
        }
        else
        {
            // 默认值
            originalSize = new Vector2(200f, 100f);
        }
        
        // 禁用属性面板本身的射线检测
        DisableRaycastBlocking();
    }
    
    // 禁用射线检测以允许操作物体
    private void DisableRaycastBlocking()
    {
        // 禁用自身及所有子组件的raycastTarget
        Graphic[] graphics = GetComponentsInChildren<Graphic>(true);
        // GetComponentsInChildren is called with true, so inactive children are included as well.
        // Objects created after this call, such as stat rows, are not covered and must clear their
        // own raycast targets.
        foreach (Graphic graphic in graphics)
        {
            graphic.raycastTarget = false;
        }
        
        // 禁用自身及所有子组件的CanvasGroup.blocksRaycasts
        CanvasGroup[] canvasGroups = GetComponentsInChildren<CanvasGroup>(true);
        foreach (CanvasGroup group in canvasGroups)
        {
            group.blocksRaycasts = false;
        }
    }
    
    private void Start()
    {
    }
    
    // 显示属性面板
    public void ShowProperties(UpgradeChoiceDataInfo upgradeData)
    {
        // A null choice is ignored, and the current panel state is left as it is.
        if (upgradeData == null)
        {
            return;
        }
        
        // 检查是否有效
        if (this == null || gameObject == null)
        {
            return;
        }
        
        // 如果是重复显示同一个词条，不重新生成
        if (lastDataId == upgradeData.upgradeChoiceData.Id && isExpanded)
        {
            // Showing the same Id while already expanded is a no-op. ResetAndCleanup below sets
            // lastDataId to -1, so any other path rebuilds the panel.
            return;
        }
        
        // 清理已有的面板属性
        ResetAndCleanup();

        // 隐藏并清空标签
        if (tagLabelPrefab != null)
        {
            // The tag label is hidden and emptied before UpdateUI runs. It becomes visible again
            // only if the new choice resolves to spell data with at least one tag.
            tagLabelPrefab.SetActive(false);
            TextMeshProUGUI tagText = tagLabelPrefab.GetComponent<TextMeshProUGUI>();
            if (tagText != null)
            {
                tagText.text = "";
            }
        }
        
        // 设置当前显示的数据
        currentData = upgradeData;
        // lastDataId is set after ResetAndCleanup, because that call resets it to -1.
        lastDataId = upgradeData.upgradeChoiceData.Id;
        
        // 设置面板显示
        gameObject.SetActive(true);
        
        // 从原始位置展开动画
        var rect = GetSafeRectTransform();
        if (rect != null)
        {
            // 重置尺寸为原始值
            try
            {
                // DOKill stops a running hide tween without completing it, so its OnComplete
                // callback cannot hide the panel just after it is shown again.
                rect.DOKill();
                rect.sizeDelta = originalSize;
                // The panel starts at 80% scale and grows to full size over 0.2 s. SetUpdate(true)
                // makes the tween ignore Time.timeScale, so it still plays while the game is
                // paused. If tweening throws, the scale is set to 1 with no animation.
                rect.localScale = Vector3.one * 0.8f; // 使用更简单的缩放而不是尺寸变化
                
                // 使用缩放动画
                rect.DOScale(Vector3.one, 0.2f)
                    .SetEase(Ease.OutQuad)
                    .SetUpdate(true);
            }
            catch (System.Exception)
            {
                rect.localScale = Vector3.one; // 回退到无动画
            }
        }
        
        // 更新UI显示
        UpdateUI(upgradeData);
        
        // isExpanded is set last, so OnPointerEnter sees the panel as shown only after its text is
        // filled.
        isExpanded = true;

        // 确保属性面板不会阻挡射线检测
        DisableRaycastBlocking();
    }
    
    // 重置和清理UI状态
    private void ResetAndCleanup()
        {
        // 停止当前的协程
        StopAllCoroutines();
        
        // 立即重置状态以防止混淆
        isExpanded = false;
        // State is cleared before any UI work, so a show or hide that fails partway does not leave
        // an old Id behind to block the next show.
        lastDataId = -1;
        currentData = null;
        
        // 确保ValueListPannel有效
        if (ValueListPannel != null && 
            ValueListPannel.transform != null && 
            this != null && 
            gameObject != null && 
            gameObject.activeInHierarchy)
        {
            // Clearing runs only while the object is active in the hierarchy, because
            // ClearValueListPanel schedules destruction with coroutines. When ShowProperties
            // starts from a hidden state, the old rows are instead cleared by UpdateUI after
            // activation.
            ClearValueListPanel();
        }
        
        // 隐藏文本UI
        if (txtName != null)
        {
            txtName.text = "";
        }
        
        if (txtDetail != null)
        {
            txtDetail.text = "";
            // The detail text object is deactivated here. UpdateUI turns it back on only when the
            // formatted text is non-empty.
            txtDetail.gameObject.SetActive(false);
        }

        if (tagLabelPrefab != null)
        {
            tagLabelPrefab.SetActive(false);
            TextMeshProUGUI tagText = tagLabelPrefab.GetComponent<TextMeshProUGUI>();
            if (tagText != null)
            {
                tagText.text = "";
            }
        }
        
        // 还原尺寸
        RectTransform rect = GetSafeRectTransform();
        if (rect != null)
        {
            // 使用scale代替尺寸，避免UI布局问题
            rect.localScale = Vector3.one;
        }
    }
    
    // 隐藏属性面板
    public void HideProperties()
    {
        // Returns early if the panel is not expanded, which covers a second call during the shrink
        // tween.
        if (!isExpanded) return;
        
        // isExpanded and lastDataId are cleared at once, while currentData stays set until
        // HideImmediately runs. During the 0.2 s shrink, OnPointerEnter can therefore show the
        // same choice again.
        isExpanded = false;
        lastDataId = -1;
        
        // 使用动画效果收起面板
        var rect = GetSafeRectTransform();
        // The panel shrinks to 80% scale, unaffected by timeScale, and HideImmediately only runs
        // once the tween completes.
        if (rect != null)
        {
            // 使用缩放动画代替尺寸变化
            rect.DOScale(Vector3.one * 0.8f, 0.2f)
                .SetEase(Ease.InQuad)
                .SetUpdate(true)
                .OnComplete(() => 
                {
                    // 隐藏并清理
                    HideImmediately();
                });
        }
        else
        {
            // 直接隐藏并清理
            HideImmediately();
        }
    }
    
    // 更新UI显示内容
    private void UpdateUI(UpgradeChoiceDataInfo data)
    {
        if (data == null)
        {
            return;
        }
        
        // 检查面板是否有效
        if (this == null || gameObject == null)
        {
            return;
        }
        
        // 更新词条名称
        if (txtName != null && txtName.gameObject != null)
        {
            txtName.text = data.upgradeChoiceData.Name;
            // The name colour comes from finalQuality through GetQualityColor.
            txtName.color = GetQualityColor(data.finalQuality);
        }
        
        // 更新词条详情
        if (txtDetail != null && txtDetail.gameObject != null)
        {
            // Detail is used as the template if it has text, otherwise Desc is used. The template
            // receives the two extra values as {0} and {1}.
            string template = !string.IsNullOrEmpty(data.upgradeChoiceData.Detail)
                ? data.upgradeChoiceData.Detail
                : data.upgradeChoiceData.Desc;

            // If the formatted text is null or empty, the detail object is hidden instead of
            // showing a blank line.
            string weaponAffixesText = FormatUpgradeDescriptionText(data, template);
            
            // 设置文本并确保显示
            if (!string.IsNullOrEmpty(weaponAffixesText))
            {
                txtDetail.text = weaponAffixesText;
                txtDetail.gameObject.SetActive(true);
            }
            else
            {
                txtDetail.gameObject.SetActive(false);
            }
        }
        
        // 清理之前生成的属性显示
        ClearValueListPanel();
        
        // 如果是魔法相关的词条
        if (data.upgradeChoiceData.IsMagic || data.upgradeChoiceData.TargetType == UpgradeTargetType.Spell)
        {
            // 创建属性显示
            if (ValueListPannel != null && ValueListPannel.transform != null)
            {
                //创建标签
                MagicData magicData = GetMagicData(data.upgradeChoiceData);
                string str = "";
                if (magicData != null)
                {
                    // Every MagicTag value other than None whose flag is set on the spell is
                    // listed in enum declaration order. Display names are joined with a trailing
                    // space, so two tags give "A B ".
                    foreach (MagicTag tag in System.Enum.GetValues(typeof(MagicTag)).Cast<MagicTag>().Where(t => (t != MagicTag.None)&& magicData.MagicTag.HasFlag(t)).ToList())
                    {
                        try
                        {
                            // If the tag database throws KeyNotFoundException, the enum name is
                            // used as the label instead. A null result adds nothing.
                            MagicTagData tagData = Singleton<DataSource>.Instance.magicTagsDatabase.GetData(tag);
                            if (tagData != null)
                            {
                                str += tagData.Name + " ";
                            } 
                        }
                        catch (KeyNotFoundException)
                        {
                            // 如果在词典中找不到对应的词条标签数据，添加标签的字符串表示
                            str += tag.ToString() + " ";
                            
                        }
                    }
                }
                
                if (tagLabelPrefab != null)
                {
                    if (str != "")
                    {
                        // This assumes the tag label object has a TextMeshProUGUI component. The
                        // reset code checks for it, but this line does not.
                        tagLabelPrefab.GetComponent<TextMeshProUGUI>().text = str;
                        tagLabelPrefab.SetActive(true);
                    }
                    else
                    {
                        tagLabelPrefab.SetActive(false);
                    }
                }
                
                // 使用协程等待一帧后再显示属性，确保ValueListPannel已正确初始化
                StartCoroutine(DelayedShowMagicProperties(data.upgradeChoiceData));
            }
        }
    }

    /// <summary>
    /// Each extra value becomes {0} or {1}. A whole number is printed as an integer, while a
    /// fractional value is treated as a ratio and multiplied by 100. For example, 3.0 becomes "3"
    /// and 0.25 becomes "25". A null or empty template is returned unchanged.
    /// </summary>
    private static string FormatUpgradeDescriptionText(UpgradeChoiceDataInfo data, string template)
    {
        if (string.IsNullOrEmpty(template))
        {
            return template;
        }

        List<string> values = new List<string>();

        // Mathf.Approximately absorbs float noise, so 2.0000001 counts as whole and prints "2".
        // The cast truncates toward zero.
        if (Mathf.Approximately(data.ExtraValue1, Mathf.Floor(data.ExtraValue1)))
        {
            values.Add(((int)data.ExtraValue1).ToString());
        }
        else
        {
            values.Add((data.ExtraValue1 * 100f).ToString());
        }

        if (Mathf.Approximately(data.ExtraValue2, Mathf.Floor(data.ExtraValue2)))
        {
            values.Add(((int)data.ExtraValue2).ToString());
        }
        else
        {
            values.Add((data.ExtraValue2 * 100f).ToString());
        }

        // string.Format throws FormatException if the template refers to an index above {1}.
        return string.Format(template, values.Cast<object>().ToArray());
    }
    
    // 使用协程延迟显示魔法属性
    private System.Collections.IEnumerator DelayedShowMagicProperties(UpgradeChoiceData data)
    {
        // 等待一帧
        yield return null;
        
        // 检查对象是否仍然有效
        if (this == null || gameObject == null || !gameObject.activeInHierarchy) 
            yield break;
            
        // 然后显示属性
        ShowMagicProperties(data);
    }
    
    // 显示魔法属性
    private void ShowMagicProperties(UpgradeChoiceData data)
    {
        // Both the parent and the row template are required, otherwise no rows are created.
        if (ValueListPannel == null || ValueListTxtPrefab == null) return;
        
        // 清理已有的属性显示
        ClearValueListPanel();
        
        // 获取魔法数据
        MagicData magicData = GetMagicData(data);
        
        // 如果没有魔法数据则直接返回
        if (magicData == null) return;

        // 创建属性显示
        CreatePropertyItems(magicData, data);
    }
    
    // 获取魔法数据
    private MagicData GetMagicData(UpgradeChoiceData data)
    {
        // A choice that is itself magic uses its own Id, while a spell-targeting choice uses
        // TargetId. Non-positive ids in both cases return null, and the database is not queried.
        if (data.IsMagic && data.Id > 0)
        {
            return Singleton<DataSource>.Instance.magicsDatabase.GetData(data.Id);
        }
        else if (data.TargetType == UpgradeTargetType.Spell && data.TargetId > 0)
        {
            return Singleton<DataSource>.Instance.magicsDatabase.GetData(data.TargetId);
        }
        return null;
    }


    
    // 获取魔法的所有升级词条
    private List<UpgradeChoiceData> GetAllRelatedUpgrades(UpgradeChoiceData data)
    {
        // Related upgrades are read from ScenePlayerData.upgradeChoiceDatas. Only choices that
        // target a spell with the same TargetId are kept. The result is empty for null input or
        // for choices that do not target a spell.
        List<UpgradeChoiceData> relatedUpgrades = new List<UpgradeChoiceData>();
        
        if (data == null) return relatedUpgrades;
        
        // 如果是魔法相关的词条
        if (data.TargetType == UpgradeTargetType.Spell && data.TargetId > 0)
        {
            // 获取场景中所有升级词条（而不是从upgradeRalation字典）
            foreach (UpgradeChoiceDataInfo upgradeInfo in ScenePlayerData.upgradeChoiceDatas)
            {
                // 检查是否是同一魔法的升级词条
                if (upgradeInfo.upgradeChoiceData.TargetType == UpgradeTargetType.Spell && 
                    upgradeInfo.upgradeChoiceData.TargetId == data.TargetId)
                {
                    relatedUpgrades.Add(upgradeInfo.upgradeChoiceData);
                }
            }
        }
        
        return relatedUpgrades;
    }
    
    // 查找升级对应的属性类型
    private WeaponAffixesType? GetUpgradedPropertyType(int upgradeId)
    {
        // 从BaseMagic的upgradeRalation缓存中查找
        foreach (var spellEntry in BaseMagic.upgradeRalation)
        {
            // This is a reverse lookup through the nested upgradeRalation map: the first property
            // key whose mapped upgrade Id equals upgradeId is returned. null means the upgrade is
            // not mapped to any property.
            foreach (var propEntry in spellEntry.Value)
            {
                if (propEntry.Value == upgradeId)
                {
                    return propEntry.Key;
                }
            }
        }
        return null;
    }
    
    // 获取属性名称
    private string GetPropertyName(WeaponAffixesType affixType)
    {
        // 从数据获取名称
        AffixesData affixData = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(affixType);
        // If the database has no entry, the enum name is shown as the label instead.
        if (affixData == null)
        {
            return affixType.ToString();
        }

        return affixData.Name;
    }
    
    // 属性类型转字符串
    private string WeaponAffixesTypeToString(WeaponAffixesType affixType)
    {
        switch (affixType)
        {
            case WeaponAffixesType.Damage: return "Damage";
            case WeaponAffixesType.AttackRange: return "AttackRange";
            case WeaponAffixesType.DamageInterval: return "DamageInterval";
            case WeaponAffixesType.CastSpeed: return "CastSpeed";
            case WeaponAffixesType.AttackDuration: return "AttackDuration";
            case WeaponAffixesType.CritChance: return "CritChance";
            case WeaponAffixesType.CritDamage: return "CritDamage";
            case WeaponAffixesType.MultiAttack: return "MultiAttack";
            case WeaponAffixesType.AttackCount: return "AttackCount";
            case WeaponAffixesType.Penetration: return "Penetration";
            case WeaponAffixesType.MoveSpeed: return "MoveSpeed";
            default: return null;
        }
    }


    
    // 字符串转属性类型
    private WeaponAffixesType? StringToWeaponAffixesType(string propertyType)
    {
        switch (propertyType)
        {
            case "Damage": return WeaponAffixesType.Damage;
            case "AttackRange": return WeaponAffixesType.AttackRange;
            case "DamageInterval": return WeaponAffixesType.DamageInterval;
            case "CastSpeed": return WeaponAffixesType.CastSpeed;
            case "AttackDuration": return WeaponAffixesType.AttackDuration;
            case "CritChance": return WeaponAffixesType.CritChance;
            case "CritDamage": return WeaponAffixesType.CritDamage;
            case "MultiAttack": return WeaponAffixesType.MultiAttack;
            case "AttackCount": return WeaponAffixesType.AttackCount;
            case "Penetration": return WeaponAffixesType.Penetration;
            case "MoveSpeed": return WeaponAffixesType.MoveSpeed;
            default: return null;
        }
    }


    
    // 获取魔法的属性值
    private float GetMagicPropertyValue(UpgradeChoiceData data, WeaponAffixesType propertyType)
    {
        // This fetches the MagicData again and picks the field matching the property type. It
        // returns 0 when the choice resolves to no spell.
        MagicData magicData = GetMagicData(data);
        if (magicData == null) return 0;
        
        switch (propertyType)
        {
            case WeaponAffixesType.Damage:
                return magicData.DamagePerTick;
            case WeaponAffixesType.AttackRange:
                return magicData.AttackRange;
            case WeaponAffixesType.DamageInterval:
                return magicData.DamageInterval;
            case WeaponAffixesType.CastSpeed:
                return magicData.CoolDown;
            case WeaponAffixesType.AttackDuration:
                return magicData.Duration;
            case WeaponAffixesType.CritChance:
                return magicData.CritChance;
            case WeaponAffixesType.CritDamage:
                return magicData.CritChance;
            case WeaponAffixesType.MultiAttack:
                return magicData.MultiAttack;
            case WeaponAffixesType.AttackCount:
                return magicData.InitialCount;
            case WeaponAffixesType.Penetration:
                return magicData.Penetration;
            case WeaponAffixesType.MoveSpeed:
                return magicData.MoveSpeed;
            default:
                return 0;
        }
    }
    
    // 判断属性是否被词条强化
    private bool IsPropertyUpgraded(WeaponAffixesType propertyType, float upgradeRawValue)
    {
        // 如果存在非零值，说明该属性已被词条强化
        return upgradeRawValue != 0;
    }
    
    // 创建属性显示项目
    private void CreatePropertyItems(MagicData magicData, UpgradeChoiceData data)
    {
        if (ValueListPannel == null || ValueListTxtPrefab == null) return;
        
        // 确保ValueListPannel是活跃的，这样垂直布局组件才会正常工作
        if (!ValueListPannel.activeSelf)
        {
            // The panel is activated before rows are added, so its layout group sizes the new
            // children.
            ValueListPannel.SetActive(true);
        }
        
        // 获取所有相关升级词条
        List<UpgradeChoiceData> relatedUpgrades = GetAllRelatedUpgrades(data);
        
        // 创建属性显示（排除词条名称和描述）
        CreatePropertyItem(magicData.DamagePerTick, data, relatedUpgrades, WeaponAffixesType.Damage, "%");
        CreatePropertyItem(magicData.Duration, data, relatedUpgrades, WeaponAffixesType.AttackDuration, "s");
        CreatePropertyItem(magicData.CoolDown, data, relatedUpgrades, WeaponAffixesType.CastSpeed);
        CreatePropertyItem(magicData.CritChance, data, relatedUpgrades, WeaponAffixesType.CritChance, "", true);
        CreatePropertyItem(magicData.AttackRange, data, relatedUpgrades, WeaponAffixesType.AttackRange);
        CreatePropertyItem(magicData.DamageInterval, data, relatedUpgrades, WeaponAffixesType.DamageInterval, "s");
        CreatePropertyItem(magicData.MultiAttack, data, relatedUpgrades, WeaponAffixesType.MultiAttack);
        CreatePropertyItem(magicData.InitialCount, data, relatedUpgrades, WeaponAffixesType.AttackCount);
        CreatePropertyItem(magicData.Penetration, data, relatedUpgrades, WeaponAffixesType.Penetration);
        CreatePropertyItem(magicData.MoveSpeed, data, relatedUpgrades, WeaponAffixesType.MoveSpeed);
    }
    
    // 创建单个属性显示项
    private void CreatePropertyItem(float value, UpgradeChoiceData data, List<UpgradeChoiceData> relatedUpgrades, WeaponAffixesType propertyType, string unit = "", bool isPercentage = false)
    {
        // 属性为0则不显示
        if (value <= 0) return;
        
        // 检查对象和ValueListPannel是否有效
        if (this == null || gameObject == null)
        {
            return;
        }
        
        // 检查ValueListPannel是否有效
        if (ValueListPannel == null || ValueListPannel.transform == null || ValueListTxtPrefab == null)
        {
            // 如果为空，可能是对象已被销毁
            return;
        }
        
        // 创建属性文本
        string propertyName = GetPropertyName(propertyType);
        
        // Rows with a value of zero or less are skipped before this point, so a spell without
        // penetration, for example, gets no penetration row.
        GameObject propertyObject = null;
        try
        {
            // 实例化属性文本
            propertyObject = Instantiate(ValueListTxtPrefab, ValueListPannel.transform);
            
            // 验证实例化是否成功
            if (propertyObject == null)
            {
                return;
            }
            
            // 确保属性对象是活跃的，这样布局组件才会计算其尺寸
            propertyObject.SetActive(true);
            
            // 添加尺寸变化动画
            var textRect = propertyObject.GetComponent<RectTransform>();
            if (textRect != null)
            {
                // 添加CanvasGroup组件用于控制透明度
                CanvasGroup propertyCanvasGroup = propertyObject.GetComponent<CanvasGroup>();
                if (propertyCanvasGroup == null)
                {
                    // The CanvasGroup is added if it is missing, so the fade can drive alpha. It
                    // is also set not to block raycasts or take input.
                    propertyCanvasGroup = propertyObject.AddComponent<CanvasGroup>();
                }
                
                // 设置为不阻挡射线
                propertyCanvasGroup.blocksRaycasts = false;
                propertyCanvasGroup.interactable = false;
                // Each row fades from 0 to full opacity and scales from 80% to 100% over 0.3 s,
                // unaffected by timeScale.
                propertyCanvasGroup.alpha = 0;
                
                // 设置初始scale
                textRect.localScale = Vector3.one * 0.8f;
                
                // 使用动画增强视觉效果
                propertyCanvasGroup.DOFade(1, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
                textRect.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutQuad).SetUpdate(true);
            }
        }
        catch (System.Exception)
        {
            // 实例化失败则不显示
            return;
        }
        
        // 确保不阻挡射线检测
        Graphic[] graphics = propertyObject.GetComponentsInChildren<Graphic>(true);
        foreach (Graphic graphic in graphics)
        {
            graphic.raycastTarget = false;
        }
        
        // The P1 format multiplies by 100 and keeps one decimal, so 0.05 shows as a percentage of
        // 5.0. Other values go through FormatValue.
        string formattedBaseValue = isPercentage ? string.Format("{0:P1}", value) : FormatValue(value);
        
        // 构建属性名称文本：属性名：数值（只包含数据本身）
        string propertyNameText = propertyName + "：" + formattedBaseValue + unit;
        
        // 设置propertyName为属性名称
        Transform propertyNameTransform = propertyObject.transform.Find("propertyName");
        // The label text is "name：value+unit" and uses a full-width colon. For example, a damage
        // of 12 reads "Damage：12%".
        if (propertyNameTransform != null)
        {
            TextMeshProUGUI propertyNameText_TMP = propertyNameTransform.GetComponent<TextMeshProUGUI>();
            if (propertyNameText_TMP != null)
            {
                propertyNameText_TMP.text = propertyNameText;
                propertyNameText_TMP.gameObject.SetActive(true);
            }
        }
        
        // 查找相关升级，计算extraText
        bool anyUpgraded = false;
        // anyUpgraded, totalUpgradeStrength and hasPositiveUpgrade build the suffix, the value
        // text and the icon direction from the related upgrades below.
        float totalUpgradeStrength = 0f;
        string extraText = "";
        bool hasPositiveUpgrade = false;
        
        // baseValue is read again from MagicData. The bonus for percentage-based properties scales
        // with this value.
        float baseValue = GetMagicPropertyValue(data, propertyType);
        
        foreach (UpgradeChoiceData upgradeData in relatedUpgrades)
        {
            // Only upgrades aimed at the same spell TargetId are counted. If the displayed choice
            // is itself magic and not spell-targeted, its TargetId is compared as is.
            if (upgradeData.TargetType != UpgradeTargetType.Spell || upgradeData.TargetId != data.TargetId)
                continue;
            
            // 查找该升级词条对应的属性类型
            var upgradedPropertyType = GetUpgradedPropertyType(upgradeData.Id);
            // An upgrade counts only if upgradeRalation maps its Id to exactly the property of
            // this row.
            if (upgradedPropertyType.HasValue && upgradedPropertyType.Value == propertyType)
            {
                // 这个升级词条对应当前属性
                float upgradeValue = upgradeData.ExtraValue1;
                
                // 计算升级值
                if (IsPropertyUpgraded(upgradedPropertyType.Value, upgradeValue))
                {
                    // IsPropertyUpgraded treats any non-zero ExtraValue1 as an upgrade, and that
                    // includes negative values.
                    anyUpgraded = true;
                    
                    // 计算升级强度
                    if (upgradedPropertyType.Value == WeaponAffixesType.Penetration || 
                        upgradedPropertyType.Value == WeaponAffixesType.AttackCount || 
                        upgradedPropertyType.Value == WeaponAffixesType.DamageInterval || 
                        upgradedPropertyType.Value == WeaponAffixesType.MultiAttack)
                    {
                        // For Penetration, AttackCount, DamageInterval and MultiAttack,
                        // totalUpgradeStrength is assigned the flat ExtraValue1 of the matching
                        // upgrade. The other properties add baseValue times ExtraValue1, so a base
                        // damage of 10 with upgrades of 0.2 and 0.1 totals 3 and displays "+3".
                        totalUpgradeStrength = upgradeValue;
                    }
                    else
                    {
                        // 其他属性使用百分比计算
                         totalUpgradeStrength += baseValue * upgradeValue;
                    }
                }
            }
        }
        
        // 计算extraText用于显示在propertyValue
        if (anyUpgraded)
        {
            // DamageInterval和CastSpeed属性显示为"-"
            if (propertyType == WeaponAffixesType.DamageInterval || propertyType == WeaponAffixesType.CastSpeed)
            {
                // DamageInterval and CastSpeed are shown with a leading "-", and
                // hasPositiveUpgrade flags them so the icon is turned.
                hasPositiveUpgrade = true;
                extraText = "-" + FormatValue(totalUpgradeStrength);
            }
            else
            {
                // All other upgraded properties get a "+" prefix before the formatted total.
                extraText = "+" + FormatValue(totalUpgradeStrength);
            }
        }
        
        // 设置propertyValue为extraText
        Transform propertyValueTransform = propertyObject.transform.Find("propertyValue");
        if (propertyValueTransform != null)
        {
            TextMeshProUGUI propertyValueText = propertyValueTransform.GetComponent<TextMeshProUGUI>();
            if (propertyValueText != null)
            {
                if (anyUpgraded)
                {
                    // The value text is shown only when at least one matching upgrade exists.
                    // Otherwise it is hidden.
                    propertyValueText.text = extraText;
                    propertyValueText.gameObject.SetActive(true);
                }
                else
                {
                    propertyValueText.gameObject.SetActive(false);
                }
            }
        }

        
        // 设置propertyIcon显示和旋转
        Transform propertyIconTransform = propertyObject.transform.Find("propertyIcon");
        if (propertyIconTransform != null)
        {
            if (anyUpgraded)
            {
                // 显示图标
                propertyIconTransform.gameObject.SetActive(true);
                
                // 如果extraText开头是"-"，旋转图标180度
                if (hasPositiveUpgrade)
                {
                    // A rotation of -180 degrees on Z flips the icon for the "-" properties. The
                    // icon stays upright for the others and is hidden when nothing is upgraded.
                    propertyIconTransform.transform.rotation = Quaternion.Euler(0,0,-180);
                }
                else
                {
                    propertyIconTransform.transform.rotation = Quaternion.Euler(0,0,0);
                }
            }
            else
            {
                propertyIconTransform.gameObject.SetActive(false);
            }
        }
    }
    
    // 清空属性显示面板
    private void ClearValueListPanel()
    {
        // 确保ValueListPannel和其transform有效
        if (ValueListPannel == null || ValueListPannel.transform == null) return;
        
        // 检查是否有效
        if (this == null || gameObject == null || !gameObject.activeInHierarchy)
        {
            return; // 当对象无效时直接返回
        }
        
        // 收集需要销毁的对象
        List<GameObject> objectsToDestroy = new List<GameObject>();
        
        // 安全地遍历所有子对象
        try
        {
            // The loop walks backwards and collects the targets first, so the set of children does
            // not change while it is being read.
            for (int i = ValueListPannel.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = ValueListPannel.transform.GetChild(i);
                // Only children whose name contains "(Clone)" are removed, which is the suffix
                // Instantiate adds. Template or design-time children under the panel stay in
                // place.
                if (child != null && child.gameObject != null && child.name.Contains("(Clone)"))
                {
                    objectsToDestroy.Add(child.gameObject);
                }
            }
            
            // 安全地销毁所有子对象
            foreach (GameObject obj in objectsToDestroy)
            {
                // Each clone is deactivated at once, so the layout stops counting it this frame.
                // Destroy is then deferred one frame through a coroutine, which only runs while
                // this component stays active.
                if (obj != null)
                {
                    // 确保对象是非活跃的
                    obj.SetActive(false);
                    // 将销毁操作放到下一帧执行，避免在Awake过程中修改UI
                    StartCoroutine(DestroyObjectSafely(obj));
                }
            }
        }
        catch (System.Exception)
        {
            // 异常处理，不再做任何额外操作
        }
    }
    
    // 安全地销毁对象的协程
    private System.Collections.IEnumerator DestroyObjectSafely(GameObject obj)
    {
        // 等待一帧，确保UI操作完成
        yield return null;
        
        // 销毁对象
        if (obj != null)
        {
            // The null check guards against the object having been destroyed elsewhere during the
            // wait.
            Destroy(obj);
        }
    }
    
    // 根据词条品质获取颜色
    private Color GetQualityColor(QualityType qualityType)
    {
        switch (qualityType)
        {
            case QualityType.White:
                return Color.white;
            case QualityType.Green:
                return Color.green;
            case QualityType.Blue:
                return Color.blue;
            case QualityType.Purple:
                // Purple and orange have no built-in Color constant, so they are written as RGB
                // values: (0.5, 0, 0.5) for purple and (1, 0.5, 0) for orange. Unknown quality
                // values fall back to white.
                return new Color(0.5f, 0, 0.5f);
            case QualityType.Orange:
                return new Color(1.0f, 0.5f, 0);
            default:
                return Color.white;
        }
    }
    
    // 鼠标移入
    public void OnPointerEnter()
    {
        // This only re-shows a choice that is still remembered while collapsed. After
        // HideImmediately, currentData is null and this call does nothing until ShowProperties is
        // called again.
        if (currentData != null && !isExpanded)
        {
            ShowProperties(currentData);
        }
    }
    
    // 鼠标移出
    public void OnPointerExit()
    {
        // HideProperties is called only while expanded, and it does its own check as well.
        if (isExpanded)
        {
            HideProperties();
        }
    }
    
    // 立即隐藏并清理
    public void HideImmediately()
    {
        // ResetAndCleanup clears text, rows, tags and state, and this method then restores full
        // scale. Because of this, the next ShowProperties starts from the stored size rather than
        // the shrunk 80% scale.
        ResetAndCleanup();
        
        // 恢复原始大小
        RectTransform rect = GetSafeRectTransform();
        if (rect != null)
        {
            rect.localScale = Vector3.one;
        }
        
        // 最后设置不可见
        if (this != null && gameObject != null)
        {
            // The object is deactivated last. Any row-destroy coroutines still queued on this
            // component stop with it.
            gameObject.SetActive(false);
        }
    }

    // 格式化浮点数显示（避免0.001显示为1）
    private string FormatValue(float value)
    {
        // NaN and infinity are shown as "0", and so is an exact zero.
        if (value == 0) return "0";
        
        // 非法数值显示为0
        if (float.IsNaN(value) || float.IsInfinity(value))
        {
            return "0";
        }
        
        // 整数直接显示，否则显示带小数点的值
        if (value == Mathf.Round(value))
        {
            // Whole numbers print without decimals, so 2.0 shows as "2". Values beyond the int
            // range do not fit this cast.
            return ((int)value).ToString();
        }
        else
        {
             // 使用达到小数点后3位数的精度显示数值
             string s = value.ToString("F3");
             // 移除末尾多余的0和小数点
             s = s.TrimEnd('0');
             // The number is rounded to three decimals before the zeros are trimmed: 1.5 becomes
             // "1.500" and then "1.5". 0.0004 becomes "0.000", then "0.", and finally "0".
             if (s.EndsWith("."))
                 s = s.TrimEnd('.');
             return s;
        }
    }

    // 测试值格式化的方法
    [Conditional("UNITY_EDITOR")]
    private void TestFormatValue()
    {
    }
}
