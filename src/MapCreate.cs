using System;
using System.Collections.Generic;
using PathDreamer.Navigation;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// 地图生成
/// The battle map's builder: gives the prefab of each map building and the points tagged on the
/// map's tag tilemaps (birth positions and the like).
/// </summary>
public class MapCreate : MonoBehaviour
{
    /// <summary>
    /// The cells painted with one tag. The tilemap holds the painted tile; which tag that cell
    /// stands for is kept here.
    /// </summary>
    [Serializable]
    public class TagCells
    {
        public NavigationTags tag;
        public List<Vector3Int> cells = new List<Vector3Int>();
    }

    [Header("标记格子")]
    [SerializeField]
    private List<TagCells> tagCells = new List<TagCells>();

    /// <summary>
    /// Building prefabs are named by building id, e.g. MineCart (0) is
    /// "Prefabs/Map/Map_Tile_Building_0". An integer id converts to MapBuildingType, so
    /// BuildingPrefab(0) asks for the mine cart too.
    /// </summary>
    public GameObject BuildingPrefab(MapBuildingType buildingType)
    {
        return Resources.Load<GameObject>("Prefabs/Map/Map_Tile_Building_" + (int)buildingType);
    }

    /// <summary>
    /// The centres of the cells of tilemap that carry tag, in the order they were painted. Only
    /// cells that still hold a tile count; the result is empty when the map has none.
    /// </summary>
    public List<TileDataInfo> GetTilemapTagPoints(Tilemap tilemap, NavigationTags tag)
    {
        List<TileDataInfo> points = new List<TileDataInfo>();
        foreach (TagCells tagCell in tagCells)
        {
            if (tagCell.tag != tag)
            {
                continue;
            }
            foreach (Vector3Int cell in tagCell.cells)
            {
                if (!tilemap.HasTile(cell))
                {
                    continue;
                }
                points.Add(new TileDataInfo
                {
                    type = (int)tag,
                    worldPosition = tilemap.GetCellCenterWorld(cell)
                });
            }
        }
        return points;
    }
}
