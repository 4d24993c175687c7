/// <summary>
/// 回旋飞镖
/// Shape 12: the boomerang flies from the hero toward the target.
/// </summary>
public class Weapon12Attack : WeaponShapeAttack
{
    protected override AttackStyle Style => AttackStyle.Projectile;
}
