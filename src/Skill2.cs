/// <summary>
/// Skill 2: while active, crit chance gains the weapon skill's quality bonus and crit damage its
/// Ex bonus. CharacterStats asks for both only while the skill is active.
/// </summary>
public class Skill2 : BaseSkill
{
    /// <summary>
    /// 暴击几率加成
    /// </summary>
    public float GetCritChanceBonus()
    {
        return Singleton<SkillManager>.Instance.qualityBonus;
    }

    /// <summary>
    /// 暴击伤害加成
    /// </summary>
    public float GetCritDamageBonus()
    {
        return Singleton<SkillManager>.Instance.qualityBonusEx;
    }
}
