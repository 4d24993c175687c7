/// <summary>
/// 持续伤害
/// Shape 4: the effect lands on the target and stays; enemies inside take a hit every 0.5 s
/// (PlayerWeaponCollision). Has elemental prefabs.
/// </summary>
public class Weapon4Attack : WeaponShapeAttack
{
    protected override AttackStyle Style => AttackStyle.Area;
}
