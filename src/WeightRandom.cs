/*
 * Weighted random selection over WeightData entries, plus an adjustment that raises one entry's
 * weight while rescaling the others so the total stays the same.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeightData
{
    public int id;
    public float weight;
}

public class WeightRandomHelp
{
    public static void AdjustWeightById(List<WeightData> weights, int targetId, float increaseAmount)
    {
        WeightData target = weights.Find(w => w.id == targetId);
        if (target == null)
        {
            Debug.LogError($"ID {targetId} 不存在于权重列表中！");
            return;
        }

        // 记录当前总权重
        float currentSum = 0;
        foreach (var w in weights) currentSum += w.weight;

        // 新总和与当前总权重保持一致
        float newTotalSum = currentSum;
        target.weight += increaseAmount;

        // 计算其他选项需要承接的差值
        float remainingForOthers = newTotalSum - target.weight;
        // Example: with weights 2, 3 and 5 (sum 10), raising the first by 3 gives 5. The others
        // summed to 8 and must now share 5, so 3 becomes 1.875 and 5 becomes 3.125, keeping the
        // sum at 10.
        float currentOthersSum = currentSum - (target.weight - increaseAmount);

        // If the others sum to zero they are left alone, and the total grows by the increase.
        if (currentOthersSum > 0)
        {
            foreach (var w in weights)
            {
                if (w.id == targetId) continue;
                w.weight = (w.weight / currentOthersSum) * remainingForOthers;
            }
        }
    }
    
    // 权重随机核心算法
    public static WeightData GetRandomWeight(List<WeightData> dataList)
    {
        // 1. 计算总权重
        float totalWeight = dataList.Sum(data => data.weight);

        // 2. 随机生成 [0, totalWeight) 的数
        float randomValue = UnityEngine.Random.Range(0, totalWeight);

        // 3. 累加权重判定区间
        float currentWeightSum = 0;
        foreach (var data in dataList)
        {
            currentWeightSum += data.weight;
            // Cumulative ranges: for weights 1 and 3, a roll of 2.5 is not below the first bound
            // of 1 but is below 4, so the second entry is chosen.
            if (randomValue < currentWeightSum)
            {
                return data; // 命中
            }
        }

        // Reached with an empty list or when all weights are zero.
        return null; // 理论上不会触发
    }
}
