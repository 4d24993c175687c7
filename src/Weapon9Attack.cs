/// <summary>
/// 雷泽剑
/// Shape 9: the thunder sword strikes the target's spot and stays, hitting every 0.5 s; it also
/// cancels enemy bullets that touch it (EnemyBulletCollision).
/// </summary>
public class Weapon9Attack : WeaponShapeAttack
{
    protected override AttackStyle Style => AttackStyle.Area;
}
