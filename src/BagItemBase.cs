/*
 * Base record for every bag item. It is serialized with Newtonsoft.Json, and JsonSubtypes picks
 * the concrete subclass from the ItemType value. It holds the fields that all item kinds share:
 * the grid shape in OccupiedSlots, the layer, the source flags, the no-occupy flag and the price.
 * The quality, id and name accessors branch on ItemType and cast to the matching subclass, so
 * ItemType must agree with the object's real type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonSubTypes;
using Newtonsoft.Json;
using UnityEngine;

[JsonConverter(typeof(JsonSubtypes), "ItemType")]
[JsonSubtypes.KnownSubType(typeof(MaterialData), BagItemType.Materail)]
[JsonSubtypes.KnownSubType(typeof(PropData), BagItemType.Prop)]
[JsonSubtypes.KnownSubType(typeof(SwordHiltData), BagItemType.SwordBase)]
[JsonSubtypes.KnownSubType(typeof(WeaponData), BagItemType.Weapon)]
[Serializable]
public class BagItemBase
{
    public string Title;
    [Header("道具形状")]
    public List<ItemSlotInfo> OccupiedSlots;
    [Header("道具层级")]
    public ItemLayer ItemLayer;

    [Header("道具来源")]
    [SerializeField] private ItemSourceType sourceType = ItemSourceType.None;
    [Header("是否不占用格子")]
    [SerializeField] private bool isUnOccupySlot = false;

    public BagItemType ItemType { get; set; }
    public ItemSourceType SourceType => sourceType;
    public bool IsUnOccupySlot => isUnOccupySlot;
    
    [SerializeField] private long price = 0;
    public long Price { get => price; set => price = value; }

    /// <summary>
    /// True when sourceType shares any set bit with flags. For example, a source of 0b0101 tested
    /// against 0b0100 returns true, and tested against 0b1010 returns false.
    /// </summary>
    public bool HasSourceType(ItemSourceType flags) => (sourceType & flags) != 0;

    /// <summary>
    /// Both return zero here; they are virtual so a subclass can report its own affix values.
    /// </summary>
    public virtual float GetStatsBonus(WeaponAffixesType type, AffixesBonusType computeType) { return 0; }
    public virtual float GetStatsAdd(float baseValue, WeaponAffixesType type) { return 0; }

    public bool IsStarItem()
    {
        // Returns true at the first occupied cell typed Star or Both, and false when no cell is.
        foreach (ItemSlotInfo item in OccupiedSlots)
        {
            if (item.type == ItemSlotInfoType.Star 
                || item.type == ItemSlotInfoType.Both)
            {
                return true;
            }
        }
        return false;
    }
    
    public QualityType GetQualityType()
    {
        // Falls back to White when ItemType matches none of the four kinds.
        QualityType type = QualityType.White;
        if (ItemType == BagItemType.Materail)
        {
            type = (this as MaterialData).Quality;
        }else if (ItemType == BagItemType.Prop)
        {
            type = (this as PropData).Quality;
        }
        else if (ItemType == BagItemType.SwordBase)
        {
            type = (this as SwordHiltData).Quality;
        }
        else if (ItemType == BagItemType.Weapon)
        {
            type = (this as WeaponData).Quality;
        }
        return type;
    }
    
    public string GetId()
    {
        // Material and prop ids are converted with ToString, while hilt and weapon ids are already
        // strings; an unmatched ItemType yields "0".
        string id = "0";
        if (ItemType == BagItemType.Materail)
        {
            id = (this as MaterialData).Id.ToString();
        }else if (ItemType == BagItemType.Prop)
        {
            id = (this as PropData).Id.ToString();
        }
        else if (ItemType == BagItemType.SwordBase)
        {
            id = (this as SwordHiltData).Id;
        }
        else if (ItemType == BagItemType.Weapon)
        {
            id = (this as WeaponData).Id;
        }
        return id;
    }
    
    public string GetName()
    {
        string name = "";
        if (ItemType == BagItemType.Materail)
        {
            name = (this as MaterialData).Name;
        }else if (ItemType == BagItemType.Prop)
        {
            name = (this as PropData).Name;
        }
        else if (ItemType == BagItemType.SwordBase)
        {
            // Hilts and weapons take their display name from the weapon shape record found by
            // ShapeId, not from a field of their own.
            name = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData((this as SwordHiltData).ShapeId).Name;
        }
        else if (ItemType == BagItemType.Weapon)
        {
            name = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData((this as WeaponData).ShapeId).Name;
        }
        return name;
    }

    /// <summary>
    /// Tests whether the occupied cells fill their bounding rectangle with no gaps; a null or empty
    /// shape counts as not full. Example: cells (0,0), (1,0) and (0,1) span x 0..1 and y 0..1, and
    /// the missing (1,1) makes the result false.
    /// </summary>
    public bool IsFull()
    {
        if (OccupiedSlots == null || OccupiedSlots.Count == 0)
            return false;
        var minX = OccupiedSlots.Min(s => s.pos.x);
        var maxX = OccupiedSlots.Max(s => s.pos.x);
        var minY = OccupiedSlots.Min(s => s.pos.y);
        var maxY = OccupiedSlots.Max(s => s.pos.y);
        var filled = new HashSet<Vector2Int>(OccupiedSlots.Select(s => s.pos));
        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                if (!filled.Contains(new Vector2Int(x, y)))
                    return false;
            }
        }
        return true;
    }
}
