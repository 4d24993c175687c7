/// <summary>
/// 斩击
/// Shape 2: a slash in front of the hero; has fire, ice, electric and poison prefabs. A
/// primary item that is not a weapon also attacks with this shape.
/// </summary>
public class Weapon2Attack : WeaponShapeAttack
{
}
