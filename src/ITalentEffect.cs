/// <summary>
/// 天赋效果接口
/// </summary>
public interface ITalentEffect
{
    /// <summary>
    /// 应用效果（增益和惩罚）
    /// </summary>
    /// <param name="stats">输出的加成容器</param>
    /// <param name="effectLevel">效果等级</param>
    void ApplyEffect(TalentBonus stats, TalentEffectLevel effectLevel , int exValue);
}
