/*
 * Scatters points so no two lie closer than a minimum distance. A random active point spawns
 * candidates in the ring between one and two times that distance; accepted candidates become
 * active, and a point is retired once all its attempts fail. A grid with cells of distance/√2
 * holds at most one point per cell, so each spacing check scans only the 5×5 cells around a
 * candidate. One overload fills a rectangle and rejects obstacle tiles; the other fills a disc
 * around a centre.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class PoissonDiskSampling
{
    /// <summary>
    /// Points are local to the rectangle from (0,0) to sampleRegionSize; worldOffset is used only
    /// to place them on the obstacle tilemap.
    /// </summary>
    public static List<Vector2> GeneratePoints(float radius, Vector2 sampleRegionSize,Vector2 worldOffset,int numSamplesBeforeRejection = 60)
    {
        // 计算网格大小
        float cellSize = radius / Mathf.Sqrt(2);
        // Grid cells hold a 1-based index into points, with 0 meaning empty; radius 1 and a 10×10
        // region give cellSize ≈ 0.707 and a 15×15 grid.
        int[,] grid = new int[Mathf.CeilToInt(sampleRegionSize.x / cellSize), 
            Mathf.CeilToInt(sampleRegionSize.y / cellSize)];
        List<Vector2> points = new List<Vector2>();
        List<Vector2> activeSamples = new List<Vector2>();

        // 添加第一个点（在区域中心）
        var firstPoint = sampleRegionSize / 2;
        // The centre seeds the active list only: it is not added to points or the grid, so it is
        // not returned and candidates are not spaced against it.
        activeSamples.Add(firstPoint);

        // 主循环
        while (activeSamples.Count > 0)
        {
            // 随机选择一个活跃点
            int spawnIndex = Random.Range(0, activeSamples.Count);
            Vector2 spawnCenter = activeSamples[spawnIndex];
            bool candidateAccepted = false;
            
            // 尝试生成候选点
            for (int i = 0; i < numSamplesBeforeRejection; i++)
            {
                // 在最小和最大半径之间随机生成点
                float angle = Random.value * Mathf.PI * 2;
                Vector2 dir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
                Vector2 candidate = spawnCenter + dir * Random.Range(radius, 2 * radius);
                
                // 检查候选点是否有效
                if (IsValid(candidate, sampleRegionSize, cellSize, radius, points, grid) && !IsObstacle(candidate, worldOffset))
                {
                    // IsValid runs first, so the tilemap lookup happens only for candidates in
                    // bounds and far enough from every point; an obstacle rejection still uses up
                    // an attempt.
                    points.Add(candidate);
                    activeSamples.Add(candidate);
                    // Stores points.Count after the add, i.e. index + 1, the 1-based form IsValid
                    // reads back.
                    grid[(int)(candidate.x / cellSize), (int)(candidate.y / cellSize)] = points.Count;
                    candidateAccepted = true;
                    break;
                }
            }

            // 如果所有尝试都失败，移除当前活跃点
            if (!candidateAccepted)
            {
                // Retiring spawn points is what ends the loop: once every active point has failed
                // all its attempts, the list is empty.
                activeSamples.RemoveAt(spawnIndex);
            }
        }
        return points;
    }
    
    /// <summary>
    /// Returns world points around center, within radius of it and at least minDist apart, with
    /// center itself first.
    /// </summary>
    public static List<Vector3> GeneratePoints(Vector3 center, float radius, float minDist, int maxAttempts = 30)
    {
        float cellSize = minDist / Mathf.Sqrt(2);
        int gridWidth = Mathf.CeilToInt(radius * 2 / cellSize);
        int gridHeight = Mathf.CeilToInt(radius * 2 / cellSize);
    
        // Cells are indexed with an offset of radius, so the disc from −radius to +radius maps
        // onto 0..gridWidth−1.
        Vector2[,] grid = new Vector2[gridWidth, gridHeight];
        List<Vector2> points = new List<Vector2>();
        List<Vector2> activePoints = new List<Vector2>();
    
        // 初始化第一个点
        Vector2 firstPoint = Vector2.zero;
        // The origin point is never written into the grid, since Vector2.zero also marks empty
        // cells, so later points are spaced against it directly.
        points.Add(firstPoint);
        activePoints.Add(firstPoint);
        
        while (activePoints.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, activePoints.Count);
            Vector2 toCheck = activePoints[index];
            bool found = false;
        
            for (int i = 0; i < maxAttempts; i++)
            {
                float angle = UnityEngine.Random.value * Mathf.PI * 2;
                float distance = UnityEngine.Random.Range(minDist, 2 * minDist);
                Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            
                Vector2 candidate = toCheck + offset * distance;
            
                // 检查是否在圆内
                if (candidate.magnitude > radius)
                    continue;
                if (Vector2.Distance(candidate, firstPoint) < minDist)
                    continue;
            
                // 检查网格空间
                int gridX = Mathf.FloorToInt((candidate.x + radius) / cellSize);
                // With radius 5 and minDist 1, cellSize ≈ 0.707 and the grid is 15×15; a candidate
                // at (−4.6, 2.1) lands in cell (0, 10).
                int gridY = Mathf.FloorToInt((candidate.y + radius) / cellSize);
            
                bool neighborsValid = true;
            
                // 检查周围邻居
                for (int x = Mathf.Max(0, gridX - 2); x <= Mathf.Min(gridX + 2, gridWidth - 1); x++)
                {
                    for (int y = Mathf.Max(0, gridY - 2); y <= Mathf.Min(gridY + 2, gridHeight - 1); y++)
                    {
                        if (grid[x, y] != Vector2.zero && Vector2.Distance(candidate, grid[x, y]) < minDist)
                        {
                            neighborsValid = false;
                            break;
                        }
                    }
                }
            
                if (neighborsValid)
                {
                    points.Add(candidate);
                    activePoints.Add(candidate);
                    // One slot per cell is enough: the cell diagonal equals minDist, so two
                    // accepted points can never share a cell.
                    grid[gridX, gridY] = candidate;
                    found = true;
                    break;
                }
            }
        
            if (!found)
            {
                activePoints.RemoveAt(index);
            }
        }
    
        // 转换为世界坐标
        var worldPoints = new List<Vector3>();
        foreach (Vector2 point in points)
        {
            worldPoints.Add(center + new Vector3(point.x, point.y, 0));
        }
    
        return worldPoints;
    }

    // 检查候选点是否有效
    private static bool IsValid(Vector2 candidate, Vector2 sampleRegionSize, float cellSize, float radius,List<Vector2> points, int[,] grid)
    {
            
        // 检查边界
        if (candidate.x < 0 || candidate.x >= sampleRegionSize.x || 
            candidate.y < 0 || candidate.y >= sampleRegionSize.y)
            return false;

        // 计算所在网格位置
        int gridX = (int)(candidate.x / cellSize);
        int gridY = (int)(candidate.y / cellSize);
        
        // 检查周围2格范围内的邻居
        int minX = Mathf.Max(0, gridX - 2);
        // A margin of two cells covers every cell within radius of the candidate, because each
        // cell is radius/√2 wide.
        int maxX = Mathf.Min(gridX + 2, grid.GetLength(0) - 1);
        int minY = Mathf.Max(0, gridY - 2);
        int maxY = Mathf.Min(gridY + 2, grid.GetLength(1) - 1);

        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                int pointIndex = grid[x, y] - 1;
                if (pointIndex != -1)
                {
                    float sqrDst = (candidate - points[pointIndex]).sqrMagnitude;
                    // Squared distances avoid a square root; any neighbour closer than radius
                    // rejects the candidate.
                    if (sqrDst < radius * radius)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }
    
    // 检查点是否在障碍物位置
    private static bool IsObstacle(Vector2 localPos, Vector2 worldOffset)
    {
        Vector3 worldPos = (Vector3)localPos + new Vector3(worldOffset.x, worldOffset.y, 0);
        // GameManager's singleton instance and its map manager must exist whenever the rectangle
        // overload runs.
        Tilemap obstacleMap = UISingleton<GameManager>.Instance.mapManager.obstacleTilemap;
        Vector3Int cellPos = obstacleMap.WorldToCell(worldPos);
        return obstacleMap.HasTile(cellPos);
    }
}
