/*
 * One named prompt, whose Content text is resolved through LocalizedText.GetText on every read.
 */
using System;
using UnityEngine;

/// <summary>
/// 游戏通用提示数据
/// </summary>
[Serializable]
public class PromptData
{
    [Header("唯一标识")]
    [SerializeField] private string name;
    [Header("内容")]
    [SerializeField] private LocalizedText content;
    public string Name => name;
    public string Content => content.GetText();
}
