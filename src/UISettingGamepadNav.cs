/*
 * Drives gamepad navigation of a settings panel, and does nothing while the input mode is not
 * gamepad or another UI is current. On enable, and after each tab or controller sub-tab change, it
 * scans the active tab's box for rows holding a Slider, TMP_Dropdown or Toggle and highlights the
 * first one. Each frame, Update runs sub-tab switching, vertical focus moves, right-stick page
 * scrolling, left/right value edits, south-button confirm and east-button cancel, in that order.
 * All handlers share _currentItems and _focusedIndex. Repeats are throttled by cooldowns measured
 * in unscaled time, and highlights are DOTween fades on a lazily created background child of each
 * row.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 设置面板·手柄导航
///
/// <list type="bullet">
///   <item>上下摇杆/D-pad：在当前 Tab 的行之间切换高亮</item>
///   <item>左摇杆/D-pad、LB/RB：左右调整当前焦点值（Slider/Dropdown/Toggle）</item>
///   <item>南键（A/X）：Toggle 切换 / Dropdown +1</item>
///   <item>东键（B/○）：关闭设置面板</item>
///   <item>Tab 切换后自动扫描对应 ContentBox 并高亮第一行</item>
///   <item>手柄 Tab 参数页：右摇杆上下滚动参数列表</item>
/// </list>
///
/// 挂载方式：<b>直接挂在 UISetting 主面板 GameObject 上</b>，
/// 自动绑定 UISetting，运行时按当前 Tab 动态扫描对应 ContentBox。
///
/// 依赖：<see cref="UseDirectionalNav"/>（RequireComponent）
/// </summary>
[RequireComponent(typeof(UseDirectionalNav))]
public sealed class UISettingGamepadNav : MonoBehaviour
{
    // ─── Inspector ─────────────────────────────────────────────────────

    [Header("设置 UI")]
    [SerializeField] private UISetting uiSetting;

    /// <summary>
    /// Tab indexes 0 to 4 map to these boxes through GetBoxForTab; any other index yields no box
    /// and an empty item list.
    /// </summary>
    [Header("各 Tab 内容盒子（拖入即可，自动扫描直接子节点）")]
    [Tooltip("Tab 0：通用")]
    [SerializeField] private GameObject genericBox;

    [Tooltip("Tab 1：画面")]
    [SerializeField] private GameObject videoBox;

    [Tooltip("Tab 2：音频")]
    [SerializeField] private GameObject audioBox;

    [Tooltip("Tab 3：辅助功能")]
    [SerializeField] private GameObject otherBox;

    [Tooltip("Tab 4：手柄")]
    [SerializeField] private GameObject controllerBox;

    /// <summary>
    /// Only the RGB channels are used: the background starts at alpha 0 and fades to 0.28, so the
    /// alpha set here is ignored.
    /// </summary>
    [Header("高亮效果")]
    [SerializeField] private Color highlightColor = new Color(1f, 0.85f, 0.2f, 1f);

    /// <summary>
    /// A positive value is an absolute target scale, so 1.05 enlarges the row by 5%. ClearHighlight
    /// always returns the row to scale 1.
    /// </summary>
    [Tooltip("选中行缩放比例；0 = 不缩放")]
    [SerializeField] private float highlightScale = 0f;

    // ─── 手柄 Tab 参数页滚动速度 ──────────────────────────────
    [Tooltip("手柄 Tab 参数页滚动速度（normalized / 秒）")]
    [SerializeField] private float controllerPageScrollSpeed = 1.2f;

    /// <summary>
    /// Left/right reads compare this against the stick's full magnitude, while ReadVerticalNavStep
    /// compares it against the y component alone.
    /// </summary>
    [Tooltip("左摇杆导航死区（超过此值才触发上下/左右）")]
    [SerializeField] private float stickDeadzone = 0.5f;

    // ─── 内部状态 ──────────────────────────────────────────────────────

    private UISettingItem[] _currentItems = Array.Empty<UISettingItem>();
    /// <summary>
    /// Index into _currentItems. It is reset to 0 after every rescan.
    /// </summary>
    private int             _focusedIndex = 0;
    /// <summary>
    /// The cooldown fields hold Time.unscaledTime deadlines, not durations, so input keeps
    /// responding while timeScale is 0.
    /// </summary>
    private float           _vNavCooldown = 0f;
    private float           _editCooldown = 0f;
    /// <summary>
    /// Set only while tab 4 is active. A non-null value enables right-stick paging and
    /// scroll-into-view.
    /// </summary>
    private ScrollRect       _controllerSettingsScroll;
    private UISettingControllerBox _controllerBoxComponent;
    private float           _subTabNavCooldown = 0f;
    /// <summary>
    /// The last quantised left-stick direction, used to fire once per change of direction. It is
    /// cleared when the stick falls inside the deadzone or a D-pad/nav press wins.
    /// </summary>
    private Vector2Int       _lastStickDir = Vector2Int.zero;

    /// <summary>
    /// ApplyHighlight looks up this child name so it reuses a row's existing background instead of
    /// adding another one.
    /// </summary>
    private const string HighlightBgName = "__SettingNavHL__";

    // ─── Unity ─────────────────────────────────────────────────────────

    private void Awake()
    {
        // Falls back to a UISetting on the same GameObject, and to that setting's controller box
        // when none was assigned.
        if (uiSetting == null) uiSetting = GetComponent<UISetting>();
        if (controllerBox == null && uiSetting != null) controllerBox = uiSetting.ControllerContentBox;
        BindControllerBoxComponent();
    }

    /// <summary>
    /// Caches the controller box component so sub-tab events can be subscribed in OnEnable.
    /// </summary>
    private void BindControllerBoxComponent()
    {
        if (controllerBox == null)
            return;
        _controllerBoxComponent = controllerBox.GetComponent<UISettingControllerBox>();
    }

    /// <summary>手柄子标签（预览/参数）切换后重新扫描参数列表。</summary>
    private void OnControllerSubTabChanged(int _)
    {
        // Highlights are cleared before RefreshItems replaces the array, because ClearHighlight
        // only reaches rows still in the old array.
        ClearAllHighlights();
        RefreshItems();
        _focusedIndex = 0;
        if (InputModeState.IsGamepad && _currentItems.Length > 0)
            ApplyHighlight(0);
    }

    private void OnEnable()
    {
        // Resets focus and cooldowns so each opening of the panel starts on the first row.
        _focusedIndex   = 0;
        _vNavCooldown   = 0f;
        _editCooldown   = 0f;
        _lastStickDir   = Vector2Int.zero;

        if (uiSetting != null)
            uiSetting.OnTabChanged += OnTabChanged;

        BindControllerBoxComponent();
        if (_controllerBoxComponent != null)
            _controllerBoxComponent.OnSubTabChanged += OnControllerSubTabChanged;

        // The first row is highlighted only in gamepad mode; in mouse/keyboard mode the list is
        // scanned but nothing is highlighted.
        RefreshItems();
        if (InputModeState.IsGamepad && _currentItems.Length > 0)
            ApplyHighlight(0);
    }

    private void OnDisable()
    {
        // Unsubscribes from the same two events that OnEnable subscribed to.
        if (uiSetting != null)
            uiSetting.OnTabChanged -= OnTabChanged;
        if (_controllerBoxComponent != null)
            _controllerBoxComponent.OnSubTabChanged -= OnControllerSubTabChanged;

        // Clears the visuals first, then empties the list so handlers see no items until the next
        // enable.
        ClearAllHighlights();
        _currentItems = Array.Empty<UISettingItem>();
    }

    private void OnTabChanged(int _)
    {
        // Same sequence as a sub-tab change: clear old highlights, rescan for the new tab, focus
        // index 0.
        ClearAllHighlights();
        RefreshItems();
        _focusedIndex = 0;
        if (InputModeState.IsGamepad && _currentItems.Length > 0)
            ApplyHighlight(0);
    }

    private void Update()
    {
        if (!InputModeState.IsGamepad)
            return;

        // 若设置面板不是当前激活界面（例如被其他界面覆盖），跳过所有输入处理
        var cur = UIManager.Instance != null ? UIManager.Instance.GetCurrentUI() : null;
        // A null current UI is treated as this panel being active; any other current UI blocks all
        // input here.
        if (cur != null && cur != gameObject)
            return;

        // The sub-tab and edit handlers both call ReadNavDirPressedThisFrame, which updates
        // _lastStickDir. A stick flick taken by the first call therefore reads as zero in the
        // second call in the same frame, although the held check in HandleEdit can still act on
        // it.
        HandleControllerSubTabNav();
        HandleVerticalNav();
        HandleControllerPageScroll();
        HandleEdit();
        HandleConfirm();
        HandleCancel();
    }

    // ─── 扫描 ──────────────────────────────────────────────────────────

    private void RefreshItems()
    {
        // Tabs outside 0 to 4 give a null box, which ScanBox turns into an empty list.
        var box = GetBoxForTab(uiSetting != null ? uiSetting.CurrentTabIndex : 0);
        // Cleared on every rescan, so page scrolling and scroll-into-view work only while tab 4 is
        // active.
        _controllerSettingsScroll = null;

        if (box != null && uiSetting != null && uiSetting.CurrentTabIndex == 4)
        {
            // Binds lazily in case Awake and OnEnable found no box.
            if (_controllerBoxComponent == null)
                _controllerBoxComponent = box.GetComponent<UISettingControllerBox>();
            if (_controllerBoxComponent != null)
                _controllerSettingsScroll = _controllerBoxComponent.SettingsScroll;
            else
            {
                // Without the component, the scroll view is looked up by its hierarchy path
                // instead.
                var scrollRoot = box.transform.Find("SettingsPanel/SettingsScroll");
                if (scrollRoot != null)
                    _controllerSettingsScroll = scrollRoot.GetComponent<ScrollRect>();
            }

            _currentItems = ScanControllerBox(box);
            return;
        }

        _currentItems = ScanBox(box);
    }

    /// <summary>手柄 Tab：子标签栏 + 当前子标签下的参数控件。</summary>
    private static UISettingItem[] ScanControllerBox(GameObject box)
    {
        // Sub-tab bar rows come first, so index 0 is a sub-tab button. Parameter rows are appended
        // only while sub-tab 1 is showing. The caller has already ensured box is not null.
        var list = new List<UISettingItem>();

        var subTabBar = box.transform.Find("SubTabBar");
        if (subTabBar != null)
        {
            foreach (Transform child in subTabBar)
            {
                // Inactive rows are skipped so focus never lands on a hidden row.
                if (!child.gameObject.activeInHierarchy)
                    continue;
                var item = TryCreateItem(child);
                if (item != null)
                    list.Add(item);
            }
        }

        var controllerBox = box.GetComponent<UISettingControllerBox>();
        if (controllerBox != null &&
            controllerBox.CurrentSubTabIndex == 1)
        {
            var settingsContent = UISettingControllerBox.GetSettingsContent(box.transform);
            if (settingsContent != null)
            {
                foreach (Transform child in settingsContent)
                {
                    if (!child.gameObject.activeInHierarchy)
                        continue;
                    var item = TryCreateItem(child);
                    if (item != null)
                        list.Add(item);
                }
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// Null boxes give an empty array, which disables every handler that checks Length.
    /// </summary>
    private static UISettingItem[] ScanBox(GameObject box)
    {
        if (box == null) return Array.Empty<UISettingItem>();

        // 如果标准子节点 Content 存在，则遍历 Content 下的所有直接子节点
        var content = UISettingControllerBox.GetSettingsContent(box.transform);
        // When a Content child exists, its direct children are the rows; otherwise the box's own
        // direct children are.
        var scanRoot = content != null ? content : box.transform;

        var list = new List<UISettingItem>();
        foreach (Transform child in scanRoot)
        {
            if (!child.gameObject.activeInHierarchy) continue;

            var item = TryCreateItem(child);
            if (item != null) list.Add(item);
        }
        return list.ToArray();
    }

    /// <summary>
    /// The first match decides the row type, in the order Slider, Dropdown, Toggle. The search
    /// covers the row and its active descendants, and rows with none of these controls are dropped.
    /// sliderStep 0.05 means 5% of the slider's range per step.
    /// </summary>
    private static UISettingItem TryCreateItem(Transform row)
    {
        // Slider
        var slider = row.GetComponentInChildren<Slider>(false);
        if (slider != null)
        {
            return new UISettingItem { rowTransform = row, itemType = UISettingItemType.Slider, slider = slider, sliderStep = 0.05f };
        }

        // Dropdown
        var dropdown = row.GetComponentInChildren<TMP_Dropdown>(false);
        if (dropdown != null)
        {
            return new UISettingItem { rowTransform = row, itemType = UISettingItemType.Dropdown, dropdown = dropdown };
        }

        // Toggle
        var toggle = row.GetComponentInChildren<Toggle>(false);
        if (toggle != null)
        {
            return new UISettingItem { rowTransform = row, itemType = UISettingItemType.Toggle, toggle = toggle };
        }

        return null;
    }

    /// <summary>
    /// Tab index to content box; 4 is the controller tab that RefreshItems treats specially.
    /// </summary>
    private GameObject GetBoxForTab(int tab) => tab switch
    {
        0 => genericBox,
        1 => videoBox,
        2 => audioBox,
        3 => otherBox,
        4 => controllerBox,
        _ => null
    };

    // ─── ① 上下导航 ───────────────────────────────────────────────────

    private void HandleVerticalNav()
    {
        // A positive step means up and moves to the previous index, wrapping around. With 4 items,
        // up from 0 gives 3 and down from 3 gives 0. The read is level-triggered, so a held stick
        // repeats every 0.18 s.
        if (_currentItems.Length == 0) return;
        if (Time.unscaledTime < _vNavCooldown) return;
        int dir = ReadVerticalNavStep();
        if (dir == 0) return;

        int next = dir > 0
            ? (_focusedIndex <= 0 ? _currentItems.Length - 1 : _focusedIndex - 1)
            : (_focusedIndex + 1) % _currentItems.Length;
        _vNavCooldown = Time.unscaledTime + 0.18f;
        SetFocused(next);
    }

    /// <summary>预览子标签下左右切换「预览 / 参数」。</summary>
    private void HandleControllerSubTabNav()
    {
        // Acts only on the controller tab while the preview sub-tab (0) is showing.
        if (_controllerBoxComponent == null || uiSetting == null ||
            uiSetting.CurrentTabIndex != 4)
            return;
        if (_controllerBoxComponent.CurrentSubTabIndex != 0)
            return;
        if (Time.unscaledTime < _subTabNavCooldown)
            return;

        Vector2Int dir = ReadNavDirPressedThisFrame();
        if (dir.x == 0)
            return;

        // Right targets the parameters sub-tab (1). Left targets 0, which is already current, so
        // only moving right changes anything here.
        int target = dir.x > 0 ? 1 : 0;
        if (target == _controllerBoxComponent.CurrentSubTabIndex)
            return;

        _subTabNavCooldown = Time.unscaledTime + 0.2f;
        _controllerBoxComponent.SelectSubTab(target);
    }

    /// <summary>手柄 Tab 参数页：右摇杆上下滚动参数列表。</summary>
    private void HandleControllerPageScroll()
    {
        // Acts only on the controller tab's parameters sub-tab.
        if (_controllerSettingsScroll == null || uiSetting == null ||
            uiSetting.CurrentTabIndex != 4)
            return;
        if (_controllerBoxComponent == null ||
            _controllerBoxComponent.CurrentSubTabIndex != 1)
            return;

        var gp = GameInput.GetEffectiveGamepad();
        if (gp == null)
            return;

        Vector2 stick     = gp.rightStick.ReadValue();
        float   deadzone  = GameInput.StickDeadzone;
        // Uses the shared GameInput.StickDeadzone rather than this component's stickDeadzone
        // field.
        float   y         = Mathf.Abs(stick.y) > deadzone ? stick.y : 0f;
        if (Mathf.Abs(y) < 0.01f)
            return;

        // Pushing up raises the normalized position, and 1 is the top. At the default speed of
        // 1.2, a full deflection held for 0.5 s moves the list by 0.6, clamped to 0 to 1.
        float next = _controllerSettingsScroll.verticalNormalizedPosition
                   + y * controllerPageScrollSpeed * Time.unscaledDeltaTime;
        _controllerSettingsScroll.verticalNormalizedPosition = Mathf.Clamp01(next);
    }

    // ─── ② 左右调整 ───────────────────────────────────────────────────

    private void HandleEdit()
    {
        if (_currentItems.Length == 0) return;
        if (_focusedIndex < 0 || _focusedIndex >= _currentItems.Length) return;
        // The cooldown is set only when a value actually changed, so pressing on a row without a
        // control does not delay the next edit.
        if (Time.unscaledTime < _editCooldown) return;

        int dir = ReadNavDirPressedThisFrame().x;
        // A fresh press takes priority; otherwise a held D-pad, shoulder button or stick repeats
        // once per 0.22 s cooldown.
        if (dir == 0) dir = GetEditXHeld();
        if (dir == 0) return;

        var item = _currentItems[_focusedIndex];
        bool applied = false;

        switch (item.itemType)
        {
            case UISettingItemType.Slider:
                if (item.slider != null)
                {
                    // The step is a fraction of the range. A 0 to 1 slider moves 0.05; a
                    // whole-number 0 to 100 slider moves 5, and a whole-number 0 to 10 slider
                    // rounds 0.5 up to at least 1.
                    float step = item.sliderStep * (item.slider.maxValue - item.slider.minValue);
                    if (item.slider.wholeNumbers) step = Mathf.Max(1f, Mathf.Round(step));
                    item.slider.value = Mathf.Clamp(
                        item.slider.value + dir * step,
                        item.slider.minValue, item.slider.maxValue);
                    applied = true;
                }
                break;

            case UISettingItemType.Dropdown:
                if (item.dropdown != null)
                {
                    int count = item.dropdown.options.Count;
                    if (count > 0)
                    {
                        // Wraps in both directions. With 3 options, value 0 and dir -1 gives (0 -
                        // 1 + 3) % 3 = 2.
                        item.dropdown.value = (item.dropdown.value + dir + count) % count;
                        applied = true;
                    }
                }
                break;

            case UISettingItemType.Toggle:
                // dir > 0：开启；dir < 0：关闭
                if (item.toggle != null)
                {
                    // Left sets the toggle off and right sets it on, so holding a direction
                    // repeats without flickering.
                    item.toggle.isOn = dir > 0;
                    if (item.rowTransform != null &&
                        item.rowTransform.parent != null &&
                        item.rowTransform.parent.name == "SubTabBar" &&
                        _controllerBoxComponent != null)
                    {
                        // On the sub-tab bar, the rows are identified by name: left on TabPreview
                        // selects preview, and right on TabSettings selects parameters.
                        if (item.rowTransform.name == "TabPreview" && dir < 0)
                            _controllerBoxComponent.SelectSubTab(0);
                        else if (item.rowTransform.name == "TabSettings" && dir > 0)
                            _controllerBoxComponent.SelectSubTab(1);
                    }
                    applied = true;
                }
                break;
        }

        if (applied)
            _editCooldown = Time.unscaledTime + 0.22f;
    }

    // ─── 左右方向：优先按下边沿，摇杆按方向变化触发 ───

    private Vector2Int ReadNavDirPressedThisFrame()
    {
        // A D-pad/navigation press wins. Otherwise the stick is snapped to its dominant axis, with
        // ties going horizontal, and a direction is reported only when it differs from the last
        // one, so holding the stick fires once.
        var dirPressed = GameInput.NavigateDirPressedThisFrame();
        if (dirPressed != Vector2Int.zero)
        {
            _lastStickDir = Vector2Int.zero;
            return dirPressed;
        }

        var gp = GameInput.GetEffectiveGamepad();
        if (gp == null)
            return Vector2Int.zero;

        var stick = GameInput.GetLeftStickValue(gp);
        if (stick.magnitude < stickDeadzone)
        {
            _lastStickDir = Vector2Int.zero;
            return Vector2Int.zero;
        }

        Vector2Int currentDir;
        if (Mathf.Abs(stick.x) >= Mathf.Abs(stick.y))
            currentDir = stick.x >= 0f ? Vector2Int.right : Vector2Int.left;
        else
            currentDir = stick.y >= 0f ? Vector2Int.up : Vector2Int.down;

        if (currentDir == _lastStickDir)
            return Vector2Int.zero;

        _lastStickDir = currentDir;
        return currentDir;
    }

    private int ReadVerticalNavStep()
    {
        // Level-triggered, unlike ReadNavDirPressedThisFrame: it returns a step on every call
        // while held, and HandleVerticalNav throttles it.
        var dirPressed = GameInput.NavigateDirPressedThisFrame();
        if (dirPressed.y > 0) return 1;
        if (dirPressed.y < 0) return -1;

        var gp = GameInput.GetEffectiveGamepad();
        if (gp == null) return 0;

        var stick = GameInput.GetLeftStickValue(gp);
        if (stick.y > stickDeadzone) return 1;
        if (stick.y < -stickDeadzone) return -1;
        return 0;
    }

    private int GetEditXHeld()
    {
        var gp = GameInput.GetEffectiveGamepad();
        if (gp == null) return 0;

        // The shoulder buttons act like D-pad left/right. Pressing both sides cancels out and
        // falls through to the stick.
        bool left  = gp.dpad.left.isPressed  || gp.leftShoulder.isPressed;
        bool right = gp.dpad.right.isPressed || gp.rightShoulder.isPressed;
        if (left  && !right) return -1;
        if (right && !left)  return  1;

        var stick = GameInput.GetLeftStickValue(gp);
        // The stick counts only outside the deadzone and when its horizontal axis dominates, so a
        // mostly vertical push cannot edit values.
        if (stick.magnitude >= stickDeadzone && Mathf.Abs(stick.x) >= Mathf.Abs(stick.y))
            return stick.x >= 0f ? 1 : -1;

        return 0;
    }

    // ─── ③ 确认 ───────────────────────────────────────────────────────

    private void HandleConfirm()
    {
        // South toggles a Toggle or advances a Dropdown by one, wrapping. Sliders ignore it. If
        // the guard refuses the press, nothing changes.
        if (!GameInput.ButtonSouthPressedThisFrame()) return;
        if (_currentItems.Length == 0) return;
        if (_focusedIndex < 0 || _focusedIndex >= _currentItems.Length) return;

        var item = _currentItems[_focusedIndex];

        switch (item.itemType)
        {
            case UISettingItemType.Toggle:
                if (item.toggle != null)
                {
                    // 消费南键，避免同一次按下被其他 UI 重复处理
                    if (!UINavInputGuard.TryConsumeSouth())
                        return;
                    // The toggle is flipped rather than set to a side, unlike the left/right edit.
                    bool willBeOn = !item.toggle.isOn;
                    item.toggle.isOn = willBeOn;
                    if (item.rowTransform != null &&
                        item.rowTransform.parent != null &&
                        item.rowTransform.parent.name == "SubTabBar" &&
                        willBeOn && _controllerBoxComponent != null)
                    {
                        // Sub-tab switching happens only when the press turns a tab toggle on,
                        // never when it turns one off.
                        if (item.rowTransform.name == "TabPreview")
                            _controllerBoxComponent.SelectSubTab(0);
                        else if (item.rowTransform.name == "TabSettings")
                            _controllerBoxComponent.SelectSubTab(1);
                    }
                }
                break;

            case UISettingItemType.Dropdown:
                if (item.dropdown != null)
                {
                    int count = item.dropdown.options.Count;
                    if (count > 0)
                    {
                        // 仅在实际循环选项时消费南键
                        if (!UINavInputGuard.TryConsumeSouth())
                            return;
                        // With 3 options, value 2 wraps to 0.
                        item.dropdown.value = (item.dropdown.value + 1) % count;
                    }
                }
                break;
        }
    }

    // ─── ④ 取消（东键 → 关闭设置面板）────────────────────────────────

    private void HandleCancel()
    {
        if (!GameInput.ButtonEastPressedThisFrame()) return;
        // The east press closes the panel only if the guard lets this component consume it.
        if (!UINavInputGuard.TryConsumeEast()) return;
        if (uiSetting != null) uiSetting.Close();
    }

    // ─── 高亮 ──────────────────────────────────────────────────────────

    private void SetFocused(int index)
    {
        // The old row is cleared before the index changes, because ClearHighlight reads the row
        // through the current index.
        if (_focusedIndex >= 0 && _focusedIndex < _currentItems.Length)
            ClearHighlight(_currentItems[_focusedIndex]);

        _focusedIndex = index;

        if (_focusedIndex >= 0 && _focusedIndex < _currentItems.Length)
            ApplyHighlight(_focusedIndex);

        ScrollFocusedRowIntoView();
    }

    // ─── 手柄 Tab：将选中行滚动到可视区域（子标签栏不滚动） ───
    private void ScrollFocusedRowIntoView()
    {
        // Has an effect only on the controller tab, where RefreshItems set the scroll view.
        // Sub-tab bar rows sit outside the scroll view and are skipped.
        if (_controllerSettingsScroll == null)
            return;
        if (_focusedIndex < 0 || _focusedIndex >= _currentItems.Length)
            return;

        var item = _currentItems[_focusedIndex];
        if (item.rowTransform != null && item.rowTransform.parent != null &&
            item.rowTransform.parent.name == "SubTabBar")
        {
            return;
        }

        var row = item.rowTransform as RectTransform;
        if (row == null)
            return;

        // Forces a layout pass so the content and row rects reflect recent changes before they are
        // measured.
        Canvas.ForceUpdateCanvases();
        RectTransform content = _controllerSettingsScroll.content;
        RectTransform viewport = _controllerSettingsScroll.viewport;
        if (content == null || viewport == null)
            return;

        float contentHeight = content.rect.height;
        float viewHeight    = viewport.rect.height;
        // No scrolling when the content fits within the viewport, with 0.5 units of tolerance.
        if (contentHeight <= viewHeight + 0.5f)
            return;

        float overflow = contentHeight - viewHeight;
        // Treats -anchoredPosition.y as the distance of the row's centre below the top of the
        // content.
        float rowCenter = -row.anchoredPosition.y;
        float rowTop    = rowCenter - row.rect.height * 0.5f;
        float rowBottom = rowCenter + row.rect.height * 0.5f;

        // A normalized position of 1 gives viewTop 0, and 0 gives viewTop equal to overflow.
        float viewTop    = (1f - _controllerSettingsScroll.verticalNormalizedPosition) * overflow;
        float viewBottom = viewTop + viewHeight;

        // Scrolls just far enough to show the row. With content 1000, view 400 (overflow 600), a
        // row spanning 700 to 760 and position 1, the row's bottom is below 400, so the position
        // becomes 1 - (760 - 400) / 600 = 0.4, which shows 360 to 760.
        if (rowTop < viewTop)
            _controllerSettingsScroll.verticalNormalizedPosition = 1f - (rowTop / overflow);
        else if (rowBottom > viewBottom)
            _controllerSettingsScroll.verticalNormalizedPosition =
                1f - ((rowBottom - viewHeight) / overflow);
    }

    /// <summary>
    /// The background is created once per row as its first sibling, so it draws behind the row's
    /// controls. It stretches 4 units past the row horizontally and 2 vertically, is ignored by
    /// layout and by raycasts, starts transparent, and fades to 0.28 over 0.12 s of unscaled time.
    /// </summary>
    private void ApplyHighlight(int index)
    {
        if (index < 0 || index >= _currentItems.Length) return;
        var item = _currentItems[index];
        if (item == null || item.rowTransform == null) return;

        var row = item.rowTransform;

        // 背景图层（懒加载）
        var bgTr = row.Find(HighlightBgName);
        Image bg;
        if (bgTr != null)
        {
            bg = bgTr.GetComponent<Image>();
            bg.gameObject.SetActive(true);
        }
        else
        {
            var go = new GameObject(HighlightBgName,
                typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            go.transform.SetParent(row, false);
            go.transform.SetAsFirstSibling();

            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin        = Vector2.zero;
            rt.anchorMax        = Vector2.one;
            rt.offsetMin        = new Vector2(-4, -2);
            rt.offsetMax        = new Vector2(4, 2);
            // 背景不影响布局（否则父 Layout 可能改排版）
            var le = go.AddComponent<LayoutElement>();
            le.ignoreLayout     = true;

            bg = go.GetComponent<Image>();
            bg.raycastTarget    = false;
            bg.color = new Color(highlightColor.r, highlightColor.g, highlightColor.b, 0f);
        }

        // Killing tweens first stops a pending fade-out whose completion would deactivate the
        // background just after it is shown.
        bg.DOKill();
        bg.DOFade(0.28f, 0.12f).SetUpdate(true);

        if (highlightScale > 0f)
        {
            row.DOKill();
            row.DOScale(Vector3.one * highlightScale, 0.1f)
               .SetUpdate(true)
               .SetEase(Ease.OutBack);
        }
    }

    /// <summary>
    /// Fades the background out over 0.08 s, then deactivates it, and returns the row to scale 1
    /// whether or not scaling was enabled.
    /// </summary>
    private static void ClearHighlight(UISettingItem item)
    {
        if (item == null || item.rowTransform == null) return;

        var row = item.rowTransform;

        var bgTr = row.Find(HighlightBgName);
        if (bgTr != null)
        {
            var bg = bgTr.GetComponent<Image>();
            if (bg != null)
            {
                bg.DOKill();
                bg.DOFade(0f, 0.08f)
                  .SetUpdate(true)
                  .OnComplete(() => { 
                      // Checked again because the image may have been destroyed before the fade
                      // completes.
                      if (bg != null) bg.gameObject.SetActive(false);
                  });
            }
        }

        row.DOKill();
        row.DOScale(Vector3.one, 0.08f).SetUpdate(true);
    }

    /// <summary>
    /// Clears every row in the current list, whether or not it is focused.
    /// </summary>
    private void ClearAllHighlights()
    {
        foreach (var item in _currentItems) ClearHighlight(item);
    }
}
