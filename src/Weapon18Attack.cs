/// <summary>
/// 投射
/// Shape 18: the effect flies from the hero toward the target.
/// </summary>
public class Weapon18Attack : WeaponShapeAttack
{
    protected override AttackStyle Style => AttackStyle.Projectile;
}
