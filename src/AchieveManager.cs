using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>
/// 成就管理
/// Checks the achievements of the AchieveDatabase against the values the game reports. Each
/// condition of an AchieveData is one achievement, named "{type}_{condition index}". For the types
/// that report which boss, map or talent it was, the value must equal the condition's Param1; for
/// the others it must reach Param1. Steam keeps unlocked achievements; no Steam client runs here
/// (SteamManager.Initialized is false), so a reached one is logged. The career counters behind them
/// (forges, graves, chests, mine carts) stay in the save.
/// </summary>
public static class AchieveManager
{
    /// <summary>
    /// Achievements already reached this session, so each one is reported only once. The set is
    /// not saved: the next load's SyncCareerProgressAchievements reports the career ones again.
    /// </summary>
    private static readonly HashSet<string> reachedAchieves = new HashSet<string>();

    /// <summary>
    /// An event that happened once, e.g. a speed kill: counts as the value 1.
    /// </summary>
    public static void CheckAchieve(AchieveType type)
    {
        CheckAchieve(type, 1f);
    }

    public static void CheckAchieve(AchieveType type, float value)
    {
        AchieveDatabase achieveDatabase = Singleton<DataSource>.Instance.achieveDatabase;
        foreach (AchieveData data in achieveDatabase.GetDatas())
        {
            if (data.Type != type)
            {
                continue;
            }
            for (int i = 0; i < data.Conditions.Count; i++)
            {
                if (IsReached(type, data.Conditions[i].Param1, value))
                {
                    Reach(type + "_" + i);
                }
            }
        }
    }

    /// <summary>
    /// Boss id, map index and talent id name one thing, so only that one counts. Every other type
    /// reports a count or a grade, which reaches every condition at or below it.
    /// </summary>
    private static bool IsReached(AchieveType type, float param, float value)
    {
        switch (type)
        {
            case AchieveType.KillBoss:
            case AchieveType.MapClear:
            case AchieveType.TalentActive:
                return value == param;
            default:
                return value >= param;
        }
    }

    private static void Reach(string achieveName)
    {
        if (!reachedAchieves.Add(achieveName))
        {
            return;
        }
        if (!SteamManager.Initialized)
        {
            Debug.Log($"成就达成 {achieveName}: Steam is not available, not unlocked there.");
            return;
        }
        SteamUserStats.SetAchievement(achieveName);
        SteamUserStats.StoreStats();
    }

    /// <summary>
    /// Called once the save is loaded: reports every achievement the career progress in the save
    /// already reaches, so one reached while Steam was away is unlocked on a later start.
    /// </summary>
    public static void SyncCareerProgressAchievements()
    {
        AppSaveData saveData = AppData.saveData;

        CheckAchieve(AchieveType.ForgeWeapon, saveData.forgeTotalTimes);
        if (saveData.forgeTotalTimes > 0)
        {
            CheckAchieve(AchieveType.ForgeFirst);
        }

        CheckAchieve(AchieveType.AtrAdvUnlock, CharactersAdvManager.GetCurLevel());

        foreach (int talentId in saveData.TalentItems.Keys)
        {
            CheckAchieve(AchieveType.TalentActive, talentId);
        }

        // The same map clears as UIGameWin.ClearLevel: level 3 and level 6 at difficulty index 2
        // stand for maps 0 and 1.
        if (IsLevelCleared(saveData, 3, 2))
        {
            CheckAchieve(AchieveType.MapClear, 0);
        }
        if (IsLevelCleared(saveData, 6, 2))
        {
            CheckAchieve(AchieveType.MapClear, 1);
        }
    }

    private static bool IsLevelCleared(AppSaveData saveData, int levelId, int difficultyIndex)
    {
        LevelRecord record = saveData.levelRecords.Find(r => r.levelId == levelId);
        return record != null && record.difficultyRecords.Count > difficultyIndex && record.difficultyRecords[difficultyIndex].cleared;
    }

    /// <summary>
    /// 打开墓碑
    /// </summary>
    public static void OnGraveOpened()
    {
        AppData.saveData.gravesOpenedTotal++;
    }

    /// <summary>
    /// 打开宝箱
    /// </summary>
    public static void OnChestOpened()
    {
        AppData.saveData.chestsOpenedTotal++;
    }

    /// <summary>
    /// 矿车运送
    /// </summary>
    public static void OnMineCartUsed()
    {
        AppData.saveData.mineCartUsedTotal++;
    }

    /// <summary>
    /// Called after AppData.RecordForgeTimes has counted the forge: the first forge, and the grade
    /// of the forged weapon (QualityType value, White = 1 ... Red = 6).
    /// </summary>
    public static void OnWeaponForged(QualityType quality)
    {
        CheckAchieve(AchieveType.ForgeFirst);
        CheckAchieve(AchieveType.ForgeQuality, (int)quality);
    }

    /// <summary>
    /// 本局获得法术
    /// </summary>
    public static void OnSpellGainedInRun()
    {
        ScenePlayerData.spellsGainedThisRun++;
        CheckAchieve(AchieveType.GainSpell, ScenePlayerData.spellsGainedThisRun);
    }

    /// <summary>
    /// A level won without leaving early: the clear itself, a clear at full health, and a clear
    /// without any spell gained this run.
    /// </summary>
    public static void CheckRunEndAchievements()
    {
        CheckAchieve(AchieveType.ClearRun);

        CharacterStats characterStats = Singleton<PlayerManager>.Instance.CharacterStats;
        if (characterStats.CurrentHp >= characterStats.Hp)
        {
            CheckAchieve(AchieveType.FullHpClear);
        }

        if (ScenePlayerData.spellsGainedThisRun == 0)
        {
            CheckAchieve(AchieveType.NoSpellClear);
        }
    }
}
