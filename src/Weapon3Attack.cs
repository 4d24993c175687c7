/// <summary>
/// 斩击
/// Shape 3: a slash in front of the hero; has fire, ice, electric and poison prefabs.
/// </summary>
public class Weapon3Attack : WeaponShapeAttack
{
}
