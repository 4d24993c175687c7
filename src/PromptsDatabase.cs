/*
 * Asset of prompts looked up by name. The cache is filled on first use, later duplicates overwrite
 * earlier ones, and an unknown name throws KeyNotFoundException.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 游戏通用提示数据配置
/// </summary>
[CreateAssetMenu(fileName = "PromptsDatabase", menuName = "Data/Prompts Database")]
public class PromptsDatabase : ScriptableObject
{
    [SerializeField]
    private List<PromptData> datas = new List<PromptData>();
    /// <summary>
    /// Not serialized, so it starts empty and is filled lazily; list edits made after that are not
    /// reflected.
    /// </summary>
    private Dictionary<string, PromptData> cache = new Dictionary<string, PromptData>();
    /// <summary>提示数据数量</summary>
    public int Count => datas.Count;

    /// <summary>
    /// 获取存储的提示数据
    /// </summary>
    /// <param name="name">提示唯一标识</param>
    /// <returns></returns>
    public PromptData GetData(string name)
    {
        // 存储
        if (cache.Keys.Count == 0) for (int i = 0; i < Count; i++) cache[datas[i].Name] = datas[i];
        // 返回
        return cache[name];
    }
}
