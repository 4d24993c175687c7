/// <summary>
/// Skill UI display modes, timer or percent, with Timer as default.
/// </summary>
public enum UISkillType
{
    Timer,
    Percent,
}
