/// <summary>
/// 锤子
/// Shape 13: the hammer smashes the target's spot and the ground keeps hurting, every 0.5 s.
/// </summary>
public class Weapon13Attack : WeaponShapeAttack
{
    protected override AttackStyle Style => AttackStyle.Area;
}
