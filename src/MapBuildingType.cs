/// <summary>
/// Map buildings by building id: the value is the N of the building's MapBuildingN class and of its
/// prefab "Prefabs/Map/Map_Tile_Building_N".
/// </summary>
public enum MapBuildingType
{
    /// <summary>
    /// 矿车 (MapBuilding0)
    /// </summary>
    MineCart = 0,
}
