/*
 * Replaces the system pointer with a hammer image during forging. EnableHammerCursor shows the
 * image and hides the OS cursor, and Update moves the image to the pointer each frame. With a
 * gamepad the position comes from the UI manager's virtual cursor; otherwise it comes from the UI
 * pointer position. A hit press starts a swing: the hammer rotates from 60 to 0 degrees and back,
 * then plays rumble, spawns a hit effect and reports one hit to the forge progress. isHiting
 * blocks new swings until that last step, and DisableHammerCursor hides the image and hands
 * control back to the virtual pointer.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIHammerCursor : MonoBehaviour {
    private void Awake() {
        // Static handle is set on wake so other code can reach the cursor; the image stays hidden
        // until EnableHammerCursor.
        UIHammerCursor.Instance = this;
        this.hammerImage.enabled = false;
    }

    private void Update() {
        if (!this.isActive) {
            return;
        }
        // 使用游戏手柄时用虚拟光标驱动锻造准星：左摇杆 + B/X/Y 敲锤
        if (InputModeState.IsGamepad) {
            if (UISingleton<UIManager>.Instance != null) {
                UISingleton<UIManager>.Instance.TryMoveVirtualCursorByGamepadStick();
            }
            // Keeps the previous position if the manager is missing, so the hammer stays where it
            // was.
            _screenPos = UISingleton<UIManager>.Instance != null
                ? UISingleton<UIManager>.Instance.GetPointerScreenPosition()
                : _screenPos;
            UISingleton<UIManager>.Instance?.EnsureVirtualPointerSynced();
        }
        else {
            _screenPos = UIManager.GetUIScreenPointerPosition();
        }
        Vector2 anchoredPosition;
        // Converts the screen point into the parent's local space with the main camera, then adds
        // the offset, by default 20 right and 20 down, so the image sits beside the pointer
        // hotspot.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(base.transform.parent.GetComponent<RectTransform>(), this._screenPos, Camera.main, out anchoredPosition);
        base.transform.GetComponent<RectTransform>().anchoredPosition = anchoredPosition + this.offset;
        bool hitPressed = IsHammerHitPressedThisFrame();
        // A press during a swing is dropped, not queued.
        if (this.isHiting || !hitPressed) {
            return;
        }
        // Passes every face button pressed this frame to UINavInputGuard's consume calls before
        // the swing starts; South is included even though it does not start a hit.
        ConsumePressedHammerButtons();
        TriggerHammerAnimation();
    }

    private static bool IsHammerHitPressedThisFrame() {
        return GameInput.UILeftClickPressedThisFrame()
               || GameInput.ButtonEastPressedThisFrame()
               || GameInput.ButtonWestPressedThisFrame()
               || GameInput.ButtonNorthPressedThisFrame();
    }

    private static void ConsumePressedHammerButtons() {
        if (GameInput.ButtonSouthPressedThisFrame()) {
            UINavInputGuard.TryConsumeSouth();
        }

        if (GameInput.ButtonEastPressedThisFrame()) {
            UINavInputGuard.TryConsumeEast();
        }

        if (GameInput.ButtonWestPressedThisFrame()) {
            UINavInputGuard.TryConsumeWest();
        }

        if (GameInput.ButtonNorthPressedThisFrame()) {
            UINavInputGuard.TryConsumeNorth();
        }
    }

    private void TriggerHammerAnimation() {
        this.isHiting = true;
        // SetUpdate(true) on both tweens runs them on unscaled time, so the swing still plays when
        // timeScale is zero.
        this.hammerImage.transform.DORotate(new Vector3(0f, 0f, 0f), 0.1f, RotateMode.FastBeyond360).SetEase(Ease.OutQuad)
            .OnStart(delegate() {
                this.hammerImage.transform.rotation = Quaternion.Euler(0f, 0f, 60f);
            }).OnComplete(delegate() {
                this.hammerImage.transform.DORotate(new Vector3(0f, 0f, 60f), 0.1f, RotateMode.FastBeyond360).SetEase(Ease.InQuad)
                    .SetUpdate(true).OnComplete(delegate() {
                        GameInput.PlayGamepadRumble(0.6f, 0.8f, 0.2f);
                        GameObject gameObject = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Hanmmer_Hit, 2f);
                        gameObject.transform.parent = UISingleton<VillageManager>.Instance.particleCanvas;
                        gameObject.transform.localScale = Vector3.one * 60f;
                        gameObject.transform.position = this.hammerImage.transform.position + this.effectOffset;
                        // Cleared only after the down and up halves, 0.1 seconds each, so at most
                        // one forge hit lands per swing.
                        this.isHiting = false;
                        ForgeBagGrid.Instance.GetComponent<ForgeProgress>().OnForgeHit();
                    });
            }).SetUpdate(true);
    }

    public void EnableHammerCursor() {
        this.isActive = true;
        this.hammerImage.enabled = true;
        if (UISingleton<UIManager>.Instance != null) {
            // Starts from the virtual cursor so the hammer does not jump on the first frame;
            // without a manager it starts at screen centre, for example (960, 540) on a 1920x1080
            // screen.
            this._screenPos = UISingleton<UIManager>.Instance.VirtualCursorScreenPosition;
        }
        else {
            this._screenPos = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
        }

        Cursor.visible = false;
    }

    public void DisableHammerCursor() {
        // Unity's null check covers a destroyed image; the pointer resume below runs either way.
        if (this.hammerImage) {
            this.isActive = false;
            this.hammerImage.enabled = false;
        }

        UISingleton<UIManager>.Instance?.ResumeVirtualPointerAfterHammer();
    }

    [Header("Cursor Settings")] public Image hammerImage;
    public Vector2 offset = new Vector2(20f, -20f);
    public bool isActive;
    public static UIHammerCursor Instance;

    [SerializeField] private Vector3 effectOffset;
    private bool isHiting;
    private Vector2 _screenPos;
}
