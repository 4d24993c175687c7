using System;

[Serializable, Flags]
public enum PropType
{
    /// <summary>
    /// Each category is one bit, so props combine. For example, Consumable | Active = 5, and books
    /// is 128.
    /// </summary>
    None = 0,           // 无属性 

    // 消耗类别（Consumable）
    Consumable = 1 << 0,   // 二进制：0001（1）

    // 特殊道具
    Special = 1 << 1,        // 二进制：0010（2）

    // 时间类型（Active）
    Active = 1 << 2,        // 二进制：0100（4）

    // 时间类型（Passive）
    Passive = 1 << 3,          // 二进制：1000（8）

    //超级武器
    SuperWeapon = 1 << 4,//二进制：10000（16）

    //材料
    Material = 1 << 5,      // 二进制：100000（32）

    CraftMaterial = 1 << 6,      // 二进制：1000000（64）

    //魔法书
    books = 1 << 7
}
