/*
 * Pairs a prop type with a localized name whose text is fetched on every Name read.
 */
using System;
using UnityEngine;

[Serializable]
public class PropTypeData
{
    [Header("类型")]
    [SerializeField] private PropType type;
    [Header("名称")]
    [SerializeField] private LocalizedText name;

    public PropType Type => type;
    public string Name => name.GetText();
}
