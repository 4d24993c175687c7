/*
 * Keeps the global talent bonus in step with saved talents. InitData resets the bonus, binds
 * effect handlers by reflection to classes named Effect plus the effect id, and then replays every
 * saved talent through ApplyTalent, so it needs the talent database and save data loaded first.
 * LoadTalentSaveDataById and SaveTalentSaveData read and write the save dictionary, and
 * ResetTalents wipes both the bonus and the saved entries.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeField]
public class TalentManager
{
    public static TalentBonus talentBonus = new TalentBonus();
    /// <summary>
    /// Handlers are stored by effect id but looked up in ApplyTalent by talent id, so an effect
    /// runs only when the two ids match; entries are overwritten, never removed.
    /// </summary>
    private static Dictionary<int, ITalentEffect> effectHandlers = new Dictionary<int, ITalentEffect>();

    public static void InitData()
    {
        talentBonus.InitData();

        //自动绑定类效果实现与效果ID,策划直接把Effect创建出来就可以无需开发绑定了
        foreach (var keyValuePair in Singleton<DataSource>.Instance.talentsDatabase.GetDatas())
        {
            foreach (var item in keyValuePair.effects)
            {
                int id = item.id;
                string talentEffectClassName = "Effect" + item.id;
                // Type.GetType with a bare name only finds types in the calling assembly or the
                // core library; ids with no matching class are skipped without a warning.
                System.Type type = System.Type.GetType(talentEffectClassName);
                if (type == null)
                {
                    continue;
                }
                
                ITalentEffect instance = System.Activator.CreateInstance(type) as ITalentEffect;
                if (instance != null)
                {
                    effectHandlers[id] = instance;
                }
                else
                {
                    Debug.LogWarning($"Class {talentEffectClassName} does not implement ITalentEffect");
                }
            }
        }

        foreach (var keyValuePair in AppData.saveData.TalentItems)
        {
            int talentId = keyValuePair.Key;
            TalentSaveItem item = keyValuePair.Value;
            int exValue = 0;
            // For these two ids only, the first excluded spell id is passed as exValue; every
            // other talent passes 0.
            if (talentId == 208 || talentId == 211)
            {
                //208和211的excludeSpellIds是排除法术id
                if (item.excludeSpellIds != null && item.excludeSpellIds.Count > 0)
                {
                    exValue = item.excludeSpellIds[0];
                }
            }
            ApplyTalent(talentId, item.level, exValue);
        }
    }

    public static TalentSaveItem LoadTalentSaveDataById(int talentId)
    {
        if (!AppData.saveData.TalentItems.ContainsKey(talentId))
        {
            return null;
        }

        return AppData.saveData.TalentItems[talentId];
    }

    public static TalentEffectData GetTalentEffectData(int id)
    {
        return Singleton<DataSource>.Instance.talentsDatabase.GetTalentEffectData(id);
    }

    public static void SaveTalentSaveData(int talentId, TalentSaveItem saveItem)
    {
        AppData.saveData.TalentItems[talentId] = saveItem;
        AppData.SaveData();
    }

    public static void ApplyTalent(int talentId, int level, int exValue = 0)
    {
        int index = talentId;
        TalentEffectData talent = Singleton<DataSource>.Instance.talentsDatabase.GetTalentEffectData(talentId);

        // 策划直接把Effect创建出来就可以无需开发绑定了，这里异常走的默认值
        if (effectHandlers.TryGetValue(index, out var handler))
        {
            // The saved level is 1-based: level 1 uses talentEffectLevels[0].
            handler.ApplyEffect(talentBonus, talent.talentEffectLevels[level - 1], exValue);
        }

        // The achievement check runs even when no handler is bound for this id.
        AchieveManager.CheckAchieve(AchieveType.TalentActive, talentId);
    }

    public static void ResetTalents()
    {
        TalentManager.talentBonus.InitData();
        // The bonus is reset along with the saved entries because clearing entries alone leaves
        // already applied effects in place; bound handlers stay registered.
        AppData.saveData.TalentItems.Clear();
        AppData.SaveData();
    }
}
