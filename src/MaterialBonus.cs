using System;
using UnityEngine;

/// <summary>
/// One stat bonus of a material or prop: Bonus is added to the affix Type, read as flat, percent
/// or special by that affix's compute type.
/// </summary>
[Serializable]
public class MaterialBonus
{
    [Header("加成类型")]
    [SerializeField] private WeaponAffixesType type;
    [Header("加成值")]
    [SerializeField] private float bonus;

    public WeaponAffixesType Type => type;
    public float Bonus => bonus;
}
