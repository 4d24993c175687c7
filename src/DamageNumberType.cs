/// <summary>
/// 伤害数字类型
/// </summary>
public enum DamageNumberType
{
    /// <summary> 敌人受击数字</summary>
    Enemy,
    /// <summary> 玩家受击数字</summary>
    Player
}
