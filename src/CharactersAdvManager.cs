/*
 * Static helpers for character advancement that join the config from CharactersAdvDatabase with
 * the levels saved in AppData.saveData. GetLevelStructure turns one attribute's level into
 * ordinary nodes plus a special node every sixth level, alternating mid and advanced. AdvBonus
 * applies those nodes to a base stat, and AdvMidBonus adds one attribute's mid-node second bonuses
 * to a related stat. LevelAdd changes a saved level, then notifies achievements and the dash
 * system.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharactersAdvManager
{
    /// <summary>
    /// Built only by GetLevelStructure. Both index lists point into CharacterAdvData.AdvNodes and
    /// share one running counter, so mid positions are even (0, 2, 4...) and advanced positions are
    /// odd (1, 3, 5...).
    /// </summary>
    public struct LevelData
    {
        // 普通节点个数
        public int normalCount;
        // 中级节点遍历到的位置
        public List<int> midIndices;
        // 高级节点遍历到的为止
        public List<int> advancedIndices;
    }

    /// <summary>
    /// 获取进阶配置
    /// </summary>
    public static List<CharacterAdvData> GetConfigDatas()
    {
        return Singleton<DataSource>.Instance.charactersAdvDatabase.GetDatas();
    }

    /// <summary>
    /// 获取某个条件的进阶配置
    /// </summary>
    public static CharacterAdvData GetConifgData(WeaponAffixesType affixesType)
    {
        // Returns null when no config exists for the attribute.
        return Singleton<DataSource>.Instance.charactersAdvDatabase.GetData(affixesType);
    }

    /// <summary>
    /// 获取所有的进阶等级
    /// </summary>
    public static List<CharacterAdvRecord> GetSaveDatas()
    {
        // Returns the live save list, so editing its records changes the save data directly.
        return AppData.saveData.characterAdvRecords;
    }

    /// <summary>
    /// 获取某个条件的进阶存档
    /// </summary>
    public static CharacterAdvRecord GetSaveData(WeaponAffixesType affixesType)
    {
        // Linear search that returns the first record for the attribute, or null when there is
        // none; callers treat null like level 0.
        foreach (var file in AppData.saveData.characterAdvRecords)
        {
            if (file.affixesType == affixesType)
            {
                return file;
            }
        }
        return null;
    }

    /// <summary>
    /// 增加某个条件的进阶等级
    /// </summary>
    public static void LevelAdd(WeaponAffixesType affixesType, int value)
    {
        // Only the first matching record is changed, and no record is created for a missing
        // attribute; the steps below run either way.
        foreach (var file in GetSaveDatas())
        {
            if (file.affixesType == affixesType)
            {
                file.level += value;
                break;
            }
        }
        // The achievement is checked against the sum of every attribute's level. After every level
        // change the maximum dash charges are then reapplied from AppData.initDashTimes.
        float totalLevel = GetCurLevel();
        AchieveManager.CheckAchieve(AchieveType.AtrAdvUnlock, totalLevel);

        // 设置当前的冲刺次数
        Singleton<PlayerManager>.Instance.PlayerDash.SetMaxCharges(AppData.initDashTimes, true);

        return;
    }

    /// <summary>
    /// 角色进阶肉鸽内策加成
    /// </summary>
    public static float CharacterAdvBonus(WeaponAffixesType affixesType)
    {
        float advancedBonus = 0;
        // Hp goes through the stat system's final-value calculation on the base Hp and is then
        // scaled by 1 + PlayerHpReduceBonus; a final value of 200 with a bonus of -0.2 gives 160.
        if (affixesType == WeaponAffixesType.Hp)
        {
            // 生命上限特殊处理
            advancedBonus = Singleton<PlayerManager>.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Hp, Singleton<PlayerManager>.Instance.CharacterStats.characterData.Hp) * (1 + MapLevelStageConfig.PlayerHpReduceBonus);
        }
        else
        {
            // Other attributes are read from CharacterStats by the enum's name. A null result
            // leaves the bonus at 0, and any other result must be convertible to float.
            var bonus = AppData.GetValueByName(Singleton<PlayerManager>.Instance.CharacterStats, affixesType.ToString());
            if (bonus != null)
            {
                advancedBonus = Convert.ToSingle(bonus);
            }
        }
        return advancedBonus;
    }

    /// <summary>
    /// （面板饰品）角色进阶的属性变化
    /// </summary>
    public static float CharacterTempAdvBonus(WeaponAffixesType affixesType, int level)
    {
        // The before value uses the saved level (the default -1) and the after value uses the
        // requested level, both from a base of 1, so the result is a relative change. With no
        // saved level the before value is 1, and an after value of 1.25 returns 0.25.
        float valueBefore = AdvBonus(1, affixesType);
        if (affixesType == WeaponAffixesType.Damage)
        {
            // 特殊处理
            valueBefore = AdvMidBonus(valueBefore, affixesType);
        }
        float value = AdvBonus(1, affixesType, level);
        // For Damage, the after value also adds the Attack and CritDamage mid-node bonuses, with
        // those levels taken from the property panel instead of the save.
        if (affixesType == WeaponAffixesType.Damage)
        {
            // 特殊处理
            int attack = UISingleton<UIProperty>.Instance.GetPropertyValueByType(WeaponAffixesType.Attack);
            int critDamage = UISingleton<UIProperty>.Instance.GetPropertyValueByType(WeaponAffixesType.CritDamage);
            value = AdvMidBonus(value, affixesType, attack, critDamage);
        }
        return value - valueBefore;
    }

    /// <summary>
    /// 角色进阶的属性变化
    /// </summary>
    public static float AdvBonus(float baseValue, WeaponAffixesType affixesType, int level = -1)
    {
        // A level of -1 means the saved level is used, and baseValue comes back unchanged when
        // there is none. Any other level is used as given without reading the save.
        int saveLevel = 0;
        if (level == -1)
        {
            // 获取存档
            CharacterAdvRecord record = GetSaveData(affixesType);
            if (record == null || record.level == 0)
            {
                return baseValue;
            }
            saveLevel = record.level;
        }
        else
        {
            saveLevel = level;
        }

        // 获取配置
        var advData = GetConifgData(affixesType);
        // A missing config leaves the value untouched.
        if (advData == null)
        {
            return baseValue;
        }

        // 获取加成类型
        var atr = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(affixesType);

        // The attribute's own bonus type decides whether percent bonuses add or multiply; flat
        // bonuses add count × bonus. At level 7 there are 6 ordinary nodes, so a 0.02 percent
        // bonus on a flat attribute turns 100 into 100 × 1.12 = 112.
        LevelData levelData = GetLevelStructure(saveLevel);

        // 计算普通节点 
        if (advData.BaseNodeBonusType == AffixesBonusType.flat)
        {
            baseValue += levelData.normalCount * advData.BaseNodebonus;
        }
        else
        {
            if (atr.BonusType == AffixesBonusType.percent)
            {
                baseValue += levelData.normalCount * advData.BaseNodebonus;
            }
            else
            {
                baseValue *= 1 + levelData.normalCount * advData.BaseNodebonus;
            }
        }

        // 计算中级节点
        foreach (var index in levelData.midIndices)
        {
            // Each unlocked mid node applies its first bonus by the same rules, so multiplying
            // nodes compound in unlock order.
            var node = advData.AdvNodes[index];
            // 属性参数1
            if (node.Bonus1Type == AffixesBonusType.flat)
            {
                baseValue += node.Bonus1;
            }
            else
            {
                if (atr.BonusType == AffixesBonusType.percent)
                {
                    baseValue += node.Bonus1;
                }
                else
                {
                    baseValue *= 1 + node.Bonus1;
                }
            }
        }

        // 计算高级节点
        foreach (var index in levelData.advancedIndices)
        {
            // Advanced nodes apply their first bonus the same way; the stat-specific second
            // bonuses follow.
            var node = advData.AdvNodes[index];
            // 属性参数1
            if (node.Bonus1Type == AffixesBonusType.flat)
            {
                baseValue += node.Bonus1;
            }
            else
            {
                if (atr.BonusType == AffixesBonusType.percent)
                {
                    baseValue += node.Bonus1;
                }
                else
                {
                    baseValue *= 1 + node.Bonus1;
                }
            }
        }

        // 【特殊处理】
        if (affixesType == WeaponAffixesType.Attack)
        {
            // Here i counts unlocked advanced nodes: i = 0 is level 12, i = 2 is level 36 and i =
            // 3 is level 48. For Attack, the first always multiplies by 1 + Bonus2, and the third
            // only when the primary weapon occupies more than 5 slots.
            for (int i = 0; i < levelData.advancedIndices.Count; i++)
            {
                var index = levelData.advancedIndices[i];
                var node = advData.AdvNodes[index];
                if (i == 0)
                {
                    baseValue *= 1 + node.Bonus2;
                }
                else if (i == 2)
                {
                    var item = AppData.GetPrimaryWeaponItem();
                    if (item != null && item.BagItemBase.OccupiedSlots.Count > 5)
                    {
                        baseValue *= 1 + node.Bonus2;
                    }
                }
            }
        }
        else if (affixesType == WeaponAffixesType.AttackInterval)
        {
            // For AttackInterval, the third node applies when an equipped primary weapon occupies
            // fewer than 5 slots, and the fourth while current HP is under 30% of Hp. Exactly 5
            // slots gets neither weapon-size bonus across the two stats.
            for (int i = 0; i < levelData.advancedIndices.Count; i++)
            {
                var index = levelData.advancedIndices[i];
                var node = advData.AdvNodes[index];
                if (i == 2)
                {
                    var item = AppData.GetPrimaryWeaponItem();
                    if (item != null && item.BagItemBase.OccupiedSlots.Count < 5)
                    {
                        baseValue *= 1 + node.Bonus2;
                    }
                }
                else if (i == 3)
                {
                    if (Singleton<PlayerManager>.Instance.CharacterStats.CurrentHp < Singleton<PlayerManager>.Instance.CharacterStats.Hp * 0.3f)
                    {
                        baseValue *= 1 + node.Bonus2;
                    }
                }
            }
        }
        else if (affixesType == WeaponAffixesType.CastSpeed)
        {
            // For CastSpeed, once three advanced nodes are unlocked (level 36), the value doubles
            // while no primary weapon is equipped.
            for (int i = 0; i < levelData.advancedIndices.Count; i++)
            {
                if (i == 2)
                {
                    if (AppData.GetPrimaryWeaponItem() == null)
                    {
                        baseValue *= 2;
                    }
                }
            }
        }

        return baseValue;
    }

    /// <summary>
    /// 获取等级数据
    /// </summary>
    private static bool GetAdvMidLevel(WeaponAffixesType affixesType, int level, out LevelData result)
    {
        // A non-negative explicit level wins; otherwise the saved level is used. When false is
        // returned, the LevelData is a default whose lists are null, so callers check the result
        // before reading it.
        if (level >= 0)
        {
            result = GetLevelStructure(level);
            return true;
        }
        // 获取存档
        CharacterAdvRecord record = GetSaveData(affixesType);
        if (record != null && record.level > 0)
        {
            result = GetLevelStructure(record.level);
            return true;
        }
        result = new();
        return false;
    }

    /// <summary>
    /// 角色进阶中级节点的属性变化
    /// </summary>
    public static float AdvMidBonus(float baseValue, WeaponAffixesType affixesType, int level = -1, int levelEx = -1)
    {
        // Adds Bonus2 of a source attribute's mid nodes to a linked stat: Attack to Damage, Hp to
        // LifeRegen and UpgradeLifeRecovery, Defense to BlockStrength, AttackInterval to
        // MultiAttack, MoveSpeed to DodgeChance, CritChance to Luck and CastSpeed to
        // SpellDamageBonus. CritDamage feeds both Damage and Luck. level sets the first source's
        // level and levelEx only CritDamage's; any other stat comes back unchanged.
        LevelData levelData;
        if (affixesType == WeaponAffixesType.Damage)
        {
            if (GetAdvMidLevel(WeaponAffixesType.Attack, level, out levelData) == true)
            {
                // 获取配置
                var advData = GetConifgData(WeaponAffixesType.Attack);
                foreach (var index in levelData.midIndices)
                {
                    var node = advData.AdvNodes[index];
                    // 属性参数2
                    baseValue += node.Bonus2;
                }
            }
            if (GetAdvMidLevel(WeaponAffixesType.CritDamage, levelEx, out levelData) == true)
            {
                // 获取配置
                var advData = GetConifgData(WeaponAffixesType.CritDamage);
                // CritDamage mid nodes alternate by unlock order: levels 6, 30... feed Damage
                // here, and levels 18, 42... feed Luck below.
                int index = 0;
                foreach (var idx in levelData.midIndices)
                {
                    var node = advData.AdvNodes[idx];
                    if (index % 2 == 0)
                    {
                        // 属性参数2
                        baseValue += node.Bonus2;
                    }
                    index++;
                }
            }
        }
        else if (affixesType == WeaponAffixesType.LifeRegen || affixesType == WeaponAffixesType.UpgradeLifeRecovery)
        {
            if (GetAdvMidLevel(WeaponAffixesType.Hp, level, out levelData) == true)
            {
                // 获取配置
                var advData = GetConifgData(WeaponAffixesType.Hp);
                // Hp mid nodes alternate the same way: levels 6, 30... add to UpgradeLifeRecovery,
                // and levels 18, 42... add to LifeRegen.
                int index = 0;
                foreach (var idx in levelData.midIndices)
                {
                    var node = advData.AdvNodes[idx];
                    if (index % 2 == 0)
                    {
                        if (affixesType == WeaponAffixesType.UpgradeLifeRecovery)
                        {
                            // 属性参数2
                            baseValue += node.Bonus2;
                        }
                    }
                    else
                    {
                        if (affixesType == WeaponAffixesType.LifeRegen)
                        {
                            // 属性参数2
                            baseValue += node.Bonus2;
                        }
                    }
                    index++;
                }
            }
        }
        else if (affixesType == WeaponAffixesType.BlockStrength)
        {
            if (GetAdvMidLevel(WeaponAffixesType.Defense, level, out levelData) == true)
            {
                // 获取配置
                var advData = GetConifgData(WeaponAffixesType.Defense);
                foreach (var index in levelData.midIndices)
                {
                    var node = advData.AdvNodes[index];
                    // 属性参数2
                    baseValue += node.Bonus2;
                }
            }
        }
        else if (affixesType == WeaponAffixesType.MultiAttack)
        {
            if (GetAdvMidLevel(WeaponAffixesType.AttackInterval, level, out levelData) == true)
            {
                // 获取配置
                var advData = GetConifgData(WeaponAffixesType.AttackInterval);
                foreach (var index in levelData.midIndices)
                {
                    var node = advData.AdvNodes[index];
                    // 属性参数2
                    baseValue += node.Bonus2;
                }
            }
        }
        else if (affixesType == WeaponAffixesType.DodgeChance)
        {
            if (GetAdvMidLevel(WeaponAffixesType.MoveSpeed, level, out levelData) == true)
            {
                // 获取配置
                var advData = GetConifgData(WeaponAffixesType.MoveSpeed);
                foreach (var index in levelData.midIndices)
                {
                    var node = advData.AdvNodes[index];
                    // 属性参数2
                    baseValue += node.Bonus2;
                }
            }
        }
        else if (affixesType == WeaponAffixesType.Luck)
        {
            if (GetAdvMidLevel(WeaponAffixesType.CritChance, level, out levelData) == true)
            {
                // 获取配置
                var advData = GetConifgData(WeaponAffixesType.CritChance);
                foreach (var index in levelData.midIndices)
                {
                    var node = advData.AdvNodes[index];
                    // 属性参数2
                    baseValue += node.Bonus2;
                }
            }
            if (GetAdvMidLevel(WeaponAffixesType.CritDamage, levelEx, out levelData) == true)
            {
                // 获取配置
                var advData = GetConifgData(WeaponAffixesType.CritDamage);
                int index = 0;
                foreach (var idx in levelData.midIndices)
                {
                    var node = advData.AdvNodes[idx];
                    if (index % 2 != 0)
                    {
                        // 属性参数2
                        baseValue += node.Bonus2;
                    }
                    index++;
                }
            }
        }
        else if (affixesType == WeaponAffixesType.SpellDamageBonus)
        {
            if (GetAdvMidLevel(WeaponAffixesType.CastSpeed, level, out levelData) == true)
            {
                // 获取配置
                var advData = GetConifgData(WeaponAffixesType.CastSpeed);
                foreach (var index in levelData.midIndices)
                {
                    var node = advData.AdvNodes[index];
                    // 属性参数2
                    baseValue += node.Bonus2;
                }
            }
        }

        return baseValue;
    }

    /// <summary>
    /// 获取进阶的效果
    /// </summary>
    public static CharacterAdvNode GetAdvNode(WeaponAffixesType affixesType, int index)
    {
        // 获取存档
        CharacterAdvRecord record = GetSaveData(affixesType);
        // Returns the advanced node at the given position among those the saved level unlocks,
        // with index 0 being the level-12 node. It returns null when there is no save, the level
        // is 0, or fewer nodes are unlocked.
        if (record == null || record.level == 0)
        {
            return null;
        }

        // 获取配置
        var advData = GetConifgData(affixesType);

        LevelData levelData = GetLevelStructure(record.level);

        int advIndex = -1;

        if (index < levelData.advancedIndices.Count)
        {
            advIndex = levelData.advancedIndices[index];
        }

        // Advanced positions are always odd, so any index found above passes this check.
        if (advIndex > 0)
        {
            return advData.AdvNodes[advIndex];
        }
        return null;
    }

    /// <summary>
    /// Every sixth level becomes a special node instead of an ordinary one: odd multiples of 6 are
    /// mid and even multiples are advanced. For n = 13: 2 specials, normalCount 11, mid [0] from
    /// level 6 and advanced [1] from level 12. AdvNodes needs at least n / 6 entries to keep
    /// callers' indexing in range.
    /// </summary>
    static LevelData GetLevelStructure(int n)
    {
        LevelData data = new LevelData();
        data.midIndices = new();
        data.advancedIndices = new();
        int midNum = n / 6;
        data.normalCount = n - midNum;
        int index = 0;
        for (int i = 1; i <= n; i++)
        {
            if (i % 6 == 0)
            {
                if ((i / 6) % 2 != 0)
                {
                    data.midIndices.Add(index);
                }
                else
                {
                    data.advancedIndices.Add(index);
                }
                index++;
            }
        }
        return data;
    }

    /// <summary>
    /// 当前进阶等级
    /// </summary>
    public static float GetCurLevel()
    {
        // Sums every attribute's saved level and returns the total as a float.
        var records = GetSaveDatas();
        int totalLevel = 0;
        foreach (var data in records)
        {
            totalLevel += data.level;
        }
        return totalLevel;
    }

    /// <summary>
    /// 最大进阶等级
    /// </summary>
    public static int GetMaxLevel()
    {
        return 120;
    }
}
