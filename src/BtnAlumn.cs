/*
 * Opens the album UI from a button click or a HUD right-trigger shortcut, and shows a hint tag
 * only while the input mode is gamepad; Update re-syncs the tag on mode changes, then polls the
 * shortcut every frame.
 */
using Fungus;
using UnityEngine;


public class BtnAlumn : MonoBehaviour
{
    [SerializeField]
    private GameObject txtTag;
    /// <summary>
    /// Last input mode applied to the tag; compared each frame so SetActive runs only when the mode
    /// changes.
    /// </summary>
    private InputMode curHandleMode;

    void Awake()
    {
        
    }

    void Start()
    {
    }

    private void OnEnable()
    {
        UpdateHandle();
    }

    private void UpdateHandle()
    {
        txtTag.SetActive(InputModeState.Current == InputMode.Gamepad);
        curHandleMode = InputModeState.Current;
    }

    void Update()
    {
        if (curHandleMode != InputModeState.Current)
        {
            UpdateHandle();
        }

        TryOpenByGamepadShortcut();
    }

    private void TryOpenByGamepadShortcut()
    {
        if (!gameObject.activeInHierarchy)
            return;
        if (AppData.isInBattle)
            return;
        // The shortcut does nothing while the album is already open.
        if (UISingleton<UIManager>.Instance.HasUI(UISingleton<UIAlbum>.Instance.gameObject))
            return;

        if (GameInput.HudRightTriggerPressedThisFrame(transform))
        {
            OnClick();
        }
    }

    public void OnClick()
    {
        if (UISingleton<UIManager>.Instance.BlocksHudShortcutsFor(transform))
            return;
        // In gamepad mode, a call arriving in the same frame as a south-button press is ignored.
        if (InputModeState.IsGamepad && GameInput.ButtonSouthPressedThisFrame())
            return;
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UIAlbum>.Instance.gameObject);
    }
}
