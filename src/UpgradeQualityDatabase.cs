/*
 * Stores level-keyed quality weight rows and turns them into quality rolls. Weights are
 * interpolated between the two rows that bracket the level, qualities below an item's initial
 * quality are zeroed, and the rest are normalized, tilted by luck when luck is positive, and
 * sampled. The same interpolation also yields the highest quality with nonzero weight at a level,
 * which the upgrade pool uses as its ceiling. Rows must be non-empty, sorted by ascending Level
 * and have equal weight counts, with index 0 as the lowest quality.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UpgradeQualityData
{
	[Header("达到的等级")]
	[SerializeField] private int level;
	public int Level => level;
	
	[Header("品质对应权重值")]
	public List<int> qualityWeights = new List<int>(); // 每个品质对应一个整数权重
	public List<int> QualityWeights => qualityWeights;
}

[CreateAssetMenu(fileName = "UpgradeQualityDatabase", menuName = "Data/UpgradeQuality Database")]
public class UpgradeQualityDatabase : ScriptableObject
{
	[SerializeField] private List<UpgradeQualityData> datas = new List<UpgradeQualityData>();

	public int Count => datas.Count;
	
	public List<UpgradeQualityData> GetDatas()
	{
		return datas;
	}

	/// <summary>
	/// 获取当前等级和初始品质下的最终概率表
	/// </summary>
	public List<float> GetProbabilities(int currentLevel, QualityType initQuality)
	{
		// 1. 获取基础权重表（根据等级插值）
		List<float> weights = GetInterpolatedWeights(currentLevel);

		// 2. 截断权重：将低于初始品质的权重强制设为 0
		// 假设品质枚举 Poor=1, Common=2... 那么 Index = (int)initQuality - 1
		int minQualityIndex = (int)initQuality - 1;
		
		for (int i = 0; i < weights.Count; i++)
		{
			if (i < minQualityIndex)
			{
				weights[i] = 0f;
			}
		}

		// 3. 归一化：将总概率压缩为 100% (1.0)
		float totalWeight = 0f;
		foreach (var w in weights) totalWeight += w;

		List<float> finalProbabilities = new List<float>();
		// When every remaining weight is zero, the initial quality gets probability 1.
		if (totalWeight <= 0)
		{
			// 极端情况：如果截断后总权重为0（例如设定有问题），强制给初始品质
			for(int i=0; i<weights.Count; i++) finalProbabilities.Add(i == minQualityIndex ? 1f : 0f); 
			return finalProbabilities;
		}

		foreach (var w in weights)
		{
			finalProbabilities.Add(w / totalWeight); // 例如 0.2 / 0.5 = 0.4 (40%)
		}

		return finalProbabilities;
	}

	/// <summary>
	/// Linear interpolation between the bracketing rows. For example, level 5 [60,30,10] and level
	/// 15 [20,50,30] give t = 0.5 at level 10, so the result is [40,40,20]. Levels outside the
	/// table clamp to the first or last row.
	/// </summary>
	private List<float> GetInterpolatedWeights(int level)
	{
		int totalLevels = datas.Count;

		// 边界情况
		if (level <= datas[0].Level)
		{
			return ConvertIntToFloatList(datas[0].qualityWeights);
		}

		if (level >= datas[totalLevels - 1].Level)
		{
			return ConvertIntToFloatList(datas[totalLevels - 1].qualityWeights);
		}

		for (int i = 0; i < totalLevels - 1; i++)
		{
			UpgradeQualityData lower = datas[i];
			UpgradeQualityData upper = datas[i + 1];

			if (level >= lower.Level && level <= upper.Level)
			{
				float t = (float)(level - lower.Level) / (upper.Level - lower.Level);

				List<float> interpolatedWeights = new List<float>();
				
				// The loop uses the lower row's count, so the upper row needs at least as many
				// weights.
				for (int j = 0; j < lower.qualityWeights.Count; j++)
				{
					float weightLow = lower.qualityWeights[j];
					float weightHigh = upper.qualityWeights[j];
					float lerpedWeight = Mathf.Lerp(weightLow, weightHigh, t);

					interpolatedWeights.Add(lerpedWeight);
				}

				return interpolatedWeights;
			}
		}

		return ConvertIntToFloatList(datas[0].qualityWeights); // fallback
	}
	
	private List<float> ConvertIntToFloatList(List<int> intList)
	{
		List<float> floatList = new List<float>();
		foreach (var weight in intList)
		{
			floatList.Add((float)weight);
		}
		
		return floatList;
	}
	
	public int RollQualityIndex(int level, QualityType initQualityType)
	{
		List<float> probabilities = GetProbabilities(level, initQualityType);

		if (probabilities == null || probabilities.Count == 0)
		{
			return 0;
		}

		// --- 核心逻辑：应用幸运加成 ---
		float luckRate = AppData.luckRate(0f);

		// 只有正向幸运才需要处理，负向保持原样
		if (luckRate > 0f)
		{
			// 1. 找到当前概率表中【概率最大的品质索引】
			// 概率列表是按品质从低到高排序的 (0:白, 1:绿, ... N:橙)
			int maxQualityIndex = 0;
			// Luck boosts every quality above the most likely one, then renormalizes. For example,
			// [0, 0.667, 0.333] has its peak at index 1; luck 0.5 raises index 2 to 0.5, the sum
			// 1.167 renormalizes to [0, 0.571, 0.429].
			float maxProb = probabilities[0];

			for (int i = 1; i < probabilities.Count; i++)
			{
				if (probabilities[i] > maxProb)
				{
					maxProb = probabilities[i];
					maxQualityIndex = i;
				}
			}

			// 2. 提升所有【更高品质】的概率
			// 注意：只对当前归一化结果中概率大于0的品质加成，0概率的永远不会出现
			for (int i = maxQualityIndex + 1; i < probabilities.Count; i++)
			{
				// 对高品质概率进行乘法加成
				probabilities[i] *= (1.0f + luckRate);
			}

			// 3. 再次归一化
			// 幸运加成会破坏概率总和（几率之和会 > 1.0），必须再次归一化
			float totalProb = 0f;
			foreach (var p in probabilities) totalProb += p;

			if (totalProb > 0)
			{
				for (int i = 0; i < probabilities.Count; i++)
				{
					probabilities[i] /= totalProb;
				}
			}
		}

		// --- 开始抽取 ---
		float rand = Random.value; // 0.0 ~ 1.0
		float accumulator = 0f;

		for (int i = 0; i < probabilities.Count; i++)
		{
			accumulator += probabilities[i];
			// The strict < means a roll landing exactly on a boundary goes to the next quality.
			if (rand < accumulator)
			{
				return i; // 返回索引 (0=白, 1=绿... 4=橙)
			}
		}

		// Reached only if rounding leaves the sum below the roll. The lowest index is returned.
		return 0;
	}
	
	/// <summary>
	/// 根据当前等级获取理论上能掉落的最高品质等级的 Index (0-based)
	/// </summary>
	public int GetMaxDropQualityIndex(int currentLevel)
	{
		// 复用获取插值权重的逻辑
		List<float> weights = GetInterpolatedWeights(currentLevel);

		// 倒序遍历，找到第一个大于 0 的权重
		for (int i = weights.Count - 1; i >= 0; i--)
		{
			// 使用微小的阈值防止浮点数精度问题，大于 0 即可
			if (weights[i] > 0.0001f)
			{
				return i;
			}
		}

		return 0;
	}

	/// <summary>
	/// 获取具体的品质枚举 (1-Based 类型)
	/// </summary>
	public QualityType GetMaxDropQualityType(int currentLevel)
	{
		int index = GetMaxDropQualityIndex(currentLevel);
		
		return (QualityType)(index + 1);
	}
}
