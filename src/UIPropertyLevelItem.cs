/*
 * Acts as one tick cell in a property row's level track. It resolves its level from explicitLevel
 * or from its node name, and forwards clicks to the owning UIPropertyItem to set that level, and
 * hovers to preview its description. During Awake it finds the owner in its parents if none is
 * assigned, and it wires a PointerClick EventTrigger onto a graphic. The owner calls the Show/Hide
 * methods to light or clear the item image, where the animated path pops it in with a DOTween
 * scale. A hover image is shown only while the pointer is over the cell.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIPropertyLevelItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public enum PropertyLevelType
    {
        Normal = 0,
        Advanced1 = 1,
        Advanced2 = 2,
    }

    private const string LevelItemNamePrefix = "UI_Property_Level_Item_";

    [SerializeField] private Image item;
    [SerializeField] private Image hover;
    [Header("Level Type")]
    [SerializeField] private PropertyLevelType levelType = PropertyLevelType.Normal;
    [SerializeField] private UIPropertyItem uiPropertyItem;
    [Tooltip("大于 0 时优先作为等级序号，不再从节点名解析")]
    [SerializeField] private int explicitLevel = 0;

    /// <summary>
    /// Captured in Awake; a zero scale is replaced by one so the show animation always has a
    /// visible target.
    /// </summary>
    private Vector3 _itemOriginalScale = Vector3.one;
    private Tween _itemShowTween;

    public PropertyLevelType LevelType => levelType;

    private void Awake()
    {
        if (uiPropertyItem == null)
        {
            uiPropertyItem = GetComponentInParent<UIPropertyItem>();
        }

        if (item != null)
        {
            _itemOriginalScale = item.transform.localScale;
            if (_itemOriginalScale == Vector3.zero)
            {
                _itemOriginalScale = Vector3.one;
            }
        }

        SetHoverVisible(false);
        RegisterLevelCellPointerClick();
    }

    private void OnDisable()
    {
        // Stops any running pop tween so it does not keep scaling the image while the cell is
        // inactive.
        _itemShowTween?.Kill();
        SetHoverVisible(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        SetHoverVisible(true);
        ShowUpgradeDescOnHover();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SetHoverVisible(false);
        // Hides the shared description panel opened on enter.
        UISingleton<UIProperty>.Instance.pannelUpgradeDesc.HideAni();
    }

    /// <summary>
    /// 以弹性动画方式点亮本刻度的数字/光效图片 item
    /// </summary>
    public void ShowItemWithElasticAnimation()
    {
        if (item == null)
        {
            return;
        }

        _itemShowTween?.Kill();
        item.gameObject.SetActive(true);
        SetHoverVisible(false);
        // Starts at 65% size and scales back to the stored size over 0.4 s with a strong OutBack
        // overshoot; SetUpdate(true) keeps it running while timeScale is 0.
        item.transform.localScale = _itemOriginalScale * 0.65f;
        _itemShowTween = item.transform
            .DOScale(_itemOriginalScale, 0.4f)
            .SetEase(Ease.OutBack, overshoot: 8f)
            .SetUpdate(true);
    }

    /// <summary>
    /// 无动画直接显示本刻度的数字/光效图片 item
    /// </summary>
    public void ShowItemWithoutAnimation()
    {
        if (item == null)
        {
            return;
        }

        _itemShowTween?.Kill();
        item.gameObject.SetActive(true);
        item.transform.localScale = _itemOriginalScale;
        SetHoverVisible(false);
    }

    /// <summary>
    /// 直接关闭显示本刻度的图片 item
    /// </summary>
    public void HideItemImage()
    {
        if (item == null)
        {
            return;
        }

        _itemShowTween?.Kill();
        item.gameObject.SetActive(false);
        SetHoverVisible(false);
    }

    private bool IsItemVisible()
    {
        if (item == null)
        {
            return false;
        }

        return item.gameObject.activeInHierarchy && item.enabled;
    }

    private void SetHoverVisible(bool visible)
    {
        if (hover != null)
        {
            hover.gameObject.SetActive(visible);
        }
    }

    private void ShowUpgradeDescOnHover()
    {
        if (uiPropertyItem == null)
        {
            return;
        }

        // An explicitLevel above zero wins; otherwise the level comes from the node name, and an
        // unparsable name means no preview.
        int levelValue = explicitLevel > 0 ? explicitLevel : 0;
        if (levelValue <= 0 && !TryParseLevelFromDecorationName(gameObject.name, out levelValue))
        {
            return;
        }

        RectTransform itemRect = GetComponent<RectTransform>();
        uiPropertyItem.PreviewUpgradeDescByLevel(levelValue, itemRect);
    }

    private void RegisterLevelCellPointerClick()
    {
        Graphic clickGraphic = null;
        if (item != null)
        {
            clickGraphic = item.GetComponent<Graphic>();
        }

        // The click target is searched for in order: the item's graphic, this object's graphic,
        // then any child graphic, including inactive ones.
        if (clickGraphic == null)
        {
            clickGraphic = GetComponent<Graphic>();
        }

        if (clickGraphic == null)
        {
            clickGraphic = GetComponentInChildren<Graphic>(true);
        }

        if (clickGraphic == null)
        {
            return;
        }

        // Forced on so the chosen graphic receives the click even if it was set up to ignore
        // raycasts.
        clickGraphic.raycastTarget = true;

        EventTrigger eventTrigger = clickGraphic.GetComponent<EventTrigger>();
        if (eventTrigger == null)
        {
            eventTrigger = clickGraphic.gameObject.AddComponent<EventTrigger>();
        }

        // Walks backwards so RemoveAt does not skip entries; clearing earlier PointerClick entries
        // leaves this handler as the only click response.
        for (int i = eventTrigger.triggers.Count - 1; i >= 0; i--)
        {
            if (eventTrigger.triggers[i].eventID == EventTriggerType.PointerClick)
            {
                eventTrigger.triggers.RemoveAt(i);
            }
        }

        EventTrigger.Entry entry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerClick
        };
        entry.callback.AddListener(OnLevelCellPointerClick);
        eventTrigger.triggers.Add(entry);
    }

    private void OnLevelCellPointerClick(BaseEventData baseEventData)
    {
        if (uiPropertyItem == null)
        {
            return;
        }

        int levelValue = explicitLevel > 0 ? explicitLevel : 0;
        if (levelValue <= 0 && !TryParseLevelFromDecorationName(gameObject.name, out levelValue))
        {
            return;
        }

        RectTransform itemRect = GetComponent<RectTransform>();
        PointerEventData pointerEventData = baseEventData as PointerEventData;
        // Carries the pointer's screen position, or zero if the event is not pointer data.
        Vector3 eventPosition = pointerEventData != null ? (Vector3)pointerEventData.position : Vector3.zero;

        // 花前校验：点击后打开"减减"开关应拒绝加点时，直接不做任何刻度变化（刻度由 UIProperty 驱动）
        if (UISingleton<UIProperty>.Instance != null
            && !UISingleton<UIProperty>.Instance.TryValidatePropertyLevelSet(uiPropertyItem, levelValue))
        {
            return;
        }
        // The owner clamps this level to its own range and validates again before applying it.
        uiPropertyItem.QuickSetLevelByValueAndPosition(levelValue, itemRect, eventPosition);
    }

    private static bool TryParseLevelFromDecorationName(string sourceName, out int level)
    {
        level = 0;
        if (string.IsNullOrEmpty(sourceName))
        {
            return false;
        }

        // For example, "UI_Property_Level_Item_12 (Clone)" is trimmed to
        // "UI_Property_Level_Item_12", which leaves "12" and gives level 12.
        string normalized = sourceName.Trim();
        if (normalized.EndsWith(" (Clone)", StringComparison.Ordinal))
        {
            normalized = normalized.Substring(0, normalized.Length - " (Clone)".Length);
        }

        if (!normalized.StartsWith(LevelItemNamePrefix, StringComparison.Ordinal))
        {
            return false;
        }

        // The whole remainder must parse, so "06" gives 6, but a suffix such as "06_A" fails.
        string numberText = normalized.Substring(LevelItemNamePrefix.Length);
        if (string.IsNullOrEmpty(numberText))
        {
            return false;
        }

        // 未填 explicitLevel 时从节点名解析等级序号
        return int.TryParse(numberText, out level);
    }
}
