/*
 * Tracks which tilemap cells are blocked by buildings by turning each building's non-trigger 2D
 * colliders into the set of cells whose centers lie inside them. Cells are reference-counted, so a
 * cell covered by overlapping buildings stays blocked until the last of them is removed. Init must
 * supply the tilemap before Register does anything. Each change to the registry asks the flow
 * field to recalculate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BuildingObstacleRegistry : MonoBehaviour
{
    private readonly HashSet<Vector3Int> blockedCells = new HashSet<Vector3Int>();
    /// <summary>
    /// Stores the cells each building added, keyed by its instance ID, so Unregister releases
    /// exactly those cells.
    /// </summary>
    private readonly Dictionary<int, HashSet<Vector3Int>> cellsByBuilding = new Dictionary<int, HashSet<Vector3Int>>();
    /// <summary>
    /// Counts how many registered buildings cover each cell; a cell stays in blockedCells while its
    /// count is above zero.
    /// </summary>
    private readonly Dictionary<Vector3Int, int> cellRefCount = new Dictionary<Vector3Int, int>();

    private Tilemap obstacleTilemap;

    public static BuildingObstacleRegistry Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        // Clears the static reference only if it still points here, so a newer instance set in its
        // own Awake is kept.
        if (Instance == this)
            Instance = null;
    }

    public void Init(Tilemap obstacle)
    {
        obstacleTilemap = obstacle;
    }

    public bool IsBlocked(Vector3Int cell)
    {
        return blockedCells.Contains(cell);
    }

    public void Register(GameObject building)
    {
        if (building == null || !building.activeInHierarchy || obstacleTilemap == null)
            return;

        // Releasing the old cells first lets a moved building re-register without counting its
        // cells twice.
        Unregister(building); // 중복 방지
        HashSet<Vector3Int> cells = ComputeOccupiedCells(building);
        // A building whose solid colliders cover no cell center stays unregistered, and no
        // recalculation is requested.
        if (cells.Count == 0)
            return;

        cellsByBuilding[building.GetInstanceID()] = cells;
        foreach (var c in cells) AddCellRef(c);

        FlowFieldManager.Instance?.RequestRecalculate();
    }

    public void Unregister(GameObject building)
    {
        if (building == null)
            return;

        int key = building.GetInstanceID();
        if (!cellsByBuilding.TryGetValue(key, out HashSet<Vector3Int> cells))
            return;

        foreach (var c in cells) RemoveCellRef(c);
        cellsByBuilding.Remove(key);

        FlowFieldManager.Instance?.RequestRecalculate();
    }

    private void AddCellRef(Vector3Int cell)
    {
        if (cellRefCount.TryGetValue(cell, out int count))
        {
            cellRefCount[cell] = count + 1;
            return;
        }

        // On the first reference the cell becomes blocked; if two buildings share it, the count is
        // 2, and removing one leaves it blocked.
        cellRefCount[cell] = 1;
        blockedCells.Add(cell);
    }

    private void RemoveCellRef(Vector3Int cell)
    {
        // Ignores cells that were never counted.
        if (!cellRefCount.TryGetValue(cell, out int count))
            return;

        count--;
        if (count <= 0)
        {
            cellRefCount.Remove(cell);
            blockedCells.Remove(cell);
        }
        else
        {
            cellRefCount[cell] = count;
        }
    }

    private HashSet<Vector3Int> ComputeOccupiedCells(GameObject building)
    {
        var result = new HashSet<Vector3Int>();

        // 건물 하위의 모든 collider(trigger 제외) 를 셀에 매핑
        var colliders = building.GetComponentsInChildren<Collider2D>();
        foreach (var col in colliders)
        {
            if (col.isTrigger)
                continue;

            foreach (var c in ComputeOccupiedCells(col))
                result.Add(c);
        }

        return result;
    }

    private HashSet<Vector3Int> ComputeOccupiedCells(Collider2D col)
    {
        var result = new HashSet<Vector3Int>();
        Bounds b = col.bounds;

        // The bounds box gives the candidate range; with unit cells at the origin, bounds
        // (0.2,0.2)–(2.7,1.4) yield x 0..2 and y 0..1, so six cells.
        Vector3Int minCell = obstacleTilemap.WorldToCell(b.min);
        Vector3Int maxCell = obstacleTilemap.WorldToCell(b.max);

        for (int x = minCell.x; x <= maxCell.x; x++)
        for (int y = minCell.y; y <= maxCell.y; y++)
        {
            var cell = new Vector3Int(x, y, 0);
            // A collider that only clips a cell's edge, missing its center, leaves that cell open.
            Vector3 center = obstacleTilemap.GetCellCenterWorld(cell);

            // 셀의 대표 점이 컬라이더에 포함되면 차단
            if (col.OverlapPoint(center))
                result.Add(cell);
        }

        return result;
    }
}
