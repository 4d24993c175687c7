/*
 * Shows a hint bar only while the input mode is gamepad, and can map one gamepad input to a click
 * on a UI button, with optional idle and press animations. Awake caches the bar's CanvasGroup,
 * LayoutElement and resting position. OnEnable subscribes to input-mode changes and forces a
 * Refresh, which sets visibility and starts or stops the tweens. Update polls the bound input each
 * frame while the bar is visible and reacts only when the pressed state changes: a press clicks
 * the button and shrinks the bar, a release bounces it back and then resumes the idle loop.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// 手柄按键提示栏：控制器激活时显示，键鼠下隐藏；可选绑定整栏上唯一一个按钮。
/// 绑定按钮时：播放待机缩放 + 按键时的按压动效，并触发 boundActionButton。
/// </summary>
public class PropStatsGamepadHints : MonoBehaviour
{
    /// <summary>与 GameInput 手柄语义对齐。</summary>
    public enum GamepadHintButton
    {
        [Tooltip("不监听按键，仅播放待机呼吸")]
        None,
        A,
        B,
        X,
        Y,
        LT,
        RT,
        LB,
        RB,
        DPadLeft,
        DPadRight,
        DPadUp,
        DPadDown,
        LeftStick,
        RightStick
    }

    /// <summary>
    /// If left empty, Awake returns early and Refresh never runs, so _visible stays false and
    /// Update does nothing.
    /// </summary>
    [Tooltip("需随输入模式显隐的容器（GamepadHints 栏、手柄图标等）")]
    [SerializeField] private GameObject hintsBar;

    [Header("动效")]
    [Tooltip("取消勾选则关闭待机呼吸与按压动效，仅保留输入模式显隐")]
    [SerializeField] private bool enableAnimation = true;

    [Header("待机呼吸")]
    [SerializeField] private bool enableIdleAnimation = true;
    [SerializeField] private float idleMinScale = 0.92f;
    [SerializeField] private float idleHalfCycle = 0.5f;
    [Tooltip("上下浮动幅度（anchoredPosition Y，像素）")]
    [SerializeField] private float idleFloatAmplitude = 2f;

    [Header("按压动效")]
    [SerializeField] private float pressedScale = 0.85f;
    [SerializeField] private float pressDuration = 0.07f;
    [SerializeField] private float releaseDuration = 0.12f;

    [Header("按键绑定")]
    [Tooltip("监听的手柄输入；None 时仅播放待机呼吸，不响应按压")]
    [SerializeField] private GamepadHintButton boundButton = GamepadHintButton.None;
    [Tooltip("按下 boundButton 时调用的 UI 按钮（需可交互）；留空则仅播放动效")]
    [SerializeField] private Button boundActionButton;
    [Tooltip("挂在 UI_Compoment 等非栈顶 UI 子层级的卫星面板时勾选；跳过 BlocksHudShortcutsFor 的 IsChildOf 检查。乡村 HUD 快捷键勿勾。")]
    [SerializeField] private bool allowWhenNotUnderStackTop;

    private CanvasGroup _canvasGroup;
    private LayoutElement _layoutElement;
    private RectTransform _hintsRt;
    /// <summary>
    /// Captured once in Awake. Every idle restart and KillTweens snaps the bar back here, and the
    /// float tween aims at this Y plus idleFloatAmplitude.
    /// </summary>
    private Vector2 _idleAnchoredPos;
    private bool _visible;
    /// <summary>
    /// Holds the last polled state so that only changes trigger work. Holding A for ten frames
    /// clicks once on the first frame, and the next nine frames return early.
    /// </summary>
    private bool _wasPressed;
    private Tween _pressTween;
    private Tween _idleScaleTween;
    private Tween _idleFloatTween;

    private void Awake()
    {
        if (hintsBar == null)
            return;

        // The bar stays active. Refresh hides it through alpha and ignoreLayout instead of
        // deactivating it.
        hintsBar.SetActive(true);

        _canvasGroup = hintsBar.GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
            _canvasGroup = hintsBar.AddComponent<CanvasGroup>();

        _layoutElement = hintsBar.GetComponent<LayoutElement>();
        if (_layoutElement == null)
            _layoutElement = hintsBar.AddComponent<LayoutElement>();

        _hintsRt = hintsBar.GetComponent<RectTransform>();
        if (_hintsRt != null)
            _idleAnchoredPos = _hintsRt.anchoredPosition;
    }

    private void OnEnable()
    {
        InputModeState.OnChanged += OnInputModeChanged;
        // force applies the current mode even when _visible already matches it, so a keyboard
        // start still sets alpha to 0 and removes the bar from layout.
        Refresh(force: true);
    }

    private void OnDisable()
    {
        InputModeState.OnChanged -= OnInputModeChanged;
        KillTweens();
    }

    private void Update()
    {
        if (!_visible || boundButton == GamepadHintButton.None)
            return;

        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.disableKeydown)
            return;

        Gamepad pad = GameInput.GetEffectiveGamepad();
        if (pad == null)
            return;

        bool pressed = IsBoundInputPressed(pad);
        // If disableKeydown is set or no pad is found, Update returns before this point, so
        // _wasPressed is not updated on those frames.
        if (pressed == _wasPressed)
            return;

        if (pressed)
            TryInvokeBoundButton();

        _wasPressed = pressed;

        if (enableAnimation)
            AnimatePress(pressed);
    }

    private void TryInvokeBoundButton()
    {
        if (boundActionButton == null)
            return;
        if (!boundActionButton.gameObject.activeInHierarchy || !boundActionButton.interactable)
            return;
        if (!allowWhenNotUnderStackTop
            && UISingleton<UIManager>.Instance != null
            && UISingleton<UIManager>.Instance.BlocksHudShortcutsFor(transform))
            return;
        // The guard is checked last, so a click blocked by any earlier check does not use it up.
        if (!TryConsumeBoundInputGuard())
            return;

        boundActionButton.onClick.Invoke();
    }

    /// <summary>与 UINavInput 同类防抖；None（主界面栏等）不写 guard，避免与针/背包/商店抢键。</summary>
    private bool TryConsumeBoundInputGuard()
    {
        // Face buttons map to their compass guards (A to south, B to east, X to west, Y to north).
        // Every other input skips the guard and always proceeds.
        switch (boundButton)
        {
            case GamepadHintButton.A:
                return UINavInputGuard.TryConsumeSouth();
            case GamepadHintButton.B:
                return UINavInputGuard.TryConsumeEast();
            case GamepadHintButton.X:
                return UINavInputGuard.TryConsumeWest();
            case GamepadHintButton.Y:
                return UINavInputGuard.TryConsumeNorth();
            default:
                return true;
        }
    }

    private void OnInputModeChanged(InputMode _)
    {
        Refresh();
    }

    private void Refresh(bool force = false)
    {
        if (hintsBar == null || _canvasGroup == null || _layoutElement == null)
            return;

        bool show = InputModeState.IsGamepad;
        // Without force, nothing is redone while the visibility stays the same.
        if (!force && _visible == show)
            return;

        _visible = show;

        _canvasGroup.alpha = show ? 1f : 0f;
        _canvasGroup.interactable = show;
        // Always false, so the bar never catches pointer raycasts, even while it is shown.
        _canvasGroup.blocksRaycasts = false;
        _layoutElement.ignoreLayout = !show;

        // Changing ignoreLayout affects how the parent lays out its children, so the parent is
        // marked for a layout rebuild.
        RectTransform panelRt = hintsBar.transform.parent as RectTransform;
        if (panelRt != null)
            LayoutRebuilder.MarkLayoutForRebuild(panelRt);

        if (show && enableAnimation)
            StartIdleAnim();
        else
            KillTweens();
    }

    private bool IsBoundInputPressed(Gamepad pad)
    {
        // Compares squared values to avoid a square root. With a deadzone of 0.2 the limit is
        // 0.04, and a stick at (0.15, 0.15) gives 0.045, so it counts as pressed. Triggers use a
        // fixed 0.25 threshold instead.
        float deadzone = GameInput.StickDeadzone * GameInput.StickDeadzone;
        switch (boundButton)
        {
            case GamepadHintButton.A: return pad.buttonSouth.isPressed;
            case GamepadHintButton.B: return pad.buttonEast.isPressed;
            case GamepadHintButton.X: return pad.buttonWest.isPressed;
            case GamepadHintButton.Y: return pad.buttonNorth.isPressed;
            case GamepadHintButton.LT: return pad.leftTrigger.ReadValue() > 0.25f;
            case GamepadHintButton.RT: return pad.rightTrigger.ReadValue() > 0.25f;
            case GamepadHintButton.LB: return pad.leftShoulder.isPressed;
            case GamepadHintButton.RB: return pad.rightShoulder.isPressed;
            case GamepadHintButton.DPadLeft: return pad.dpad.left.isPressed;
            case GamepadHintButton.DPadRight: return pad.dpad.right.isPressed;
            case GamepadHintButton.DPadUp: return pad.dpad.up.isPressed;
            case GamepadHintButton.DPadDown: return pad.dpad.down.isPressed;
            case GamepadHintButton.LeftStick: return pad.leftStick.ReadValue().sqrMagnitude > deadzone;
            case GamepadHintButton.RightStick: return pad.rightStick.ReadValue().sqrMagnitude > deadzone;
            default: return false;
        }
    }

    private void StartIdleAnim()
    {
        if (!enableAnimation || _hintsRt == null || !enableIdleAnimation)
            return;

        // Kills the old idle loops first so repeated starts never stack two tweens on the same
        // scale or Y.
        KillIdleTweens();

        _hintsRt.localScale = Vector3.one;
        _hintsRt.anchoredPosition = _idleAnchoredPos;

        // Runs an endless yoyo between scale 1 and idleMinScale. The unscaled update keeps it
        // moving when timeScale is 0. The float takes 1.2 times the half cycle (0.5 gives 0.6 s),
        // so the pulse and the bob drift out of step.
        _idleScaleTween = _hintsRt.DOScale(idleMinScale, idleHalfCycle)
            .SetEase(Ease.InOutSine)
            .SetLoops(-1, LoopType.Yoyo)
            .SetUpdate(true);

        if (idleFloatAmplitude > 0f)
        {
            _idleFloatTween = _hintsRt.DOAnchorPosY(
                _idleAnchoredPos.y + idleFloatAmplitude,
                idleHalfCycle * 1.2f)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo)
                .SetUpdate(true);
        }
    }

    private void AnimatePress(bool pressed)
    {
        if (!enableAnimation || _hintsRt == null)
            return;

        if (pressed)
        {
            // The idle tweens are paused rather than killed, so a release can continue them where
            // they stopped.
            PauseIdleAnim();
            // Killing the previous press tween stops two scale tweens from driving localScale at
            // once.
            _pressTween?.Kill();
            _pressTween = _hintsRt.DOScale(pressedScale, pressDuration)
                .SetEase(Ease.OutQuad)
                .SetUpdate(true);
        }
        else
        {
            _pressTween?.Kill();
            // OutBack overshoots slightly past 1 before settling. The idle loop resumes only when
            // this tween completes, and a new press kills it first, so the loop stays paused.
            _pressTween = _hintsRt.DOScale(1f, releaseDuration)
                .SetEase(Ease.OutBack)
                .SetUpdate(true)
                .OnComplete(ResumeIdleAnim);
        }
    }

    private void PauseIdleAnim()
    {
        _idleScaleTween?.Pause();
        _idleFloatTween?.Pause();
    }

    private void ResumeIdleAnim()
    {
        if (!enableAnimation || !enableIdleAnimation)
            return;

        // If the idle tween was killed or never created, the loop is started fresh instead of
        // resumed.
        if (_idleScaleTween == null || !_idleScaleTween.IsActive())
        {
            StartIdleAnim();
            return;
        }

        _idleScaleTween.Play();
        _idleFloatTween?.Play();
    }

    private void KillIdleTweens()
    {
        _idleScaleTween?.Kill();
        _idleFloatTween?.Kill();
        // Clearing the references makes ResumeIdleAnim's null check start a new loop rather than
        // play a dead tween.
        _idleScaleTween = null;
        _idleFloatTween = null;
    }

    private void KillTweens()
    {
        _pressTween?.Kill();
        _pressTween = null;
        KillIdleTweens();

        if (_hintsRt != null)
        {
            _hintsRt.localScale = Vector3.one;
            _hintsRt.anchoredPosition = _idleAnchoredPos;
        }
        // Clearing this means a button still held when the bar reappears counts as a new press on
        // the next Update.
        _wasPressed = false;
    }
}
