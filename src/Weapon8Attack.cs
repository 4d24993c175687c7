/// <summary>
/// 符文剑
/// Shape 8: the rune sword's slash; buffs tint it through its WeaponExchant.
/// </summary>
public class Weapon8Attack : WeaponShapeAttack
{
}
