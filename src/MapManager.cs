using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// 地图管理
/// The battle map: its obstacle and building-tag tilemaps, its builder, the flow field the enemies
/// walk along, and the buildings on it (those the map holds from the start and the mine carts
/// placed later).
/// </summary>
public class MapManager : MonoBehaviour
{
    [Header("障碍物层")]
    public Tilemap obstacleTilemap;

    [Header("建筑标记层")]
    public Tilemap buildingTagTileMap;

    [Header("地图生成")]
    public MapCreate mapCreate;

    [Header("流场寻路")]
    public FlowFieldManager flowFieldManager;

    [Header("地图上的建筑")]
    public List<GameObject> buildings = new List<GameObject>();

    /// <summary>
    /// Buildings register their solid colliders as blocked cells from their own Start on, so the
    /// registry gets the obstacle grid here, before any Start runs.
    /// </summary>
    private void Awake()
    {
        gameObject.GetOrAddComponent<BuildingObstacleRegistry>().Init(obstacleTilemap);
        flowFieldManager.Init(obstacleTilemap);
    }

    private void Start()
    {
        // The buildings the map holds from the start, inactive ones included.
        foreach (MapBuildingBase building in GetComponentsInChildren<MapBuildingBase>(true))
        {
            if (!buildings.Contains(building.gameObject))
            {
                buildings.Add(building.gameObject);
            }
        }
    }

    /// <summary>
    /// How many buildings of this id have been used at least once (the HUD's "used" of
    /// "used/total").
    /// </summary>
    public int GetBuildingUseCount(int buildingId)
    {
        int count = 0;
        foreach (GameObject building in buildings)
        {
            if (!building)
            {
                continue;
            }
            MapBuildingBase mapBuilding = building.GetComponent<MapBuildingBase>();
            if (mapBuilding.buildingId == buildingId && mapBuilding.usageTimes > 0)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// How many buildings of this id the map has. The id is set in each building's Start, which
    /// is why the HUD reads the counts a moment after the map starts.
    /// </summary>
    public int GetBuildingTotalCount(int buildingId)
    {
        int count = 0;
        foreach (GameObject building in buildings)
        {
            if (building && building.GetComponent<MapBuildingBase>().buildingId == buildingId)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// The boss is down: the buildings left on the map are taken off it. Mine carts stay, since
    /// they carry the run's loot home (the boss drops one just before this), and so does the exit,
    /// which the boss's death and the teleport after it still use.
    /// </summary>
    public void ClearBuilding()
    {
        for (int i = buildings.Count - 1; i >= 0; i--)
        {
            GameObject building = buildings[i];
            if (building && (building.GetComponent<MapBuilding0>() || building == ScenePlayerData.exitBuilding))
            {
                continue;
            }
            if (building)
            {
                Destroy(building);
            }
            buildings.RemoveAt(i);
        }
        EventBus.BuildingUseChanged();
    }
}
