using UnityEngine;

public class EnemyCreate:MonoBehaviour
{
    /// <summary>
    /// Spawns from the pool and re-initialises it. IniData runs before the stats bonus, so the
    /// bonus scales freshly reset stats. The enemy is registered in ScenePlayerData.enemies.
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
        enemyManager.IniData();
        enemyManager.EnemyStats.SetMapLevelStatsBonus(statsBonus);

        ScenePlayerData.enemies.Add(enemyManager);
        return enemyManager;
    }

    public static EnemyManager CreateEnemy(int enemyId,Vector2 pos,float statsBonus = 1f)
    {
        return CreateEnemy<EnemyManager>(enemyId,pos,statsBonus);
    }
}
