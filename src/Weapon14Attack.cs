/// <summary>
/// 钟摆飞刀
/// Shape 14: the pendulum knife flies from the hero toward the target.
/// </summary>
public class Weapon14Attack : WeaponShapeAttack
{
    protected override AttackStyle Style => AttackStyle.Projectile;
}
