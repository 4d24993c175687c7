using System;

[Serializable]
public enum LevelEventType
{
    /// <summary>
    /// The first five members match MapEventType by name and number, 0 to 4.
    /// </summary>
    Directional, // 方向性随机
    Surround,    // 环绕随机
    Continuous,  // 连续事件
    Elite,//地狱挑战的精英怪
    Boss,
    Earthquake,//地震事件
    HeavyFog,//重度迷雾
    FireTrail,//火焰小径
}
