using UnityEngine;

/// <summary>
/// 标记 UI 节点以“仅方向键”为主导航方式。
///
/// 挂上这个组件后，VirtualMouseController 会自动隐藏，
/// 防止虚拟鼠标指针和方向键高亮同时显示造成视觉冲突。
///
/// 使用方式：
///   - 任意 UI 预制体根节点或父节点挂此组件
///   - 内部的 VerticalMenuGamepadNav/GridMenuGamepadNav 等方向键事件系统仍然正常工作
///   - 切换到键鼠时，VirtualMouseController 会重新显示
/// </summary>
public class UseDirectionalNav : MonoBehaviour
{
    [Tooltip("勾选后同时保留摇杆虚拟鼠标（拖动物品）与方向键导航；不勾则纯方向导航并隐藏指针")]
    [SerializeField] private bool allowVirtualMouse;

    /// <summary>
    /// Virtual mouse is blocked unless allowVirtualMouse is ticked.
    /// </summary>
    public bool BlocksVirtualMouse => !allowVirtualMouse;

    internal void SetAllowVirtualMouse(bool value) => allowVirtualMouse = value;
}
