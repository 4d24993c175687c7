/*
 * Pairs a magic tag with a localized name whose text is fetched on every Name read.
 */
using System;
using UnityEngine;

[Serializable]
public class MagicTagData
{
    [Header("类型")]
    [SerializeField] private MagicTag type;
    [Header("名称")]
    [SerializeField] private LocalizedText name;

    public MagicTag Type => type;
    public string Name => name.GetText();
}
