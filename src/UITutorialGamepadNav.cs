/*
 * Adds gamepad scrolling and closing to the tutorial panel, but only in gamepad input mode and
 * while the panel is the current UI or none is current. Tab switching stays in UITutorial; this
 * component only moves one vertical ScrollRect. A stick past the deadzone scrolls continuously,
 * and otherwise D-pad presses scroll in throttled single steps. The east button closes the top UI.
 * The ScrollRect is the one set in the inspector, otherwise UITutorial's content ScrollRect,
 * otherwise the first vertically scrolling child.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 教程界面手柄支持：
/// 左右键切换页签由 UITutorial 处理（OnClickLeft/OnClcikRight），
/// 左摇杆 / 右摇杆 / DPad 上下控制竖向滚动，A 无需处理，B 关闭界面。
/// </summary>
[RequireComponent(typeof(UseDirectionalNav))]
public sealed class UITutorialGamepadNav : MonoBehaviour
{
    [Header("滚动（留空则自动寻找子节点中的竖向 ScrollRect）")]
    [SerializeField] private ScrollRect scrollRect;
    [Tooltip("摇杆连续滚动速度（normalized pos / 秒）")]
    [SerializeField] private float scrollSpeed = 1.2f;
    [Tooltip("触发摇杆滚动的死区")]
    [SerializeField] private float scrollDeadzone = 0.25f;
    [Tooltip("DPad 每次按键的单步滚动量（normalized pos）")]
    [SerializeField] private float dpadStep = 0.12f;

    /// <summary>
    /// Holds the unscaled time before which another D-pad step is ignored.
    /// </summary>
    private float _dpadScrollCooldown;
    private UITutorial _tutorial;

    private void Awake()
    {
        _tutorial = GetComponent<UITutorial>();
        ResolveScrollRect();
    }

    private void OnEnable()
    {
        _dpadScrollCooldown = 0f;
        // Resolving again on enable costs little, because the lookup returns at once when a
        // ScrollRect is already set.
        ResolveScrollRect();
        ResetScroll();
    }

    private void Update()
    {
        if (!InputModeState.IsGamepad) return;

        var activeUI = UISingleton<UIManager>.Instance != null
            ? UISingleton<UIManager>.Instance.GetCurrentUI()
            : null;
        if (activeUI != null && activeUI != gameObject) return;

        // 页签切换（左右键）在 UITutorial.Update 中已处理，此处不重复
        HandleScrolling();
        HandleCancel();
    }

    public void ResetScroll()
    {
        if (scrollRect != null) scrollRect.verticalNormalizedPosition = 1f;
    }

    private void HandleScrolling()
    {
        if (scrollRect == null) return;

        var pad = GameInput.GetEffectiveGamepad();
        float scroll = 0f;
        if (pad != null)
        {
            var stick = GameInput.GetLeftStickValue(pad);
            // The left stick takes priority, and the right stick is read only while the left stays
            // inside the deadzone.
            if (Mathf.Abs(stick.y) > scrollDeadzone) scroll = stick.y;
            else if (Mathf.Abs(pad.rightStick.ReadValue().y) > scrollDeadzone)
                scroll = pad.rightStick.ReadValue().y;
        }

        // 摇杆连续滚动
        if (Mathf.Abs(scroll) > 0.01f)
        {
            // The speed is in normalized units per second, so a full stick at 1.2 held for 0.5 s
            // moves 0.6. Using unscaled delta keeps scrolling working when the time scale is 0.
            float next = scrollRect.verticalNormalizedPosition + scroll * scrollSpeed * Time.unscaledDeltaTime;
            scrollRect.verticalNormalizedPosition = Mathf.Clamp01(next);
            // Returning here skips the D-pad path for any frame in which a stick is scrolling.
            return;
        }

        // DPad 单步滚动（带节流）
        if (Time.unscaledTime < _dpadScrollCooldown) return;
        var dir = GameInput.NavigateDirPressedThisFrame();
        if (dir.y == 0) return;
        // Allows one step per 0.18 s. From the top (1.0), a down press (dir.y = -1) with dpadStep
        // 0.12 lands at 0.88.
        _dpadScrollCooldown = Time.unscaledTime + 0.18f;
        float step = scrollRect.verticalNormalizedPosition + dir.y * dpadStep;
        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(step);
    }

    private void HandleCancel()
    {
        if (!GameInput.ButtonEastPressedThisFrame()) return;
        // The press goes through the guard, so only one handler acts on the same east press.
        if (!UINavInputGuard.TryConsumeEast()) return;
        if (UISingleton<UIManager>.Instance != null)
            UISingleton<UIManager>.Instance.CloseTopUI();
    }

    private void ResolveScrollRect()
    {
        // An inspector-assigned ScrollRect always wins over the automatic lookups below.
        if (scrollRect != null) return;

        // 优先使用 UITutorial 里已经接好的 contentScrollRect
        if (_tutorial == null) _tutorial = GetComponent<UITutorial>();
        if (_tutorial != null && _tutorial.ContentScrollRect != null)
        {
            scrollRect = _tutorial.ContentScrollRect;
            return;
        }

        // 回退：仅选取垂直可滚动的 ScrollRect
        var all = GetComponentsInChildren<ScrollRect>(true);
        foreach (var sr in all)
        {
            if (sr.vertical)
            {
                scrollRect = sr;
                return;
            }
        }
    }
}
