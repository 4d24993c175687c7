/*
 * Serializable map tile categories: background, decoration, obstacle and building tiles.
 */
using System;

[Serializable]
public enum MapTileType 
{
    BackgroundTile,
    EnvDecorTile,
    ObstacleTile,
    BuildingTile,
}
