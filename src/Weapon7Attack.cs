/// <summary>
/// 凯尔特圣剑
/// Shape 7: the holy sword's slash; buffs tint it through its WeaponExchant.
/// </summary>
public class Weapon7Attack : WeaponShapeAttack
{
}
