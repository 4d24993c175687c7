using UnityEngine;
using System;

[Serializable]
public enum DropType
{
    /// <summary>
    /// Exp is 0, the default. Book is 10. Reordering renumbers stored drop types.
    /// </summary>
    Exp,
    Coin,
    SowrdHit,//武器协同攻击
    Prop,
    Materail,
    Magnet,
    Herb,
    FourLeafClover,//四叶草
    Blueprint,//武器蓝图
    BagFragment,//背包碎片
    Book,//魔法书
}
