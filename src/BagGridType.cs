// 背包格子类型
public enum BagGridType
{
    /// <summary>
    /// PlayerBag is 0, so an unset BagGridType reads as the player bag.
    /// </summary>
    PlayerBag,   // 玩家背包
    TempBag,     // 购买临时背包
    QuickBag,    // 快捷栏
    StorageBag,   // 仓库栏
    ForgeBag,//锻造界面
    MineCarBag,//矿车界面
    ShopBuyBag,//商店购买
    ShopSellBag,//商店出售
    SynthBag,//合成
    ConverterBag,//资源转换
    TrilorBag,//裁缝
    FailCarBag,//矿车失败矿箱
    ForgeSmeltBag,//冶炼
    ForgeReforgeBag,//重铸
    TempStorageBag//临时存储界面
}
