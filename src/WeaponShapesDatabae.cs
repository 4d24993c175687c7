/*
 * Defines each weapon shape's configuration and a database that serves shapes by id. A shape
 * covers texts, slot footprint, starting values for the attack effect, per-stat correction rates,
 * icon, starting buff and recipe. Weapons and hilts resolve their icon through GetData using their
 * ShapeId, and GetDatas narrows the list in demo mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class WeaponShapeData
{
    [SerializeField] private int id;
    [Header("道具名称")]
    [SerializeField] private LocalizedText name;
    [Header("武器特殊描述")]
    [SerializeField] private LocalizedText desc;
    [Header("武器详细描述")]
    [SerializeField] private LocalizedText detailDesc;
    [Header("武器形状格子")]
    [SerializeField] private List<ItemSlotInfo> occupiedSlots;
    [Header("攻击特效持续时间")]
    [SerializeField] private float initDuration;
    [Header("攻击特效移动速度")]
    [SerializeField] private float initMoveSpeed;
    [Header("攻击特效初始大小")]
    [SerializeField] private float initRange;
    [Header("攻击特效初始个数")]
    [SerializeField] private int initCount;
    [Header("力量修正")]
    [SerializeField] private float attackRate;
    [Header("攻击速度修正")]
    [SerializeField] private float attackSpeedRate;
    [Header("暴击率修正")]
    [SerializeField] private float critChanceRate;
    [Header("暴击伤害修正")]
    [SerializeField] private float critDamageRate;
    [Header("防御力修正")]
    [SerializeField] private float defenseRate;
    [Header("多重攻击修正")]
    [SerializeField] private float multiAttackRate;
    [Header("武器背包中图片")]
    [SerializeField] private Sprite icon;
    [Header("初始Buff")]
    [SerializeField] private BuffType initBuff = BuffType.None;
    [Header("配方")]
    [SerializeField] private List<WeaponBluePrint> bluePrints;

    public int Id => id;
    public string Name => name.GetText();
    public string Desc => desc.GetText();
    public string DetailDesc => detailDesc.GetText();
    public List<ItemSlotInfo> OccupiedSlots => occupiedSlots;
    public float InitDuration => initDuration;
    public float InitMoveSpeed => initMoveSpeed;
    public float InitRange => initRange;
    public int InitCount => initCount;
    public float AttackRate => attackRate;
    public float AttackSpeedRate => attackSpeedRate;
    public float CritChanceRate => critChanceRate;
    public float CritDamageRate => critDamageRate;
    public float DefenseRate => defenseRate;
    public float MultiAttackRate => multiAttackRate;
    public Sprite Icon => icon;
    public BuffType InitBuff => initBuff;
    public List<WeaponBluePrint> BluePrints => bluePrints;
}

[CreateAssetMenu(fileName = "WeaponShapesDatabase", menuName = "Data/WeaponShapes Database")]
public class WeaponShapesDatabase : ScriptableObject
{
    [SerializeField] private List<WeaponShapeData> datas = new List<WeaponShapeData>();
    Dictionary<int, WeaponShapeData> cache = new Dictionary<int, WeaponShapeData>();
    public int Count => datas.Count;
    public WeaponShapeData GetData(int id)
    {
        // Filled once on the first lookup; a later duplicate id overwrites an earlier one. An
        // unknown id throws KeyNotFoundException, which also breaks Icon() on any weapon or hilt
        // with that ShapeId.
        if (cache.Keys.Count == 0)
        {
            for (int i = 0; i < Count; i++)
            {
                cache[datas[i].Id] = datas[i];
            }
        }
        return cache[id];
    }

    public List<WeaponShapeData> GetDatas()
    {
        if (AppData.isDemo)
        {
            // Demo mode returns a new list holding the first seven entries in asset order, or all
            // entries if there are fewer.
            return datas.Take(7).ToList();
        }

        // Outside demo mode the backing list itself is returned, so any change a caller makes to
        // it alters the database.
        return datas;
    }
}
