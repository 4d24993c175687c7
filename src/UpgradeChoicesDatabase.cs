/*
 * Builds the lists of upgrade cards offered to the player. It first assembles a pool from upgrade
 * choices and spell entries. It then prunes that pool by ownership caps, buff relevance, talent
 * exclusions, the spell-slot limit and caller-supplied ids, and samples it without repeats by
 * weighted random draw. GetRandomUpgradeData and GetMagicUpgradeData both end in
 * GetRandomChoicesSimple and wrap each pick in an UpgradeChoiceDataInfo with a final quality:
 * randomly drawn spells get Orange, other entries keep their initial quality or roll one from the
 * quality database. Everything reads static state from ScenePlayerData, TalentManager.talentBonus
 * and AppData, so that state must be set before these calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "UpgradeChoicesDatabase", menuName = "Data/UpgradeChoices Database")]
public class UpgradeChoicesDatabase : ScriptableObject
{
	/// <summary>
	/// Serialized source list, edited on the asset. It feeds both the id cache and GetDatas.
	/// </summary>
	[SerializeField] private List<UpgradeChoiceData> datas = new List<UpgradeChoiceData>();
	
	public int Count => datas.Count;

	/// <summary>
	/// Id-to-entry lookup, filled lazily by the first GetData call. When two entries share an Id,
	/// the later one in datas wins. Once filled, the cache is not rebuilt, so runtime changes to
	/// datas are not seen by GetData.
	/// </summary>
	private Dictionary<int, UpgradeChoiceData> cache = new Dictionary<int, UpgradeChoiceData>();

	public UpgradeChoiceData GetData(int id)
	{
		// The fill runs only while the cache is empty. With an empty datas list it runs on every
		// call and the method returns null.
		if (cache.Keys.Count == 0)
		{
			for (int i = 0; i < Count; i++)
			{
				cache[datas[i].Id] = datas[i];
			}
		}
		
		if (cache.ContainsKey(id))
		{
			return cache[id];
		}
		
		return null;
	}

	public List<UpgradeChoiceData> GetDatas()
	{
		// The demo build keeps ids up to 108 plus the two listed ids, in a new list. The full
		// build returns the serialized list itself, so a caller that mutates the result changes
		// the asset's list.
		if (AppData.isDemo)
		{
			return datas.Where(item => item.Id <= 108 || item.Id == 503 || item.Id == 504).ToList();
		}
		
		return datas;
	}

	// 获取卷轴升级数据（卷轴固定橙色品质，只随机挑选权重卷轴类型）
	public List<UpgradeChoiceDataInfo> GetMagicUpgradeData(int count)
	{
		// This pool holds only spells. They are copied into a base-typed list so the shared
		// filters and the sampler can take it.
		List<MagicData> magicData = Singleton<DataSource>.Instance.magicsDatabase.GetDatas();
		
		List<UpgradeChoiceData> upgradeChoiceData = new List<UpgradeChoiceData>();
		foreach (var magic in magicData)
		{
			upgradeChoiceData.Add(magic);
		}
		
		List<UpgradeChoiceDataInfo> resultDatas = new List<UpgradeChoiceDataInfo>();
		// Each talent flag removes spells of one damage type. The flags are applied in sequence,
		// so several exclusions stack.
		if (TalentManager.talentBonus.excludePhysicalSpells)
		{
			upgradeChoiceData = upgradeChoiceData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				if (((MagicData)item).DamageType != MagicDamageType.Physical) return true;
				
				return false;
			}).ToList();
		}
		if (TalentManager.talentBonus.excludeFireSpells)
		{
			upgradeChoiceData = upgradeChoiceData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				if (((MagicData)item).DamageType != MagicDamageType.Fire) return true;
				
				return false;
			}).ToList();
		}
		if (TalentManager.talentBonus.excludeIceSpells)
		{
			upgradeChoiceData = upgradeChoiceData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				if (((MagicData)item).DamageType != MagicDamageType.Ice) return true;
				
				return false;
			}).ToList();
		}
		if (TalentManager.talentBonus.excludeLightningSpells)
		{
			upgradeChoiceData = upgradeChoiceData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				if (((MagicData)item).DamageType != MagicDamageType.Electric) return true;
				
				return false;
			}).ToList();
		}
        if (TalentManager.talentBonus.excludePoisonSpells)
		{
			upgradeChoiceData = upgradeChoiceData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				if (((MagicData)item).DamageType != MagicDamageType.Poison) return true;
				
				return false;
			}).ToList();
		}
        Debug.Log($"TalentManager.talentBonus.excludeSpellIds.Count；{TalentManager.talentBonus.excludeSpellIds.Count}");
        foreach (var id in TalentManager.talentBonus.excludeSpellIds)
        {
            Debug.Log($"idLP{id}");
        }
		// Explicitly banned ids are removed last, before sampling.
		if (TalentManager.talentBonus.excludeSpellIds.Count > 0)
		{
			upgradeChoiceData = upgradeChoiceData.Where((UpgradeChoiceData item) =>
			{
				if (TalentManager.talentBonus.excludeSpellIds.Contains(item.Id)) return false;
				return true;
			}).ToList();
		}
		
		// Returns fewer than count picks when the filtered pool is smaller. Unlike
		// GetRandomUpgradeData, this path checks neither owned spells nor the spell limit.
		var _results = GetRandomChoicesSimple(upgradeChoiceData, count);
		for (int i = 0; i < _results.Count; i++)
		{
			UpgradeChoiceData data = _results[i];
			
			UpgradeChoiceDataInfo dataInfo = new UpgradeChoiceDataInfo();
			dataInfo.upgradeChoiceData = data;
			dataInfo.finalQuality = QualityType.Orange;
			resultDatas.Add(dataInfo);
		}
		
		return resultDatas;
	}

	// 获取常规升级数据
	public List<UpgradeChoiceDataInfo> GetRandomUpgradeData(
		int count,
		List<int> excludeIds = null,
		List<RememberData> keepIds = null)
	{
		List<UpgradeChoiceData> upgradeChoices = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetDatas();
		List<MagicData> magicData = Singleton<DataSource>.Instance.magicsDatabase.GetDatas();
		
		List<UpgradeChoiceData> resultData = new List<UpgradeChoiceData>();
		// Non-spell choices enter the pool only if their InitQualityType is at or below the
		// highest quality that can drop at the current level. Spells skip this ceiling.
		var initMaxQualityType = Singleton<DataSource>.Instance.upgradeQualityDatabase.GetMaxDropQualityType(ScenePlayerData.level);
			
		foreach (var item in upgradeChoices)
		{
			if (item.InitQualityType <= initMaxQualityType)
			{
				resultData.Add(item);
			}
		}
		
		foreach (var magic in magicData)
		{
			resultData.Add(magic);
		}
		
		// Counts owned copies by GetKey, so a spell and a non-spell sharing an Id are tallied
		// apart. For example, owning spell 5 twice gives ownCounts[1005] = 2.
		Dictionary<int, int> ownCounts = new Dictionary<int, int>();
		foreach (var item in ScenePlayerData.upgradeChoiceDatas)
		{
			var key = GetKey(item.upgradeChoiceData);
			if (!ownCounts.ContainsKey(key))
			{
				ownCounts[key] = 0;
			}
			
			ownCounts[key] += 1;
		}
		
		
		// Keep rules: MaxCount 0 is unlimited; never-owned entries stay; owned spells go;
		// otherwise an entry stays while owned copies are below its cap. For example, MaxCount 3
		// with 2 owned stays, and with 3 owned it is dropped.
		resultData = resultData.Where((UpgradeChoiceData item) =>
		{
            // MaxCount = 0, 无限
            if (item.MaxCount == 0)
            {
                return true;
            }
            
            var id = GetKey(item);
            // 不存在，随机
            if (!ownCounts.ContainsKey(id))
            {
                return true;
            }
            
            // 卷轴，拥有了不随机
            if (item.IsMagic && ownCounts.ContainsKey(id))
            {
                return false;
            }
            
            // 升级卷轴，需要验证卷轴解锁条件
            if (!item.IsMagic)
            {
                // 升级目标如果是卷轴，验证当前拥有卷轴数量
                if (item.TargetType == UpgradeTargetType.Spell)
                {
                    // For a spell-targeting upgrade, the cap comes from the first pool entry whose
                    // TargetId equals this item's Id, not from the item's own MaxCount. If there
                    // is no such entry, the check falls through to the item's own cap.
                    foreach (var upgradeChoiceData in upgradeChoices)
                    {
                        if (upgradeChoiceData.TargetId == item.Id)
                        {
                            return ownCounts[id] < upgradeChoiceData.MaxCount ||  false;
                        }
                    }
                }
            }
             if (ownCounts.ContainsKey(id) && ownCounts[id] < item.MaxCount)
             {
                 return true;
             }

             return false;
		}).ToList();
		
		// 有卷轴了，排除卷轴等级升级的
		foreach (var upgradeChoiceData in resultData.ToList())
		{
			if (upgradeChoiceData.IsMagic)
			{
				foreach (var other in resultData.ToList())
				{
					if (other.TargetId == upgradeChoiceData.Id)
					{
						resultData.Remove(other);
					}
				}
			}
		}
		
		// 不存在的buff，清除buff的升级内容
		List<BuffType> allBuffTypes = new List<BuffType>();
		// Gathers every buff type that the player can currently apply: the buffs of owned spells
		// plus the weapon attack buff.
		foreach (var item in ScenePlayerData.upgradeChoiceDatas)
		{
			if (item.upgradeChoiceData.IsMagic)
			{
				MagicData data = item.upgradeChoiceData as MagicData;
				if (!allBuffTypes.Contains(data.BuffType))
				{
					allBuffTypes.Add(data.BuffType);
				}
			}
		}
		
		PlayerWeaponAttackBase playerWeaponAttackBase = Singleton<PlayerManager>.Instance.Character.playerWeaponAttackBase;
		if (!allBuffTypes.Contains(ScenePlayerData.attackBuffType))
		{
			allBuffTypes.Add(ScenePlayerData.attackBuffType);
		}
		
		List<int> removeBuffUpgradeIds = new List<int>();
		// For each non-None buff type not gathered, every upgrade id that
		// BuffManager.upgradeRelations lists for it is removed.
		var arrBuffTypes = Enum.GetValues(typeof(BuffType));
		foreach (BuffType type in arrBuffTypes)
		{
			if (type != BuffType.None && !allBuffTypes.Contains(type) && BuffManager.upgradeRelations.ContainsKey(type))
			{
				removeBuffUpgradeIds.AddRange(BuffManager.upgradeRelations[type]);
			}
		}
		
		resultData = resultData.Where((UpgradeChoiceData item) =>
		{
			return !removeBuffUpgradeIds.Contains(item.Id);
		}).ToList();
		
		// 武器卷轴类型意外的buff升级内容，清除
		BuffType weaponBuffType = ScenePlayerData.attackBuffType;
		// Removes the single upgrade id mapped to the weapon's own buff. attackBuffType must be
		// None or one of the four keys; any other value makes the dictionary indexer throw
		// KeyNotFoundException.
		if (weaponBuffType != BuffType.None)
		{
			// 武器卷轴id，对应的升级内容id
			Dictionary<BuffType, int> weaponBuffKv = new Dictionary<BuffType, int>()
			{
				{BuffType.Fire, 23},
				{BuffType.Electric, 24},
				{BuffType.Poison, 25},
				{BuffType.Ice, 26},
			};
			resultData = resultData.Where((UpgradeChoiceData item) =>
			{
				return item.Id != weaponBuffKv[weaponBuffType];
			}).ToList();
		}
		
		// 过滤物理卷轴
		if (TalentManager.talentBonus.excludePhysicalSpells)
		{
			resultData = resultData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				
				if (((MagicData)item).DamageType != MagicDamageType.Physical) return true;
				
				return false;
			}).ToList();
		}
		
		// 过滤火焰卷轴
		if (TalentManager.talentBonus.excludeFireSpells)
		{
			resultData = resultData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				
				if (((MagicData)item).DamageType != MagicDamageType.Fire) return true;
				
				return false;
			}).ToList();
		}
		
		// 过滤冰霜卷轴
		if (TalentManager.talentBonus.excludeIceSpells)
		{
			resultData = resultData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				if (((MagicData)item).DamageType != MagicDamageType.Ice) return true;
				
				return false;
			}).ToList();
		}
		
		// 过滤闪电卷轴
		if (TalentManager.talentBonus.excludeLightningSpells)
		{
			resultData = resultData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				if (((MagicData)item).DamageType != MagicDamageType.Electric) return true;
				
				return false;
			}).ToList();
		}
		
		// 过滤毒素卷轴
		if (TalentManager.talentBonus.excludePoisonSpells)
		{
			resultData = resultData.Where((UpgradeChoiceData item) =>
			{
				if (!item.IsMagic) return true;
				if (((MagicData)item).DamageType != MagicDamageType.Poison) return true;
				
				return false;
			}).ToList();
		}
		
		// 禁止抽取的id
		if (TalentManager.talentBonus.excludeSpellIds.Count > 0)
		{
			resultData = resultData.Where((UpgradeChoiceData item) =>
			{
				if (TalentManager.talentBonus.excludeSpellIds.Contains(item.Id)) return false;
				return true;
			}).ToList();
		}
		
		// Once owned spells reach the slot limit (base plus talent bonus), no spell can be
		// offered. For example, a limit of 3 + 1 with 4 spells owned strips all spells.
		int maxSpellLimit = ScenePlayerData.maxSpellCount + TalentManager.talentBonus.maxSpellCountBonus;
		int count1 = ScenePlayerData.upgradeChoiceDatas.Count(item => item.upgradeChoiceData.IsMagic);
		if (count1 >= maxSpellLimit)
		{
			resultData = resultData.Where((UpgradeChoiceData item) =>
			{
				return !item.IsMagic; // 已经超限了，就不生成魔法了
			}).ToList();
		}
		
		if (excludeIds != null)
		{
			resultData = resultData.Where((UpgradeChoiceData item) =>
			{
				return !excludeIds.Contains(item.Id); // 查找列表不包含当前id
			}).ToList();
		}
		
		// Remembered ids are taken out of the random pool so they cannot appear twice. They are
		// added back at the front after sampling.
		if (keepIds != null)
		{
			HashSet<int> lookUpIds = new HashSet<int>(keepIds.Select(k => k.rememberId));
			resultData = resultData.Where(item => !lookUpIds.Contains(item.Id)).ToList();
		}
		
		// count is not reduced by keepIds, so the result can hold up to count + keepIds.Count
		// entries.
		List<UpgradeChoiceData> results = GetRandomChoicesSimple(resultData, count);
		
		List<UpgradeChoiceDataInfo> resultDatas = new List<UpgradeChoiceDataInfo>();
		
		for (int i = 0; i < results.Count; i++)
		{
			UpgradeChoiceData data = results[i];
			
			UpgradeChoiceDataInfo info = new UpgradeChoiceDataInfo();
			info.upgradeChoiceData = data;
			
			// 卷轴，固定橙色
			if (data is MagicData)
			{
				info.finalQuality = QualityType.Orange;
			}
			// 无品质属性 - 用其本身品质
			else if (data.ParamList.Count == 0)
			{
				info.finalQuality = data.InitQualityType;
			}
			else
			{
				// RollQualityIndex returns a 0-based index and QualityType is 1-based. For
				// example, index 2 becomes (QualityType)3, the same offset GetMaxDropQualityType
				// uses.
				int qualityIndex = Singleton<DataSource>.Instance.upgradeQualityDatabase.RollQualityIndex(
					ScenePlayerData.level,
					data.InitQualityType
				);
				
				info.finalQuality = (QualityType)(qualityIndex + 1);
			}
			
			resultDatas.Add(info);
		}
		
		// Each Insert(0) pushes earlier kept entries back, so their order is reversed. For keepIds
		// [A, B] the result starts B, A, then the random picks.
		if (keepIds != null)
		{
			for (int i = 0; i < keepIds.Count; i++)
			{
				RememberData upgradeData = keepIds[i];
				int id = upgradeData.rememberId;
				QualityType qualityType = upgradeData.qualityType;
				
				UpgradeChoiceDataInfo info = new UpgradeChoiceDataInfo();
				
				// The lookup falls back to the magics database. If neither database has the id,
				// the info carries a null choice.
				UpgradeChoiceData data = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetData(id);
				if (data == null)
				{
					data = Singleton<DataSource>.Instance.magicsDatabase.GetData(id);
				}
				
				info.upgradeChoiceData = data;
				info.finalQuality = qualityType;
				resultDatas.Insert(0, info);
			}
		}
		
		return resultDatas;
	}
	

	/// <summary>
	/// Offsets spell ids by 1000 so spells and plain upgrades share one key space. For example,
	/// spell Id 7 gives key 1007 and upgrade Id 7 gives key 7.
	/// </summary>
	public int GetKey(UpgradeChoiceData data)
	{
		if (data.IsMagic)
		{
			// id一样不影响，卷轴和非卷轴是2个维度
			return 1000 + data.Id;
		}
		
		return data.Id;
	}

	// 加权随机抽取，不重复
	private List<UpgradeChoiceData> GetRandomChoicesSimple(List<UpgradeChoiceData> source, int count)
	{
		// 为每个卡牌分配一个权重（比如魔法更容易出现）
		Dictionary<UpgradeChoiceData, float> weightMap = new Dictionary<UpgradeChoiceData, float>();
		
		// 计算魔法数量，来增加魔法基础概率
		// 魔法数量越少，基础权重越高
		float baseMagicChanceMultiplier = 1.0f;
		float finalMagicWeightMultiplier = 1.0f; // 修订版新增乘数
		
		// 天赋 - 新手首次升级，武器保底
		bool isFirstBeginnerUpgrade = AppData.curMapIndex == 0 && AppData.curMapLevel == 1 && AppData.curMapLevelDifficulty < 2;
		
		// Counts spells in the pool being sampled, not spells the player owns.
		int nowMagicCount = 0;
		foreach (var data in source)
		{
			if (data.IsMagic)
			{
				nowMagicCount += 1;
			}
		}
		
		// Fewer spells in the pool give a bigger multiplier: at most 5 gives 2, at most 10 gives
		// 1.5, at most 15 gives 1.2, and more than 15 keeps 1.
		if (nowMagicCount <= 5)
		{
			baseMagicChanceMultiplier = 2f;
		}
		else if (nowMagicCount <= 10)
		{
			baseMagicChanceMultiplier = 1.5f;
		}
		else if (nowMagicCount <= 15)
		{
			baseMagicChanceMultiplier = 1.2f;
		}
		/* 1. 计算最终权重乘数 */
        finalMagicWeightMultiplier = isFirstBeginnerUpgrade ? 2.0f : 1.0f;

		// Worked weight: at level 12, a fire spell with fireSpellChance 0.5 gets 0.4 × 1.5 = 0.6.
		// With 4 spells in the pool that becomes × 2 = 1.2, and on the first beginner upgrade it
		// is doubled again to 2.4. A plain upgrade starts at 1.
		foreach (var data in source)
		{
			float weight = 1f;
			
			if (data.IsMagic)
			{
				MagicData magic = data as MagicData;
				int level = ScenePlayerData.level;
				
				// 根据玩家等级压制卷轴权重
				if (level <= 5)
				{
					weight = 0.1f; // 1-5级
				}
				else if (level <= 10)
				{
					weight = 0.3f; // 6-10级
				}
				else if (level <= 15)
				{
					weight = 0.4f; // 11-15级
				}
				else if (level <= 18)
				{
					weight = 0.5f; // 16-18级
				}
				else if (level <= 21)
				{
					weight = 0.6f; // 19-21级
				}
				else if (level <= 25)
				{
					weight = 0.8f; // 22-25级
				}
				else
				{
					weight = 1.0f; // 26级以上
				}
				
				// 获取对应类型的法术概率加成
				float spellChance = 0f;
				
				// Adds the talent bonus for the spell's damage type. A type not listed keeps
				// spellChance 0, which gives a factor of 1.
				switch (magic.DamageType)
				{
					case MagicDamageType.Physical:
						spellChance = TalentManager.talentBonus.physicalSpellChance;
						break;
					case MagicDamageType.Electric:
						spellChance = TalentManager.talentBonus.lightningSpellChance;
						break;
					case MagicDamageType.Fire:
						spellChance = TalentManager.talentBonus.fireSpellChance;
						break;
					case MagicDamageType.Ice:
						spellChance = TalentManager.talentBonus.iceSpellChance;
						break;
					case MagicDamageType.Poison:
						spellChance = TalentManager.talentBonus.poisonSpellChance;
						break;
				}
				
				// 在压制权重的基础上再乘以法术概率加成
				weight *= 1f + spellChance;
			}
			
            // ==================== 新手首次升级权重 ====================
			if (isFirstBeginnerUpgrade)
			{
			    // 保底 ID 列表
			    if (data.Id == 20
			        || data.Id == 21
			        || data.Id == 22
			        || data.Id == 19
			       )
			    {
			        // This boost applies to these ids whether they are spells or not. It stacks
			        // with the spell multipliers.
			        weight *= 3.0f; // 权重 x3 (提高概率，不保证)
			    }
			}
			// ========================================================
			
			weightMap[data] = weight * baseMagicChanceMultiplier * (data.IsMagic ? finalMagicWeightMultiplier : 1.0f);
		}
		
		// 加权随机抽取 (无重复)
		List<UpgradeChoiceData> results = new List<UpgradeChoiceData>();
		List<UpgradeChoiceData> temp = new List<UpgradeChoiceData>(source);
		
		// Roulette-wheel draw without replacement. The total is recomputed after each removal, and
		// the loop stops early when the pool runs out.
		for (int i = 0; i < count && temp.Count > 0; i++)
		{
			// 计算总权重
			float totalWeight = temp.Sum(x => weightMap[x]);
			
			// Worked draw: weights [1, 0.6, 2] give a total of 3.6. A roll of 1.3 passes 1 and
			// stops at 1.6, so the second entry is picked.
			float rand = UnityEngine.Random.Range(0, totalWeight);
			float cumulative = 0f;
			
			UpgradeChoiceData selected = null;
			
			foreach (var item in temp)
			{
				cumulative += weightMap[item];
				if (rand <= cumulative)
				{
					selected = item;
					break;
				}
			}
			
			if (selected != null)
			{
				results.Add(selected);
				
				temp.Remove(selected);
			}
		}
		return results;
	}
}
