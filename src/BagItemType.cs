public enum BagItemType
{
    /// <summary>
    /// None is -1, so default(BagItemType) is Materail, not None.
    /// </summary>
    None = -1,
    Materail = 0,//材料
    Prop = 1,//道具
    SwordBase = 2,//武器基底
    Weapon = 3,//武器
}
