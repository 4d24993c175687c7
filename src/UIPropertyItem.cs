/*
 * Drives one weapon-affix row: it shows the row's level, lets the player raise it from the saved
 * level up to 60, and lights one tick per level. The current level lives only in the Value text,
 * and every change goes through SetCurrentValue, which rewrites the text, re-gates the +/- buttons
 * and raises OnLevelChanged. Start and OnEnable reload the saved level from the
 * CharactersAdvManager save records and redraw ticks 1..level. Buttons step one level at a time,
 * while quick set jumps to a target after UIProperty validates it and lights the gap in a
 * coroutine that blocks further quick sets. Hovering or clicking a tick also shows the upgrade
 * description panel under that tick, with an advanced node on every sixth level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIPropertyItem : MonoBehaviour
{
    /// <summary>
    /// Raised from SetCurrentValue, so it also fires when the row loads or reloads its saved level,
    /// not only on player edits.
    /// </summary>
    public static event Action<WeaponAffixesType, int> OnLevelChanged;
    /// <summary>
    /// 属性等级改变事件，携带类型、等级和位置
    /// </summary>
    public static event Action<WeaponAffixesType, int, Vector3> OnLevelSelectedWithPosition;

    [SerializeField] private TextMeshProUGUI Name;
    /// <summary>
    /// This text is the only store of the current level; GetCurrentValue parses it back, so empty
    /// or non-numeric text reads as level 0.
    /// </summary>
    [SerializeField] private TextMeshProUGUI Value;
    [SerializeField] private GameObject levelGroup;
    [SerializeField] private Image addLevelButton;
    [SerializeField] private Image minusLevelButton;
    [SerializeField] private WeaponAffixesType type;

    private const int MinValue = 0;
    private const int MaxValue = 60;
    /// <summary>
    /// Real-time delay between lit ticks in a quick set, so the sequence still advances when
    /// Time.timeScale is 0.
    /// </summary>
    private const float QuickSetStepInterval = 0.01f;
    /// <summary>
    /// Non-null while ticks are being lit one by one; both quick-set paths return early while it is
    /// set.
    /// </summary>
    private Coroutine _quickSetShowCoroutine;
    /// <summary>
    /// The floor for this row: stepping down and quick set both clamp to it, and minus is enabled
    /// only above it.
    /// </summary>
    private int _savedLevel;
    /// <summary>
    /// Created on first use and reused; the description panel is anchored to it instead of to the
    /// tick itself.
    /// </summary>
    private RectTransform _descAnchorRect;

    /// <summary>
    /// 属性类型
    /// </summary>
    public WeaponAffixesType Type => type;
    void Start()
    {
        // Unity calls OnEnable before the first Start, so on first activation the row initializes
        // from save twice.
        var data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type);
        Name.text = data.Name;
        InitializeFromSave();
        // Bound here rather than in OnEnable, so the hold-repeat binding is added once per
        // instance.
        BindHoldButtons();
    }

    private void BindHoldButtons()
    {
        if (addLevelButton != null)
        {
            UIHoldRepeat.Bind(addLevelButton.GetComponent<Button>(), AddLevel, 0.35f, 0.08f);
        }
        if (minusLevelButton != null)
        {
            UIHoldRepeat.Bind(minusLevelButton.GetComponent<Button>(), MinusLevel, 0.35f, 0.08f);
        }
    }

    void OnEnable()
    {
        // Unity stops coroutines when the object is deactivated, so a handle from an interrupted
        // run would otherwise block quick set forever.
        _quickSetShowCoroutine = null;
        var data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type);
        Name.text = data.Name;

        // Resets the shown level to the saved one, so unsaved edits are dropped each time the row
        // is re-enabled.
        InitializeFromSave();
    }

    void Update()
    {

    }

    public void AddLevel()
    {
        if (!CanAddLevel())
        {
            return;
        }

        int currentLevel = GetCurrentValue();
        // Stepping by one means only the single new tick needs to be lit, with its elastic
        // animation.
        int newLevel = Mathf.Clamp(currentLevel + 1, _savedLevel, MaxValue);
        if (newLevel == currentLevel)
        {
            return;
        }
        SetCurrentValue(newLevel);
        ShowLevelItem(newLevel, true);
    }

    public void MinusLevel()
    {
        if (!CanMinusLevel())
        {
            return;
        }

        int currentLevel = GetCurrentValue();
        // Never goes below the saved level; for example, saved 3 and current 4 gives 3, and tick 4
        // is then hidden.
        int newLevel = Mathf.Clamp(currentLevel - 1, _savedLevel, MaxValue);
        if (newLevel == currentLevel)
        {
            return;
        }
        SetCurrentValue(newLevel);

        // 最小等级刻度（_savedLevel）固定常亮，缩退不能碰
        HideLevelItem(newLevel + 1);
    }

    /// <summary>
    /// 快速点亮/熄灭等级刻度。
    /// 购买与返还逻辑已下沉到 UIProperty 的归一化剩余点，这里只更新表现 + 通知。
    /// 节点名格式形如 Btn_Level_06_UP，解析尾部数字。
    /// </summary>
    public void QuickSetLevelByButtonName(string buttonName)
    {
        // Ignores new targets while a previous quick set is still lighting ticks.
        if (_quickSetShowCoroutine != null)
        {
            return;
        }
        // For example, "Btn_Level_06_UP" gives 6; a name with no digits stops here.
        if (!TryParseTailLevel(buttonName, out int newLevel))
        {
            return;
        }

        int oldLevel = GetCurrentValue();
        // A target below the saved level is raised to it; for example, saved 10 and button 6 gives
        // 10, which does nothing if the row is already at 10.
        int clampedLevel = Mathf.Clamp(newLevel, _savedLevel, MaxValue);
        if (clampedLevel == oldLevel)
        {
            return;
        }

        // 花前校验：点击后打开"减减"开关应拒绝加点时，直接不做任何刻度变化（刻度由 UIProperty 驱动）
        if (UISingleton<UIProperty>.Instance != null
            && !UISingleton<UIProperty>.Instance.TryValidatePropertyLevelSet(this, clampedLevel))
        {
            return;
        }
        // The value and OnLevelChanged are updated at once; the ticks catch up afterwards in the
        // coroutine.
        SetCurrentValue(clampedLevel);
        Debug.Log("newValue: " + clampedLevel + " oldValue: " + oldLevel);
        if (clampedLevel > oldLevel)
        {
            // For example, going from 3 to 7 lights ticks 4, 5, 6 and 7, one per step.
            _quickSetShowCoroutine = StartCoroutine(ShowLevelItemsSequentially(oldLevel + 1, clampedLevel));
            return;
        }
        // 缩退（归还点数）：刻度直接熄灭
        for (int i = clampedLevel + 1; i <= oldLevel; i++)
        {
            // Lowering hides ticks above the new level at once, with no animation.
            HideLevelItem(i);
        }
    }

    /// <summary>
    /// 以 UI 节点名解析目标等级，内部转调 QuickSetLevelByButtonName
    /// </summary>
    public void QuickSetLevelByCurrentButton()
    {
        // Reads the target from the currently selected UI object, so this only works when called
        // while the clicked button is the selection.
        if (UnityEngine.EventSystems.EventSystem.current == null || UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
        {
            return;
        }

        QuickSetLevelByButtonName(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
    }

    /// <summary>
    /// 刻度 UI 注册点击：按等级设点，并带上点击位置用于弹出参考图
    /// </summary>
    public void QuickSetLevelByValueAndPosition(int level, RectTransform itemRect)
    {
        // With no rect given, the selection event carries Vector3.zero as its position.
        ApplyQuickSetLevelByValueAndPosition(level, itemRect, itemRect != null ? itemRect.position : Vector3.zero);
    }

    public void QuickSetLevelByValueAndPosition(int level, RectTransform itemRect, Vector3 eventPosition)
    {
        ApplyQuickSetLevelByValueAndPosition(level, itemRect, eventPosition);
    }

    private void ApplyQuickSetLevelByValueAndPosition(int level, RectTransform itemRect, Vector3 eventPosition)
    {
        if (_quickSetShowCoroutine != null)
        {
            return;
        }

        int oldLevel = GetCurrentValue();
        int newLevel = Mathf.Clamp(level, _savedLevel, MaxValue);
        // Clicking the level already set still shows its description and raises the selection
        // event.
        if (newLevel == oldLevel)
        {
            ShowUpgradeDescByLevel(newLevel, itemRect);
            OnLevelSelectedWithPosition?.Invoke(type, newLevel, eventPosition);
            return;
        }

        // 花前校验：点击后打开"减减"开关应拒绝加点时，直接不做任何刻度变化（刻度由 UIProperty 驱动）
        if (UISingleton<UIProperty>.Instance != null
            && !UISingleton<UIProperty>.Instance.TryValidatePropertyLevelSet(this, newLevel))
        {
            return;
        }
        // Written only after UIProperty accepts the level, so a rejected click leaves the value,
        // ticks and panel untouched.
        SetCurrentValue(newLevel);
        if (newLevel > oldLevel)
        {
            _quickSetShowCoroutine = StartCoroutine(ShowLevelItemsSequentially(oldLevel + 1, newLevel));
        }
        else
        {
            for (int i = newLevel + 1; i <= oldLevel; i++)
            {
                HideLevelItem(i);
            }
        }

        // The description shows the level actually applied after clamping, not the raw clicked
        // level.
        ShowUpgradeDescByLevel(newLevel, itemRect);
        OnLevelSelectedWithPosition?.Invoke(type, newLevel, eventPosition);
    }
    public void QuickSetLevelByValueAndPosition(int level, Vector3 itemPosition)
    {
        // Uses this row's own RectTransform as the panel anchor instead of a tick's.
        ApplyQuickSetLevelByValueAndPosition(level, GetComponent<RectTransform>(), itemPosition);
    }

    /// <summary>
    /// 悬浮刻度时仅预览参考图，不改变当前已设置等级
    /// </summary>
    public void PreviewUpgradeDescByLevel(int level, RectTransform itemRect)
    {
        // Shows the panel only; the value, ticks and events are untouched.
        ShowUpgradeDescByLevel(level, itemRect);
    }

    private void ShowUpgradeDescByLevel(int level, RectTransform itemRect)
    {
        if (UISingleton<UIProperty>.Instance == null || UISingleton<UIProperty>.Instance.pannelUpgradeDesc == null)
        {
            return;
        }

        var data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type);
        if (data == null)
        {
            return;
        }

        RectTransform anchor = GetDescAnchorRect(itemRect);
        // Clamped to 0..60 rather than to the saved level, so hovering ticks below the saved level
        // still previews them.
        int clampedLevel = Mathf.Clamp(level, MinValue, MaxValue);
        // Every sixth level above zero is advanced; for example, 12 is advanced and 13 is not.
        bool isAdvanced = clampedLevel > 0 && clampedLevel % 6 == 0;
        var conifgData = CharactersAdvManager.GetConifgData(type);
        if (!isAdvanced)
        {
            string normalDesc = conifgData != null ? conifgData.GetBaseNodeDesc() : data.Name;
            UISingleton<UIProperty>.Instance.pannelUpgradeDesc.Show(anchor, data.Name, normalDesc);
            return;
        }

        // Maps 6 to index 0, 12 to 1, and so on up to 60 to 9.
        int advIndex = (clampedLevel / 6) - 1;
        // If there is no config or no node for that index, the panel falls back to the base node
        // text, or to the affix name.
        if (conifgData == null || conifgData.AdvNodes == null || advIndex < 0 || advIndex >= conifgData.AdvNodes.Count)
        {
            string fallbackDesc = conifgData != null ? conifgData.GetBaseNodeDesc() : data.Name;
            UISingleton<UIProperty>.Instance.pannelUpgradeDesc.Show(anchor, data.Name, fallbackDesc);
            return;
        }

        var advNode = conifgData.AdvNodes[advIndex];
        string desc = advNode != null ? advNode.GetDesc() : string.Empty;
        // Turns literal backslash-n sequences in the config text into real line breaks.
        desc = desc.Replace("\\n", "\n");
        UISingleton<UIProperty>.Instance.pannelUpgradeDesc.Show(anchor, data.Name, desc);
    }

    private RectTransform GetDescAnchorRect(RectTransform itemRect)
    {
        RectTransform sourceRect = itemRect != null ? itemRect : GetComponent<RectTransform>();
        if (sourceRect == null)
        {
            return null;
        }

        if (_descAnchorRect == null)
        {
            // Parented to this row without keeping its world position; its size is copied only
            // from the first source rect.
            var anchorObj = new GameObject("UpgradeDescAnchor", typeof(RectTransform));
            anchorObj.transform.SetParent(transform, false);
            _descAnchorRect = anchorObj.GetComponent<RectTransform>();
            _descAnchorRect.sizeDelta = sourceRect.sizeDelta;
        }

        // Moved on every call to sit just below the current source rect in world space.
        _descAnchorRect.position = sourceRect.position + (Vector3.down * 0.1f);
        return _descAnchorRect;
    }

    private int GetCurrentValue()
    {
        if (Value == null)
        {
            return MinValue;
        }

        if (int.TryParse(Value.text, out int parsedValue))
        {
            return parsedValue;
        }

        return MinValue;
    }

    /// <summary>
    /// 当前已设置等级（归一化剩余点用）
    /// </summary>
    public int GetCurrentLevel()
    {
        return GetCurrentValue();
    }

    /// <summary>
    /// 已保存等级（UIProperty 归一化剩余点的基准）
    /// </summary>
    public int GetSavedLevel()
    {
        return _savedLevel;
    }

    /// <summary>
    /// 保存/回滚后由 UIProperty 统一刷新刻度，按当前已保存等级重设显示与按钮状态
    /// </summary>
    public void ReloadFromSave()
    {
        InitializeFromSave();
    }

    private void SetCurrentValue(int value)
    {
        if (Value != null)
        {
            Value.text = value.ToString();
        }

        // Buttons are re-gated before OnLevelChanged fires, so listeners see the new button state.
        UpdateLevelButtonsState(value);
        OnLevelChanged?.Invoke(type, value);
    }

    private void ShowLevelItem(int level, bool playAnimation)
    {
        Transform itemTransform = FindLevelItemTransform(level);
        if (itemTransform == null)
        {
            return;
        }

        // A UIPropertyLevelItem handles showing itself; a plain child is just activated.
        UIPropertyLevelItem levelItem = itemTransform.GetComponent<UIPropertyLevelItem>();
        if (levelItem != null)
        {
            if (playAnimation)
            {
                levelItem.ShowItemWithElasticAnimation();
            }
            else
            {
                levelItem.ShowItemWithoutAnimation();
            }
            return;
        }

        itemTransform.gameObject.SetActive(true);
    }

    private void HideLevelItem(int level)
    {
        Transform itemTransform = FindLevelItemTransform(level);
        if (itemTransform == null)
        {
            return;
        }

        UIPropertyLevelItem levelItem = itemTransform.GetComponent<UIPropertyLevelItem>();
        if (levelItem != null)
        {
            // Only the cell's item image is switched off; the cell itself is not deactivated here.
            levelItem.HideItemImage();
            return;
        }

        itemTransform.gameObject.SetActive(false);
    }

    private Transform FindLevelItemTransform(int level)
    {
        if (levelGroup == null)
        {
            return null;
        }

        // For level 6 this looks for "UI_Property_Level_Item_06" first, then
        // "UI_Property_Level_Item_6", both among levelGroup's direct children.
        string numberedName = $"UI_Property_Level_Item_{level:00}";
        Transform directChild = levelGroup.transform.Find(numberedName);
        if (directChild != null)
        {
            return directChild;
        }

        string fallbackNumberedName = $"UI_Property_Level_Item_{level}";
        Transform fallbackChild = levelGroup.transform.Find(fallbackNumberedName);
        if (fallbackChild != null)
        {
            return fallbackChild;
        }

        // A last pass compares the same two names against each direct child.
        for (int i = 0; i < levelGroup.transform.childCount; i++)
        {
            Transform child = levelGroup.transform.GetChild(i);
            if (child.name == numberedName || child.name == fallbackNumberedName)
            {
                return child;
            }
        }

        return null;
    }

    private bool TryParseTailLevel(string sourceName, out int level)
    {
        level = 0;
        if (string.IsNullOrEmpty(sourceName))
        {
            return false;
        }

        // Scans back to the last digit and then to the start of that digit run; for
        // "Btn_Level_06_UP" it takes "06" and gives 6.
        int endIndex = sourceName.Length - 1;
        while (endIndex >= 0 && !char.IsDigit(sourceName[endIndex]))
        {
            endIndex--;
        }

        if (endIndex < 0)
        {
            return false;
        }

        int startIndex = endIndex;
        while (startIndex >= 0 && char.IsDigit(sourceName[startIndex]))
        {
            startIndex--;
        }

        string numberText = sourceName.Substring(startIndex + 1, endIndex - startIndex);
        // Only the last run of digits is used; a run too long for an int fails to parse and
        // returns false.
        return int.TryParse(numberText, out level);
    }

    private IEnumerator ShowLevelItemsSequentially(int startLevel, int endLevel)
    {
        for (int level = startLevel; level <= endLevel; level++)
        {
            ShowLevelItem(level, true);
            // There is no wait after the last tick, so the handle clears as soon as the final tick
            // starts its animation.
            if (level < endLevel)
            {
                yield return new WaitForSecondsRealtime(QuickSetStepInterval);
            }
        }

        // Clearing the handle here reopens quick set; if the object is disabled mid-run, the
        // handle is cleared in OnEnable instead.
        _quickSetShowCoroutine = null;
    }

    /// <summary>
    /// 供 UIProperty 统一组刷新调用：在撤销/保存/刷新剩余点后重算加减按钮
    /// </summary>
    public void RefreshLevelButtonsState()
    {
        UpdateLevelButtonsState(GetCurrentValue());
    }

    private void UpdateLevelButtonsState(int currentValue)
    {
        bool canAdd = CanAddLevel(currentValue);
        bool canMinus = CanMinusLevel(currentValue);

        SetButtonEnabled(addLevelButton, canAdd);
        SetButtonEnabled(minusLevelButton, canMinus);
    }

    public bool CanAddLevel()
    {
        return CanAddLevel(GetCurrentValue());
    }

    public bool CanMinusLevel()
    {
        return CanMinusLevel(GetCurrentValue());
    }

    private bool CanAddLevel(int currentValue)
    {
        // Blocked at 60, and also whenever UIProperty reports that adding is capped, whatever this
        // row's level is.
        bool canAdd = currentValue < MaxValue;
        if (UISingleton<UIProperty>.Instance != null
            && UISingleton<UIProperty>.Instance.IsAddBlockedByLevelCap())
        {
            // 打开"减减"开关后加号替代 Mask 禁用
            canAdd = false;
        }
        return canAdd;
    }

    private bool CanMinusLevel(int currentValue)
    {
        return currentValue > _savedLevel;
    }

    private void SetButtonEnabled(Image buttonImage, bool enabled)
    {
        if (buttonImage == null)
        {
            return;
        }

        // A Button is made non-interactable; a bare image instead stops catching raycasts.
        Button uiButton = buttonImage.GetComponent<Button>();
        if (uiButton != null)
        {
            uiButton.interactable = enabled;
        }
        else
        {
            buttonImage.raycastTarget = enabled;
        }

        Color graphicColor = buttonImage.color;
        // A disabled button is dimmed to 45% alpha; an enabled one is restored to full opacity.
        graphicColor.a = enabled ? 1f : 0.45f;
        buttonImage.color = graphicColor;
    }

    private void InitializeFromSave()
    {
        // The floor is set before SetCurrentValue so that its button check already uses the new
        // saved level.
        _savedLevel = GetSavedValue();
        SetCurrentValue(_savedLevel);
        ApplyLevelVisuals(_savedLevel);
        UpdateLevelButtonsState(_savedLevel);
    }

    public int GetSavedValue()
    {
        int rawLevel = GetSavedLevelByType();
        int clampedLevel = Mathf.Clamp(rawLevel, MinValue, MaxValue);
        return Mathf.Clamp(clampedLevel, clampedLevel, MaxValue);
    }

    private int GetSavedLevelByType()
    {
        // The first record with this affix type wins; a missing list or missing record gives level
        // 0.
        List<CharacterAdvRecord> saveData = CharactersAdvManager.GetSaveDatas();
        if (saveData == null)
        {
            return MinValue;
        }

        for (int i = 0; i < saveData.Count; i++)
        {
            if (saveData[i] != null && saveData[i].affixesType == type)
            {
                return saveData[i].level;
            }
        }

        return MinValue;
    }

    private void ApplyLevelVisuals(int currentValue)
    {
        // Starts at 1 because level 0 has no tick; each tick up to the level is shown without
        // animation, and the rest are hidden.
        for (int level = MinValue + 1; level <= MaxValue; level++)
        {
            if (level <= currentValue)
            {
                ShowLevelItem(level, false);
            }
            else
            {
                HideLevelItem(level);
            }
        }
    }

}
