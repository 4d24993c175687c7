/*
 * Derives an enemy's live max HP and attack from its data, a per-map scaling bonus, per-enemy shop
 * multipliers and stage-wide bonuses. Bosses ignore all scaling and use their raw values. Elites
 * and tanks have the map bonus reduced or capped before it is applied. Hp holds current health and
 * is set by other code.
 */
using System;
using UnityEngine;

[Serializable]
public class EnemyStats
{
    public EnemyData enemyData;
    public float Hp;
    public int Id => enemyData.Id;
    float mapLevelStatsBonus = 1f;

    public float MaxHP
    {
        get
        {
            float mapLevelStatsBonus = this.mapLevelStatsBonus;
            var level = UISingleton<GameManager>.Instance.mapLevelManager.difficultyLevel;
            if (enemyData.IsBoss)
            {
                mapLevelStatsBonus = 1f;
            }
            else if (enemyData.IsElte)
            {
                // Lerp clamps t to 0..1, so elites bottom out at 0.8 from difficulty 25 up; at
                // level 10, t = 0.4 gives 0.92.
                float ratio = Mathf.Lerp(1f, 0.8f, level / 25f);
                mapLevelStatsBonus = this.mapLevelStatsBonus * ratio;
            }
            else if (enemyData.IsTank)
            {
                // Tanks fall to 0.65 from difficulty 20 up; at level 10 the ratio is 0.825.
                float ratio = Mathf.Lerp(1f, 0.65f, level / 20f);
                mapLevelStatsBonus = this.mapLevelStatsBonus * ratio;
            }

            var bonus = AppData.GetCurLevelMul(enemyData.Id);
            
            var shopHpBonus = 1f;
            if (bonus != null)
            {
                shopHpBonus = bonus.hpBonus;
            }

            float maxHP = 0;
            if (enemyData.IsBoss)
            {
                maxHP = enemyData.Hp;
                return maxHP;
            }

            // For example, an elite with Hp 100, shop bonus 1.2, stage bonus 0.5, map bonus 2 and
            // level 10 gets 100 × 1.2 × 1.5 × 2 × 0.92 = 331.2.
            maxHP = (enemyData.Hp * shopHpBonus) * (1 + MapLevelStageConfig.EnemyHpBonus) * mapLevelStatsBonus;
            return maxHP;
        }
    }

    public void SetMapLevelStatsBonus(float value) => mapLevelStatsBonus = value;

    [Tooltip("攻击力")]
    public float Attack
    {
        get
        {
            var mapLevelStatsBonus = this.mapLevelStatsBonus;
            float Max = 2f;
            if (ScenePlayerData.isGameTimeStopped)
            {
                // A zero in the shared static baseline counts as unset, so the first Attack read
                // after time stops records the current map bonus there.
                if (ScenePlayerData.gameTimeStopMapLevelStatsBonus == 0f)
                {
                    ScenePlayerData.gameTimeStopMapLevelStatsBonus = this.mapLevelStatsBonus;
                }

                // The cap grows as the map bonus rises past the recorded baseline; a rise of 0.5
                // turns the cap of 2 into 3.
                Max *= 1f + (this.mapLevelStatsBonus - ScenePlayerData.gameTimeStopMapLevelStatsBonus);
            }

            if (enemyData.IsBoss)
            {
                mapLevelStatsBonus = 1f;
            }
            else if (enemyData.IsElte)
            {
                // Elites scale at 40% of the map bonus, capped at 1.5 regardless of the time-stop
                // cap.
                mapLevelStatsBonus = Mathf.Min(this.mapLevelStatsBonus * 0.4f, 1.5f);
            }
            else if (enemyData.IsTank)
            {
                mapLevelStatsBonus = Mathf.Min(this.mapLevelStatsBonus * 0.4f, Max);
            }
            else
            {
                // Normal enemies scale at 60%; a map bonus of 5 gives 3, which the default cap
                // cuts to 2.
                mapLevelStatsBonus = Mathf.Min(this.mapLevelStatsBonus * 0.6f, Max);
            }

            var bonus = AppData.GetCurLevelMul(enemyData.Id);

            var shopAttackBonus = 1f;
            if (bonus != null)
            {
                shopAttackBonus = bonus.attackBonus;
            }

            float attack = 0;
            if (enemyData.IsBoss)
            {
                attack = enemyData.Attack;
                return attack;
            }

            attack = (enemyData.Attack * shopAttackBonus) * (1 + MapLevelStageConfig.EnemyAttackBonus) *
                     mapLevelStatsBonus;
            return attack;
        }
    }

    [Tooltip("防御力")]
    public float Defense => enemyData.Defense;

    [Tooltip("攻击间隔")]
    public float AttackCooldown => enemyData.AttackCooldown;

    [Tooltip("移动速度")]
    public float MoveSpeed => enemyData.MoveSpeed;
}
