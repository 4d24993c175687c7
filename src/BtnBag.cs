/*
 * On click, opens the character UI during battle and the storage UI otherwise, unless the UI
 * manager blocks HUD shortcuts for this button.
 */
using Fungus;
using UnityEngine;

public class BtnBag : MonoBehaviour
{
    private InputMode curHandleMode;

    private void OnEnable()
    {
        UpdateHandle();
    }

    private void UpdateHandle()
    {
        curHandleMode = InputModeState.Current;
    }

    void Update()
    {
        if (curHandleMode != InputModeState.Current)
        {
            UpdateHandle();
        }
    }

    public void OnClick()
    {
        if (UISingleton<UIManager>.Instance.BlocksHudShortcutsFor(transform))
            return;
        // In gamepad mode, a south-button press in the same frame cancels the click.
        if (InputModeState.IsGamepad && GameInput.ButtonSouthPressedThisFrame())
            return;

        if (AppData.isInBattle)
        {
            UISingleton<UIManager>.Instance.OpenUI(UISingleton<UICharacter>.Instance.gameObject);
        }
        else
        {
            UISingleton<UIManager>.Instance.OpenUI(UISingleton<UIStorage>.Instance.gameObject);
        }
    }
}
