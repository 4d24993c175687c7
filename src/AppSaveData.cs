/*
 * Holds the serializable player save state: currencies, unlock and prompt flags, counters,
 * per-container item lists placed by grid position and page, talent entries, level and difficulty
 * progress, tasks and settings. SaveItemData stores sword bases and weapons as full objects. It
 * stores materials and props only by id and resolves them back through the DataSource databases in
 * GetItemData. The constructor seeds default open cells for the bag and the temporary mine cart.
 * InitData must then run after DataSource is loaded, so that each configured level has a record
 * with enough difficulty entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// Per-difficulty progress inside a LevelRecord. InitData adds one for each StageRewards entry that
/// the level's record does not yet cover.
/// </summary>
[Serializable]
public class DifficultyRecord
{
    public bool unlocked;
    public bool cleared;
    public float clearTime;
    public int killCount;
    public float totalDamage;
}

[Serializable]
public class LastPlayInfo
{
    public int curEnemyAttack;
    public int curEnemyHp;
    public int curExpReduce;
    public int curDamageReduce;
    public int curHpReduce;

    public int curLevel;
}

[Serializable]
public class LevelRecord
{
    public int levelId;
    public bool unlocked;
    /// <summary>
    /// InitData only appends to this list, so entries beyond the configured stage count are kept.
    /// </summary>
    public List<DifficultyRecord> difficultyRecords = new List<DifficultyRecord>(); // 难度记录列表
}

[Serializable]
public class CharacterAdvRecord
{
    public WeaponAffixesType affixesType;
    public int level;

    public CharacterAdvRecord(WeaponAffixesType type, int count)
    {
        affixesType = type;
        level = count;
    }
}

/// <summary>
/// 记录玩家游戏状态
/// </summary>
[Serializable]
public class AppSaveData
{
    public long playerGold;

    public long SoulThread;
    public long SoulIngot;   
    public long SoulDust;
    public long Crystal; 

    public bool isGuideFinish1;
    public bool isGuideFinish2;

    public int curFreeRefreshShopTimes;

    /// <summary>
    /// 是否解锁熔炼
    /// </summary>
    public bool isForgeSmeltUnlock;
    /// <summary>
    /// 是否解锁重铸
    /// </summary>
    public bool isForgeReforgeUnlock;

    public bool isTailUnlock; 
    public bool isTalentUnlock;  
    public bool isCharacterAdvUnlock;

    /// <summary>
    /// 是否已经提过铁匠铺
    /// </summary>
    public bool isForgePrompted;
    /// <summary>
    /// 是否已经提过合成
    /// </summary>
    public bool isSynthPrompted;
    /// <summary>
    /// 解锁熔炼时，标记熔炼免费
    /// </summary>
    public bool isSmeltFree; 

    public bool isTriggerTail;
    public bool isTriggerTalent;
    public bool isTriggerCharaterAdv;


    public int forgeTotalTimes;

    public int gravesOpenedTotal;
    public int chestsOpenedTotal;
    public int mineCartUsedTotal;
    public int limitForgeTimes;
    /// <summary>
    /// Seeds the default open cells: bag cells x 1..7 by y 1..6 (42 cells) and mine cart cells x
    /// 1..3 by y 0..4 (15 cells). The list fields' initializers run before this body, so the lists
    /// already exist when these Adds run.
    /// </summary>
    public AppSaveData()
    {
        // 富余量
        for (int i = 0; i < 7; i++)
            for (int j = 0; j < 6; j++)
            {
                // For example, i=0, j=0 gives (1,1), and i=6, j=5 gives (7,6).
                Vector2Int pos = new Vector2Int(1 + i, 1 + j);
                BagOpenSlot.Add(pos);
            }

        for (int i = 1; i <= 3; i++)
            for (int j = 0; j <= 4; j++)
            {
                Vector2Int pos = new Vector2Int(i, 0 + j);
                TempMineCartOpenSlot.Add(pos);
            }
    }
    /// <summary>
    /// BagGridSlot.OnOpenMaskClick appends a newly opened cell here and saves immediately.
    /// </summary>
    public List<Vector2Int> BagOpenSlot = new List<Vector2Int>();
    public List<Vector2Int> TempMineCartOpenSlot = new List<Vector2Int>();
    public List<SaveItemData> BagItems = new List<SaveItemData>();
    public List<SaveItemData> QuickItems = new List<SaveItemData>();
    public List<SaveItemData> StorageItems = new List<SaveItemData>();
    public List<SaveItemData> TempStorageItems = new List<SaveItemData>();
    public List<SaveItemData> ForgeItems = new List<SaveItemData>();
    public List<SaveItemData> ForgeSmeltItems = new List<SaveItemData>();
    public List<SaveItemData> ForgeReforgeItems = new List<SaveItemData>();
    public List<SaveItemData> TailorItems = new List<SaveItemData>();
    public List<SaveItemData> MineCartItems = new List<SaveItemData>();
    public List<SaveItemData> SynthItems = new List<SaveItemData>();
    public List<SaveItemData> ShopSellItems = new List<SaveItemData>();
    public Dictionary<int, TalentSaveItem> TalentItems = new Dictionary<int, TalentSaveItem>();

    public List<LevelRecord> levelRecords = new List<LevelRecord>();
    public List<int> newLevelOpends = new List<int>();
    public List<TaskStatus> curTasks = new List<TaskStatus>();
    public List<int> finishedTaskIds = new List<int>();
    public float weaponOpatic = 0.8f;
    public float magicOpatic = 0.8f;

    public LanguageManager.Language currentLanguage = LanguageManager.Language.None;

    public List<LastPlayInfo> lastPlayInfos = new List<LastPlayInfo>();

    public int lastPlayLevel = 1;

 

    public List<CharacterAdvRecord> characterAdvRecords = new List<CharacterAdvRecord>();
    /// <summary>
    /// Reconciles levelRecords with the level configs. Existing records are matched by levelId, and
    /// missing ones are appended in config order. Each difficulty list is only grown, never shrunk
    /// or reordered, so saved progress survives when configs add stages.
    /// </summary>
    public void InitData()
    {    
        foreach (var levelConfig in Singleton<DataSource>.Instance.mapLevelStageDatabase.datas)
        {
            // With duplicate levelIds in the save, only the first match is padded.
            var existRecord = levelRecords.FirstOrDefault(l => l.levelId == levelConfig.Level);
            if (existRecord == null)
            {
                existRecord = new LevelRecord();
                existRecord.levelId = levelConfig.Level;
                levelRecords.Add(existRecord);
            }

            var expectDiffCount = levelConfig.StageRewards.Count;
            while (existRecord.difficultyRecords.Count < expectDiffCount) {
                var diff = new DifficultyRecord();
                // Only a difficulty created into an empty list starts unlocked, so new stages
                // added to an existing record start locked. For example, a fresh record with 3
                // stage rewards gets unlocked, locked, locked.
                if (existRecord.difficultyRecords.Count == 0) {
                    diff.unlocked = true;
                }
                existRecord.difficultyRecords.Add(diff);
            }
        }

        // Unlocks whichever record is first in the list. This throws if there are neither configs
        // nor saved records.
        levelRecords[0].unlocked = true;

        // When this flag is set, every level and difficulty is unlocked and marked cleared. Clear
        // times, kill counts and damage stay as they were.
        if (AppData.isBackdoorMode)
        {
            foreach (var record in levelRecords)
            {
                record.unlocked = true;
                foreach (var diff in record.difficultyRecords)
                {
                    diff.unlocked = true;
                    diff.cleared = true;
                }
            }
        }
     
    }

    public List<int> obtainedNoteIds = new List<int>();
    public List<int> obtainedWeaponNoteIds = new List<int>();
}

[Serializable]
public class TalentSaveItem
{
    public int level;
    public bool isEnabled;
    public List<int> excludeSpellIds = new List<int>();
}

[Serializable]
public class SaveItemData
{
    public Vector2Int pos;
    public BagItemType itemType;
    /// <summary>
    /// Set only for SwordBase and Weapon items. Materials and props leave it null and are stored by
    /// itemId instead.
    /// </summary>
    public BagItemBase itemData;
    public int page;
    public int itemId;
    public float rotationAngle;

    /// <summary>
    /// Returns the stored object for sword bases and weapons. Materials and props are looked up by
    /// itemId in the DataSource databases, and any other type yields null.
    /// </summary>
    public BagItemBase GetItemData()
    {
        if (itemType == BagItemType.SwordBase)
            return itemData;
        if (itemType == BagItemType.Weapon)
            return itemData;
        if (itemType == BagItemType.Materail)
            return Singleton<DataSource>.Instance.materialsDatabase.GetData(itemId);

        if (itemType == BagItemType.Prop)
            return Singleton<DataSource>.Instance.propsDatabase.GetData(itemId);
        return null;
    }

    /// <summary>
    /// itemData must not be null, since its ItemType is read first. Types other than the four
    /// listed keep neither an object nor an id.
    /// </summary>
    public SaveItemData(Vector2Int pos, float angle, int page, BagItemBase itemData)
    {
        this.pos = pos;
        itemType = itemData.ItemType;
        rotationAngle = angle;
        this.page = page;
        if (itemData.ItemType == BagItemType.SwordBase)
            this.itemData = itemData;
        else if (itemData.ItemType == BagItemType.Weapon)
            this.itemData = itemData;
        else if (itemData.ItemType == BagItemType.Materail)
            itemId = (itemData as MaterialData).Id;
        else if (itemData.ItemType == BagItemType.Prop)
            itemId = (itemData as PropData).Id;
    }

    /// <summary>
    /// Copies the placement of a live bag item: its bag position, rotation angle and page.
    /// </summary>
    public SaveItemData(BagItem bagItem) : this(bagItem.positionInBag, bagItem.GetRationAngle(),
        bagItem.pageInBag, bagItem.BagItemBase)
    {
    }

    public SaveItemData()
    {
    }
}
