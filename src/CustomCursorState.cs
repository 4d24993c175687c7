public enum CustomCursorState
{
    /// <summary>
    /// Default is 0, so an unset cursor state is Default.
    /// </summary>
    Default,  // 默认状态
    Click,   // 可交互状态（如按钮悬浮）
    Forge    // 锻造状态（如物品点击反馈）
}
