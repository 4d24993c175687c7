using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the stack of open screens. OpenUI shows a screen on top and pauses the game with
/// timeScale 0 (every screen's own tweens and waits run on unscaled time); closing the last screen
/// resumes it. RegisterUI / UnregisterTopUI only track an overlay that shows and hides itself, such
/// as the modal dialog, without touching the pause. The top of the stack decides which screen reacts
/// to input; disableKeydown blocks keyboard and gamepad shortcuts while a guide or an animation
/// runs. It also owns the gamepad virtual cursor that the forge hammer and the stats panels read,
/// and polls the input mode each frame, whichever screen is open.
/// </summary>
public class UIManager : UISingleton<UIManager>
{
    [Header("矿车可接收提示图标")]
    public Sprite ispCanAccept;

    [Header("手柄虚拟光标")]
    [SerializeField] private RectTransform virtualCursor;
    /// <summary>
    /// Screen pixels per second at full stick deflection, before the UI cursor sensitivity setting.
    /// </summary>
    [SerializeField] private float virtualCursorSpeed = 1200f;

    /// <summary>
    /// Set while a guide, a dialog or a reveal animation must not be interrupted by key presses.
    /// </summary>
    [HideInInspector]
    public bool disableKeydown;

    private readonly List<GameObject> uiStack = new List<GameObject>();
    private bool isPaused;
    private Vector2 virtualCursorScreenPosition;

    /// <summary>
    /// Where the gamepad cursor is, in screen pixels. In mouse mode it follows the mouse, so a
    /// switch to the gamepad starts from the last pointer position.
    /// </summary>
    public Vector2 VirtualCursorScreenPosition => virtualCursorScreenPosition;

    /// <summary>True while at least one screen is open.</summary>
    public bool HasActiveUI => GetCurrentUI() != null;

    /// <summary>
    /// Battle HUD shortcuts (skill, quick items) have no owner screen, so any open screen or a key
    /// block stops them.
    /// </summary>
    public bool BlocksHudShortcuts => disableKeydown || HasActiveUI;

    protected override void Awake()
    {
        base.Awake();
        virtualCursorScreenPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
    }

    private void Update()
    {
        GameInput.PollInputMode();
        if (InputModeState.IsMouseKeyboard)
        {
            virtualCursorScreenPosition = Input.mousePosition;
        }
        EnsureVirtualPointerSynced();
    }

    /// <summary>
    /// A pause this manager imposed does not outlive it: the stack goes with the scene, so the next
    /// scene does not start at timeScale 0.
    /// </summary>
    private void OnDestroy()
    {
        if (isPaused)
        {
            isPaused = false;
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Shows the screen on top of the stack and pauses the game. A screen already open is moved to
    /// the top instead of being pushed twice.
    /// </summary>
    public void OpenUI(GameObject ui)
    {
        PruneStack();
        uiStack.Remove(ui);
        uiStack.Add(ui);
        ui.SetActive(true);
        PauseGame();
    }

    /// <summary>
    /// Hides the top screen. It leaves the stack before it is deactivated, so its OnDisable already
    /// sees the screen below as current. Closing the last screen resumes the game.
    /// </summary>
    public void CloseTopUI()
    {
        PruneStack();
        if (uiStack.Count > 0)
        {
            GameObject top = uiStack[uiStack.Count - 1];
            uiStack.RemoveAt(uiStack.Count - 1);
            top.SetActive(false);
        }
        if (uiStack.Count == 0)
        {
            ResumeGame();
        }
    }

    /// <summary>
    /// Hides every open screen, topmost first, and resumes the game.
    /// </summary>
    public void CloseAllUI()
    {
        PruneStack();
        while (uiStack.Count > 0)
        {
            GameObject top = uiStack[uiStack.Count - 1];
            uiStack.RemoveAt(uiStack.Count - 1);
            if (top != null)
            {
                top.SetActive(false);
            }
        }
        ResumeGame();
    }

    /// <summary>
    /// Puts an overlay that activates itself on top of the stack, so the screens below stop taking
    /// input. Neither activation nor pause is touched.
    /// </summary>
    public void RegisterUI(GameObject ui)
    {
        PruneStack();
        uiStack.Remove(ui);
        uiStack.Add(ui);
    }

    /// <summary>
    /// Takes the top entry off the stack without hiding it; the overlay hides itself.
    /// </summary>
    public void UnregisterTopUI()
    {
        PruneStack();
        if (uiStack.Count > 0)
        {
            uiStack.RemoveAt(uiStack.Count - 1);
        }
    }

    /// <summary>
    /// The topmost open screen, or null when none is open.
    /// </summary>
    public GameObject GetCurrentUI()
    {
        PruneStack();
        return uiStack.Count > 0 ? uiStack[uiStack.Count - 1] : null;
    }

    /// <summary>
    /// True when the screen is anywhere in the stack, not only on top.
    /// </summary>
    public bool HasUI(GameObject ui)
    {
        PruneStack();
        return uiStack.Contains(ui);
    }

    public void PauseGame()
    {
        isPaused = true;
        Time.timeScale = 0f;
    }

    public void ResumeGame()
    {
        isPaused = false;
        Time.timeScale = 1f;
    }

    /// <summary>
    /// A shortcut owned by the caller only works inside the top screen: with a screen open, a
    /// caller outside that screen's hierarchy is blocked, and so is everything while keys are
    /// disabled.
    /// </summary>
    public bool BlocksHudShortcutsFor(Transform caller)
    {
        if (disableKeydown)
        {
            return true;
        }
        GameObject top = GetCurrentUI();
        if (top == null)
        {
            return false;
        }
        return caller == null || !caller.IsChildOf(top.transform);
    }

    /// <summary>
    /// A bag grid embedded in a screen pages with the shoulder buttons only while that screen is on
    /// top and keys are not blocked.
    /// </summary>
    public bool CanEmbeddedBagGridConsumePagingInput(GameObject host)
    {
        if (host == null || disableKeydown)
        {
            return false;
        }
        return GetCurrentUI() == host;
    }

    /// <summary>
    /// The pointer the UI follows: the virtual cursor in gamepad mode, the mouse otherwise.
    /// </summary>
    public Vector2 GetPointerScreenPosition()
    {
        if (InputModeState.IsGamepad)
        {
            return virtualCursorScreenPosition;
        }
        return Input.mousePosition;
    }

    /// <summary>
    /// Same as GetPointerScreenPosition, and the mouse position when the scene has no UIManager.
    /// </summary>
    public static Vector2 GetUIScreenPointerPosition()
    {
        UIManager manager = Instance;
        if (manager != null)
        {
            return manager.GetPointerScreenPosition();
        }
        return Input.mousePosition;
    }

    /// <summary>
    /// Moves the cursor to a screen point, kept inside the screen. With syncPointer the pointer
    /// image moves in the same frame instead of on the next Update.
    /// </summary>
    public void SetVirtualCursorScreenPosition(Vector2 screenPosition, bool syncPointer)
    {
        virtualCursorScreenPosition = ClampToScreen(screenPosition);
        if (syncPointer)
        {
            EnsureVirtualPointerSynced();
        }
    }

    /// <summary>
    /// Moves the cursor by the left stick in gamepad mode. Nothing happens inside the stick
    /// deadzone. Unscaled time keeps it moving while the game is paused.
    /// </summary>
    public void TryMoveVirtualCursorByGamepadStick()
    {
        if (!InputModeState.IsGamepad)
        {
            return;
        }
        Vector2 stick = GameInput.GetLeftStickValue(GameInput.GetEffectiveGamepad());
        float deadzone = GameInput.StickDeadzone;
        if (stick.sqrMagnitude <= deadzone * deadzone)
        {
            return;
        }
        float speed = virtualCursorSpeed * AudioSave.Data.uiCursorSensitivity;
        SetVirtualCursorScreenPosition(virtualCursorScreenPosition + stick * (speed * Time.unscaledDeltaTime), false);
    }

    /// <summary>
    /// Puts the pointer image on the cursor position. It is shown only in gamepad mode over an open
    /// screen, and stays hidden while the forge hammer stands in for it or the top screen navigates
    /// by direction only (UseDirectionalNav).
    /// </summary>
    public void EnsureVirtualPointerSynced()
    {
        if (virtualCursor == null)
        {
            return;
        }
        bool show = InputModeState.IsGamepad && HasActiveUI && !IsHammerCursorActive() && !TopBlocksVirtualMouse();
        if (virtualCursor.gameObject.activeSelf != show)
        {
            virtualCursor.gameObject.SetActive(show);
        }
        if (show)
        {
            virtualCursor.position = new Vector3(virtualCursorScreenPosition.x, virtualCursorScreenPosition.y, virtualCursor.position.z);
        }
    }

    /// <summary>
    /// The hammer hid the system cursor and replaced the pointer image; both come back here.
    /// </summary>
    public void ResumeVirtualPointerAfterHammer()
    {
        Cursor.visible = true;
        EnsureVirtualPointerSynced();
    }

    private static bool IsHammerCursorActive()
    {
        return UIHammerCursor.Instance != null && UIHammerCursor.Instance.isActive;
    }

    private bool TopBlocksVirtualMouse()
    {
        GameObject top = GetCurrentUI();
        if (top == null)
        {
            return false;
        }
        UseDirectionalNav nav = top.GetComponent<UseDirectionalNav>();
        return nav != null && nav.BlocksVirtualMouse;
    }

    private static Vector2 ClampToScreen(Vector2 position)
    {
        return new Vector2(Mathf.Clamp(position.x, 0f, Screen.width), Mathf.Clamp(position.y, 0f, Screen.height));
    }

    /// <summary>
    /// Drops entries that were destroyed (scene change) or hidden without going through the
    /// manager, so they no longer count as open.
    /// </summary>
    private void PruneStack()
    {
        for (int i = uiStack.Count - 1; i >= 0; i--)
        {
            if (uiStack[i] == null || !uiStack[i].activeSelf)
            {
                uiStack.RemoveAt(i);
            }
        }
    }
}
