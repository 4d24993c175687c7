/*
 * Keeps the game's shared static state and the helpers built on it: the persisted AppSaveData, the
 * selected map level and difficulty, and the item being dragged. LoadData fills saveData once,
 * from Steam Remote Storage when available or else from a JSON file under persistentDataPath, and
 * then rebuilds talent bonuses. SaveData writes the whole object back the same way, and most
 * members that change saveData call it straight afterwards. Many values are computed from
 * TalentManager.talentBonus and CharactersAdvManager nodes on every read rather than stored. Bag
 * queries read page 0 of PlayerBagGrid to resolve star-point links between items, and other
 * helpers roll loot and qualities, format numbers for UI and match material sets against fixed
 * weapon recipes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DG.Tweening;
using Newtonsoft.Json;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class AppData
{
    public static bool isDirectEnterGame = true;
    public static float damageInterval = 0.3f;
    public static bool isBackdoorMode = false;
    public static bool isWebGame = false;
    public static bool isDemo = false;
    /// <summary>
    /// When true, SaveData and LoadData skip Steam entirely and use only the local file, and
    /// saveKey gets a name that embeds version.
    /// </summary>
    private static bool isLocalSave = false;
    /// <summary>
    /// Set at the end of LoadData so later calls return at once and do not replace in-memory
    /// changes with the stored copy.
    /// </summary>
    private static bool isLoadData = false;
    private static string version = "0.4.71";
    /// <summary>
    /// Starts as an empty object; LoadData either calls InitData on it or replaces it with the
    /// deserialized save, so a reference taken before loading can point at the replaced instance.
    /// </summary>
    public static AppSaveData saveData = new AppSaveData();
    /// <summary>
    /// Static field initializers run in textual order, so isLocalSave and version must stay
    /// declared above this field. With isLocalSave false the key is the fixed name, used both as
    /// the Steam cloud file name and as the local file name.
    /// </summary>
    private static string saveKey = isLocalSave ? $"SaveData-{version}.sav" : "DataSavefile.sav";
    /// <summary>
    /// Embeds version, so a version change gives a different audio config name.
    /// </summary>
    public static string audioSaveKey =$"audio_config-{version}.json";
    
    
    public static int[] demoUnLockIds = { 1,2,3,4,5,100,101,102,103,104,105,106,107,108,109,110,111,112,200,201,202,203,204,205,206,207,400,401 };
    
    /// <summary>
    /// Selected map level and difficulty index, defaulting to level 1 and difficulty 0; written by
    /// SetLevelInfo and read by GetCurLevelData, GetCurLevelMul and the drop-quality helpers to
    /// find the current stage reward.
    /// </summary>
    public static int curMapLevel = 1;
    public static int curMapLevelDifficulty = 0;
    public static int curMapIndex = 0;
    
    
    /// <summary>
    /// Twelve unit vectors 30 degrees apart, counterclockwise from +X in the XY plane: index i
    /// points at i*30 degrees, so index 3 is straight up and index 9 straight down.
    /// </summary>
    public static readonly Vector3[] PrecomputedDirs = {
        new Vector3(1, 0, 0),  // 0
        new Vector3(0.866f, 0.5f, 0), // 1
        new Vector3(0.5f,0.866f,0), // 2
        new Vector3(0, 1, 0), // 3
        new Vector3(-0.5f, 0.866f, 0), // 4
        new Vector3(-0.866f, 0.5f, 0), // 5
        new Vector3(-1, 0, 0), // 6
        new Vector3(-0.866f, -0.5f, 0), // 7
        new Vector3(-0.5f, -0.866f, 0), // 8
        new Vector3(0, -1, 0), // 9
        new Vector3(0.5f, -0.866f, 0), // 10
        new Vector3(0.866f, -0.5f, 0) // 11
    };

    /// <summary>
    /// Relative weights for GetRandomQuality; they total 100 here, but only their ratios matter
    /// because the roll runs over the sum of whichever entries are allowed.
    /// </summary>
    public static Dictionary<QualityType, float> qualityWeights = new Dictionary<QualityType, float>
    {
        { QualityType.White,  50f},
        { QualityType.Green, 30f },
        { QualityType.Blue,15f },
        { QualityType.Purple,4f },
        { QualityType.Orange,1f },
    };

    public static Dictionary<int, int> MagicToSuperWeapon = new Dictionary<int, int>
    {
        {42,31},
        {48,32},
        {54,34},
        {60,33},
        {66,35},
        {71,36},
        {76,37},
        {81,38},
        {86,39},
        {92,40},
        {98,41},
        {104,42},
        {109,61},
        {115,62},
        {123,63},
        {130,64},
        {137,65},
        {143,66},
        {146,67},
        {154,68},
        {161,69}
    };
    /// <summary>
    /// Returns the interval time between each repeated KnockBack application,
    /// i.e., how long to wait before the next KnockBack effect is applied.
    /// </summary>
    public static float knockBackInterval
    {
        get => 0.6f;
    }

    public static int refreshShopCost
    {
        get => 200;
    }

    public static int initSmeltCount
    {
        // Truncating cast of 20 scaled by one plus the talent value, so a value of -0.25 gives 15;
        // unlike the row costs below it is not clamped at zero.
        get => (int)(20 * (1f + TalentManager.talentBonus.soulIngotCostReduction));
    }

    public static int smeltRowCost
    {
        get
        {
            // A negative talent value lowers the cost: 10 * (1 - 0.35) = 6.5, which truncates to
            // 6. Values below -1 would make it negative, so it is clamped to 0.
            int cost = 10;
            cost = (int)(cost * (1f + TalentManager.talentBonus.minRangeUpgradeCostReduction));
            if (cost < 0)
            {
                cost = 0;
            }
            return cost;
        }
    }

    public static int reforgeRowCost
    {
        get
        {
            // Same scheme as smeltRowCost with a base of 20, so a talent value of -0.1 gives 18.
            int cost = 20;
            cost = (int)(cost * (1f + TalentManager.talentBonus.fixedEntryRecastCostReduction));
            if (cost < 0)
            {
                cost = 0;
            }
            return cost;
        }
    }

    public static int initReforgeCount
    {
        get => 30;
    }

    public static Vector2 materialAbsRate
    {
        get
        {
            // The lower bound defaults to 0.5 and is replaced only by a positive talent threshold;
            // it is capped at the upper bound 1, so a threshold of 0.7 yields (0.7, 1) and 1.3
            // yields (1, 1).
            float min = 0.5f;
            if (TalentManager.talentBonus.forgeAttributeMinThreshold > 0f)
            {
                min = TalentManager.talentBonus.forgeAttributeMinThreshold;
            }
            float max = 1f;
            if (min > max)
            {
                min = max;
            }
            return new Vector2(min, max);
        }
    }

    public static int weaponSmeltTimes
    {
        // One smelt by default plus any extra granted by talents.
        get => 1 + TalentManager.talentBonus.maxSmeltCount;
    }

    public static int initDashTimes
    {
        get
        {
            // Base of two dashes; MoveSpeed advancement node 0 adds its Bonus2 truncated to int
            // and node 4 adds one more, so with Bonus2 = 1 and both nodes present the result is 4.
            int times = 2;
            var advNode = CharactersAdvManager.GetAdvNode(WeaponAffixesType.MoveSpeed, 0);
            if (advNode != null)
            {
                times += (int)advNode.Bonus2;
            }
            advNode = CharactersAdvManager.GetAdvNode(WeaponAffixesType.MoveSpeed, 4);
            if (advNode != null)
            {
                times++;
            }
            return times;
        }
    }

    public static float healthRegenFrequency
    {
        get
        {
            // The base of 5 is shortened by node 2's Bonus2 as a fraction: Bonus2 = 0.2 gives 5 *
            // 0.8 = 4. Without the node the base is returned unchanged.
            float frequency = 5f;
            var advNode = CharactersAdvManager.GetAdvNode(WeaponAffixesType.Hp, 2);
            if (advNode != null)
            {
                frequency *= 1f - advNode.Bonus2;
            }
            return frequency;
        }
    }
    
    
    
    
    public static bool IsClearLevel(int levelId)
    {
        // levelId is 1-based and indexes saveData.levelRecords directly; a level with no record or
        // no difficulty records counts as not cleared, and only the first difficulty's cleared
        // flag decides the result.
        if (levelId - 1 >= saveData.levelRecords.Count)
        {
            return false;
        }

        var levelRecord = saveData.levelRecords[levelId - 1];
        if (levelRecord.difficultyRecords.Count == 0)
        {
            return false;
        }
        if (levelRecord.difficultyRecords[0].cleared)
        {
            return true; //普通难度:只要通关一次，之后都可以扫荡
        }
        return levelRecord.difficultyRecords[0].cleared;
    }

    public static void SetLevelInfo(int selectedLevelId, int selectedDifficulty)
    {
        // These two values are what GetCurLevelData, GetCurLevelMul and the quality helpers read
        // to find the current stage.
        curMapLevel = selectedLevelId;
        curMapLevelDifficulty = selectedDifficulty;
    }
    
    
    
    /// <summary>
    /// Spawns count pooled drop effects at pos under the battle effect layer, each chosen by its
    /// own 0–99 roll: 0–84 gold (85%), 85–89 soul dust, 90–94 soul ingot and 95–99 soul thread (5%
    /// each). A count of zero or less returns an empty list.
    /// </summary>
    public static List<GameObject> GetDropGoins(int count, Vector3 pos)
    {
        List<GameObject> effectGameObjects = new List<GameObject>();
        float effectDelay = 120f;
        for (int i = 0; i < count; i++)
        {
            int rnd = UnityEngine.Random.Range(0, 100);
            GameObject effectGameObject=null;
            if (rnd < 85)
            {
                effectGameObject = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Gold_Drop, effectDelay);
            }
            else if (rnd < 90)
            {
                effectGameObject = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.SoulDust_Drop, effectDelay);
            }
            else if (rnd < 95)
            {
                effectGameObject = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.SoulIngot_Drop, effectDelay);
            }
            else
            {
                effectGameObject = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.SoulThread_Drop, effectDelay);
            }
            effectGameObject.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
            effectGameObject.transform.position = pos;
            effectGameObjects.Add(effectGameObject);
        }

        return effectGameObjects;
    }
    

    /// <summary>
    /// Walks every level and difficulty from the last backwards, considering only cleared, non-gift
    /// stages, and keeps the stage reward with the largest SwordAttackRange.y. The comparison is
    /// strict, so among ties the first one met wins, which is the later level or higher difficulty
    /// index.
    /// </summary>
    public static MapLevelStageReward GetCurMaxLevelReward()
    {
        // Starting at -1 lets any reward with a non-negative y be picked. The running maximum is
        // stored truncated, so a later y of 10.7 still beats a stored 10 that came from 10.5.
        int maxAtk = -1;
        MapLevelStageReward resultMapLevelStageReward =null;
        for (int i = saveData.levelRecords.Count-1; i >=0 ; i--)
        {
            LevelRecord levelRecord = saveData.levelRecords[i];
            for (int j = levelRecord.difficultyRecords.Count-1; j >=0; j--)
            {
                if (levelRecord.difficultyRecords[j].cleared && !Singleton<DataSource>.Instance.mapLevelDatabase.GetData(levelRecord.levelId, j).IsGiftLevel)
                {
                    // The difficulty index j selects both the map level data checked above and the
                    // stage reward here, so difficulty records and StageRewards share indexing.
                    var mapLevelStageReward = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(levelRecord.levelId).StageRewards[j];
                    if (mapLevelStageReward.SwordAttackRange.y > maxAtk)
                    {
                        maxAtk = (int)mapLevelStageReward.SwordAttackRange.y;
                        resultMapLevelStageReward = mapLevelStageReward;
                    }
                }
            }
        }

        // With nothing cleared, the first difficulty of level 1 is returned, so callers never
        // receive null.
        if (resultMapLevelStageReward == null)
        {
            return Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(1).StageRewards[0];
        }

        return resultMapLevelStageReward;
    }
    
    
    public static MapLevelData GetCurLevelData()
    {
        return Singleton<DataSource>.Instance.mapLevelDatabase.GetData(curMapLevel, curMapLevelDifficulty);
    }

    public static QualityType GetMaxQuality()
    {
        // Largest declared value of QualityType, independent of any level.
        return Enum.GetValues(typeof(QualityType)).Cast<QualityType>().Max();
    }

    public static QualityType GetCurLevelMaxQuality(int grade)
    {
        var mapLevelStageReward = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(curMapLevel).StageRewards[curMapLevelDifficulty];
        // Starts at White and only moves up, so a grade with no matching drop on the current stage
        // reports White.
        QualityType maxQuality = QualityType.White;
        foreach (var dropItem in mapLevelStageReward.DropMaterialIds)
        {
            var materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(dropItem.id);
            if (materialData.Grade == grade && materialData.Quality > maxQuality)
            {
                maxQuality = materialData.Quality;
            }
        }
        return maxQuality;
    }

    public static QualityType GetCurLevelMinQuality(int grade)
    {
        var mapLevelStageReward = Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(curMapLevel).StageRewards[curMapLevelDifficulty];
        // Starts at Orange and only moves down, so a grade with no matching drop reports Orange,
        // which can then be above what GetCurLevelMaxQuality returns for the same grade.
        QualityType minQuality = QualityType.Orange;
        foreach (var dropItem in mapLevelStageReward.DropMaterialIds)
        {
            var materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(dropItem.id);
            if (materialData.Grade == grade && materialData.Quality < minQuality)
            {
                minQuality = materialData.Quality;
            }
        }
        return minQuality;
    }

    /// <summary>
    /// Moves item into to if to accepts it. With isKeepRoate the existing BagItem is transferred;
    /// otherwise to builds a new one from item.BagItemBase. On success the original is removed from
    /// from and its GameObject destroyed; if placement or adding fails nothing changes and false is
    /// returned.
    /// </summary>
    public static bool MoveItem(BagItem item, BaseBagGrid from,  BaseBagGrid to, bool isGoToPage = false,bool isKeepRoate = false)
    {
        if (to.CanPlaceItemHandle(item))
        {
            BagItem newItem;
            if (isKeepRoate)
            {
                newItem = to.TransferItem(item);
            }
            else
            {
                newItem= to.AddItem(item.BagItemBase);
            }
            // Unity object truth test: false when AddItem or TransferItem returned null or a
            // destroyed object.
            if (newItem)
            {
                if (isGoToPage)
                {
                    to.GoToPage(newItem.pageInBag);
                }

                // Buying a material from the shop grid may add a second copy through
                // AddItemByOrder, which falls back to the storage grids when the player bag is
                // full. The copy is added before the bought item leaves the shop grid.
                if (from == ShopBuyBagGrid.Instance && item.BagItemBase.ItemType == BagItemType.Materail)
                {
                    // Random.Range(0f, 1f) is compared with the talent probability: 0.1 triggers
                    // on roughly one purchase in ten, and 0 never triggers.
                    if (UnityEngine.Random.Range(0f, 1f) < TalentManager.talentBonus.materialBuyOneGetOneProb)
                    {
                        AddItemByOrder(item.BagItemBase);
                        InfoPromptManager.Instance.Show(
                            Singleton<DataSource>.Instance.promptsDatabase.GetData("触发买一送一").Content, 2f);
                    }
                }

                from.RemoveItem(item);
                UnityEngine.Object.Destroy(item.gameObject);
                return true;    
            }
        }
        return false;
    }


    public static void UseFreeRefreshShopTimes(int value)
    {
        // Adds value to the stored counter and saves at once.
        saveData.curFreeRefreshShopTimes += value;
        SaveData();
    }
    
    public static void InsertNewLeveOpen(int level)
    {
        // Saves only when the list actually changes, and never stores a level twice.
        if (!saveData.newLevelOpends.Contains(level))
        {
            saveData.newLevelOpends.Add(level);
            SaveData();
        }
    }

    public static void RemoveNewlevelOpen(int level)
    {
        if (saveData.newLevelOpends.Contains(level))
        {
            saveData.newLevelOpends.Remove(level);
            SaveData();
        }
    }

    /// <summary>
    /// Pages 0–9 are the base storage counted by GetStorageTotalPage; any item on page 10 or beyond
    /// sits on a page added by the storage expansion talents.
    /// </summary>
    public static bool IsItemInStorageExtendedPage()
    {
        foreach (var items in StorageBagGrid.Instance.itemDatas)
        {
            foreach (var item in items)
            {
                if (item.pageInBag >= 10)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public static void RecordCurPlayLevel(int level)
    {
        saveData.lastPlayLevel = level;
        SaveData();
    }
    /// <summary>
    /// Returns the stored record for level, or a new LastPlayInfo that is not added to saveData;
    /// changes to that fresh object persist only once it is passed to RecordLastPlayInfo.
    /// </summary>
    public static LastPlayInfo GetLastPlayInfo(int level)
    {
        foreach (var lastPlayInfo in saveData.lastPlayInfos)
        {
            if (lastPlayInfo.curLevel == level)
            {
                return lastPlayInfo;
            }
        }
        return new LastPlayInfo();
    }
    
    #region 天赋-伊莉雅 超限锻造
    
    /// <summary>超限锻造是否已解锁且达到保底次数</summary>
    public static bool IsOverlimitForgeReady()
    {
        // A threshold of zero or less means the feature never becomes ready, even when unlocked.
        var threshold = TalentManager.talentBonus.overlimitForgeThreshold;
        return TalentManager.talentBonus.isOverlimitUnlocked && threshold > 0 &&
               saveData.limitForgeTimes >= threshold;
    }
    
    /// <summary>增加锻造次数（总进度 + 保底）</summary>
    public static void RecordForgeTimes(int value)
    {
        saveData.forgeTotalTimes += value;
        saveData.limitForgeTimes += value;
        // Pity progress is capped at the threshold while forgeTotalTimes keeps growing: threshold
        // 50, stored 48 and value 5 give 53, clamped to 50. With no positive threshold no cap
        // applies.
        var threshold = TalentManager.talentBonus.overlimitForgeThreshold;
        if (threshold > 0 && saveData.limitForgeTimes > threshold)
        {
            saveData.limitForgeTimes = threshold;
        }
        // The achievement check receives the lifetime total, not the pity counter.
        AchieveManager.CheckAchieve(AchieveType.ForgeWeapon, saveData.forgeTotalTimes);
        SaveData();
    }

    /// <summary>消耗超限锻造保底次数</summary>
    public static void ConsumeOverlimitForgePity()
    {
        // Resets pity progress to zero whatever the threshold; forgeTotalTimes is left untouched.
        saveData.limitForgeTimes = 0;
        SaveData();
    }

    public static void RecordLastPlayInfo(LastPlayInfo lastPlayInfo)
    {
        // Records are keyed by curLevel: an existing record has its fields overwritten in place,
        // otherwise the passed object itself is stored in the list.
        var existInfo = saveData.lastPlayInfos.FirstOrDefault(x => x.curLevel == lastPlayInfo.curLevel);
        if (existInfo != null)
        {
            existInfo.curEnemyAttack = lastPlayInfo.curEnemyAttack;
            existInfo.curEnemyHp = lastPlayInfo.curEnemyHp;
            existInfo.curExpReduce = lastPlayInfo.curExpReduce;
            existInfo.curDamageReduce = lastPlayInfo.curDamageReduce;
            existInfo.curHpReduce = lastPlayInfo.curHpReduce;
            existInfo.curLevel = lastPlayInfo.curLevel;
        }
        else
        {
            saveData.lastPlayInfos.Add(lastPlayInfo);
        }
        SaveData();
    }
    
    // 超限锻造：追加暴击进阶效果 (lvl2: 低血量伤害; lvl4: 连续暴击; lvl6: 吸血)
    public static void ApplyCommonCritAdvancements(ref float damage, float preCritDamage, EnemyManager enemy)
    {
        // CritChance nodes 1 and 3 only restart 5-second timers in ScenePlayerData; they do not
        // change the damage of this hit.
        var adv3 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritChance, 1);
        if (adv3 != null)
        {
            ScenePlayerData.advCritDamageBonusTimeCount = 5f;
        }
        var adv5 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritChance, 3);
        if (adv5 != null)
        {
            ScenePlayerData.advCritAttackSpeedBonusTimeCount = 5f;
        }
      
        // Multipliers stack in order: damage 200 against an enemy below half HP with Bonus2 0.3
        // becomes 260, and CritDamage node 2 with Bonus2 0.2, once at least two consecutive crits
        // are counted, makes it 312.
        var adv4 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritDamage, 0);
        if (adv4 != null)
        {
            if (enemy.EnemyStats.Hp / enemy.EnemyStats.MaxHP < 0.5f)
            {
                damage *= 1 + adv4.Bonus2;
            }
        }
        var adv6 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritDamage, 2);
        if (adv6 != null)
        {
            if (ScenePlayerData.advCritContinueTimes >= 2)
            {
                damage *= 1 + adv6.Bonus2;
            }
        }
        // Heals by a share of the crit bonus measured after the multipliers above: preCritDamage
        // 100 and final damage 260 with Bonus2 0.1 add 16 to CurrentHp. The heal is only
        // meaningful when damage already includes the crit multiplier.
        var adv8 = CharactersAdvManager.GetAdvNode(WeaponAffixesType.CritDamage, 4);
        if (adv8 != null)
        {
            float bonusDamage = damage - preCritDamage;
            Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp += bonusDamage * adv8.Bonus2;
        }
    }

    #endregion
    
    
    #region 武器/道具属性判断
    /// <summary>
    /// Counts the item's star slots that IsStarActive accepts at the item's current position; the
    /// matched items are discarded.
    /// </summary>
    public static int GetStarActiveCount(BagItem item)
    {
        int count = 0;
        foreach (var slot in item.occupiedSlots)
        {
            if (slot.type == ItemSlotInfoType.Star && IsStarActive(item.positionInBag, item, slot, out var targetItem))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Decides whether one star slot of a prop is satisfied. The slot's cell (posInBag plus slot
    /// offset) must exist on page 0 and be open, and what must sit there depends on the prop's
    /// flags. The position is passed apart from bagItem so a caller can test a position other than
    /// the item's current one. targetItem is set to the cell's occupant even when a later check
    /// returns false.
    /// </summary>
    public static bool IsStarActive(Vector2Int posInBag,BagItem bagItem, ItemSlotInfo itemSlotInfo, out BagItem targetItem)
    {
        targetItem = null;
        if (bagItem.BagItemBase.ItemType != BagItemType.Prop)
        {
            return false;
        }
        if (itemSlotInfo.type != ItemSlotInfoType.Star)
        {
            return false;
        }
        var requiredPos = posInBag + itemSlotInfo.pos;
        if (!PlayerBagGrid.Instance.slots[0].ContainsKey(requiredPos))
        {
            return false;
        }
        var starSlot = PlayerBagGrid.Instance.slots[0][requiredPos];
        if (!starSlot.isOpen)
        {
            return false;
        }
        targetItem = starSlot.item;
        var propData = bagItem.BagItemBase as PropData;
        // The prop whose Id is 16 is checked before any flag, so its rule wins: some neighbouring
        // item whose star lands on it must be a charge item, and the target cell must hold an
        // item.
        if (propData.Id == 16)
        {
            bool hasCharger = false;
            foreach (var nearbyStarItem in GetNearbyStarItems(bagItem))
            {
                var nearbyStarItemData = nearbyStarItem.BagItemBase as PropData;
                if (nearbyStarItemData.IsChargeItem)
                {
                    hasCharger = true;
                    break;
                }
            }

            if (!hasCharger)
            {
                return false;
            }
            if (targetItem == null)
            {
                return false;
            }
        }
        else if (propData.IsChargeItem)
        {
            // A charge item's star must land on a prop that requires charge.
            if (targetItem == null)
            {
                return false;
            }
            if (targetItem.BagItemBase.ItemType != BagItemType.Prop)
            {
                return false;
            }
            if (!(targetItem.BagItemBase as PropData).RequiresCharge)
            {
                return false;
            }
        }
        else if (propData.RequiresWeapon)
        {
            // Satisfied by the primary weapon or by a connector prop whose stars touch it, as
            // IsPrimaryWeaponItem decides; an empty cell fails there.
            if (!IsPrimaryWeaponItem(targetItem))
            {
                return false;
            }
        }
        else if (propData.RequiresNone)
        {
            // The opposite rule: the target cell must be empty.
            if (targetItem)
            {
                return false;
            }
        }
        else if (targetItem == null)
        {
            // Props with none of these flags just need something in the target cell.
            return false;
        }
        return true;
    }
    
    public static bool IsStarProp(BagItem bagItem)
    {
        // True as soon as any occupied slot is a star point; the stars need not be active.
        var result = false;
        foreach (var item in bagItem.occupiedSlots)
        {
            if (item.type == ItemSlotInfoType.Star)
            {
                result = true;
                break;
            }
        }
        return result;
    }

    public static List<BagItem> GetNearbyStarItems(BagItem targetItem)
    {
        // Returns the other page-0 items that have a star point landing on one of targetItem's
        // non-star cells at its current position. break leaves only the loop over targetItem's
        // cells, so the Contains check is what stops a second star of the same item adding it
        // again.
        List<BagItem> starWeaponsWithAdjacent = new List<BagItem>();
        foreach (var bagItem in PlayerBagGrid.Instance.itemDatas[0])
        {
            Vector2Int starWeaponPos = bagItem.positionInBag;
            if (bagItem == targetItem)
            {
                continue;
            }

            foreach (var occupiedSlot in bagItem.occupiedSlots)
            {
                if (occupiedSlot.type == ItemSlotInfoType.Star)
                {
                    Vector2Int occupiedStarSlotPos = starWeaponPos + occupiedSlot.pos;

                    foreach (var connectorOccupiedSlot in targetItem.occupiedSlots)
                    {
                        if (connectorOccupiedSlot.type != ItemSlotInfoType.Star)
                        {
                            Vector2Int connectorSlotPos =
                                targetItem.positionInBag + connectorOccupiedSlot.pos;
                            if (occupiedStarSlotPos == connectorSlotPos)
                            {
                                if (starWeaponsWithAdjacent.Contains(bagItem))
                                {
                                    break;
                                }
                                else
                                {
                                    starWeaponsWithAdjacent.Add(bagItem);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        return starWeaponsWithAdjacent;
    }
    
    public static List<BagItem> GetStarAffectedItems(BagItem targetItem)
    {
        // Collects the occupants of the cells under targetItem's star points. Unlike
        // GetItemsOnStarPoints it does not require those cells to be open, and an item under two
        // star points appears twice.
        List<BagItem> itemsAdjacentToRightSidePoints = new List<BagItem>();
        foreach (var item in targetItem.occupiedSlots)
        {
            if (item.type == ItemSlotInfoType.Star)
            {
                Vector2Int connectorSlotPos = targetItem.positionInBag + item.pos;
                if (PlayerBagGrid.Instance.slots[0].ContainsKey(connectorSlotPos))
                {
                    var connectorSlot = PlayerBagGrid.Instance.slots[0][connectorSlotPos];
                    if (connectorSlot.item)
                    {
                        itemsAdjacentToRightSidePoints.Add(connectorSlot.item);
                    }
                }
            }
        }
        return itemsAdjacentToRightSidePoints;
    }
    #endregion


    

    /// <summary>
    /// Returns the angle in degrees, from -180 to 180 with 0 along +X, from target toward the
    /// nearest enemy reported by EnemyFinder; when none is found it returns 0, the same value as an
    /// enemy straight to the right.
    /// </summary>
    public static float GetInputMouseAngle(Transform target)
    {
        var nearestEnemys = EnemyFinder.GetNearestEnemy(target.transform.position, 2f, 1);
        if (nearestEnemys.Count == 0)
        {
            return 0;
        }
        // 获取最近敌人相对于对象的方向
        Vector3 enemyDir = nearestEnemys[0].transform.position;
        enemyDir.z  = 0;
        Vector2 direction = (enemyDir - target.position).normalized;
        // 计算角度并转换为度数
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        
        
        return angle;
    }

    /// <summary>
    /// First-fit search for a free spot for newItem in a paged grid described by saved items. Star
    /// points are ignored on both sides, so stars may overlap other items or stick out of the grid.
    /// Existing items are rotated by their saved angle, while newItem is tested with its slots as
    /// given. Every saveItem.page must be below maxPage, since its set is looked up directly.
    /// </summary>
    public static bool TryFindPlaceForNewItem(List<SaveItemData> storageItems, int maxPage, Vector2Int maxSize,BagItemBase newItem, out int targetPage, out Vector2Int targetPos)
    {
        // 1. 把现有物品的占用点都存在各页 HashSet 里
        var occupiedPerPage = new Dictionary<int, HashSet<Vector2Int>>();
        for (int p = 0; p < maxPage; p++)
            occupiedPerPage[p] = new HashSet<Vector2Int>();

        foreach (var saveItem in storageItems)
        {
            var baseData = saveItem.GetItemData();
            // Saved entries whose item data cannot be resolved take up no cells.
            if (baseData == null) continue;

            foreach (var slot in BagItem.RotateAroundCenter(baseData.OccupiedSlots,  (int)saveItem.rotationAngle))
            {
                if (slot.type == ItemSlotInfoType.Star)
                {
                    continue;
                }
                Vector2Int worldPos = saveItem.pos + slot.pos;
                // Cells of existing items outside the grid are dropped rather than rejected.
                if (worldPos.x < 0 || worldPos.x >= maxSize.x || worldPos.y < 0 || worldPos.y >= maxSize.y)
                {
                    continue;
                }
                occupiedPerPage[saveItem.page].Add(worldPos);
            }
        }

        // 2. 遍历页/格位，找出任意一个能放下新物品的位置
        for (int page = 0; page < maxPage; page++)
        {
            // Pages are scanned in order, then rows, then columns, so the lowest page wins and
            // within it the lowest y, then lowest x; a 2x1 item on an empty 3x1 page fits at
            // origin (0,0) of page 0.
            for (int y = 0; y < maxSize.y; y++)
            {
                for (int x = 0; x < maxSize.x; x++)
                {
                    var origin = new Vector2Int(x, y);
                    bool canFit = true;
                    foreach (var slot in newItem.OccupiedSlots)
                    {
                        if (slot.type == ItemSlotInfoType.Star)
                        {
                            continue;
                        }
                        var wp = origin + slot.pos;
                        // 越界 or 重叠都算不行
                        if (wp.x < 0 || wp.x >= maxSize.x || wp.y < 0 || wp.y >= maxSize.y)
                        {
                            canFit = false;
                            break;
                        }

                        if (occupiedPerPage[page].Contains(wp))
                        {
                            canFit = false;
                            break;
                        }
                    }

                    if (canFit)
                    {
                        targetPage = page;
                        targetPos = origin;
                        return true;
                    }
                }
            }
        }

        // No fit on any page: page -1 and the zero vector go with the false result.
        targetPage = -1;
        targetPos = Vector2Int.zero;
        return false;
    }

    public static List<WeaponAffixesType> GetAffixesRelatedTypes(WeaponAffixesType type)
    {
       
        // Attack, Defense, Hp and AttackInterval are paired with their _Ex variant, base type
        // first; any other type maps to a one-element list of itself.
        if (type == WeaponAffixesType.Attack)
        {
            return new List<WeaponAffixesType> {WeaponAffixesType.Attack,WeaponAffixesType.Attack_Ex};
        }
        else if (type == WeaponAffixesType.Defense)
        {
            return new List<WeaponAffixesType> {WeaponAffixesType.Defense,WeaponAffixesType.Defense_Ex};
        }else if (type == WeaponAffixesType.Hp)
        {
            return new List<WeaponAffixesType> {WeaponAffixesType.Hp,WeaponAffixesType.Hp_Ex};
        }
        else if (type == WeaponAffixesType.AttackInterval)
        {
            return new List<WeaponAffixesType> {WeaponAffixesType.AttackInterval,WeaponAffixesType.AttackInterval_Ex};
        }
        return new List<WeaponAffixesType> {type};
    }

    public static float luckRate(float value)
    {
        var playerLuck = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Luck);
        // Each 500 points of Luck add 1 to value, so luck 50 turns a rate of 0.2 into 0.3; no
        // upper cap is applied.
        return value + playerLuck / 500f;
    }
    
    
    #region 玩家数据相关方法
    public static void AddPlayerGold(long value,bool playAudio = true)
    {
        // Gold and crystal changes raise their EventBus notification and then save immediately.
        saveData.playerGold += value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }
        EventBus.GoldChanged();
        SaveData();
    }
    public static bool UsePlayerGold(long value,bool playAudio = true)
    {
        // An insufficient balance returns false without touching the balance, sound or events;
        // spending exactly the whole balance is allowed.
        if (saveData.playerGold - value < 0)
        {
            return false;
        }
        saveData.playerGold -= value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }
        EventBus.GoldChanged();
        SaveData();
        return true;
    }
    public static void AddPlayerCrystal(long value,bool playAudio = true)
    {
        saveData.Crystal += value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }
        EventBus.CrystalChanged();
        SaveData();
    }
    public static bool UsePlayerCrystal(long value,bool playAudio = true)
    {
        if (saveData.Crystal - value < 0)
        {
            return false;
        }

        saveData.Crystal -= value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }

        EventBus.CrystalChanged();
        SaveData();
        return true;
    }
    
    public static void AddPlayerSoulDust(long value,bool playAudio = true)
    {
        // Soul dust, soul ingot and soul thread changes raise their events but do not call
        // SaveData; they reach storage with the next save made elsewhere.
        saveData.SoulDust += value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }

        EventBus.SoulDustChanged();
    }
    public static bool UsePlayerSoulDust(long value,bool playAudio = true)
    {
        if (saveData.SoulDust - value < 0)
        {
            return false;
        }

        saveData.SoulDust -= value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }
        EventBus.SoulDustChanged();
        return true;
    }
    
    public static void AddPlayerSoulIngot(long value,bool playAudio = true)
    {
        saveData.SoulIngot += value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }
        EventBus.SoulIngotChanged();
    }
    public static bool UsePlayerSoulIngot(long value,bool playAudio = true)
    {
        if (saveData.SoulIngot - value < 0)
        {
            return false;
        }
        saveData.SoulIngot -= value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }

        EventBus.SoulIngotChanged();
        return true;
    }
    public static void AddPlayerSoulThread(long value,bool playAudio = true)
    {
        saveData.SoulThread += value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }
        EventBus.SoulThreadChanged();
    }
    
    public static float GetUItoWorldScale(Canvas canvas)
    {
        // Maps two screen points 100 pixels apart onto the canvas plane and returns world units
        // per screen pixel: points 1.5 world units apart give 0.015.
        var point1 = new Vector3(0, 0, 0);
        var point2 = new Vector3(100, 0, 0);
        
        RectTransformUtility.ScreenPointToWorldPointInRectangle(canvas.GetComponent<RectTransform>(), point1, canvas.worldCamera, out Vector3 worldPoint1);
        RectTransformUtility.ScreenPointToWorldPointInRectangle(canvas.GetComponent<RectTransform>(), point2, canvas.worldCamera, out Vector3 worldPoint2);
    
        float distance = Vector3.Distance(worldPoint1, worldPoint2);
        return distance / 100f;
    }

    public static bool UsePlayerSoulThread(long value,bool playAudio = true)
    {
        if (saveData.SoulThread - value < 0)
        {
            return false;
        }
        saveData.SoulThread -= value;
        if (playAudio)
        {
            AudioManager.Instance.PlaySound(AudioHash.Coin_Add);
        }

        EventBus.SoulThreadChanged();
        return true;
    }

    #endregion
    
    
    
    
    
    public static void SetOrderByPosition(SpriteRenderer spriteRenderer,int offset =0)
    {
        if (spriteRenderer)
        {
            // Sorting follows height: a sprite at y = 1.234 gets order -123 plus offset, so lower
            // sprites draw in front. Heights less than 0.005 units apart can round to the same
            // order.
            spriteRenderer.sortingOrder = Mathf.RoundToInt(-spriteRenderer.transform.position.y * 100)+offset;    
        }
    }
    public static void SetOrderByTransform(SpriteRenderer spriteRenderer,Transform transform,int offset =0)
    {
        if (spriteRenderer)
        {
            // Same as SetOrderByPosition, but the height comes from the given transform instead of
            // the renderer's own.
            spriteRenderer.sortingOrder = Mathf.RoundToInt(-transform.position.y * 100)+offset;    
        }
    }
    public static EffectType GetDropEffectType(QualityType qualityType)
    {
        // Maps a quality's numeric value v to EffectType value 9 + v, so v = 1 gives 10; the drop
        // effects therefore follow QualityType's declaration order.
        return (EffectType)(10 + (int)qualityType - 1);
    }
    
    /// <summary>
    /// 将浮点数转为百分比字符串，支持正负号与条件显示
    /// </summary>
    /// <param name="value">原始浮点数（例如0.15f表示15%）</param>
    /// <param name="withSign">是否添加正负号</param>
    /// <param name="defaultValue">当值为0时返回的字符串（如与“无加成”相关）</param>
    /// <returns>格式化后的百分比字符串</returns>
    public static string ToPercentString(float value, bool withSign = false,string defaultValue= "")
    {
        // A value of exactly 0 returns defaultValue. The .NET % format specifier multiplies by 100
        // itself, so the raw value is formatted: 0.15 gives "15%", 0.125 with withSign gives
        // "+12.5%", and 0.1234 gives "12.3%". The whole-number test runs on the scaled percent.
        float percent = value * 100;
        if (value == 0) return defaultValue;
        bool isInt = Mathf.Approximately(percent, Mathf.Round(percent));
        if (withSign) return isInt ? value.ToString("+0%;-0%") : value.ToString("+0.0%;-0.0%");
        else return isInt ? value.ToString("0%") : value.ToString("0.0%");
    }

    /// <summary>
    /// Builds a village drop object for a guide task reward. Materials use a quality-based drop
    /// effect and pass EffectType.None to SetItemData; sword hilts, built from ex1 and ex2 by
    /// WeaponFactory, and props use Item_Drop_Prop. Other reward types return null, so callers must
    /// check.
    /// </summary>
    public static GameObject CreateDropItem(GuideTaskReward reward)
    {
        EffectType effectType;
        if (reward.type == GuideTaskRewardType.Material)
        {
            var id = reward.id;
            MaterialData materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(id);
            // ItemType is set on the object returned by the database before it is handed to the
            // drop.
            materialData.ItemType = BagItemType.Materail;
            effectType = AppData.GetDropEffectType(materialData.GetQualityType());
            var effectGameObject = UISingleton<EffectPool>.Instance.SpawnEffect(effectType, 0f);
            effectGameObject.transform.parent = UISingleton<VillageManager>.Instance.dropLayer;
            var itemDrop = effectGameObject.GetComponent<ItemDrop>();
            itemDrop.SetItemData(materialData, EffectType.None);
            return effectGameObject;

        }else if (reward.type == GuideTaskRewardType.SwordHit)
        {
            SwordHiltData swordHiltData = WeaponFactory.CreateSwordHilt((int)reward.ex1, reward.ex2);
            var effectGameObject = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop,0f);
            effectGameObject.transform.parent = UISingleton<VillageManager>.Instance.dropLayer;
            var itemDrop = effectGameObject.GetComponent<ItemDrop>();
            itemDrop.SetItemData(swordHiltData, EffectType.Item_Drop_Prop);
            return effectGameObject;
        }else if (reward.type == GuideTaskRewardType.Prop)
        {
            PropData propData = Singleton<DataSource>.Instance.propsDatabase.GetData(reward.id);
            var effectGameObject = UISingleton<EffectPool>.Instance.SpawnEffect(EffectType.Item_Drop_Prop,0f);
            effectGameObject.transform.parent = UISingleton<VillageManager>.Instance.dropLayer;
            var itemDrop = effectGameObject.GetComponent<ItemDrop>();
            itemDrop.SetItemData(propData, EffectType.Item_Drop_Prop);
            return effectGameObject;
        }

        return null;
    }
    
    /// <summary>
    /// 将浮点数转为最多两位小数的字符串，支持正负号与条件显示
    /// </summary>
    public static string ToIntString(float value, bool withSign = false, string defaultValue = "")
    {
        // Zero returns defaultValue. The number is printed from its absolute value, so a minus
        // sign appears only when withSign is true: -1.5 gives "1.5" without it and "-1.5" with it.
        if (value == 0) return defaultValue;

        float absValue = Mathf.Abs(value);

        // 判断是否接近整数
        if (Mathf.Approximately(absValue % 1f, 0f))
        {
            // Values within float tolerance of a whole number print without decimals, so 3.0 with
            // withSign gives "+3".
            int intValue = Mathf.RoundToInt(absValue);
            return withSign ? (value >= 0 ? "+" : "-") + intValue : intValue.ToString();
        }
        else
        {
            // 保留最多两位小数
            string str = absValue.ToString("0.#####");

            // Extra digits are cut, not rounded: 2.456 formats to "2.456" and is cut to "2.45". A
            // value such as 2.999999 fails the whole-number test but formats to "3", which has no
            // dot and is kept as is.
            int dotIndex = str.IndexOf('.');
            if (dotIndex >= 0 && str.Length > dotIndex + 3)
            {
                str = str.Substring(0, dotIndex + 3);
            }

            return withSign ? (value >= 0 ? "+" : "-") + str : str;
        }
    }

    public static string GetAffixName(WeaponAffixesType type)
    {
        return Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type).Name;
    }
    
    /// <summary>
    /// 根据权重比例随机获取一个QualityType
    /// </summary>
    public static QualityType GetRandomQuality()
    {
        // Qualities above the current stage's MaxQualityType are removed before the weighted roll,
        // relying on higher enum values meaning rarer qualities.
        var maxQuality = MapLevelStageConfig.mapLevelStageReward.MaxQualityType;
        var filteredWeights = qualityWeights
            .Where(pair => pair.Key <= maxQuality) // 假设品质枚举值越大越稀有
            .ToDictionary(pair => pair.Key, pair => pair.Value);
        // 先计算总权重
        var total = filteredWeights.Values.Sum();
        // 生成0~total之间的随机数
        var randomValue = UnityEngine.Random.Range(0, total);
        // 遍历累加权重，找到随机落在哪个区间
        var current = 0f;
        // Cumulative walk: with MaxQualityType Blue the weights are 50, 30 and 15 (total 95), and
        // a roll of 82 passes 50 and 80 and lands in Blue.
        foreach (var pair in filteredWeights)
        {
            current += pair.Value;
            if (randomValue < current)
            {
                return pair.Key;
            }
        }

        // 理论上不会走到这里，做个兜底
        return QualityType.White;
    }

    public static BagItem GetPrimaryWeaponItem()
    {
        // First Weapon or SwordBase item in page-0 enumeration order, or null when page 0 holds
        // none.
        foreach (var bagItem in PlayerBagGrid.Instance.itemDatas[0])
        {
            if (bagItem.BagItemBase.ItemType == BagItemType.Weapon || bagItem.BagItemBase.ItemType == BagItemType.SwordBase)
            {
                return bagItem;
            }
        }
        return null;
    }
    
    public static bool IsPositionBlocked(Vector3 pos)
    {
        // Outside battle nothing blocks, and LoadingScene clears isInBattle on every scene switch.
        // In battle the cell under pos is blocked by an obstacle tile or by a building known to
        // BuildingObstacleRegistry.
        if (!isInBattle) return false;
        Vector3Int tilePos = UISingleton<GameManager>.Instance.mapManager.obstacleTilemap.WorldToCell(pos);
        if (UISingleton<GameManager>.Instance.mapManager.obstacleTilemap.HasTile(tilePos))
            return true;
        // 建筑类障碍物
        if (BuildingObstacleRegistry.Instance != null && BuildingObstacleRegistry.Instance.IsBlocked(tilePos))
            return true;
        return false;
    }
    
    public static bool IsPrimaryWeaponItem(BagItem bagItem)
    {
        // True for the primary weapon itself or for a connector prop whose star points touch it;
        // null input returns false.
        if (bagItem == null)
        {
            return false;
        }

        if (bagItem == GetPrimaryWeaponItem())
        {
            return true;
        }
        if (bagItem.BagItemBase.ItemType == BagItemType.Prop)
        {
            var itemData = bagItem.BagItemBase as PropData;
            if (itemData.IsConnector)
            {
                var starAffectedItems = GetStarAffectedItems(bagItem);
                foreach (var starAffectedItem in starAffectedItems)
                {
                    if (starAffectedItem == GetPrimaryWeaponItem())
                    {
                        return true;
                    }                
                }
                
                
            }
        }
        return false;
    }
    
    /// <summary>
    /// 获取武器类物品数量
    /// </summary>
    /// <returns></returns>
    public static int GetWeaponCount()
    {
        int weaponCount = 0;
        // Counts across every page of the player bag, unlike GetPrimaryWeaponItem and the Count
        // helpers, which read page 0 only.
        foreach (var items in PlayerBagGrid.Instance.itemDatas)
        {
            foreach (var bagItem in items)
            {
                var itemData = bagItem.BagItemBase;
                if (itemData.ItemType == BagItemType.Weapon || itemData.ItemType == BagItemType.SwordBase)
                {
                    weaponCount++;
                }
            }
        }

        return weaponCount;
    }

    public static List<Vector3> GetCirclePoints(int n, float r, Vector3 center)
    {
        List<Vector3>  points = new List<Vector3>();
        // n points spaced evenly counterclockwise from +X around center, all at center.z: n = 4
        // and r = 1 give center plus about (1,0), (0,1), (-1,0) and (0,-1). n of zero or less
        // returns an empty list.
        for (int i = 0; i < n; i++)
        {
            float angle = i * 2 * Mathf.PI / n;
            float x = Mathf.Cos(angle) * r + center.x;
            float y = Mathf.Sin(angle) * r + center.y;
            var point = new Vector3(x, y, center.z);
            points.Add(point);
        }

        return points;
    }   

    // 递归强制重建该节点及其所有子节点的布局（后序遍历）
    public static void ForceRebuildLayoutDeep(Transform root)
    {
        // 先重建子节点
        foreach (Transform child in root)
        {
            ForceRebuildLayoutDeep(child);
        }

        // 强制重建本节点
        var rt = root as RectTransform;
        // Children are rebuilt first so each layout group measures children that already have
        // their new size; nodes that are not RectTransforms are walked through but not rebuilt.
        if (rt != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }
    }
    
    public static float GetAffixesBonusValue(float baseValue, float addValue,
        WeaponAffixesType type)
    {
        var data = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(type);
        // flat/flat adds the value, flat/percent scales by (1 + add), and percent/percent
        // adds the value. Any other combination returns baseValue unchanged. For example, base 10
        // with add 0.2 gives 12 in the first two cases.
        if (data.BonusType == AffixesBonusType.flat)
        {
            if (data.ComputeType == AffixesBonusType.flat)
            {
                baseValue += addValue;
            }
            else if (data.ComputeType == AffixesBonusType.percent)
            {
                baseValue *= 1 + addValue;
            }
        }
        else if (data.BonusType == AffixesBonusType.percent)
        {
            if (data.ComputeType == AffixesBonusType.percent)
            {
                baseValue += addValue;
            }
        }

        return baseValue;
    }

    /// <summary>
    /// 获取指定关卡最高阶的掉落
    /// </summary>
    /// <returns></returns>
    public static List<int> GetMaxTierDroppedItem(int level, int difficulty)
    {
        // Three passes over the stage drops find the highest grade, then the highest quality
        // within that grade, then every id having both. Grade 1 drops are ignored when grade 2
        // exists, and among grade 2 entries of two qualities only the ids of the higher one are
        // returned; a drop listed twice appears twice.
        var mapLevelStageReward =
            Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(level).StageRewards[difficulty];
        
        QualityType maxQuality = QualityType.White;
        // Starts at 0, so when every drop has grade 0 or below, the grade-0 drops are used.
        int maxGrade = 0;
        foreach (var dropItem in mapLevelStageReward.DropMaterialIds)
        {
            var grade = Singleton<DataSource>.Instance.materialsDatabase.GetData(dropItem.id).Grade;
            if (grade > maxGrade)
            {
                maxGrade = grade;
            }
        }
        foreach (var dropItem in mapLevelStageReward.DropMaterialIds)
        {
            var materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(dropItem.id);
            if (materialData.Grade == maxGrade && materialData.Quality > maxQuality)
            {
                maxQuality = materialData.Quality;
            }
        }

        var maxTierDroppedItemIds = new List<int>();
        foreach (var dropItem in mapLevelStageReward.DropMaterialIds)
        {
            var materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(dropItem.id);
            if (materialData.Grade == maxGrade && materialData.Quality == maxQuality)
            {
                maxTierDroppedItemIds.Add(materialData.Id);
            }
        }
        return maxTierDroppedItemIds;
    }
    
    public static void GetLevelMaterialsQualityByGrade(int grade, out QualityType minQualityType, out QualityType maxQualityType)
    {
        // Grades above 1 return White for both bounds without reading the stage.
        if (grade > 1)
        {
            maxQualityType = QualityType.White;
            minQualityType = QualityType.White;   
            return;
        }
        // The same scan as the min and max quality helpers combined; when no drop has this grade,
        // min stays Orange and max stays White.
        maxQualityType = QualityType.White;
        minQualityType = QualityType.Orange;   
        var mapLevelStageReward =Singleton<DataSource>.Instance.mapLevelStageDatabase.GetData(AppData.curMapLevel).StageRewards[AppData.curMapLevelDifficulty];
        foreach (var dropItemId in mapLevelStageReward.DropMaterialIds)
        {
            var materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(dropItemId.id);
            if (materialData.Grade == grade)
            {
                if (materialData.Quality > maxQualityType)
                {
                    maxQualityType = materialData.Quality;
                }
                if (materialData.Quality < minQualityType)
                {
                    minQualityType = materialData.Quality;
                }
                
            }
        }
    }
    
    public static float GetScreenWidth()
    {
        Camera cam = Camera.main;
        // Visible world width of the main camera treated as orthographic: size 5 at 16:9 gives 10
        // * 1.778, about 17.8 units. The height is twice the orthographic size.
        float screenWidth = cam.orthographicSize * 2f * cam.aspect;
        return screenWidth;
    }
    public static float GetScreenHeight()
    {
        Camera cam = Camera.main;
        float screenHeight = cam.orthographicSize * 2f;
        return screenHeight;
    }

    /// <summary>
    /// 将 float 数值用 ToPercentString() 转为百分比字符串，
    /// 非负值加 <color=green> 颜色，负值加 <color=red> 颜色。
    /// </summary>
    public static string ToColoredPercent(float value)
    {
        // Zero yields empty text wrapped in green tags, because ToPercentString returns the empty
        // default first.
        string percentStr = ToPercentString(value, true, "");
        if (value >= 0)
            return $"<color=green>{percentStr}</color>";
        else
            return $"<color=red>{percentStr}</color>";
    }

    public static string GetWeaponDesc(int shapeId,bool  isLineBreak = false)
    {
        // Fills the shape's Desc format string with one "name:coloured percent" entry per non-zero
        // rate in a fixed order: attack, attack interval, crit chance, crit damage, defense,
        // multi-attack. Placeholders are positional, so {0} is the first non-zero rate rather than
        // a fixed stat, and isLineBreak appends a newline to each entry. When every rate is zero
        // the result is empty, and a Desc naming more placeholders than entries makes
        // string.Format throw FormatException.
        var weaponShape = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(shapeId);
        string colorBg = isLineBreak ? "\n" : "";
        List<string> list = new List<string>();

        // 遍历各个属性,
        // 这里我们直接使用原始数值与 AffixesData 中的名称。
        if (weaponShape.AttackRate != 0)
        {
            list.Add(GetAffixName(WeaponAffixesType.Attack) + ":" + ToColoredPercent(weaponShape.AttackRate) + colorBg);
        }
        if (weaponShape.AttackSpeedRate != 0)
        {
            list.Add(GetAffixName(WeaponAffixesType.AttackInterval) + ":" + ToColoredPercent(weaponShape.AttackSpeedRate) + colorBg);
        }
        if (weaponShape.CritChanceRate != 0)
        {
            list.Add(GetAffixName(WeaponAffixesType.CritChance) + ":" + ToColoredPercent(weaponShape.CritChanceRate) + colorBg);
        }
        if (weaponShape.CritDamageRate != 0)
        {
            list.Add(GetAffixName(WeaponAffixesType.CritDamage) + ":" + ToColoredPercent(weaponShape.CritDamageRate) + colorBg);
        }
        if (weaponShape.DefenseRate != 0)
        {
            list.Add(GetAffixName(WeaponAffixesType.Defense) + ":" + ToColoredPercent(weaponShape.DefenseRate) + colorBg);
        }
        if (weaponShape.MultiAttackRate != 0)
        {
            list.Add(GetAffixName(WeaponAffixesType.MultiAttack) + ":" + ToColoredPercent(weaponShape.MultiAttackRate) + colorBg);
        }

        string result = "";
        if (list.Count > 0)
        {
            result= string.Format(weaponShape.Desc,list.Cast<object>().ToArray());
        }
        return result;
    }
    

    public static BagItem HasItemById(int itemId)
    {
        // Matches props on page 0 by comparing GetId() with the decimal text of itemId, and
        // returns only the first match.
        foreach (var bagItem in PlayerBagGrid.Instance.itemDatas[0])
        {
            if(bagItem.BagItemBase.ItemType == BagItemType.Prop && bagItem.BagItemBase.GetId()==itemId.ToString())
            {
                return bagItem;
            }
        }
        return null;
    }

    public static int GetStorageTotalPage()
    {
        // Ten base pages plus pages from two storage expansion talents;
        // IsItemInStorageExtendedPage treats page 10 and up as the expanded part.
        return 10 + TalentManager.talentBonus.storageExpansion1 + TalentManager.talentBonus.storageExpansion2;
    }

    public static int CountItemById(int itemId)
    {
        int total = 0;
        foreach (var bagItem in PlayerBagGrid.Instance.itemDatas[0])
        {
            if(bagItem.BagItemBase.ItemType == BagItemType.Prop && bagItem.BagItemBase.GetId()==itemId.ToString())
            {
                total++;
            }
        }
        return total;
    }
    
    public static levelMul GetCurLevelMul(int enmeyId)
    {
        // First multiplier entry for the enemy on the current level and difficulty, or null when
        // the level defines none for it.
        List<levelMul> levelMuls = Singleton<DataSource>.Instance.mapLevelDatabase.GetData(curMapLevel, curMapLevelDifficulty).LevelMultipliers;
        foreach (var levelMul in levelMuls)
        {
            if (levelMul.enemyId == enmeyId)
            {
                return levelMul;
            }
        }

        return null;
    }
    
    /// <summary>
    /// 根据伤害和防御计算修正后的伤害（减伤公式）
    /// </summary>
    public static float GetDamageRed(float damage, float defense)
    {
        // Mitigation is defense / (defense + 50): defense 50 halves damage, so 100 becomes 50, and
        // defense 150 leaves 25. Zero defense keeps full damage, and the result never drops below
        // 1.
        float a = 50f;
        float mitigationPercent = defense / (defense + a);
        float finalDamage = damage * (1 - mitigationPercent);
        finalDamage = Mathf.Max(1f, finalDamage);
        return finalDamage;
    }

    /// <summary>
    /// 计算物品背包中超级武器的数量
    /// </summary>
    /// <returns></returns>
    public static int CountItemBySuperWeapon()
    {
        int total = 0;
        foreach (var bagItem in PlayerBagGrid.Instance.itemDatas[0])
        {
            // PropType is a flag set, so a prop carrying SuperWeapon together with other flags
            // counts too.
            if(bagItem.BagItemBase.ItemType == BagItemType.Prop &&
               ((bagItem.BagItemBase as PropData).PropType.HasFlag(PropType.SuperWeapon)))
            {
                total++;
            }
        }
        return total;
    }
    

    public static int CountUnoccupiedSlot()
    {
        var count = 0;
        foreach ((Vector2Int pos, BagGridSlot slot) in PlayerBagGrid.Instance.slots[0])
        {
            // Counts page-0 cells that are open and empty; closed cells are left out whether or
            // not they are occupied.
            if (!slot.occupied && slot.isOpen)
            {
                count++;
            }
        }
        return count;
    }
    
    public static int CountItemByMaterialCombin()
    {
        int total = 0;
        foreach (var bagItem in PlayerBagGrid.Instance.itemDatas[0])
        {
            if (bagItem.BagItemBase.ItemType == BagItemType.Prop &&
                (bagItem.BagItemBase as PropData).IsCraftMaterial)
            {
                total++;
            }
        }
        return total;
    }
    public static void EachItemById(int itemId, Action<BagItem> eachCb)
    {
        // The matches are copied into a list before the callback runs, so the callback can add or
        // remove bag items without breaking the enumeration.
        var targetItems = PlayerBagGrid.Instance.itemDatas[0].Where(e => e.BagItemBase.GetId() == itemId.ToString() && e.BagItemBase is PropData).ToList();
        foreach (var bagItem in targetItems)
        {
            eachCb.Invoke(bagItem);
        }
    }

    /// <summary>
    /// Each item type exposes its icon differently: materials and props through Icon, sword bases
    /// and weapons through an Icon() method. Any other type returns null.
    /// </summary>
    public static Sprite GetItemSprite(BagItemBase item)
    {
        if (item.ItemType == BagItemType.Materail)
        {
            return (item as MaterialData).Icon;
        }
        if (item.ItemType == BagItemType.SwordBase)
        {
            return (item as SwordHiltData).Icon();
        }

        if (item.ItemType == BagItemType.Weapon)
        {
            return (item as WeaponData).Icon();
        }
        if (item.ItemType == BagItemType.Prop)
        { 
            return (item as PropData).Icon;
        }
        return null;
    }
    public static void SaveData()
    {
        // Serializes the whole saveData as indented JSON. Steam cloud is tried first unless
        // isLocalSave; the local file under persistentDataPath is written only when that write
        // fails or is skipped, so a successful cloud save leaves any local file as it was.
        var data = JsonConvert.SerializeObject(saveData, Formatting.Indented);
        if (isLocalSave || !SaveToSteamCloud(data))
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, saveKey), data);
        }
    }
    
    public static object GetValueByName(object obj, string name)
    {
        // 1. 尝试获取公共字段
        FieldInfo field = obj.GetType().GetField(name);
        if (field != null)
            return field.GetValue(obj);

        // 2. 尝试获取公共属性
        PropertyInfo property = obj.GetType().GetProperty(name);
        if (property != null)
            return property.GetValue(obj);

        // 3. 都没有则返回 null
        return null;
    }
    
    public static List<BagItem> GetItemsOnStarPoints(Vector2Int posInBag, List<ItemSlotInfo> occupiedSlots)
    {
        // Like GetStarAffectedItems, but works from an explicit position and slot list, so a
        // placement can be checked before it happens, and it only counts open cells. An item under
        // two star points is added twice.
        List<BagItem> result = new List<BagItem>();

        foreach (var item in occupiedSlots)
        {
            if (item.type == ItemSlotInfoType.Star)
            {
                Vector2Int connectorSlotPos = posInBag + item.pos;
                if (PlayerBagGrid.Instance.slots[0].ContainsKey(connectorSlotPos))
                {
                    var connectorSlot = PlayerBagGrid.Instance.slots[0][connectorSlotPos];
                    if (connectorSlot.isOpen && connectorSlot.item != null)
                    {
                        result.Add(connectorSlot.item);
                    }
                }
            }
        }

        return result;
    }
    
    public static void SetSpriteOpacity(SpriteRenderer spriteRenderer, float value)
    {
        // SpriteRenderer.color returns a struct copy, so the alpha is changed on a local and
        // assigned back.
        Color color = spriteRenderer.color;
        color.a = value;
        spriteRenderer.color = color;
    }
    /// <summary>
    /// Item currently being dragged; read and then cleared by OnDragDropOutside.
    /// </summary>
    public static BagItem curDropingBagItem;
    /// <summary>
    /// Handles a drag that ends outside every grid. Items from the shop buy or sell grid go back to
    /// that grid, by transfer or else by adding a new item from the same data, and the dragged
    /// object is destroyed. Items from other grids clear highlight state and call DropItem. Both
    /// branches reset curDropingBagItem, and nothing happens while it is null.
    /// </summary>
    public static void OnDragDropOutside()
    {
        if (curDropingBagItem)
        {
            if (curDropingBagItem.OriginalGrid == ShopBuyBagGrid.Instance || curDropingBagItem.OriginalGrid == ShopSellBagGrid.Instance)
            {
                var bagItem = curDropingBagItem;
                var bagGrid = bagItem.OriginalGrid;
                if (bagItem.curBagGrid)
                {
                    bagItem.curBagGrid.ClearUnReplaces();
                    bagItem.curBagGrid.ClearHighlights();
                } 
                if (bagGrid.TransferItem(bagItem) == null)
                {
                    bagGrid.AddItem(bagItem.BagItemBase);
                }
                UnityEngine.Object.Destroy(bagItem.gameObject);
                AppData.curDropingBagItem = null;
            }
            else
            {
                if (curDropingBagItem.curBagGrid)
                {
                    curDropingBagItem.curBagGrid.ClearUnReplaces();
                    curDropingBagItem.curBagGrid.ClearHighlights();
                }  
                curDropingBagItem.DropItem();
                AppData.curDropingBagItem = null;
            }    
        }
    }
    
    public static bool IsIntValue(UpgradeChoiceDataInfo data, int index)
    {
        // Only the first parameter entry is examined: index 1 tests ExtraValue1 and any other
        // index tests ExtraValue2 for being a whole number. An empty parameter list counts as
        // whole.
        if (data.upgradeChoiceData.ParamList.Count == 0)
        {
            return true;
        }
        if (index == 1 && Mathf.Approximately(data.upgradeChoiceData.ParamList[0].ExtraValue1, Mathf.Floor(data.upgradeChoiceData.ParamList[0].ExtraValue1)))
        {
            return true;
        }
        if (index != 1 && Mathf.Approximately(data.upgradeChoiceData.ParamList[0].ExtraValue2, Mathf.Floor(data.upgradeChoiceData.ParamList[0].ExtraValue2)))
        {
            return true;
        }

        return false;
    }
    
    #region 数据库文件


    public static SceneName nextLoadingScene;
   
    public static bool isLoadingScene = false;
    public static void LoadingScene(SceneName sceneName)
    {
        // Loads the scene named after SceneName.LoadingScene and keeps the real target in
        // nextLoadingScene for reading after the switch; isInBattle is cleared so
        // IsPositionBlocked stops consulting the battle tilemaps.
        isInBattle = false;
        nextLoadingScene = sceneName;
        SceneManager.LoadScene(SceneName.LoadingScene.ToString());
    }

    
    public static float GetUnitByPixel(int pixel)
    {
        // Converts at 100 pixels per world unit, so 64 pixels give 0.64 units.
        return pixel * 0.01f;
    }

    public static void AddItemByOrder(BagItemBase itemBase)
    {
        // Places the item in the first grid that accepts it: player bag, then storage, then
        // temporary storage, and reports the receiving grid through MessageManager. The message is
        // shown even when no grid accepts the item, with bagGridType left at PlayerBag.
        var bagGridType =BagGridType.PlayerBag;
        var dragTarget =  PlayerBagGrid.Instance.AddItem(itemBase);
        if (!dragTarget)
        {
            dragTarget = StorageBagGrid.Instance.AddItem(itemBase);
            if (!dragTarget)
            {
                dragTarget = TempStorageBagGrid.Instance.AddItem(itemBase);
                if (dragTarget)
                {
                    bagGridType = BagGridType.TempStorageBag;
                }
            }
            else
            {
                bagGridType = BagGridType.StorageBag;
            }
        }
        else
        {
            bagGridType = BagGridType.PlayerBag;
        }
        MessageManager.Instance.ShowMessage(itemBase,bagGridType);
    }
    
    
    public static bool isDeadBack = false;
    public static bool isInBattle = false;
    public static bool hasShownMain = false;
    #endregion

    
    #region 数据加载保存

    

    public static SwordHiltData curTakeSword;


    public static BagItem guideCurForgeWeapon;


    public static float testCurMaxHp = 0;
    public static float testCurMaxAttack = 0;
    public static float testCurElteMaxHp = 0;
    public static float testCurElteMaxAttack = 0;
    public static float testCurTankMaxHp = 0;
    public static float testCurTankMaxAttack = 0;
    public static float testCurBossMaxHp = 0;
    public static float testCurBossMaxAttack = 0;
    

    #endregion
    
    #region 存档
    public static void LoadData()
    {
        Debug.Log("LoadData");
        // Runs once; isLoadData is set at the end. Steam cloud data wins over the local file when
        // Steam is initialized and local mode is off; otherwise the local file is read, and with
        // neither source the default saveData is initialized. Deserialized data replaces saveData
        // before InitData runs on it.
        if(isLoadData)
        {
            return;
        }
        string data = null;
        if (!isLocalSave && SteamManager.Initialized)
        {
            data = LoadFromSteamCloud();
            Debug.Log("读取云存档:"+data);
        }
        if (data == null)
        {
            var localDatafile = Path.Combine(Application.persistentDataPath, saveKey);
            if (File.Exists(localDatafile))
            {
                data = File.ReadAllText(localDatafile);    
            }
            else
            {
                saveData.InitData();
            }
        }
        if (data != null)
        {
            saveData = JsonConvert.DeserializeObject<AppSaveData>(data);
            saveData.InitData();    
        }
        // A save without character advancement records gets one record per listed affix type, each
        // starting at 0.
        if (saveData.characterAdvRecords.Count == 0)
        {
            saveData.characterAdvRecords.Add(new CharacterAdvRecord(WeaponAffixesType.Attack,0));
            saveData.characterAdvRecords.Add(new CharacterAdvRecord(WeaponAffixesType.Hp,0));
            saveData.characterAdvRecords.Add(new CharacterAdvRecord(WeaponAffixesType.Defense,0));
            saveData.characterAdvRecords.Add(new CharacterAdvRecord(WeaponAffixesType.AttackInterval,0));
            saveData.characterAdvRecords.Add(new CharacterAdvRecord(WeaponAffixesType.MoveSpeed,0));
            saveData.characterAdvRecords.Add(new CharacterAdvRecord(WeaponAffixesType.CastSpeed,0));
            saveData.characterAdvRecords.Add(new CharacterAdvRecord(WeaponAffixesType.CritChance,0));
            saveData.characterAdvRecords.Add(new CharacterAdvRecord(WeaponAffixesType.CritDamage,0));
        }

        // With isBackdoorMode set, the currency totals are overwritten in memory after loading;
        // they reach storage with the next SaveData.
        if (isBackdoorMode)
        {
            saveData.playerGold = 1000000000;
            saveData.SoulDust = 10000;
            saveData.SoulIngot = 10000;
            saveData.SoulThread = 10000;
            saveData.Crystal = 1000;

            Debug.Log($"saveData.chestsOpenedTotal :{saveData.chestsOpenedTotal}");
        }
        // TalentManager.InitData runs last because many AppData properties read talentBonus, which
        // is computed from the final saveData.
        isLoadData = true;
        AchieveManager.SyncCareerProgressAchievements();
        // 天赋效果绑定，并按存档重算天赋加成
        TalentManager.InitData();
    }
    private static bool SaveToSteamCloud(string saveData)
    {
        // Returns false when Steam is not initialized, when FileWrite reports failure or on any
        // exception, which makes SaveData fall back to the local file. The JSON is stored as UTF-8
        // bytes under saveKey.
        if (!SteamManager.Initialized)
        {
            return false;
        }
        try
        {
            byte[] saveBytes = Encoding.UTF8.GetBytes(saveData);
            bool success = SteamRemoteStorage.FileWrite(saveKey, saveBytes, saveBytes.Length);
            if (success)
            {
                return true;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static string LoadFromSteamCloud()
    {
        // Returns null when the cloud file is absent or any exception occurs, letting LoadData
        // fall back to the local file. It does not check SteamManager.Initialized itself; LoadData
        // does so before calling.
        try
        {
            if (SteamRemoteStorage.FileExists(saveKey))
            {
                // The whole file is read in one call into a buffer sized by GetFileSize and then
                // decoded as UTF-8.
                int fileSize = SteamRemoteStorage.GetFileSize(saveKey);
                byte[] buffer = new byte[fileSize];
                SteamRemoteStorage.FileRead(saveKey, buffer, fileSize);
                return Encoding.UTF8.GetString(buffer);
            }
        }
        catch (Exception)
        {
        }

        return null;
    }
    #endregion
    

    #region 印记组合武器

    /// <summary>根据印记 ID 列表匹配对应武器世界书 id（12～18）</summary>
    public static int MatchWeaponRecipe(List<int> materialIds)
    {
        // The recipe probability is dropped; -1 means no recipe matched.
        int weaponId;
        float prob;
        if (TryMatchWeaponRecipe(materialIds, out weaponId, out prob))
        {
            return weaponId;
        }
        return -1;
    }

    /// <summary>尝试匹配武器印记组合，返回武器 id 与概率（0.25 表示 25% 几率）</summary>
    public static bool TryMatchWeaponRecipe(List<int> materialIds, out int weaponId, out float probability)
    {
        // Defaults are set first so every early return leaves weaponId at -1 and probability at 1.
        weaponId = -1;
        probability = 1f;
        if (materialIds == null || materialIds.Count == 0) return false;
        // Materials are tallied by (type, grade), and ids the database does not resolve are
        // skipped and count toward no total. Two grade-0 Tendon, two grade-0 Nerve and one grade-0
        // Blood give {(Tendon,0):2, (Nerve,0):2, (Blood,0):1}, which matches weapon 12 at
        // probability 1.
        var materialCounts = new Dictionary<(MaterialType type, int grade), int>();
        foreach (var id in materialIds)
        {
            var data = Singleton<DataSource>.Instance.materialsDatabase.GetData(id);
            if (data == null) continue;
            var key = (data.Type, data.Grade);
            if (materialCounts.ContainsKey(key)) materialCounts[key]++;
            else materialCounts[key] = 1;
        }

        // Recipes are tried in list order and the first exact match wins.
        foreach (var recipe in GetWeaponRecipes())
        {
            if (IsRecipeMatched(recipe, materialCounts))
            {
                weaponId = recipe.weaponId;
                probability = recipe.probability;
                return true;
            }
        }
        return false;
    }

    /// <summary>根据武器 ID 获取对应配方的概率。0.25 表示 25% 几率；未找到配方返回 1</summary>
    public static float GetWeaponRecipeProbability(int weaponId)
    {
        foreach (var recipe in GetWeaponRecipes())
        {
            if (recipe.weaponId == weaponId) return recipe.probability;
        }
        return 1f;
    }

    /// <summary>
    /// One recipe requirement: exactly count materials of this type and grade.
    /// </summary>
    private struct WeaponRecipeEntry
    {
        public MaterialType type;
        public int grade;
        public int count;
        public WeaponRecipeEntry(MaterialType t, int g, int c) { type = t; grade = g; count = c; }
    }

    /// <summary>
    /// A weapon id, its requirement list and a probability that defaults to 1.
    /// </summary>
    private struct WeaponRecipe
    {
        public int weaponId;
        public List<WeaponRecipeEntry> entries;
        public float probability;
        public WeaponRecipe(int id, List<WeaponRecipeEntry> e, float p = 1f) { weaponId = id; entries = e; probability = p; }
    }

    /// <summary>
    /// Built on first use by GetWeaponRecipes and reused afterwards.
    /// </summary>
    private static List<WeaponRecipe> _weaponRecipes;
    private static List<WeaponRecipe> GetWeaponRecipes()
    {
        if (_weaponRecipes != null) return _weaponRecipes;
        // Within each recipe the (type, grade) pairs are distinct, which IsRecipeMatched relies on
        // when it compares totals.
        _weaponRecipes = new List<WeaponRecipe>
        {
            new(12, new List<WeaponRecipeEntry>
            {
                new(MaterialType.Tendon, 0, 2), new(MaterialType.Nerve, 0, 2), new(MaterialType.Blood, 0, 1)
            }, 1f),
            new(13, new List<WeaponRecipeEntry>
            {
                new(MaterialType.Skin, 0, 2), new(MaterialType.Skin, 1, 1), new(MaterialType.Brain, 0, 1), new(MaterialType.Brain, 1, 1)
            }, 1f),
            new(14, new List<WeaponRecipeEntry>
            {
                new(MaterialType.Bone, 1, 2), new(MaterialType.Brain, 0, 2), new(MaterialType.Blood, 1, 1)
            }, 0.25f),
            new(15, new List<WeaponRecipeEntry>
            {
                new(MaterialType.Bone, 1, 1), new(MaterialType.Bone, 0, 1), new(MaterialType.Nerve, 1, 2), new(MaterialType.Skin, 0, 1)
            }, 1f),
            new(16, new List<WeaponRecipeEntry>
            {
                new(MaterialType.Blood, 0, 2), new(MaterialType.Blood, 1, 1), new(MaterialType.Brain, 0, 1), new(MaterialType.Tendon, 1, 1)
            }, 1f),
            new(17, new List<WeaponRecipeEntry>
            {
                new(MaterialType.Bone, 0, 2), new(MaterialType.Tendon, 0, 1), new(MaterialType.Skin, 0, 1), new(MaterialType.Blood, 0, 1)
            }, 0.2f),
            new(18, new List<WeaponRecipeEntry>
            {
                new(MaterialType.Brain, 0, 1), new(MaterialType.Brain, 1, 1), new(MaterialType.Nerve, 1, 1), new(MaterialType.Nerve, 0, 1), new(MaterialType.Blood, 1, 1)
            }, 1f),
        };
        return _weaponRecipes;
    }

    private static bool IsRecipeMatched(WeaponRecipe recipe, Dictionary<(MaterialType type, int grade), int> materialCounts)
    {
        // Exact match: every entry's (type, grade) must be present with exactly its count, and the
        // overall material total must equal the recipe total. Because entry keys are distinct,
        // equal totals rule out any extra material kind. For weapon 14 (total 5), one added
        // grade-0 Skin makes the total 6 and the match fails.
        foreach (var entry in recipe.entries)
        {
            var key = (entry.type, entry.grade);
            if (!materialCounts.ContainsKey(key)) return false;
            if (materialCounts[key] != entry.count) return false;
        }
        int recipeTotalCount = 0;
        foreach (var entry in recipe.entries) recipeTotalCount += entry.count;
        int materialTotalCount = 0;
        foreach (var count in materialCounts.Values) materialTotalCount += count;
        if (recipeTotalCount != materialTotalCount) return false;
        return true;
    }
    #endregion

    #region 武器世界书-id -> itemId 映射（配方 12-18 对应七种武器）
    /// <summary>武器世界书 id 到道具 itemId 的映射</summary>
    private static readonly Dictionary<int, int> WeaponToItemId = new Dictionary<int, int>
    {
        { 12, 1007 },
        { 13, 1001 },
        { 14, 1002 },
        { 15, 1003 },
        { 16, 1004 },
        { 17, 1005 },
        { 18, 1006 },
    };

    public static int GetItemIdByWeaponId(int weaponId)
    {
        int itemId;
        // Returns -1 for weapon ids outside the recipe table.
        if (WeaponToItemId.TryGetValue(weaponId, out itemId)) return itemId;
        return -1;
    }
    #endregion

    #region 印记组合武器-已获得道具
    /// <summary>世界书对应道具 1001-1007</summary>
    public static bool IsBookId(int id)
    {
        return (id >= 1001 && id <= 1007); //世界书对应道具 1001-1007
    }

    /// <summary>制作笔记是否已获得</summary>
    public static bool IsNoteObtained(int noteId)
    {
        return saveData.obtainedNoteIds.Contains(noteId);
    }

    /// <summary>记录制作笔记已获得</summary>
    public static void RecordNoteObtained(int noteId)
    {
        // Both record methods ignore ids already present and save only when they add one.
        if (saveData.obtainedNoteIds.Contains(noteId)) return;
        saveData.obtainedNoteIds.Add(noteId);
        SaveData();
    }

    /// <summary>记录武器已获得</summary>
    public static void RecordWeaponObtained(int shapeId)
    {
        if (saveData.obtainedWeaponNoteIds.Contains(shapeId)) return;
        saveData.obtainedWeaponNoteIds.Add(shapeId);
        SaveData();
    }
    #endregion
}
