/// <summary>
/// 弓箭
/// Shape 10: the bow shoots its effect from the hero toward the target.
/// </summary>
public class Weapon10Attack : WeaponShapeAttack
{
    protected override AttackStyle Style => AttackStyle.Projectile;
}
