/*
 * Keeps run-wide stage modifiers in static fields, so every reader shares one set of values
 * without needing an instance. InitStageConfig resets them to zero, false and a default reward,
 * and LevelEvent.SpawnCount reads EnemyCountBonus from here.
 */
using UnityEngine;

public class MapLevelStageConfig : MonoBehaviour
{
    public static int Stage;
    public static float EnemyAttackBonus;
    public static float EnemyHpBonus;
    public static float EnemyShieldBonus;
    public static float EnemyCountBonus;
    public static float ExpReduceBonus;
    public static float UpgradeCountBonus;
    public static float PlayerDamageReduceBonus;
    public static float PlayerHpReduceBonus;
    public static bool UpgradeResetDisable;
    public static bool UpgradeDeleteDisable;
    public static bool UpgradeRecordDisable;
    
    /// <summary>
    /// Matches the reward InitStageConfig builds: attack 10–11, interval 1–1.2, green quality.
    /// Resetting assigns a new object, so any code still holding the old reference keeps that
    /// reference.
    /// </summary>
    public static MapLevelStageReward mapLevelStageReward = new MapLevelStageReward(new Vector2Int(10, 11), new Vector2(1f, 1.2f), QualityType.Green);

    public static void InitStageConfig()
    {
        Stage = 0;
        EnemyAttackBonus = 0f;
        EnemyHpBonus = 0f;
        EnemyShieldBonus = 0f;
        EnemyCountBonus = 0f;
        ExpReduceBonus = 0f;
        UpgradeCountBonus = 0f;
        PlayerDamageReduceBonus = 0f;
        PlayerHpReduceBonus = 0f;
        UpgradeResetDisable = false;
        UpgradeDeleteDisable = false;
        UpgradeRecordDisable = false;
        mapLevelStageReward = new MapLevelStageReward(new Vector2Int(10, 11), new Vector2(1f, 1.2f), QualityType.Green);
    }
}
