using System;

[Serializable]
public enum DropSourceType
{
    /// <summary>
    /// Chest is 0 and SuperChest 4. Implicit values shift if members are reordered.
    /// </summary>
    Chest,//宝箱
    Grave,
    Grass, //草坪
    Enemy,//怪物
    SuperChest, //超级宝箱    
}
