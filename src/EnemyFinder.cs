/*
 * Provides static enemy queries that all filter physics hits to the EnemyHurt layer and keep only
 * colliders carrying an EnemyHurtCollision. GetNearestEnemy returns circle hits sorted nearest
 * first, optionally skipping one EnemyManager. GetRangeEnemy returns circle hits in random order.
 * GetRangeEnemyByMaxHp returns circle hits sorted by enemyData.Hp, highest first.
 * GetRectRangeEnemy returns hits inside a rotated box and only sorts them by distance when it must
 * trim the list. In every query, count caps the result size.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnemyFinder : MonoBehaviour
{
    // 按“离 position 距离从近到远”排序后，返回最近的 count 个敌机
    public static List<EnemyHurtCollision> GetNearestEnemy(Vector2 position, float radius, int count = int.MaxValue, EnemyManager excludedTarget = null)
    {
        // 1. 查询范围内所有碰撞体（只筛选 EnemyHurt 层）
        LayerMask enemyLayer = LayerMask.GetMask(LayerTag.EnemyHurt.ToString());
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(position, radius, enemyLayer);
    
        // 2. 提取敌机 + 记录距离（用元组保存敌机脚本和距离，方便排序后提取）
        List<(EnemyHurtCollision enemy, float distance)> enemyWithDistance = new List<(EnemyHurtCollision, float)>();
        foreach (Collider2D hitCol in hitColliders)
        {
            EnemyHurtCollision enemy = hitCol.GetComponent<EnemyHurtCollision>();
            if (enemy == null) continue; // 跳过没挂敌机脚本的碰撞体
            // The exclusion compares the owning EnemyManager, so all hurt colliders of that enemy
            // are skipped.
            if (excludedTarget != null && excludedTarget == enemy.enemyManager)
                continue;
            // Distance is measured to the collider's transform position, not to the enemy root.
            float distUu = Vector2.Distance(position, hitCol.transform.position);
            enemyWithDistance.Add((enemy, distUu));
        }
    
        // 3. 按距离从近到远排序 + 取前 count 个敌机
        count = Mathf.Min(count, enemyWithDistance.Count); // 防止 count 比实际数量还多
        List<EnemyHurtCollision> nearestEnemies = enemyWithDistance
            .OrderBy(e => e.distance) // 按距离升序排序（从近到远）
            .Take(count)             // 只取前 count 个
            .Select(e => e.enemy)    // 提取出敌机脚本
            .ToList();
    
        return nearestEnemies;
    }

    public static List<EnemyHurtCollision> GetRangeEnemy(Vector2 position, float radius, int count)
    {
        LayerMask enemyLayer = LayerMask.GetMask(LayerTag.EnemyHurt.ToString());
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(position, radius, enemyLayer);

        List<EnemyHurtCollision> hurtEnemies = new List<EnemyHurtCollision>();
        foreach (Collider2D hitCol in hitColliders)
        {
            EnemyHurtCollision enemy = hitCol.GetComponent<EnemyHurtCollision>();
            if (enemy != null)
            {
                hurtEnemies.Add(enemy);
            }
        }

        // A zero or negative count stays below the list size, and Take then yields an empty list.
        count = Mathf.Min(count, hurtEnemies.Count);
        List<EnemyHurtCollision> nearestEnemies = hurtEnemies
            .OrderBy(e => Random.value) // 随机打乱顺序
            .Take(count) // 只取前 count 个
            .ToList();

        return nearestEnemies;
    }

    public static List<EnemyHurtCollision> GetRangeEnemyByMaxHp(Vector2 position, float radius, int count)
    {
        LayerMask enemyLayer = LayerMask.GetMask(LayerTag.EnemyHurt.ToString());
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(position, radius, enemyLayer);

        List<EnemyHurtCollision> hurtEnemies = new List<EnemyHurtCollision>();
        foreach (Collider2D hitCol in hitColliders)
        {
            EnemyHurtCollision enemy = hitCol.GetComponent<EnemyHurtCollision>();
            if (enemy != null)
            {
                hurtEnemies.Add(enemy);
            }
        }

        hurtEnemies = hurtEnemies
            .OrderByDescending(e => e.enemyManager.EnemyStats.enemyData.Hp)
            .ToList();
        // Trimming happens after the full sort, so the result is the top count by that Hp value.
        count = Mathf.Min(count, hurtEnemies.Count);
        List<EnemyHurtCollision> nearestEnemies = hurtEnemies
            .Take(count) // 只取前 count 个
            .ToList();

        return nearestEnemies;
    }

    /// <summary>
    /// 获取按 angle 旋转的矩形范围内的敌人。
    /// 数量超出 count 时，按离中心距离从近到远取前 count 个。
    /// </summary>
    /// <param name="center">矩形中心世界坐标（矩形的几何中心）。</param>
    /// <param name="size">矩形大小。</param>
    /// <param name="angle">矩形旋转角度（度）。</param>
    /// <param name="count">最多返回的敌人数量（≤0 表示返回全部符合条件的敌人）。</param>
    /// <returns>符合条件的 EnemyHurtCollision 列表。</returns>
    public static List<EnemyHurtCollision> GetRectRangeEnemy(
        Vector2 center,
        Vector2 size,
        float angle = 0f,
        int count = -1)
    {
        LayerMask enemyLayer = LayerMask.GetMask(LayerTag.EnemyHurt.ToString());

        // OverlapBoxAll 会基于 angle 旋转盒子，返回与中心点 center 对齐的盒子
        Collider2D[] hitColliders = Physics2D.OverlapBoxAll(center, size, angle, enemyLayer);

        List<EnemyHurtCollision> resultList = new List<EnemyHurtCollision>();
        foreach (Collider2D hitCol in hitColliders)
        {
            EnemyHurtCollision enemy = hitCol.GetComponent<EnemyHurtCollision>();
            if (enemy != null)
            {
                resultList.Add(enemy);
            }
        }

        // When count is zero or negative, or the hits already fit, the list is returned in
        // physics-query order, unsorted.
        if (count > 0 && resultList.Count > count)
        {
            return resultList
                .OrderBy(e => Vector2.Distance(center, e.transform.position))
                .Take(count)
                .ToList();
        }

        return resultList;
    }
}
