/*
 * Random helpers over lists, built on an in-place Fisher–Yates shuffle.
 */
using System.Collections.Generic;
using UnityEngine;
public static class ListExtensions
{
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Range with int arguments excludes the maximum, so i + 1 lets element i stay in
            // place.
            int j = UnityEngine.Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    public static List<T> GetRandomDistinctElements<T>(this List<T> list, int n)
    {
        // Picks are distinct by position, so duplicate values can still appear; a negative n
        // throws in GetRange.
        if (n > list.Count)
        {
            Debug.LogWarning("请求的元素个数大于列表数量，将返回全部元素的打乱结果");
            n = list.Count;
        }

        // 创建一个副本以避免修改原始列表
        List<T> tempList = new List<T>(list);
        tempList.Shuffle();

        // 返回前n个元素（已随机打乱）
        return tempList.GetRange(0, n);
    }
}
