/*
 * Value type pairing an integer tile type with a world-space position.
 */
using UnityEngine;
public struct TileDataInfo {
    public int type;
    public Vector3 worldPosition;
}
