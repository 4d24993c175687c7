/*
 * Holds items the player sells across three pages of the same slot layout. Each page is one slot
 * dictionary and item list. Placing an item that came from the player's bag or storage pays out
 * its real price. Items first bought from the shop cannot be placed here at all. Every page change
 * rewrites the page label.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopSellBagGrid : BaseBagGrid
{
    public static ShopSellBagGrid Instance { get; private set; }


    [SerializeField] TextMeshProUGUI txtPage;

    public override void InitData()
    {
        Instance = this;
        slotSize = 16;
        slotSpace = 1;

        // Each of the three arrays is one page. Slots on every page share the same anchored
        // positions, and only currentPage is shown.
        var slotArrayNum = 3;

        for (int i = 0; i < slotArrayNum; i++)
        {
            slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
            itemDatas.Add(new List<BagItem>());
        }

        for (var num = 0; num < slotArrayNum; num++)
        {
            //Setup
            for (var i = 0; i < maxSize.x; i++)
            {
                for (var j = 0; j < maxSize.y; j++)
                {
                    var slot = Instantiate(bagGridSlotPrefab, slotContent);
                    slot.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * (slotSize + slotSpace), -j * (slotSize + slotSpace));
                    slot.GetComponent<Image>().enabled = false;

                    var pos = new Vector2Int(i, j);
                    var slotScript = slot.GetComponent<BagGridSlot>();
                    slotScript.gridPos = pos;

                    slotScript.SetSize(new Vector2Int(slotSize, slotSize));
                    slotScript.SetOpen();

                    RegisterSlot(num, pos, slotScript);
                }
            }
        }
        isInitializing = true;

        isInitializing = false;
    }

    public override bool CanPlaceItemHandle(BagItem item)
    {
        //商店购入的物品 不能再被卖出
        if (item.OriginalGrid == ShopBuyBagGrid.Instance)
            return false;
        return true;
    }


    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
        //出售物品
        if (item.OriginalGrid != null)
        {
            // Only the player's bag and storage pay out. Items with no original grid or from other
            // grids are accepted without payment.
            if (item.OriginalGrid == PlayerBagGrid.Instance || item.OriginalGrid == StorageBagGrid.Instance)
            {
                AppData.AddPlayerGold(item.GetRealPrice(), true);
            }
        }
    }

    public override void GoToPage(int page)
    {
        base.GoToPage(page);
        UpdateTitle();
    }

    public void ClickNextPage()
    {
        NextPage();
        UpdateTitle();
    }

    public void ClickPrevPage()
    {
        PrevPage();
        UpdateTitle();
    }
    void UpdateTitle()
    {
        // The zero-based currentPage is shown as one-based over the page count, so index 1 of 3
        // reads "2/3".
        txtPage.text = (currentPage + 1).ToString() + "/" + (slots.Count).ToString();
    }
}
