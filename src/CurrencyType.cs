using UnityEngine;
using System;

// 用于游戏核心玩法的货币
[Serializable]
public enum CurrencyType
{
    /// <summary>
    /// Gold is 0, the default. Values are implicit, so keep the order.
    /// </summary>
    Gold,
    SoulThread,//魂丝
    SoulIngot,//魂锭
    SoulDust,//魂尘
    Crystal//晶体
}
