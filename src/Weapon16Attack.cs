/// <summary>
/// 手里剑
/// Shape 16: the shuriken flies from the hero toward the target.
/// </summary>
public class Weapon16Attack : WeaponShapeAttack
{
    protected override AttackStyle Style => AttackStyle.Projectile;
}
