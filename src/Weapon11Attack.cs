/// <summary>
/// 踢击
/// Shape 11: a kick in front of the hero that knocks enemies back twice as far
/// (PlayerWeaponCollision). Has elemental prefabs.
/// </summary>
public class Weapon11Attack : WeaponShapeAttack
{
}
