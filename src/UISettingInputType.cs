/*
 * Shows either the keyboard icon or the gamepad icon to match InputModeState.Current. It refreshes
 * on Start, on every enable and on each input mode change.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class UISettingInputType : MonoBehaviour
{
    [SerializeField] private GameObject keyboardIcon;
    [SerializeField] private GameObject gamepadIcon;

    private void Start()
    {
        UpdateHandle();
        // 订阅输入模式变更，切换键鼠/手柄时图标同步
        InputModeState.OnChanged += OnInputModeChanged;
    }

    private void OnDestroy()
    {
        InputModeState.OnChanged -= OnInputModeChanged;
    }
    
    private void OnEnable()
    {
        UpdateHandle();
    }

    private void UpdateHandle()
    {
        // Both icons are hidden if the current mode is neither of these two.
        keyboardIcon.SetActive(InputModeState.Current == InputMode.MouseKeyboard);
        gamepadIcon.SetActive(InputModeState.Current == InputMode.Gamepad);
    }

    private void OnInputModeChanged(InputMode mode)
    {
        UpdateHandle();
    }
}
