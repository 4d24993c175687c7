/// <summary>
/// Skill 1: while active, attack gains the weapon skill's quality bonus (CharacterStats adds
/// SkillManager.qualityBonus) and attack speed gains attackSpeedBonus, the Ex bonus of the
/// weapon's skill roll.
/// </summary>
public class Skill1 : BaseSkill
{
    /// <summary>
    /// 攻速加成，释放时取武器技能的额外加成
    /// </summary>
    public float attackSpeedBonus;

    public override void OnCast()
    {
        attackSpeedBonus = Singleton<SkillManager>.Instance.qualityBonusEx;
        base.OnCast();
    }
}
