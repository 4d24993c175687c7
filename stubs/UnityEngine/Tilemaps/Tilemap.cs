// Stand-in for UnityEngine.Tilemaps.Tilemap and TileBase (Unity engine, 2D tilemap module).
// A tilemap is a set of cells that hold a tile, on a grid of 1x1 cells laid out from the tilemap's
// transform (Grid cell size 1 by 1, no gap, rectangular layout, tile anchor at the cell centre).
// No tile rendering, animation, colliders or refresh callbacks. The map's tiles come from SetTile
// (the host and tests stand in for the painted map asset).
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    /// <summary>A tile asset; here only what a cell holds.</summary>
    public class TileBase : ScriptableObject
    {
    }

    public class Tilemap : Behaviour
    {
        private readonly Dictionary<Vector3Int, TileBase> m_Tiles = new Dictionary<Vector3Int, TileBase>();

        /// <summary>The cell that contains the world position.</summary>
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 local = transform.InverseTransformPoint(worldPosition);
            return new Vector3Int(Mathf.FloorToInt(local.x), Mathf.FloorToInt(local.y), 0);
        }

        /// <summary>The world position of the centre of the cell.</summary>
        public Vector3 GetCellCenterWorld(Vector3Int position) =>
            transform.TransformPoint(new Vector3(position.x + 0.5f, position.y + 0.5f, position.z));

        public bool HasTile(Vector3Int position) => m_Tiles.ContainsKey(position);

        /// <summary>Puts a tile in the cell (null clears it).</summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
                m_Tiles.Remove(position);
            else
                m_Tiles[position] = tile;
        }
    }
}
