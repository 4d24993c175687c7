using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// 流场寻路
/// A direction field over the obstacle tilemap's cells within fieldRadius of the player's cell:
/// every free cell points to its neighbour on the shortest path to the player's cell (eight
/// directions, diagonal steps cost √2 and never cut past a blocked cell). A cell is blocked by an
/// obstacle tile or by a building's collider (BuildingObstacleRegistry). Enemies that cannot cross
/// walls follow it. It is rebuilt when the player enters another cell and, on request, when
/// buildings block or free cells.
/// </summary>
public class FlowFieldManager : MonoBehaviour
{
    public static FlowFieldManager Instance { get; private set; }

    [Header("流场半径（格）")]
    [SerializeField]
    private int fieldRadius = 48;

    private static readonly int[] stepX = { 1, -1, 0, 0, 1, 1, -1, -1 };
    private static readonly int[] stepY = { 0, 0, 1, -1, 1, -1, 1, -1 };
    private static readonly float[] stepCost = { 1f, 1f, 1f, 1f, 1.4142135f, 1.4142135f, 1.4142135f, 1.4142135f };

    private Tilemap obstacleTilemap;
    private bool needRecalculate = true;
    private bool isBuilt;
    /// <summary>
    /// The player's cell when the field was built; the field's centre.
    /// </summary>
    private Vector3Int targetCell;
    private int size;
    private float[] costs;
    private bool[] blocked;
    /// <summary>
    /// For each cell, the index of the neighbour to walk to; -1 for the player's cell, blocked
    /// cells and cells the field does not reach.
    /// </summary>
    private int[] nextCells;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void Init(Tilemap obstacle)
    {
        obstacleTilemap = obstacle;
        needRecalculate = true;
    }

    /// <summary>
    /// Marks the field stale; it is rebuilt on the next Update, once however often it was asked.
    /// </summary>
    public void RequestRecalculate()
    {
        needRecalculate = true;
    }

    private void Update()
    {
        if (obstacleTilemap == null)
        {
            return;
        }
        Vector3Int playerCell = obstacleTilemap.WorldToCell(Singleton<PlayerManager>.Instance.transform.position);
        if (needRecalculate || !isBuilt || !playerCell.Equals(targetCell))
        {
            Recalculate(playerCell);
        }
    }

    /// <summary>
    /// The normalized direction to walk from worldPosition: towards the centre of the next cell
    /// on the path. Straight at the player from the player's own cell, outside the field and
    /// where the field does not reach.
    /// </summary>
    public Vector2 GetDirection(Vector3 worldPosition)
    {
        Vector2 toPlayer = ((Vector2)(Singleton<PlayerManager>.Instance.transform.position - worldPosition)).normalized;
        if (!isBuilt)
        {
            return toPlayer;
        }

        Vector3Int cell = obstacleTilemap.WorldToCell(worldPosition);
        int x = cell.x - targetCell.x + fieldRadius;
        int y = cell.y - targetCell.y + fieldRadius;
        if (x < 0 || y < 0 || x >= size || y >= size)
        {
            return toPlayer;
        }

        int next = nextCells[y * size + x];
        if (next < 0)
        {
            return toPlayer;
        }

        Vector3Int nextCell = new Vector3Int(targetCell.x + next % size - fieldRadius, targetCell.y + next / size - fieldRadius, 0);
        Vector3 nextCenter = obstacleTilemap.GetCellCenterWorld(nextCell);
        return ((Vector2)(nextCenter - worldPosition)).normalized;
    }

    /// <summary>
    /// Dijkstra from the player's cell outwards over the free cells of the square around it.
    /// </summary>
    private void Recalculate(Vector3Int playerCell)
    {
        needRecalculate = false;
        isBuilt = true;
        targetCell = playerCell;
        size = fieldRadius * 2 + 1;

        int count = size * size;
        if (costs == null || costs.Length != count)
        {
            costs = new float[count];
            blocked = new bool[count];
            nextCells = new int[count];
        }

        BuildingObstacleRegistry registry = BuildingObstacleRegistry.Instance;
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                int index = y * size + x;
                Vector3Int cell = new Vector3Int(targetCell.x + x - fieldRadius, targetCell.y + y - fieldRadius, 0);
                blocked[index] = obstacleTilemap.HasTile(cell) || (registry != null && registry.IsBlocked(cell));
                costs[index] = float.MaxValue;
                nextCells[index] = -1;
            }
        }

        int start = fieldRadius * size + fieldRadius;
        costs[start] = 0f;
        PriorityQueue<int, float> open = new PriorityQueue<int, float>();
        open.Enqueue(start, 0f);

        while (open.TryDequeue(out int current, out float cost))
        {
            // A cell can be queued more than once; only its cheapest entry is expanded.
            if (cost > costs[current])
            {
                continue;
            }

            int cx = current % size;
            int cy = current / size;
            for (int d = 0; d < stepX.Length; d++)
            {
                int nx = cx + stepX[d];
                int ny = cy + stepY[d];
                if (nx < 0 || ny < 0 || nx >= size || ny >= size)
                {
                    continue;
                }

                int neighbour = ny * size + nx;
                if (blocked[neighbour])
                {
                    continue;
                }
                // A diagonal step needs both cells beside it free, so paths don't clip corners.
                if (stepX[d] != 0 && stepY[d] != 0 && (blocked[cy * size + nx] || blocked[ny * size + cx]))
                {
                    continue;
                }

                float newCost = cost + stepCost[d];
                if (newCost < costs[neighbour])
                {
                    costs[neighbour] = newCost;
                    // The neighbour was reached from current, so walking from it leads to current.
                    nextCells[neighbour] = current;
                    open.Enqueue(neighbour, newCost);
                }
            }
        }
    }
}
