using UnityEngine;

public class BagGridSlotTimer : MonoBehaviour
{
    BagItem starItem;
    BagItem affectItem;

    BagGridSlot bagGridSlot;


    // Start is called before the first frame update
    void Start()
    {

        bagGridSlot = gameObject.GetComponent<BagGridSlot>();
    }

    public void OnUnOccupied()
    {
    }
    public void OnOccupied(BagItem placeItem)
    {
    }

 

    /// <summary>
    /// Finds the item covering this cell, skipping Star slots; slot positions are offsets from
    /// the item's bag position. Only page 0 is searched.
    /// </summary>
    BagItem GetStarItem()
    {
        // bagGridSlot is set in Start, so calling this before Start throws.
        foreach (var item in PlayerBagGrid.Instance. itemDatas[0])
        {
            foreach (var slot in item.occupiedSlots)
            {
                if (slot.type == ItemSlotInfoType.Star) continue;
                if (item.positionInBag + slot.pos == bagGridSlot.gridPos)
                {
                    return item;
                }
            }
        }

        return null;
    }
}
