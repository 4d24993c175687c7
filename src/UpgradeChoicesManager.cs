/*
 * Keeps static state for the upgrade-choice screen's reset, memory and delete actions. Each action
 * is counted against a maximum read from TalentManager.talentBonus, alongside the remembered and
 * deleted upgrade ids and the action the UI has selected. The Use, Remember and Delete methods
 * check CanUse first and count only a use that succeeds. OnChoiceUpgrade applies a picked upgrade:
 * it drops the pick from the remembered entries, records it in ScenePlayerData, then runs its
 * effect by upgrade kind.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 升级选择界面功能管理器
/// 管理重置、记忆和删除功能
/// </summary>
public static class UpgradeChoicesManager
{
    /// <summary>
    /// Holder of all counters and lists; rememberedId −1 means nothing is remembered.
    /// </summary>
    [System.Serializable]
    public class UpgradeChoicesData
    {
        public int resetUsedCount = 0;
        public int memoryUsedCount = 0;
        public int deleteUsedCount = 0;
        public QualityType rememberQuality = QualityType.White;
        public int rememberedId = -1;
        public List<int> deletedIds = new List<int>();
        /// <summary>
        /// rememberDatas keeps every remembered entry, while rememberedId and rememberQuality hold
        /// only the latest one.
        /// </summary>
        public List<RememberData> rememberDatas = new List<RememberData>();
    }
    
    private static UpgradeChoicesData _choicesData;

    private static FunctionType _currentSelectedFunction;

    public enum FunctionType
    {
        None,    // 无选择
        Reset,   // 重置
        Memory,  // 记忆
        Delete   // 删除
    }

    /// <summary>
    /// Runs once, on first use of the class, so state starts empty with no action selected and
    /// lasts until the clear methods run.
    /// </summary>
    static UpgradeChoicesManager()
    {
        _choicesData = new UpgradeChoicesData();
        _currentSelectedFunction = FunctionType.None;
    }
    /// <summary>
    /// 重置所有功能计数
    /// </summary>
    public static void ResetAllCounts()
    {
        // Only the counters are cleared; deletedIds, rememberDatas and rememberedId are left as
        // they are.
        _choicesData.resetUsedCount = 0;
        _choicesData.memoryUsedCount = 0;
        _choicesData.deleteUsedCount = 0;
    }
    
    /// <summary>
    /// 获取当前重置功能使用次数
    /// </summary>
    public static int GetResetUsedCount()
    {
        return _choicesData.resetUsedCount;
    }
    
    /// <summary>
    /// 获取重置功能最大可用次数
    /// </summary>
    public static int GetResetMaxCount()
    {
        return TalentManager.talentBonus.resetSpellNum;
    }
    
    /// <summary>
    /// 检查重置功能是否可用
    /// </summary>
    public static bool CanUseReset()
    {
        // With a maximum of 2, uses 0 and 1 pass and the third call fails; a maximum of 0 or less
        // disables the action.
        return GetResetUsedCount() < GetResetMaxCount();
    }
    
    /// <summary>
    /// 使用重置功能
    /// </summary>
    public static bool UseReset()
    {
        
        if (!CanUseReset())
        {
            Debug.LogWarning("Reset function is not available");
            return false;
        }
        
        // The counter grows only after the check passes, so a refused call uses nothing up.
        _choicesData.resetUsedCount++;
        
        Debug.Log($"Used reset function. Count: {_choicesData.resetUsedCount}/{GetResetMaxCount()}");
        return true;
    }
    
    /// <summary>
    /// 获取当前记忆功能使用次数
    /// </summary>
    public static int GetMemoryUsedCount()
    {
        return _choicesData.memoryUsedCount;
    }
    
    /// <summary>
    /// 获取记忆功能最大可用次数
    /// </summary>
    public static int GetMemoryMaxCount()
    {
        return TalentManager.talentBonus.memoryNum;
    }
    
    /// <summary>
    /// 检查记忆功能是否可用
    /// </summary>
    public static bool CanUseMemory()
    {
        return GetMemoryUsedCount() < GetMemoryMaxCount();
    }
    

    public static bool RememberUpgrade(UpgradeChoiceDataInfo info)
    {
        if (!CanUseMemory())
        {
            Debug.LogWarning("Memory function is not available");
            return false;
        }

        // A new entry is appended on each call, so remembering the same id twice leaves two
        // entries.
        RememberData ii = new RememberData();
        ii.rememberId = info.Id;
        ii.qualityType = info.finalQuality;
        _choicesData.rememberDatas.Add(ii);

        _choicesData.rememberedId = info.Id;
        _choicesData.rememberQuality = info.finalQuality;
        _choicesData.memoryUsedCount++;
        return true;
    }
    

    /// <summary>
    /// 获取所有被记忆的升级ID
    /// </summary>
    public static List<int> GetRememberedIds()
    {
        // Returns at most one id, the latest remembered one, not the whole rememberDatas list.
        if (_choicesData.rememberedId >= 0)
        {
            return new List<int> {_choicesData.rememberedId};
        }
        return new List<int>();
    }
    
    
    /// <summary>
    /// 获取所有被记忆的升级品质
    /// </summary>
    public static List<QualityType> GetRememberedQualitys()
    {
        if (_choicesData.rememberedId >= 0)
        {
            return new List<QualityType> {_choicesData.rememberQuality};
        }
        return new List<QualityType>();
    }
    

    
    /// <summary>
    /// 清除记忆的升级列表
    /// </summary>
    public static void ClearRememberedIds()
    {
        // Clears only the latest-id slot; rememberDatas entries stay, and memoryUsedCount is not
        // given back.
        _choicesData.rememberedId = -1;
    }

    
    public static List<RememberData> GetRememberDatas()
    {
        // Returns the live list, so callers that change it change the stored state.
        return _choicesData.rememberDatas;
    }

    public static void RemoveRememberedUpgrade(int upgradeId)
    { 
        // Removes every entry for that id, not only the first.
        int removedCount = _choicesData.rememberDatas.RemoveAll(r => r.rememberId == upgradeId);
        if (removedCount > 0)
        {
            Debug.Log($"Removed remembered upgrade {upgradeId} because it was chosen directly");
        }
        
        if (_choicesData.rememberedId == upgradeId)
        {
            _choicesData.rememberedId = -1;
        }
    }
    
    /// <summary>
    /// 获取当前删除功能使用次数
    /// </summary>
    public static int GetDeleteUsedCount()
    {
        return _choicesData.deleteUsedCount;
    }
    
    /// <summary>
    /// 获取删除功能最大可用次数
    /// </summary>
    public static int GetDeleteMaxCount()
    {
        return TalentManager.talentBonus.deleteSpellNum;
    }
    
    /// <summary>
    /// 检查删除功能是否可用
    /// </summary>
    public static bool CanUseDelete()
    {
        return GetDeleteUsedCount() < GetDeleteMaxCount();
    }
    
    /// <summary>
    /// 删除升级
    /// </summary>
    public static bool DeleteUpgrade(int upgradeId)
    {
        if (!CanUseDelete())
        {
            Debug.LogWarning("Delete function is not available");
            return false;
        }
        
        // A duplicate id is refused and does not use up a delete.
        if (!_choicesData.deletedIds.Contains(upgradeId))
        {
            _choicesData.deletedIds.Add(upgradeId);
            Debug.Log($"  _choicesData.deletedIds:{_choicesData.deletedIds.Count}");
            _choicesData.deleteUsedCount++;
            
            Debug.Log($"Deleted upgrade {upgradeId}. Count: {_choicesData.deleteUsedCount}/{GetDeleteMaxCount()}");
            return true;
        }
        
        Debug.LogWarning($"Upgrade {upgradeId} is already deleted");
        return false;
    }
    
    /// <summary>
    /// 获取所有被删除的升级ID
    /// </summary>
    public static List<int> GetDeletedIds()
    {
        // Returns a copy, unlike GetRememberDatas, so callers cannot change the stored list
        // through it.
        return new List<int>(_choicesData.deletedIds);
    }
    
    /// <summary>
    /// 清除删除的升级列表
    /// </summary>
    public static void ClearDeletedIds()
    {
        _choicesData.deletedIds.Clear();
    }

    /// <summary>
    /// 设置当前选择的功能
    /// </summary>
    /// <param name="functionType">功能类型</param>
    public static void SetSelectedFunction(FunctionType functionType)
    {
        _currentSelectedFunction = functionType;
    }
    
    /// <summary>
    /// 获取当前选择的功能
    /// </summary>
    /// <returns>当前选择的功能类型</returns>
    public static FunctionType GetSelectedFunction()
    {
        return _currentSelectedFunction;
    }
    
    /// <summary>
    /// 清除选择的功能
    /// </summary>
    public static void ClearSelectedFunction()
    {
        _currentSelectedFunction = FunctionType.None;
    }


    /// <summary>
    /// Runs for every picked upgrade. The pick is appended to upgradeChoiceDatas before the
    /// branches, which the Id 510 total at the end reads, so the current pick is included in that
    /// sum.
    /// </summary>
    public static void OnChoiceUpgrade(UpgradeChoiceDataInfo dataInfo)
    {
        //默认被选中升级，删除记忆列表
        RemoveRememberedUpgrade(dataInfo.Id);
        ScenePlayerData.startWithExtraSpellUsed = true;
        ScenePlayerData.upgradeChoiceDatas.Add(dataInfo);
        UpgradeChoiceData upgradeData = dataInfo.upgradeChoiceData;

        // Magic upgrades go to MagicManger and are announced; other kinds are dispatched by
        // TargetType, and kinds with no branch below are only recorded.
        if (upgradeData.IsMagic)
        {
            UISingleton<MagicManger>.Instance.AddMagic(upgradeData.Id);
            MessageManager.Instance.ShowMessage(upgradeData as MagicData);
            AchieveManager.OnSpellGainedInRun();
        }
        else
        {
            if(upgradeData.TargetType == UpgradeTargetType.MainWeapon)
            {
                var weapon = Singleton<PlayerManager>.Instance.Character.playerWeaponAttackBase;
                // Ids 23 to 26 set ScenePlayerData.attackBuffType, the latest pick replacing
                // earlier ones; 27 adds ExtraValue1 to weaponMaterialDropBonus, stacking over
                // repeated picks.
                switch (upgradeData.Id)
                {
                    case 23:
                        ScenePlayerData.attackBuffType = BuffType.Fire;
                        break;
                    case 24:
                        ScenePlayerData.attackBuffType = BuffType.Electric;
                        break;
                    case 25:
                        ScenePlayerData.attackBuffType = BuffType.Poison;
                        break;
                    case 26:
                        ScenePlayerData.attackBuffType = BuffType.Ice;
                        break;
                    case 27:
                        ScenePlayerData.weaponMaterialDropBonus += upgradeData.ExtraValue1;
                        break;
                }
            }
            else if (upgradeData.TargetType == UpgradeTargetType.Affix)
            {
                // Raises MaxHpChanged only when the affix type is one AppData relates to the Hp
                // type.
                if (AppData.GetAffixesRelatedTypes(WeaponAffixesType.Hp).Contains(upgradeData.AffixesType))
                {
                    EventBus.MaxHpChanged();
                }
            }
            else if (upgradeData.TargetType == UpgradeTargetType.Special)
            {
                switch (upgradeData.Id)
                {
                    // 510 has no effect inside the switch; its value is totalled after the
                    // branches.
                    case 510:
                        break;
                    case 501:
                    {
                        // Walks a snapshot of bag 0's items, so replacing data inside the loop
                        // does not change the sequence being enumerated.
                        foreach (BagItem item in PlayerBagGrid.Instance.itemDatas[0].ToList())
                        {
                            if (item.BagItemBase is MaterialData matData)
                            {
                                QualityType maxQuality = AppData.GetCurLevelMaxQuality(matData.Grade);

                                // Rolls uniformly over every quality from value 1 up to this
                                // level's maximum for the grade, so the result can be lower than
                                // the current quality.
                                QualityType newQuality = GetRandomQualityFast(QualityType.White, maxQuality);
                                Debug.LogFormat("matData:{0} maxQualiy:{1} newQuality:{2}", matData.Id,
                                    AppData.GetCurLevelMaxQuality(matData.Grade), newQuality);
                                if (newQuality != matData.Quality)
                                {
                                    // Material ids step by one per quality value: a material with
                                    // id 100 at quality value 1 rerolled to value 3 becomes id
                                    // 102.
                                    int id = matData.Id + (int)newQuality - (int)matData.Quality;
                                    MaterialData upgradedMat = Singleton<DataSource>.Instance
                                        .materialsDatabase.GetData(id);
                                    item.ReplaceDataKeepLayout(upgradedMat);
                                }
                            }
                        }


                        break;
                    }
                    case 506:
                    {
                        // Raises the dash charge cap by ExtraValue1, truncated to an int, on top
                        // of the current maximum.
                        Singleton<PlayerManager>.Instance.PlayerDash.SetMaxCharges(
                            Singleton<PlayerManager>.Instance.PlayerDash.GetMaxDashCount() +
                            (int)dataInfo.ExtraValue1, true); break;
                    }
                    case 508:
                    {
                        EventBus.MaxHpChanged(); break;
                    }
                    case 509:
                    {
                        // Opens one locked slot next to an open one in bag 0 and records it in
                        // tempOpenBagSlots; if no such slot exists, nothing happens.
                        Vector2Int? randomLockedSlot =
                            PlayerBagGrid.Instance.GetRandomLockedSlotNextToUnlocked(0);

                        if (randomLockedSlot.HasValue)
                        {
                            Vector2Int slotPos = randomLockedSlot.Value;
                            PlayerBagGrid.Instance.slots[0][slotPos].SetOpen();
                            ScenePlayerData.tempOpenBagSlots.Add(new Vector2Int(slotPos.x, slotPos.y));
                        }

                        break;
                    }
                }
            }
        }

        if (upgradeData.Id == 510)
        {
            // Recomputed from every 510 pick so far: picks with ExtraValue1 0.1 and 0.2 and
            // useBuilding11Times 3 give (0.1 + 0.2) × 3 = 0.9.
            float total = 0f;
            foreach (var item in ScenePlayerData.upgradeChoiceDatas)
            {
                if (item.Id == 510)
                {
                    total += item.ExtraValue1 * ScenePlayerData.useBuilding11Times;
                }
            }

            ScenePlayerData.upgrade510AccValue = total;
        }
    }
    
    /// <summary>
    /// Ignores curQuality unless maxQuality casts to 0 or less; otherwise it picks uniformly from 1
    /// to maxQuality, e.g. with 3, Random.Range(0, 3) picks index 0–2 of {1, 2, 3}.
    /// </summary>
    public static QualityType GetRandomQualityFast(QualityType curQuality, QualityType maxQuality)
    {
        int maxInt = (int)maxQuality;
        
        List<int> possibleValues = new List<int>();
        for (int i = 1; i <= maxInt; i++)
        {
            possibleValues.Add(i);
        }
        
        if (possibleValues.Count == 0)
        {
            return curQuality;
        }
    
        int randomIndex = UnityEngine.Random.Range(0, possibleValues.Count);
        return (QualityType)possibleValues[randomIndex];
    }
}
