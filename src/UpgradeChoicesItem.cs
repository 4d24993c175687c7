/*
 * Shows one upgrade choice as a card. Init fills in the name, formatted description, icon and
 * quality colors from an UpgradeChoiceDataInfo and draws the level points, and a click hands the
 * card's index and data to the callback given to Init. Hover shows a toggle frame, scales the card
 * up, shows the attached properties panel and tells UIUpgradeChoices which index is hovered.
 * Leaving the card hides the panel after a short delay, so quick moves between cards do not
 * flicker. The remembered and deleted states only retint the card and set flags that callers read
 * back, and the visual-only methods and ResetVisualState let the owning UI redraw cards without
 * pointer events.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UpgradeChoicesItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TextMeshProUGUI txtName;
    [SerializeField] private TextMeshProUGUI txtDesc;
    [SerializeField] private Image icon;

    [Header("属性面板")]
    UIUpgradeProperites upgradePropertiesPanel;

    [Header("背景底版")]
    [SerializeField] private Image backGround;

    [Header("点击框")]
    [SerializeField] private Image toggle;

    /// <summary>
    /// Indexed by quality like the color lists, so each needs an entry for every index
    /// UpdateContent can produce.
    /// </summary>
    [SerializeField] private List<Sprite> backGroundSprites;
    [SerializeField] private List<Sprite> toggleSprites;

    /// <summary>
    /// Holds the point images drawn by SetPointNum; its first entry can serve as the template for
    /// filled points.
    /// </summary>
    [SerializeField] private List<Image> levelPointSprites;
    /// <summary>
    /// Template cloned for each filled point; clearing the points deactivates it but never destroys
    /// it.
    /// </summary>
    [SerializeField] private GameObject levelPointSprite;
    [SerializeField] private GameObject levelPointEmptySprite;
    //属性数据
    private UpgradeChoiceDataInfo upgradeChoiceData;

    //项索引
    private int index;

    //颜色标题画笔
    private List<Color> titleColors = new List<Color>()
    {
        ColorHelp.HexToColor("d7d7d7"),
        ColorHelp.HexToColor("b0e5b4"),
        ColorHelp.HexToColor("bfbeef"),
        ColorHelp.HexToColor("ebbeef"),
        ColorHelp.HexToColor("efe6be"),
        ColorHelp.HexToColor("f8c2c2"),
    };

    //颜色描述画笔
    private List<Color> descColors = new List<Color>()
    {
        ColorHelp.HexToColor("99999a"),
        ColorHelp.HexToColor("8cae89"),
        ColorHelp.HexToColor("898dae"),
        ColorHelp.HexToColor("ae89ae"),
        ColorHelp.HexToColor("ae9e89"),
        ColorHelp.HexToColor("ae8989"),
    };

    //记录鼠标点击回调
   private System.Action<int, UpgradeChoiceDataInfo> onClickCallback;

    // 卡片被记录或删除的状态
    private bool isRemembered = false;
    /// <summary>
    /// Setting either state clears the other; callers read both back through IsRemembered and
    /// IsDeleted.
    /// </summary>
    private bool isDeleted = false;
    /// <summary>
    /// Captured at the end of Init, after UpdateContent has set both to white, and restored by
    /// ResetVisualState.
    /// </summary>
    private Color originalBackgroundColor;
    private Color originalIconColor;

    // 延迟隐藏协程
    private Coroutine hideDelayCoroutine;
    /// <summary>
    /// Seconds the properties panel waits before hiding after an exit; re-entering within that time
    /// cancels the hide.
    /// </summary>
    private float hideDelay = 0.2f; // 0.2秒延迟
    /// <summary>
    /// Filters repeated enter and exit events, as the tool buttons do.
    /// </summary>
    private bool isPointerHovered = false;

    void Awake()
    {
        // The toggle frame starts hidden and is shown only while the card is hovered.
        toggle.gameObject.SetActive(false);

        // With no template assigned, the first serialized point image becomes the template, and
        // SetPointNum then keeps it when it clears the list.
        if (levelPointSprite == null && levelPointSprites != null && levelPointSprites.Count > 0)
        {
            levelPointSprite = levelPointSprites[0].gameObject;
        }
    }

    void OnDestroy()
    {
        // 确保对象销毁时停止所有协程
        if (hideDelayCoroutine != null)
        {
            // Stops a pending hide so it cannot run against a destroyed card, and clears its
            // handle.
            StopCoroutine(hideDelayCoroutine);
            hideDelayCoroutine = null;
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="index">项索引</param>
    /// <param name="data">项数据</param>
    /// <param name="callBack">回调</param>
    public void Init(int index, UpgradeChoiceDataInfo data, System.Action<int, UpgradeChoiceDataInfo> callBack)
    {
        upgradeChoiceData = data;
        this.index = index;
        onClickCallback = callBack;

        txtName.text = data.upgradeChoiceData.Name;

        List<string> tempValues = new List<string>();

        

        // 根据数值类型格式化显示值
        if (AppData.IsIntValue(data, 1))
        {
            tempValues.Add(((int)data.ExtraValue1).ToString());
        }
        else
        {
            // 百分比类型：乘以100显示
            tempValues.Add((data.ExtraValue1*100).ToString());
        }

        if (AppData.IsIntValue(data, 2))
        {
            tempValues.Add(((int)data.ExtraValue2).ToString());
        }
        else
        {
            // 百分比类型：乘以100显示
            tempValues.Add((data.ExtraValue2*100).ToString());
        }

        // The two formatted values fill {0} and {1} in the description template.
        txtDesc.text = string.Format(data.upgradeChoiceData.Desc, tempValues.Cast<object>().ToArray());

        icon.sprite = data.upgradeChoiceData.Icon;

        // Quality is applied before the original colors are read below, so those originals are
        // white.
        UpdateContent(data.finalQuality);

        // Level points depend on upgradeChoiceData, which is set at the top of this method.
        SetPointNum(data.upgradeChoiceData.Id);

        // 重置记录和删除状态
        isRemembered = false;
        isDeleted = false;

        // 保存原始背景颜色
        if (backGround != null)
        {
            originalBackgroundColor = backGround.color;
        }
        if (icon != null)
        {
            originalIconColor = icon.color;
        }
    }

    //按钮回调
    public void OnPointerClick(PointerEventData eventData)
    {
        if (onClickCallback != null)
        {
            // No lock or state check is made here; the callback decides what a click on a
            // remembered or deleted card means.
            onClickCallback(index,upgradeChoiceData);
        }
    }

    /// <summary>
    /// 更新内容
    /// </summary>
    /// <param name="type">品质类型</param>
    private void UpdateContent(QualityType type)
    {
        // Quality values start at 1, so quality 3 uses index 2; zero or negative values fall back
        // to index 0, and the index must stay below six, the size of the color lists.
        int colorIndex = (int)type - 1;
        if (colorIndex < 0)
        {
            colorIndex = 0;
        }
        txtName.color = titleColors[colorIndex];
        txtDesc.color = descColors[colorIndex];

        backGround.sprite = backGroundSprites[colorIndex];

        toggle.sprite = toggleSprites[colorIndex];

        // 确保背景颜色重置为白色（清除之前的记忆或删除状态）
        if (backGround != null)
        {
            // Clears any remembered or deleted tint left from an earlier use of this card.
            backGround.color = Color.white;
        }
        if (icon != null)
        {
            icon.color = Color.white;
        }
    }

    /// <summary>
    /// 鼠标进入事件
    /// </summary>
    /// <param name="eventData">事件数据</param>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // 检查对象是否已被销毁
        if (this == null || gameObject == null)
            return;

        // A second enter while already hovered is ignored, so the sound and the panel are not
        // repeated.
        if (isPointerHovered)
            return;

        isPointerHovered = true;

        if (UISingleton<UIUpgradeChoices>.Instance != null)
        {
            // The owning UI learns which index is hovered before any local visuals change.
            UISingleton<UIUpgradeChoices>.Instance.OnItemMouseEnter(index);
        }

        // 如果有正在进行的延迟隐藏协程，取消它
        if (hideDelayCoroutine != null)
        {
            // Re-entering before the delayed hide fires keeps the panel up instead of hiding it.
            StopCoroutine(hideDelayCoroutine);
            hideDelayCoroutine = null;
        }

        // 鼠标进入时激活点击框
        if (toggle != null && toggle.gameObject != null)
        {
            toggle.gameObject.SetActive(true);
        }

        // 实现目标面板的缩放效果
        if (transform != null)
        {
            // Scales to 1.05 over 0.1 s; SetUpdate(true) makes the tween ignore Time.timeScale.
            transform.DOScale(1.05f, 0.1f).SetEase(Ease.OutQuad).SetUpdate(true);
        }

        // 显示属性面板
        if (upgradePropertiesPanel != null && upgradePropertiesPanel.gameObject != null && upgradeChoiceData != null)
        {
            // The panel appears only once Init has supplied data.
            upgradePropertiesPanel.ShowProperties(upgradeChoiceData);
        }

        AudioManager.Instance.PlaySound(AudioHash.Upgrade_Tab, 1f, 1f);
    }

    /// <summary>
    /// 悬停保持时的轻量视觉刷新
    /// </summary>
    public void OnPointerEnterVisualOnly()
    {
        // Redraws only the toggle and the scale; the hover flag, panel, owning UI and sound are
        // left alone.
        if (this == null || gameObject == null)
            return;

        if (toggle != null && toggle.gameObject != null)
        {
            toggle.gameObject.SetActive(true);
        }

        if (transform != null)
        {
            transform.DOScale(1.05f, 0.1f).SetEase(Ease.OutQuad).SetUpdate(true);
        }
    }

    /// <summary>
    /// 鼠标离开事件
    /// </summary>
    /// <param name="eventData">事件数据</param>
    public void OnPointerExit(PointerEventData eventData)
    {
        // 检查对象是否已被销毁
        if (this == null || gameObject == null)
            return;

        // An exit without a matching enter is ignored.
        if (!isPointerHovered)
            return;

        isPointerHovered = false;

        // 鼠标离开时取消激活点击框
        if (toggle != null && toggle.gameObject != null)
        {
            toggle.gameObject.SetActive(false);
        }

        // 恢复面板的原始缩放
        if (transform != null)
        {
            transform.DOScale(1f, 0.1f).SetEase(Ease.OutQuad).SetUpdate(true);
        }

        // 使用延迟隐藏，避免快速移动时闪烁
        if (upgradePropertiesPanel != null && upgradePropertiesPanel.gameObject != null)
        {
            // The hide waits hideDelay seconds in DelayedHideProperties; OnPointerEnter,
            // CancelDelayedHide or HidePropertiesImmediately can stop it first.
            hideDelayCoroutine = StartCoroutine(DelayedHideProperties());
        }
    }

    public void OnPointerExitVisualOnly()
    {
        if (this == null || gameObject == null)
            return;

        // Clears the hover flag so the next real enter is not filtered, but leaves the panel as it
        // is.
        isPointerHovered = false;

        if (toggle != null && toggle.gameObject != null)
        {
            toggle.gameObject.SetActive(false);
        }

        if (transform != null)
        {
            transform.DOScale(1f, 0.1f).SetEase(Ease.OutQuad).SetUpdate(true);
        }
    }

    /// <summary>
    /// 获取升级词条数据
    /// </summary>
    /// <returns>升级词条数据</returns>
    public UpgradeChoiceDataInfo GetUpgradeData()
    {
        // Null until Init has run.
        return upgradeChoiceData;
    }

    /// <summary>
    /// 设置属性面板引用
    /// </summary>
    /// <param name="propertiesPanel">属性面板</param>
    public void SetPropertiesPanel(UIUpgradeProperites propertiesPanel)
    {
        // Passing null detaches the panel, so later hovers show nothing.
        if(propertiesPanel == null)
        {
            upgradePropertiesPanel = null;
            return;
        }
        if (propertiesPanel.gameObject != null)
        {
            upgradePropertiesPanel = propertiesPanel;
        }
    }
    
    /// <summary>
    /// Rebuilds the level points: filled points count matching past upgrades, and empty points fill
    /// the gap up to the maximum. For example, a spell with MaxCount 5 and two matching upgrades
    /// gets 2 filled and 3 empty points.
    /// </summary>
    public void SetPointNum(int id)
    {
        // 检查对象是否已被销毁
        if (this == null || gameObject == null)
            return;

        // 清空现有的等级点
        if (levelPointSprites != null)
        {
            // Every old point is hidden and every point except the template is destroyed, so
            // repeated calls do not stack points.
            foreach (var point in levelPointSprites)
            {
                if (point != null && point.gameObject != null)
                {
                    point.gameObject.SetActive(false);
                    if (point.gameObject != levelPointSprite)
                        Destroy(point.gameObject);
                }
            }
            levelPointSprites.Clear();
        }
        else
        {
            levelPointSprites = new List<Image>();
        }

        // 统计当前已升级的数量（占位点）
        int currentPointCount = 0;

        // 根据最大次数生成对应数量的空位点图
        int totalPointCount = 0;

        // 判断是否是魔法类型
        bool isMagicType = (upgradeChoiceData != null && upgradeChoiceData.upgradeChoiceData.IsMagic) ||
                          (upgradeChoiceData != null && !upgradeChoiceData.upgradeChoiceData.IsMagic && upgradeChoiceData.upgradeChoiceData.TargetType == UpgradeTargetType.Spell);

        
        //遍历所有已升级的数据，计算出当前的等级
        foreach (UpgradeChoiceDataInfo t in ScenePlayerData.upgradeChoiceDatas)
        {
            // 只统计魔法类型（IsMagic == true 或 TargetType == Spell）
            bool isMagic = false;

            // An upgrade counts when its Id matches, or, for a non-magic entry that targets a
            // spell, when it targets the same spell id.
            if (t.Id == id)
            {
                // ID 相同：同类型魔法
                isMagic = true;
            }
            else if (upgradeChoiceData != null && 
                    !upgradeChoiceData.upgradeChoiceData.IsMagic && 
                    upgradeChoiceData.upgradeChoiceData.TargetType == UpgradeTargetType.Spell)
            {
                // 魔法套件属性：检查是否是同一个魔法的升级
                if (t.upgradeChoiceData.TargetId == upgradeChoiceData.upgradeChoiceData.TargetId)
                {
                    isMagic = true;
                }
            }

            if (isMagic)
            {
                currentPointCount++;

                // 只有非魔法类型才从已升级数据获取 MaxCount
                if (!isMagicType)
                {
                    // For non-magic types the MaxCount of the last matching entry wins.
                    totalPointCount = t.upgradeChoiceData.MaxCount;
                }
            }
        }

        // 如果没有当前升级，尝试从数据表获取
        if (currentPointCount <= 0 || isMagicType)
        {
            // Magic types always read their maximum from the data tables; other types do so only
            // when no upgrade matched.
            try
            {
                if (isMagicType)
                {
                    // 魔法类型：从 magicsDatabase 获取
                    int magicId = id;

                    // 如果是魔法套件属性，需要使用 TargetId（魔法ID）
                    if (upgradeChoiceData != null && 
                        !upgradeChoiceData.upgradeChoiceData.IsMagic && 
                        upgradeChoiceData.upgradeChoiceData.TargetType == UpgradeTargetType.Spell)
                    {
                        // Spell-targeting entries count toward the spell's own maximum, so the
                        // lookup uses TargetId instead of this entry's id.
                        magicId = upgradeChoiceData.upgradeChoiceData.TargetId;
                    }

                    MagicData magicData = Singleton<DataSource>.Instance.magicsDatabase.GetData(magicId);
                    if (magicData != null)
                    {
                        totalPointCount = magicData.MaxCount;
                    }
                    else
                    {
                        // Without magic data no points are drawn; the old ones are already
                        // cleared.
                        return;
                    }
                }
                else
                {
                    // 非魔法类型：从 upgradeChoicesDatabase 获取
                    var upgradeData = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetData(id);
                    if (upgradeData != null)
                    {
                        totalPointCount = upgradeData.MaxCount;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                // A missing key or any other lookup failure also leaves the card with no points.
                return;
            }
            catch (System.Exception)
            {
                return;
            }
        }

        // Nothing is drawn without a positive maximum.
        if (totalPointCount <= 0)
            return;
        // Only magic types and spell-targeting entries get points; every other card ends here with
        // an empty list.
        if (!isMagicType)
            return;



        // 记录已升级的等级点（作为占位点）
        if (levelPointSprite == null || levelPointSprite.transform == null)
        {
            return;
        }

        for (int i = 0; i < currentPointCount; i++)
        {
            // 检查父对象是否已被销毁
            if (levelPointSprite == null || levelPointSprite.transform == null)
                break;

            // Clones are created under the card, then moved to the template's parent so they share
            // its layout.
            GameObject points = Instantiate(levelPointSprite, transform);
            if (levelPointSprite.transform.parent != null)
            {
                points.transform.SetParent(levelPointSprite.transform.parent);
            }
            points.name = $"LevelPoint_{i}";
            points.SetActive(true);

            Image pointImage = points.GetComponent<Image>();
            if (pointImage != null)
            {
                // 禁用射线检测，防止影响按钮
                pointImage.raycastTarget = false;
                // Raycasts are off so the points never catch pointer events meant for the card.
                levelPointSprites.Add(pointImage);
            }
        }



        // 生成剩余的空位点图
        if(isMagicType)
        {
            // If matching upgrades exceed the maximum, the result is negative and no empty points
            // are added.
            int emptyPointCount = totalPointCount - currentPointCount;
            for (int i = 0; i < emptyPointCount; i++)
            {
                // 检查父对象是否已被销毁
                if (levelPointEmptySprite == null || levelPointEmptySprite.transform == null)
                    break;

                // Empty points go under the same parent as the filled ones, so in sibling order
                // they follow the filled points.
                GameObject emptyPoints = Instantiate(levelPointEmptySprite, transform);
                if (levelPointSprite != null && levelPointSprite.transform != null && levelPointSprite.transform.parent != null)
                {
                    emptyPoints.transform.SetParent(levelPointSprite.transform.parent);
                }
                emptyPoints.name = $"LevelPointEmpty_{i}";
                emptyPoints.SetActive(true);

                Image emptyPointImage = emptyPoints.GetComponent<Image>();
                if (emptyPointImage != null)
                {
                    // 禁用射线检测，防止影响按钮
                    emptyPointImage.raycastTarget = false;
                    levelPointSprites.Add(emptyPointImage);
                }
            }
        }
    }



    /// <summary>
    /// 设置卡片为被记录的状态
    /// </summary>
    public void SetRememberedState()
    {
        isRemembered = true;
        isDeleted = false;
        // 设置背景为绿色
        if (backGround != null)
        {
            // As an Image color this multiplies the sprite, giving a light green tint.
            backGround.color = new Color(0.7f, 1f, 0.7f, 1f);
        }
        if (icon != null)
        {
            icon.color = new Color(1f, 1f, 1f, 1f);
        }
    }

    /// <summary>
    /// 设置卡片为被删除的状态
    /// </summary>
    public void SetDeletedState()
    {
        isDeleted = true;
        isRemembered = false;
        // 降低背景透明度
        if (backGround != null)
        {
            // Greys the background and the icon and makes both 70% opaque.
            backGround.color = new Color(0.6f, 0.6f, 0.6f, 0.7f);
        }

        // 降低图片透明度
        if (icon != null)
        {
            icon.color = new Color(0.5f, 0.5f, 0.5f, 0.7f);
        }
    }

    /// <summary>
    /// 重置卡片状态为正常
    /// </summary>
    public void ResetVisualState()
    {
        isRemembered = false;
        isDeleted = false;
        isPointerHovered = false;
        // 恢复原始背景
        if (backGround != null)
        {
            // Restores the colors captured in Init; a pending panel hide is not cancelled here.
            backGround.color = originalBackgroundColor;
        }
        if (icon != null)
        {
            icon.color = originalIconColor;
        }

        if (toggle != null && toggle.gameObject != null)
        {
            toggle.gameObject.SetActive(false);
        }

        if (transform != null)
        {
            // Kills running scale tweens first, so a hover tween in flight cannot undo the reset
            // to scale 1.
            transform.DOKill();
            transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// 检查卡片是否已被记录
    /// </summary>
    public bool IsRemembered()
    {
        return isRemembered;
    }

    /// <summary>
    /// 检查卡片是否已被删除
    /// </summary>
    public bool IsDeleted()
    {
        return isDeleted;
    }

    /// <summary>
    /// 延迟隐藏属性面板的协程
    /// </summary>
    System.Collections.IEnumerator DelayedHideProperties()
    {
        // WaitForSeconds counts scaled time, unlike the hover tweens, so while Time.timeScale is 0
        // the hide waits until time resumes.
        yield return new WaitForSeconds(hideDelay);

        // 检查对象和面板是否仍然存在
        if (this != null && gameObject != null && 
            upgradePropertiesPanel != null && upgradePropertiesPanel.gameObject != null)
        {
            upgradePropertiesPanel.HideProperties();
        }

        // Clearing the handle lets the next exit start a fresh hide.
        hideDelayCoroutine = null;
    }

    /// <summary>
    /// 取消延迟隐藏（用于鼠标快速移动回来时）
    /// </summary>
    public void CancelDelayedHide()
    {
        // Stops a pending hide without hiding, so the panel stays as it is.
        if (hideDelayCoroutine != null)
        {
            StopCoroutine(hideDelayCoroutine);
            hideDelayCoroutine = null;
        }
    }

    /// <summary>
    /// 立即隐藏属性面板（用于鼠标快速移动回来时）
    /// </summary>
    public void HidePropertiesImmediately()
    {
        // 取消之前的延迟隐藏协程
        if (hideDelayCoroutine != null)
        {
            StopCoroutine(hideDelayCoroutine);
            hideDelayCoroutine = null;
        }

        // 立即隐藏属性面板
        if (upgradePropertiesPanel != null && upgradePropertiesPanel.gameObject != null)
        {
            // Hides at once, unlike the delayed hide on exit.
            upgradePropertiesPanel.HideProperties();
        }
    }
}
