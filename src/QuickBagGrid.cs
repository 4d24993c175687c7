/*
 * Runs the quick-use bar as a grid in which each item takes exactly one slot whatever its shape,
 * so finding, checking, highlighting, placing and removing all work on a single origin cell. Only
 * props flagged IsQuickUse are accepted, and items from a shop grid must be affordable. Every
 * placement change refreshes the skill bar keys and, outside battle and initialization, saves
 * QuickItems.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuickBagGrid : BaseBagGrid
{
    public static QuickBagGrid Instance { get; private set; }

    public override void InitData()
    {
        Instance = this;
        
        slotSize = 16;
        // With slotSpace equal to slotSize the step is 32, so slot (1,0) sits at (32,0), leaving a
        // slot-wide gap between slots.
        slotSpace =  16;

        slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
        this.itemDatas.Add(new List<BagItem>());
        for (int i=0;i<maxSize.x;i++)
        {
            for (int j=0;j<maxSize.y;j++)
            {
                GameObject obj = GameObject.Instantiate(bagGridSlotPrefab, slotContent);
                obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * (slotSize+slotSpace),  -j * (slotSize+slotSpace));
                // Slot images are hidden and every slot is opened at once, unlike PlayerBagGrid,
                // which opens slots from save data.
                obj.GetComponent<Image>().enabled = false;
                
                Vector2Int pos = new Vector2Int(i, j);

                BagGridSlot gridSlot = obj.GetComponent<BagGridSlot>();

                gridSlot.gridPos = pos;
                
                
                gridSlot.SetSize(new Vector2Int(slotSize, slotSize));
                
                gridSlot.SetOpen();
                
                this.RegisterSlot(0,pos, gridSlot);
            }
        }
        
        // Suppresses saving in OnPlaceItemChange while saved items are restored; the skill bar
        // update still runs for each one.
        isInitializing = true;

        foreach (SaveItemData itemData in AppData.saveData.QuickItems)
        {
            GameObject itemObj = GameObject.Instantiate(itemPrefab, slotContent);
            BagItem bagItem=itemObj.GetComponent<BagItem>();
            bagItem.positionInBag = itemData.pos;
            bagItem.BagItemBase= itemData.GetItemData();
            bagItem.curBagGrid = this; 
            
            bagItem.FitToContent();
            
            
            SetLayer(bagItem.transform,bagItem.BagItemBase.ItemLayer);
            
            PlaceItemAt(0,itemData.pos, bagItem);
            
            
        }
        
        isInitializing = false;
        
    }

    /// <summary>
    /// Returns the first unoccupied open cell scanning row by row, with page always 0; the slot
    /// shape and item data are not consulted.
    /// </summary>
    public override Vector2Int? FindCanPlaceItemSlot(List<ItemSlotInfo> occupiedSlots, BagItemBase bagItemBase, out int page)
    {
        page = 0;
        for (int j=0;j<maxSize.y;j++)
        {
            for (int i = 0; i < maxSize.x; i++)
            {
                Vector2Int pos = new Vector2Int(i, j);

                if (slots[0].ContainsKey(pos))
                {
                    if (!slots[0][pos].occupied&&slots[0][pos].isOpen)
                    {
                  
                        return pos;
                    }
                }
                
            }
        }

        return null;
    }

    /// <summary>
    /// Any existing cell on the current page is accepted; an occupant is not a refusal but is
    /// reported through outItem, and cells outside the grid return false.
    /// </summary>
    public override bool CanPlaceItemAt(Vector2Int origin, BagItem item,out List<BagItem> outItem)
    {
        outItem=new List<BagItem>();;
        
        if (!CanPlaceItemHandle(item))
        {
          
            return false;
        }
        
        if (slots[currentPage].ContainsKey(origin))
        {
            if (slots[currentPage][origin].occupied)
            {
                outItem.Add(slots[currentPage][origin].item);
            }
            
            return true;
        }
        

        
        return false;
    }

    public override void UnReplaceSlots(Vector2Int origin, BagItem item,bool value)
    {
        // Marks only the origin slot; the item is added to lastUnReplaceItems only when marking
        // on.
        if (slots[item.pageInBag].TryGetValue(origin,out var bagGridSlot))
        {
            bagGridSlot.SetUnReplace(value);
        }
        
        if (value)
        {
            lastUnReplaceItems.Add(item);
        }
    }
    
    public override void HighlightSlots(Vector2Int origin, BagItem item)
    {
        ClearHighlights();
        
        
        
        if (slots[currentPage].TryGetValue(origin, out var bagGridSlot))
        {
            // Highlight state shows whether the item is allowed here at all, not whether the cell
            // is free.
            bagGridSlot.SetHighlight(CanPlaceItemHandle(item));
            
            lastHighlighted.Add(bagGridSlot);
        }
    }
    
    /// <summary>
    /// Occupies only the origin slot, then registers the item on the page and reports the addition.
    /// </summary>
    public override void PlaceItemAt(int page, Vector2Int origin, BagItem item)
    {
        item.positionInBag = origin;

        item.pageInBag = page;

        slots[page].TryGetValue(origin, out var bagGridSlot);
        
        bagGridSlot.SetOccupied(item);

        item.AlignToGrid(item.positionInBag);
        
        itemDatas[page].Add(item);

        item.FitToContent();

        OnPlaceItemChange(item,true);
        
    }

    public override void UnPlaceItemAt(BagItem item)
    {
        if (item.positionInBag.x==-1&&item.positionInBag.y==-1)      // 表示为外部拖拽来的物品
            return;
        
        if (slots[item.pageInBag].TryGetValue(item.positionInBag, out var bagGridSlot))
        {
            bagGridSlot.SetUnOccupied();
        }
        
        itemDatas[item.pageInBag].Remove(item);
        
        OnPlaceItemChange(item,false);
        
    }

    /// <summary>
    /// Checks run in order: item type, quick-use flag, then affordability for shop items; 50 gold
    /// against a price of 60 gives -10 and refuses.
    /// </summary>
    public override bool CanPlaceItemHandle(BagItem item)
    {
        if (item.BagItemBase.ItemType!=BagItemType.Prop)
        {
            return false;
        }
        if (!((PropData)item.BagItemBase).IsQuickUse)
        {
            return false;
        }
        // 从商店买来的道具同背包、仓库一样要付得起
        if (item.OriginalGrid != null && (item.OriginalGrid == ShopBuyBagGrid.Instance || item.OriginalGrid == ShopSellBagGrid.Instance)
            && AppData.saveData.playerGold - item.GetRealPrice() < 0)
        {
            return false;
        }
        return true;
    }

    public override void OnPlaceItemChange(BagItem item,bool isAdd)
    {
        if (!isInitializing)
        {
            if (!AppData.isInBattle)
            {
                SaveItems();
        
            }
        }
  
        
        // Runs on every change, including during initialization, so the skill bar keys follow each
        // restored item.
        UISingleton<UISkillBar>.Instance.UpdateKey();
    }
    
    public void SaveItems()
    {
        // QuickItems is replaced with the current contents of all pages before the save is
        // written.
        AppData.saveData.QuickItems.Clear();
            
        foreach (List<BagItem> item1 in itemDatas)
        {
            foreach (BagItem item in item1)
            {
                SaveItemData saveItemData = new SaveItemData(item);

                AppData.saveData.QuickItems.Add(saveItemData);
            }    
        }
        
        AppData.SaveData();
    }

}
