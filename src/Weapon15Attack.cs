/// <summary>
/// 魔法书
/// Shape 15: the magic book sends its bolt from the hero toward the target.
/// </summary>
public class Weapon15Attack : WeaponShapeAttack
{
    protected override AttackStyle Style => AttackStyle.Projectile;
}
