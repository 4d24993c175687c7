public enum SortLayerTag
{
    /// <summary>
    /// The declared order gives Default 0 up to Character 5.
    /// </summary>
    Default,     // 默认层
    Map,         // 地图层
    Building,    // 可建造物
    Enemy,       // 敌人
    Effect,      // 法术/特效
    Character    // 角色
}
