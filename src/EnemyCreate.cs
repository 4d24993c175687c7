using UnityEngine;

public class EnemyCreate:MonoBehaviour
{
    /// <summary>
    /// Spawns from the pool and re-initialises it. The stats bonus is set before IniData, so the
    /// enemy starts at the full HP of its bonused maximum. The enemy is registered in
    /// ScenePlayerData.enemies.
    /// </summary>
    public static T CreateEnemy<T>(int enemyId,Vector2 pos,float statsBonus = 1f) where T:EnemyManager
    {
        var enemy = UISingleton<EnemyPool>.Instance.SpawnEnmey(enemyId);
        enemy.transform.parent = UISingleton<GameManager>.Instance.enemyLayer;
        enemy.transform.position = pos;
        // Pooled objects may already carry these components, hence GetOrAdd instead of Add.
        var buff = enemy.GetOrAddComponent<BuffManager>();
        var enemyManager = enemy.GetOrAddComponent<T>();
        enemyManager.Id = enemyId;
        enemyManager.buffManager = buff;
        enemyManager.EnemyStats.SetMapLevelStatsBonus(statsBonus);
        enemyManager.IniData();

        ScenePlayerData.enemies.Add(enemyManager);
        return enemyManager;
    }

    public static EnemyManager CreateEnemy(int enemyId,Vector2 pos,float statsBonus = 1f)
    {
        return CreateEnemy<EnemyManager>(enemyId,pos,statsBonus);
    }
}
