/*
 * Static run state reachable from any code without an instance: currencies, level and experience,
 * timers, combat bonus counters, item lists and scene object references. InitData resets most of
 * it before a run. It also reaches into other systems, setting the player's dash charges and
 * closing the bag slots recorded in tempOpenBagSlots. IsGetMagnet is a roll whose chance grows
 * with each miss.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScenePlayerData
{
    public static long goinNum;
    public static long SoulThread;
    public static long SoulIngot;
    public static long SoulDust;
    public static long Crystal;
    public static bool isStopTimer = false;
    public static bool isGameTimeStopped = false;
    public static GameObject exitBuilding;
    public static bool isTimerFinished;
    public static bool isFindExitBuilding;
    public static Vector3 curBossPoint;
    // 玩家等级
    public static int level = 1;
    public static int maxSpellCount = 4;
    // 复活次数
    public static int reviveCount = 0;
    // 拾取的卷轴数量
    public static int spellsGainedThisRun = 0;
    public static bool firstMineCartSpawned = false;
    public static bool lastProgressMineCartSpawned = false;
    public static int useActiveItemTimes = 0;
    public static float weaponMaterialDropBonus = 0;
    public static float useBuilding11Times = 0;
    public static float upgrade510AccValue = 0f;
    public static float upgrade503AccValue = 0f;
    public static float upgrade504AccValue = 0f;
    public static float characterAdvDefenseLightTimeCount = 0f;
    public static List<BagItemBase> teleportItems = new List<BagItemBase>();
    public static List<AffixesTypeValue> altarAttrList = new List<AffixesTypeValue>();
    public static List<ItemDrop> dropItems = new List<ItemDrop>();
    public static List<BagItemBase> mineCarItems = new List<BagItemBase>();
    public static List<SaveItemData> mineCarSaveItems = new List<SaveItemData>();
    public static int mineCarTransportTimes = 0;
    public static int willDeadTimes = 0;
    public static BuffType attackBuffType = BuffType.None;
    public static bool startWithExtraSpellUsed = false;
    public static List<BagItemBase> keepItems = new List<BagItemBase>();
    public static List<UpgradeChoiceDataInfo> upgradeChoiceDatas = new List<UpgradeChoiceDataInfo>();
    public static List<GameObject> totalCoinsAndExps = new List<GameObject>();
    public static List<EnemyManager> enemies = new List<EnemyManager>();
    /// <summary>
    /// Coordinates of bag slots opened only for the current run. InitData closes each one and then
    /// empties the list.
    /// </summary>
    public static List<Vector2Int> tempOpenBagSlots = new List<Vector2Int>();

    /// <summary>磁铁获得概率</summary>
    public static float magnetDropRate = 0f;
    /// <summary>
    /// Counts the magnets won; once it is non-zero, the drop chance grows more slowly.
    /// </summary>
    public static int magnetGetNum = 0;
    /// <summary>
    /// Rolls Random.value in [0, 1] against the current rate. A hit resets the rate to 0 and counts
    /// the magnet; a miss raises the rate by 0.08 before the first magnet and by 0.04 after it.
    /// Because the rate starts at 0, the first call always misses. Before any magnet, the 13th miss
    /// lifts the rate to 1.04, so the 14th call always hits.
    /// </summary>
    public static bool IsGetMagnet()
    {
        if (Random.value < magnetDropRate)
        {
            magnetDropRate = 0f;
            magnetGetNum++;
            return true;
        }
        else
        {
            if (magnetGetNum == 0) magnetDropRate += 0.08f;
            else magnetDropRate += 0.04f;
            return false;
        }
    }

    /// <summary>世界BOSS是否死亡</summary>
    public static bool isBossDead = false;
    /// <summary>特殊武器掉落标记</summary>
    public static bool specialSuperWeaponDropped = false;

    /// <summary>虚无时间-暴击几率加成</summary>
    public static float advCritChangeBonus = 0f;
    /// <summary>虚无时间-暴击伤害继续加成时长计时</summary>
    public static float advCritDamageBonusTimeCount = 0f;
    /// <summary>虚无时间-暴击攻速加成计时</summary>
    public static float advCritAttackSpeedBonusTimeCount = 0f;
    /// <summary>虚无时间-继续暴击伤害达到几倍时还有加成</summary>
    public static int advCritContinueTimes = 0;
    /// <summary>虚无时间-继续暴击伤害加成倍数</summary>
    public static int advCritContinueAddTimes = 0;
    /// <summary>虚无时间-魔法伤害加成时长计时</summary>
    public static float advMagicDamageBonusTimeCount = 0f;
    /// <summary>虚无时间-停表地图关卡属性加成</summary>
    public static float gameTimeStopMapLevelStatsBonus = 0f;
    /// <summary>虚无时间-全局敌人停止行动标记</summary>
    public static bool isStopAllEnemy = false;

    /// <summary>
    /// Run statistics, each zeroed by InitData.
    /// </summary>
    public static float fightDuration = 0f;
    public static float totalDamage = 0f;
    public static int killEnemyNum = 0;
    public static float currentTotalExp = 0f;
    public static float totalExp = 0f;

    /// <summary>新手引导战斗标记</summary>
    public static bool isBattleGuiding = false;

    /// <summary>
    /// Resets run state for a new run. The dash call and the bag slot loop come last and use
    /// PlayerManager and PlayerBagGrid, so both must already be set up.
    /// </summary>
    public static void InitData()
    {
        goinNum = 0;
        level = 1;
        currentTotalExp = 0;
        totalExp = 0;
        fightDuration = 0;
        totalDamage = 0;
        killEnemyNum = 0;
        isBossDead = false;
        specialSuperWeaponDropped = false;
        attackBuffType = BuffType.None;
        weaponMaterialDropBonus = 0;
        magnetDropRate = 0f;
        magnetGetNum = 0;
        isStopTimer = false;
        isTimerFinished = false;
        isBattleGuiding = false;
        isFindExitBuilding = false;
        lastProgressMineCartSpawned = false;
        gameTimeStopMapLevelStatsBonus = 0;
        useBuilding11Times = 0;
        upgrade503AccValue = 0;
        upgrade504AccValue = 0;
        upgrade510AccValue = 0;
        characterAdvDefenseLightTimeCount = 0f;
        keepItems.Clear();
        altarAttrList.Clear();
        upgradeChoiceDatas.Clear();
        teleportItems.Clear();
        enemies.Clear();
        dropItems.Clear();
        mineCarItems.Clear();
        mineCarSaveItems.Clear();
        mineCarTransportTimes = 0;
        isGameTimeStopped = false;
        SoulDust = 0L;
        SoulIngot = 0;
        SoulThread = 0;
        Crystal = 0;
        willDeadTimes = 0;
        startWithExtraSpellUsed = false;
        spellsGainedThisRun = 0;
        firstMineCartSpawned = false;

        advMagicDamageBonusTimeCount = 0f;
        advCritChangeBonus = 0f;
        advCritDamageBonusTimeCount = 0f;
        advCritAttackSpeedBonusTimeCount = 0f;
        advCritContinueTimes = 0;
        advCritContinueAddTimes = 0;

        // 初始冲刺次数
        Singleton<PlayerManager>.Instance.PlayerDash.SetMaxCharges(AppData.initDashTimes, true);
        // 解锁临时增加格子
        foreach (Vector2Int coord in tempOpenBagSlots)
        {
            // Sets isOpen to false on grid 0 at each recorded coordinate, undoing the temporary
            // opening.
            PlayerBagGrid.Instance.slots[0][coord].isOpen = false;
        }
        // Cleared afterwards so the same coordinates are not closed again on the next reset.
        tempOpenBagSlots.Clear();
    }
}
