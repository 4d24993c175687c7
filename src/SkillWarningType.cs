public enum SkillWarningType
{
    /// <summary>
    /// Circle is 0, the default warning shape.
    /// </summary>
    Circle, // 圆形
    Sector, // 扇形
    Rect    // 矩形
}
