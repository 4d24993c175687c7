/// <summary>
/// 剑-风元素
/// Shape 6: the wind sword's slash; buffs tint it through its WeaponExchant.
/// </summary>
public class Weapon6Attack : WeaponShapeAttack
{
}
