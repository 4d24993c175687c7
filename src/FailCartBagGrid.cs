/*
 * Single-page bag grid that builds its own slot objects, caps how many items it holds, and copies
 * its contents into ScenePlayerData.keepItems after each change.
 */
using UnityEngine;

public class FailCartBagGrid : BaseBagGrid
{
    /// <summary>
    /// Assigned in InitData, so it stays null until InitData runs.
    /// </summary>
    public static FailCartBagGrid Instance { get; private set;}

    public override void InitData()
    {
        Instance = this;
        slotSize = 16; // 网格大小 
        slotSpace = 1;
        gridType = BagGridType.FailCarBag;

        // 初始化数据
        for (int i = 0; i < 1; i++)
        {
            slots.Add(new());
            itemDatas.Add(new());
        }

        for (int pageIndex = 0; pageIndex < 1; ++pageIndex)
        {
            for (int x = 0; x < maxSize.x; x++)
            {
                for (int j = 0; j < maxSize.y; j++)
                {
                    GameObject slotObj = Instantiate(bagGridSlotPrefab, slotContent);
                    // Slots step by slotSize plus slotSpace (17 units), rightward in x and
                    // downward in y; grid cell (2,1) lands at (34, -17).
                    slotObj.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(x * (slotSize + slotSpace), -j * (slotSize + slotSpace));
                    Vector2Int gridPos = new Vector2Int(x, j);
                    BagGridSlot slot = slotObj.GetComponent<BagGridSlot>();
                    slot.gridPos = gridPos;
                    slot.SetSize(new Vector2Int(slotSize, slotSize));
                    slot.SetOpen();
                    RegisterSlot(pageIndex, gridPos, slot);
                }
            }
        }
    }

    public override void OnUpdate()
    {

    }

    public override bool CanPlaceItemHandle(BagItem item)
    {
        // Capacity is 3 plus the talent bonus; once page 0 holds that many items, further
        // placement is refused.
        int num = 3;
        num += TalentManager.talentBonus.takeMoreItemWithDead;

        if (itemDatas[0].Count >= num)
            return false;

        return true;
    }

    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
        // The list is rebuilt from scratch so it matches page 0 exactly, including after removals.
        ScenePlayerData.keepItems.Clear();
        foreach (var itemData in itemDatas[0])
        {
            ScenePlayerData.keepItems.Add(itemData.BagItemBase);
        }
    }
}
