/*
 * Provides gamepad and keyboard menu navigation over a list of Buttons, either gathered from
 * active children or set by hand, and sorted by screen position when collected. Steps wrap around
 * the list and mark the chosen button with an Outline, an optional scale and the EventSystem
 * selection. Update requires this object to be the current UIManager UI (or, with
 * requireTopOfStack off, no UI to be current) and gamepad mode. When focus leaves, the selected
 * index is saved and later restored. Setup is deferred to the first such frame after enabling.
 * South or Return clicks the selection; east fires onCancel and may close the top UI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// 自动检测子节点中所有可见 Button，按布局方向排序，
/// 通过 EventSystem.SetSelectedGameObject 统一高亮一个选项。
///
/// 输入来源：左摇杆、方向导航输入（GameInput）。
///
/// A/回车=确认  B=取消并关闭（可在 Inspector 关）
/// </summary>
[RequireComponent(typeof(UseDirectionalNav))]
public sealed class VerticalMenuGamepadNav : MonoBehaviour
{
    /// <summary>
    /// When autoCollectButtons is on, this list is replaced wholesale on every collection.
    /// </summary>
    [Tooltip("手动指定按钮列表（autoCollectButtons=false 时生效）")]
    [SerializeField] private List<Button> buttons = new List<Button>();

    [Tooltip("开启后自动从子节点收集可见 Button，并按布局方向排序")]
    [SerializeField] private bool autoCollectButtons = true;

    [Tooltip("勾选：仅当本 UI 是 UIManager 栈顶时才响应导航（栈内菜单用）。"
        + "取消勾选：常驻/不走 UI 栈的界面（如标题界面）也能响应")]
    [SerializeField] private bool requireTopOfStack = true;

    [Tooltip("UI 显示时自动高亮第一个可用按钮")]
    [SerializeField] private bool selectFirstOnEnable = true;

    [Tooltip("Auto：自动检测排列方向；也可手动指定 Vertical / Horizontal / Grid")]
    [SerializeField] private NavLayout navLayout = NavLayout.Auto;

    [Tooltip("左摇杆纵向死区（超过此值才触发导航）")]
    [SerializeField] private float stickDeadzone = 0.5f;

    [Tooltip("选中时放大比例；0 = 不放大")]
    [SerializeField] private float selectedScale = 0f;

    [Tooltip("B 键（东键）是否自动关闭顶层 UI")]
    [SerializeField] private bool bButtonClosesUI = true;

    [Header("选中效果")]
    [SerializeField] private Color borderColor = new Color(1f, 0.85f, 0.2f, 1f);
    /// <summary>
    /// Used as the Outline effectDistance (w, -w); a value of 0 skips adding the outline.
    /// </summary>
    [SerializeField] private float borderWidth = 3f;
    [Tooltip("是否控制按钮缩放；取消勾选可让外部 DOTween 动画不被覆盖")]
    [SerializeField] private bool controlScale = true;

    [Header("事件")]
    [Tooltip("B 键取消时触发（早于 CloseTopUI）")]
    public UnityEvent onCancel;

    /// <summary>
    /// Runs the same rebuild as the deferred setup in Update, but immediately and without checking
    /// focus or input mode.
    /// </summary>
    public void RefreshButtons()
    {
        if (autoCollectButtons) CollectButtonsFromChildren();
        ApplyLayout();
        _selectedIndex = -1;
        ClearAllSelections();
        // SelectNextValid(1) starts its scan at index 0.
        if (selectFirstOnEnable) SelectNextValid(1);
    }

    // ═══════════════ 内部状态 ═══════════════

    private int _selectedIndex = -1;
    /// <summary>
    /// Holds the index saved when this menu stops being the current UI, which RestoreSelection uses
    /// later.
    /// </summary>
    private int _lastSelectedIndex = -1;
    /// <summary>
    /// Set on enable, so the next qualifying frame collects, lays out and selects from scratch.
    /// </summary>
    private bool _pendingInit;
    /// <summary>
    /// Set when focus returns with no setup pending, so that frame rebuilds and restores the saved
    /// index instead of picking the first button.
    /// </summary>
    private bool _pendingRestore;
    /// <summary>
    /// Tracks focus from frame to frame, so the gain and loss transitions each fire once.
    /// </summary>
    private bool _wasActive;

    /// <summary>
    /// These are unscaled-time gates: 0.2 s between navigation steps and 0.4 s between confirms.
    /// </summary>
    private float _navCooldown;
    private float _confirmCooldown;

    // 运行时确定的实际布局方向
    private NavLayout _resolvedLayout;
    /// <summary>
    /// Holds the number of buttons per row, used as the up/down step in Grid layout; it is 1
    /// otherwise.
    /// </summary>
    private int _gridColumns = 1;

    // ═══════════════ 生命周期 ═══════════════

    private void OnEnable()
    {
        _pendingInit = true;
        _pendingRestore = false;
        _navCooldown = 0f;
        _confirmCooldown = 0f;
        // The subscription is removed in OnDisable, so a disabled menu does not react to mode
        // changes.
        InputModeState.OnChanged += OnInputModeChanged;
    }

    private void OnDisable()
    {
        InputModeState.OnChanged -= OnInputModeChanged;
        // Clears highlights and then the EventSystem selection, but the latter only if it belongs
        // to one of this menu's buttons, so another menu's selection is left alone.
        ClearAllSelections();
        ClearEventSelectionIfOwned();
    }

    private void OnInputModeChanged(InputMode mode)
    {
        // Leaving gamepad mode drops the highlight at once instead of waiting for the next Update.
        if (mode != InputMode.Gamepad)
        {
            ClearAllSelections();
            ClearEventSelectionIfOwned();
        }
    }

    private void Update()
    {
        // Without a UIManager the focus check is skipped entirely, and the menu counts as active.
        if (UISingleton<UIManager>.Instance != null)
        {
            var currentUI = UISingleton<UIManager>.Instance.GetCurrentUI();
            // With requireTopOfStack off, the menu also counts as active when no UI is current.
            var isActive = currentUI == gameObject || (!requireTopOfStack && currentUI == null);

            if (!isActive)
            {
                if (_wasActive)
                {
                    // Saves where the selection was, so returning focus can put it back.
                    _lastSelectedIndex = _selectedIndex;
                    _wasActive = false;
                }
                ClearAllSelections();
                ClearEventSelectionIfOwned();
                return;
            }

            if (!_wasActive)
            {
                _wasActive = true;
                // Right after enabling, the pending setup takes precedence over restoring.
                if (!_pendingInit) _pendingRestore = true;
            }
        }

        if (!InputModeState.IsGamepad)
        {
            ClearAllSelections();
            ClearEventSelectionIfOwned();
            return;
        }

        // Each setup branch uses up its frame, so navigation and confirm input start on the
        // following frame.
        if (_pendingInit)
        {
            _pendingInit = false;
            _pendingRestore = false;
            if (autoCollectButtons) CollectButtonsFromChildren();
            ApplyLayout();
            ClearAllSelections();
            _selectedIndex = -1;
            if (selectFirstOnEnable) SelectNextValid(1);
            return;
        }

        if (_pendingRestore)
        {
            _pendingRestore = false;
            if (autoCollectButtons) CollectButtonsFromChildren();
            ApplyLayout();
            ClearAllSelections();
            _selectedIndex = -1;
            RestoreSelection();
            return;
        }

        // With an empty list, navigation, confirm and cancel are all ignored.
        if (buttons == null || buttons.Count == 0) return;

        HandleNavigation();
        HandleConfirm();
        HandleCancel();
    }

    // ═══════════════ 输入处理 ═══════════════

    private void HandleNavigation()
    {
        var dir = GameInput.NavigateDirPressedThisFrame();
        var pad = GameInput.GetEffectiveGamepad();
        var stick = pad != null ? GameInput.GetLeftStickValue(pad) : Vector2.zero;

        // step is an offset into the sorted list: ±1 for previous or next, and ±_gridColumns for a
        // row up or down in Grid. The D-pad is checked before the stick. Up maps to a negative
        // step because sorting puts higher buttons first.
        int step = 0;
        switch (_resolvedLayout)
        {
            case NavLayout.Vertical:
                if (dir.y > 0) step = -1;
                else if (dir.y < 0) step = 1;
                else if (stick.y > stickDeadzone) step = -1;
                else if (stick.y < -stickDeadzone) step = 1;
                break;

            case NavLayout.Horizontal:
                if (dir.x < 0) step = -1;
                else if (dir.x > 0) step = 1;
                else if (stick.x < -stickDeadzone) step = -1;
                else if (stick.x > stickDeadzone) step = 1;
                break;

            case NavLayout.Grid:
                if (dir.y > 0) step = -_gridColumns;
                else if (dir.y < 0) step = _gridColumns;
                else if (dir.x < 0) step = -1;
                else if (dir.x > 0) step = 1;
                else if (stick.y > stickDeadzone) step = -_gridColumns;
                else if (stick.y < -stickDeadzone) step = _gridColumns;
                else if (stick.x < -stickDeadzone) step = -1;
                else if (stick.x > stickDeadzone) step = 1;
                break;
        }

        // The same cooldown covers the D-pad and the stick, so holding the stick repeats a step
        // every 0.2 s.
        if (step == 0 || Time.unscaledTime < _navCooldown) return;
        _navCooldown = Time.unscaledTime + 0.2f;

        Step(step);
    }

    private void HandleConfirm()
    {
        bool confirm = GameInput.ButtonSouthPressedThisFrame()
                    || Input.GetKeyDown(KeyCode.Return);
        if (!confirm || Time.unscaledTime < _confirmCooldown) return;

        var btn = GetSelectedButton();
        if (btn != null && btn.interactable && btn.gameObject.activeInHierarchy)
        {
            // The guard keeps other handlers from also acting on this south press, and the
            // cooldown blocks a second click within 0.4 s.
            if (!UINavInputGuard.TryConsumeSouth()) return;
            _confirmCooldown = Time.unscaledTime + 0.4f;
            btn.onClick.Invoke();
        }
    }

    private void HandleCancel()
    {
        if (!GameInput.ButtonEastPressedThisFrame()) return;
        if (!UINavInputGuard.TryConsumeEast()) return;
        // By this point the east press is already consumed, so a blocked cancel still stops other
        // handlers from acting on it.
        if (UIUpgradeChoices.BlocksGlobalCancel) return;

        onCancel.Invoke();
        if (bButtonClosesUI && UISingleton<UIManager>.Instance != null)
            UISingleton<UIManager>.Instance.CloseTopUI();
    }

    // ═══════════════ 选中管理 ═══════════════

    private void Step(int step)
    {
        if (buttons == null || buttons.Count == 0) return;

        // With nothing selected, the first step picks the first usable button counted from the end
        // matching the step's direction.
        if (_selectedIndex < 0)
        {
            SelectNextValid(step);
            return;
        }

        var count = buttons.Count;
        var idx = _selectedIndex;
        for (int i = 0; i < count; i++)
        {
            // Wraps in both directions: with 5 buttons, index 4 plus 1 gives 0, and index 0 minus
            // 1 gives (0 - 1 + 5) % 5 = 4. If count tries find nothing usable, the selection stays
            // where it was.
            idx = (idx + step + count) % count;
            if (IsButtonUsable(buttons[idx]))
            {
                SelectIndex(idx);
                return;
            }
        }
    }

    private void SelectNextValid(int step)
    {
        if (buttons == null || buttons.Count == 0) return;
        var count = buttons.Count;
        // For step 1 the first index tried is 0; for -1 it is count - 1.
        var idx = step > 0 ? count - 1 : 0;
        for (int i = 0; i < count; i++)
        {
            idx = (idx + step + count) % count;
            if (IsButtonUsable(buttons[idx]))
            {
                SelectIndex(idx);
                return;
            }
        }
    }

    private void RestoreSelection()
    {
        if (buttons == null || buttons.Count == 0) return;
        // Falls back to the first usable button when the saved index is out of range or its button
        // is not usable.
        if (_lastSelectedIndex >= 0 && _lastSelectedIndex < buttons.Count
            && IsButtonUsable(buttons[_lastSelectedIndex]))
        {
            SelectIndex(_lastSelectedIndex);
            return;
        }
        if (selectFirstOnEnable) SelectNextValid(1);
    }

    private static bool IsButtonUsable(Button btn)
        => btn != null && btn.gameObject.activeInHierarchy && btn.interactable;

    private Button GetSelectedButton()
    {
        if (_selectedIndex < 0 || _selectedIndex >= buttons.Count) return null;
        return buttons[_selectedIndex];
    }

    // ═══════════════ 布局 ═══════════════

    private void CollectButtonsFromChildren()
    {
        // Passing false skips inactive children, so hidden buttons stay out of the list until the
        // next collection.
        buttons = new List<Button>(GetComponentsInChildren<Button>(false));
    }

    private void ApplyLayout()
    {
        if (buttons == null || buttons.Count == 0) return;
        _resolvedLayout = ResolveLayout();
        _gridColumns = DetectColumns();
        // A hand-set list keeps its inspector order, because only collected buttons are sorted.
        if (autoCollectButtons) SortButtons();
    }

    private NavLayout ResolveLayout()
    {
        if (navLayout != NavLayout.Auto) return navLayout;
        // A single button is treated as Vertical.
        if (buttons.Count <= 1) return NavLayout.Vertical;

        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;
        foreach (var btn in buttons)
        {
            if (btn == null) continue;
            var pos = btn.transform.position;
            if (pos.x < minX) minX = pos.x;
            if (pos.x > maxX) maxX = pos.x;
            if (pos.y < minY) minY = pos.y;
            if (pos.y > maxY) maxY = pos.y;
        }

        // A spread of more than 5 world units on an axis counts as a layout along that axis, and a
        // spread on both axes gives Grid.
        bool xSpread = maxX - minX > 5f;
        bool ySpread = maxY - minY > 5f;
        if (xSpread && ySpread) return NavLayout.Grid;
        if (xSpread) return NavLayout.Horizontal;
        return NavLayout.Vertical;
    }

    private int DetectColumns()
    {
        if (_resolvedLayout != NavLayout.Grid || buttons.Count == 0) return 1;
        // This runs before SortButtons, so buttons[0] is the first button in collection order.
        // Buttons within 5 units of its height count as one row, so a 3-wide grid of 6 gives 3.
        var first = buttons[0].transform.position.y;
        int cols = 0;
        foreach (var btn in buttons)
        {
            if (btn != null && Mathf.Abs(btn.transform.position.y - first) <= 5f)
                cols++;
        }
        // Never returns less than 1.
        return Mathf.Max(1, cols);
    }

    private void SortButtons()
    {
        switch (_resolvedLayout)
        {
            case NavLayout.Horizontal:
                buttons.Sort((a, b) =>
                {
                    // Null entries sort to the end.
                    if (a == null) return 1;
                    if (b == null) return -1;
                    var pa = a.transform.position;
                    return pa.x.CompareTo(b.transform.position.x);
                });
                break;

            case NavLayout.Grid:
                buttons.Sort((a, b) =>
                {
                    if (a == null) return 1;
                    if (b == null) return -1;
                    // Orders rows from top to bottom (higher y first when heights differ by more
                    // than 5), then left to right within a row.
                    var dy = b.transform.position.y - a.transform.position.y;
                    if (Mathf.Abs(dy) > 5f) return dy > 0 ? 1 : -1;
                    var pa = a.transform.position;
                    return pa.x.CompareTo(b.transform.position.x);
                });
                break;

            default: // Vertical
                buttons.Sort((a, b) =>
                {
                    if (a == null) return 1;
                    if (b == null) return -1;
                    var pa = a.transform.position;
                    return pb_y_cmp(pa, b);
                    // Sorts by descending y, so the topmost button comes first.
                    int pb_y_cmp(Vector3 aPos, Button bBtn) => bBtn.transform.position.y.CompareTo(aPos.y);
                });
                break;
        }
    }

    // ═══════════════ 视觉反馈 ═══════════════

    private void SelectIndex(int index)
    {
        if (index < 0 || index >= buttons.Count) return;

        // Clears the previous highlight before moving to the new index.
        if (_selectedIndex >= 0 && _selectedIndex < buttons.Count)
            ClearButtonSelection(buttons[_selectedIndex]);

        _selectedIndex = index;
        var btn = buttons[_selectedIndex];
        // The index is recorded even when the button is null or inactive and cannot be
        // highlighted.
        if (btn == null || !btn.gameObject.activeInHierarchy) return;

        if (controlScale && selectedScale > 0f)
            btn.transform.localScale = Vector3.one * selectedScale;

        var graphic = GetPrimaryGraphic(btn);
        if (graphic != null && borderWidth > 0f)
        {
            var outline = graphic.GetComponent<Outline>();
            // The Outline is added on the first selection and afterwards only toggled on and off.
            if (outline == null)
                outline = graphic.gameObject.AddComponent<Outline>();

            outline.effectColor = borderColor;
            // An offset of (w, -w) draws the outline to the right and below.
            outline.effectDistance = new Vector2(borderWidth, -borderWidth);
            outline.enabled = true;
        }

        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(btn.gameObject);
    }

    private void ClearAllSelections()
    {
        if (buttons == null) return;
        foreach (var btn in buttons)
            ClearButtonSelection(btn);
        _selectedIndex = -1;
    }

    private void ClearButtonSelection(Button btn)
    {
        if (btn == null) return;
        // Scale is reset to 1 even when selectedScale is 0, unless controlScale is off.
        if (controlScale)
            btn.transform.localScale = Vector3.one;
        var graphic = GetPrimaryGraphic(btn);
        if (graphic != null)
        {
            var outline = graphic.GetComponent<Outline>();
            if (outline != null) outline.enabled = false;
        }
    }

    private static Graphic GetPrimaryGraphic(Button btn)
    {
        // Prefers an enabled targetGraphic, then the first enabled Graphic on the button or its
        // children, including inactive ones. If neither exists, it returns the targetGraphic as it
        // is.
        if (btn.targetGraphic != null && btn.targetGraphic.enabled)
            return btn.targetGraphic;

        var all = btn.GetComponentsInChildren<Graphic>(true);
        foreach (var g in all)
            if (g != null && g.enabled) return g;
        return btn.targetGraphic;
    }

    // ═══════════════ 事件清理 ═══════════════

    private void ClearEventSelectionIfOwned()
    {
        var es = EventSystem.current;
        if (es == null) return;
        var sel = es.currentSelectedGameObject;
        if (sel == null) return;
        if (buttons == null || buttons.Count == 0) return;
        foreach (var btn in buttons)
        {
            if (btn == null) continue;
            // Also matches a selected object nested under a button.
            if (sel == btn.gameObject || sel.transform.IsChildOf(btn.transform))
            {
                es.SetSelectedGameObject(null);
                return;
            }
        }
    }
}
