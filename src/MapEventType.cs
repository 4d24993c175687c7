using System;

[Serializable]
public enum MapEventType
{
    /// <summary>
    /// Same names and values 0 to 4 as the first five LevelEventType members.
    /// </summary>
    Directional, // 方向性随机
    Surround,    // 环绕随机
    Continuous,  // 连续事件
    Elite,
    Boss,
}
