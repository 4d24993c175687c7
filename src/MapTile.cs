using UnityEngine;

/// <summary>
/// Marks what a placed map object is (background, decoration, obstacle or building); set when the
/// object is put on the map.
/// </summary>
public class MapTile : MonoBehaviour
{
    [Header("地块类型")]
    public MapTileType TileType;
}
