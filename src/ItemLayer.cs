using System;

[Serializable]
public enum ItemLayer
{
    /// <summary>
    /// Top is 0 and Ground 3. Reordering changes stored layer values.
    /// </summary>
    Top,//最上层（隐形，门口玩家进房时显示）
    Middle,//中间层
    Lowest,//最下层
    Ground,//地面（贴地植物、装饰物、地面路径、小道路线等）
}
