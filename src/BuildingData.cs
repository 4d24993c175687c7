/*
 * A serializable inspector record for one building entry: id, localized name and description, a
 * usage count, a flag for showing it in the collection view, five generic float values and an
 * icon.
 */
using System;
using UnityEngine;

/// <summary>
/// 研究
/// </summary>
[System.Serializable]
public class BuildingData
{
    [SerializeField] private int id;
    [Header("名称")]
    [SerializeField] private LocalizedText name;
    [Header("描述")]
    [SerializeField] private LocalizedText desc;
    [Header("可使用次数")]
    [SerializeField] private int usageCount;
    [Header("是否在图鉴显示")]
    [SerializeField] private bool isShow;
    /// <summary>
    /// The five extra values carry no fixed meaning in this class; each reader decides how to use
    /// them.
    /// </summary>
    [Header("扩展值1")]
    [SerializeField] private float extraValue1;
    [Header("扩展值2")]
    [SerializeField] private float extraValue2;
    [Header("扩展值3")]
    [SerializeField] private float extraValue3;
    [Header("扩展值4")]
    [SerializeField] private float extraValue4;
    [Header("扩展值5")]
    [SerializeField] private float extraValue5;
    [Header("图片")]
    [SerializeField] private Sprite icon;

    public int Id => id;
    /// <summary>
    /// Name and Desc resolve their localized text on every read instead of caching it.
    /// </summary>
    public string Name => name.GetText();
    public string Desc => desc.GetText();
    public int UsageCount => usageCount;
    public bool IsShow => isShow;
    public float ExtraValue1 => extraValue1;
    public float ExtraValue2 => extraValue2;
    public float ExtraValue3 => extraValue3;
    public float ExtraValue4 => extraValue4;
    public float ExtraValue5 => extraValue5;
    public Sprite Icon => icon;
}
