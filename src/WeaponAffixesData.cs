/*
 * Defines affix configuration and a lookup for it. AffixesData describes one affix type with its
 * texts, minimum quality, two bonus kinds and value ranges, and WeaponAffixesDatabase maps each
 * type to its entry. The ComputeType read here is the value that the stat methods of props, hilts
 * and weapons compare against.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AffixesBonusRange
{
    public float minValue;
    public float maxValue;
}

[Serializable]
public class AffixesData
{
    [SerializeField] private WeaponAffixesType type;
    [Header("词条名称")]
    [SerializeField] private LocalizedText name;
    [Header("词条描述")]
    [SerializeField] private LocalizedText desc;
    [Header("需要的武器最低品质")]
    [SerializeField] private QualityType minQuality;
    [Header("加层类型(最终作用到主角身上的方式)")]
    [SerializeField] private AffixesBonusType bonusType;
    [Header("计算方式(奖励值是什么类型)")]
    [SerializeField] private AffixesBonusType computeType;
    [Header("加层值范围白、绿、蓝、紫、橙")]
    [SerializeField] private List<AffixesBonusRange> bonusRanges;
    [Space]
    [SerializeField] private GameObject prefab;

    public WeaponAffixesType Type => type;
    public string Name => name.GetText();
    public string Desc => desc.GetText();
    public QualityType MinQuality => minQuality;
    public AffixesBonusType BonusType => bonusType;
    public AffixesBonusType ComputeType => computeType;
    public List<AffixesBonusRange> BonusRanges => bonusRanges;
    public GameObject Prefab => prefab;
}

[CreateAssetMenu(fileName = "WeaponAffixesDatabase", menuName = "Data/WeaponAffixes Database")]
public class WeaponAffixesDatabase : ScriptableObject
{
    [SerializeField] private List<AffixesData> datas = new List<AffixesData>();

    private Dictionary<WeaponAffixesType, AffixesData> cache = new Dictionary<WeaponAffixesType, AffixesData>();

    public List<AffixesData> Datas => datas;
    public int Count => datas.Count;

    public AffixesData GetData(WeaponAffixesType type)
    {
        // The dictionary is built on the first call that finds it empty. Duplicate types keep the
        // last entry, and a type with no entry throws KeyNotFoundException, which propagates into
        // every stat method that looks up affixes.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Type] = datas[i];
            }
        }

        return cache[type];
    }
}
