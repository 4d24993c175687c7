/// <summary>
/// 光剑
/// Shape 17: the light sword's slash in front of the hero.
/// </summary>
public class Weapon17Attack : WeaponShapeAttack
{
}
