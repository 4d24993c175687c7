public enum MinMapIconType
{
    /// <summary>
    /// MineCart is 0 and Teleport 15. Reordering renumbers every icon.
    /// </summary>
    MineCart,//传送，矿车
    grave,//挑战墓地
    BloodPool,//鲜血散射
    AttributeAltar,//属性祭坛
    Totem,//宝具图腾
    Converter,//资源转化器
    SacrificialAltar,//转换祭坛
    Crate,//自爆箱
    Grassland,//草地
    Ballista,//弩车
    Spike,//尖刺陷阱
    Chest,//宝箱
    BossChest,//牢笼Boss宝箱
    BossBirth,//牢笼Boss青椒
    Boss,
    Teleport,
}
