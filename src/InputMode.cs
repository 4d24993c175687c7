/// <summary>
/// 输入设备类型枚举
/// </summary>
public enum InputMode
{
    /// <summary>键盘/鼠标模式</summary>
    MouseKeyboard,
    /// <summary>手柄模式</summary>
    Gamepad
}
