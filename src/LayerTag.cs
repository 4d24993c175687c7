/// <summary>
/// Unity层级枚举
/// 通过枚举集中管理层级索引，避免魔法数字
/// </summary>
public enum LayerTag
{
    /// <summary>玩家层</summary>
    Player = 6,
    /// <summary>物理敌人层</summary>
    EnemyPhysical = 7,
    /// <summary>地图建筑层</summary>
    Building = 8,
    /// <summary>攻击特效层</summary>
    AttackEffect = 9,
    /// <summary>金币掉落经验层</summary>
    Gold = 10,
    /// <summary>敌人受击层</summary>
    EnemyHurt = 11,
    /// <summary>玩家阻挡层（单向碰撞：可走物理但不能攻击）</summary>
    PlayerBlocker = 12
}
