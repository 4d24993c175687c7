/// <summary>
/// 斩击
/// Shape 0: a slash in front of the hero; has fire, ice, electric and poison prefabs.
/// </summary>
public class Weapon0Attack : WeaponShapeAttack
{
}
