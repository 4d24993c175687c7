using System;

[Serializable]
public enum DropSourceSubType
{
    /// <summary>
    /// Default is 0 and TankMonster is 4. New kinds go after it to keep earlier numbers.
    /// </summary>
    Default,//宝箱默认类型
    NormalMonster,//普通怪物
    EliteMonster,//精英怪物
    Boss,
    TankMonster,
}
