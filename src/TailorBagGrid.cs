/*
 * Runs a small crafting grid where two input slots at columns 0 and 1 accept only prop 27, and
 * column 2 receives the prop 1000 made from them. InitData registers the serialized slot objects
 * in one row and restores saved items, locking any prop 1000 so it cannot be dragged. Every later
 * placement or removal rewrites the TailorItems save list through OnPlaceItemChange, and tells
 * PlayerBagGrid to wait for opening while prop 1000 sits here. OnClickGo needs two items and no
 * prop 1000, then StartAnimation plays the effects, swaps the two inputs for prop 1000 and may
 * refund one prop 27 by talent chance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class TailorBagGrid : BaseBagGrid
{
    /// <summary>
    /// Assigned in InitData, so it stays null until that has run.
    /// </summary>
    public static TailorBagGrid Instance { get; private set; }
    /// <summary>
    /// Existing scene slot objects, in order; each one's list index becomes the x of its slot
    /// position, all on row 0.
    /// </summary>
    [SerializeField] private List<GameObject> slotPrefabs = new List<GameObject>();
    /// <summary>
    /// StartAnimation shows entries 0 and 1 at once and entry 2 after a wait, so at least three
    /// entries are needed.
    /// </summary>
    [SerializeField] private List<GameObject> slotEffects = new List<GameObject>();
    public GameObject btnGo;
    /// <summary>
    /// True while StartAnimation runs, and blocks a second OnClickGo.
    /// </summary>
    private bool isSynthing = false;

    /// <summary>
    /// Builds the single page 0 from slotPrefabs instead of instantiating new slots, then rebuilds
    /// items from the save.
    /// </summary>
    public override void InitData()
    {
        Instance = this;
        slotSize = 24;
        slotSpace = 0;
        //页数
        slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
        //记录存在的物品
        itemDatas.Add(new());
        //初始化格子
        for (int i = 0; i < slotPrefabs.Count; i++)
        {
            var slot = slotPrefabs[i];
            Vector2Int pos = new Vector2Int(i, 0);
            var temp = slot.GetComponent<BagGridSlot>();
            temp.gridPos = pos;
            temp.SetSize(new Vector2Int(slotSize, slotSize));
            temp.allowedItemType = BagItemType.Prop;
            RegisterSlot(0, pos, temp);
        }
        // 初始化物品
        isInitializing = true;
        // isInitializing is raised just above so that PlaceItemAt's call to OnPlaceItemChange does
        // not clear and rewrite TailorItems while this loop is still enumerating it.
        foreach (var saveData in AppData.saveData.TailorItems)
        {
            var item = Instantiate(itemPrefab, slotContent).GetComponent<BagItem>();
            item.positionInBag = saveData.pos;
            item.BagItemBase = saveData.GetItemData();
            item.curBagGrid = this;
            item.FitToContent();
            PlaceItemAt(0, saveData.pos, item);
            // A restored synthesized prop stays locked in place, the same way StartAnimation adds
            // it.
            if (saveData.itemId == 1000)
            {
                item.isDragDisabled = true;
            }
        }
        isInitializing = false;
    }


    public override void OnEnable()
    {
        base.OnEnable();
        // Clears the flag so a synthesis whose coroutine stopped when the object was deactivated
        // does not block OnClickGo afterwards.
        isSynthing = false;
    }

    public override void OnStart()
    {
        // 初始化格子状态
        foreach (var kvp in slots[0])
        {
            // InitData never opens slots, so they are all opened here.
            kvp.Value.SetOpen();
        }
    }

    /// <summary>
    /// An origin is accepted when every non-Star cell lands on an existing, free, open slot.
    /// Reaching column 2 returns null at once, so only (0,0) and then (1,0) of the first page are
    /// ever tried. For a one-cell item with (0,0) taken and (1,0) free, the result is (1,0) on page
    /// 0.
    /// </summary>
    public override Vector2Int? FindCanPlaceItemSlot(List<ItemSlotInfo> occupiedSlots, BagItemBase bagItemBase, out int page)
    {
        for (int p = 0; p < slots.Count; p++)
        {
            page = p;
            for (int y = 0; y < maxSize.y; y++)
            {
                for (int x = 0; x < maxSize.x; x++)
                {
                    Vector2Int origin = new Vector2Int(x, y);
                    if (origin.x == 2)
                    {
                        return null;
                    }
                    bool canPlace = true;

                    foreach (var slot in occupiedSlots)
                    {
                        // Star cells take no grid space and are not checked.
                        if (slot.type != ItemSlotInfoType.Star)
                        {
                            Vector2Int checkPos = origin + slot.pos;

                            // 越界或已有物品
                            if (!slots[p].ContainsKey(checkPos) ||
                                slots[p][checkPos].occupied ||
                                !slots[p][checkPos].isOpen)
                            {
                                canPlace = false;
                                break;
                            }
                        }
                    }

                    if (canPlace)
                    {
                        return origin;
                    }
                }
            }
        }
        page = 0;
        return null;
    }

    /// <summary>
    /// Only prop 27 may be placed here by hand; every other item is refused.
    /// </summary>
    public override bool CanPlaceItemHandle(BagItem item)
    {
        if (item.BagItemBase.ItemType != BagItemType.Prop)
        {
            return false;
        }
        if ((item.BagItemBase as PropData).Id != 27)
        {
            return false;
        }

        return true;
    }

    public override bool CanPlaceItemAt(Vector2Int origin, BagItem item, out List<BagItem> outItem)
    {
        outItem = new List<BagItem>();
        // Column 2 is the output slot and never takes a dropped item.
        if (origin.x == 2)
        {
            return false;
        }

        if (item.BagItemBase.ItemType != BagItemType.Prop)
        {
            return false;
        }

        if ((item.BagItemBase as PropData).Id != 27)
        {
            return false;
        }

        // An occupied target still returns true, and its current item is reported in outItem for
        // the caller to handle.
        if (slots[currentPage].ContainsKey(origin))
        {
            var temp = slots[currentPage][origin];
            if (temp.occupied)
            {
                outItem.Add(temp.item);
            }
            return true;
        }
        // Positions with no registered slot on the current page are refused.
        return false;
    }

    public override void UnReplaceSlots(Vector2Int origin, BagItem item, bool value)
    {
        if (slots[item.pageInBag].TryGetValue(origin, out var slot))
        {
            slot.SetUnReplace(value);
        }
        // The item is recorded in lastUnReplaceItems only when locking, not when unlocking.
        if (value)
        {
            lastUnReplaceItems.Add(item);
        }
    }

    // 清除所有高亮
    public override void ClearHighlights()
    {
        foreach (var slot in lastHighlighted)
        {
            slot.SetUnHighlight();
            // The scale is reset here because HighlightSlots enlarges the slot.
            slot.transform.localScale = Vector3.one;
        }
        lastHighlighted.Clear();
    }

    // 高亮指定槽位
    public override void HighlightSlots(Vector2Int origin, BagItem item)
    {
        // Only the origin slot is lit and scaled to 1.1, whatever the item's shape, and any
        // earlier highlight is cleared first.
        ClearHighlights();

        if (slots[currentPage].TryGetValue(origin, out var slot))
        {
            slot.SetHighlight();
            lastHighlighted.Add(slot);
            slot.transform.localScale = Vector3.one * 1.1f;
        }
    }

    public override void PlaceItemAt(int page, Vector2Int origin, BagItem item)
    {
        item.positionInBag = origin;
        item.pageInBag = page;
        // The origin must be a registered slot on that page, because slot is used below without
        // checking the lookup.
        slots[page].TryGetValue(origin, out var slot);
        slot.SetOccupied(item);
        item.AlignToGrid(item.positionInBag);
        itemDatas[page].Add(item);
        item.FitToContent();

        // Input slots pulse to 1.2 and back, 0.2 s each way. SetUpdate(true) runs both tweens on
        // unscaled time so the pulse plays even when Time.timeScale is 0.
        if (origin.x < 2)
        {
            slot.transform.DOScale(1.2f, 0.2f).SetEase(Ease.OutBack)
            .OnComplete(() =>
            {
                slot.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
            })
            .SetUpdate(true);
        }
        // This also runs during InitData, where OnPlaceItemChange skips saving because
        // isInitializing is set.
        OnPlaceItemChange(item, true);
    }

    public override void UnPlaceItemAt(BagItem item)
    {
        // (-1,-1) marks an item that is not placed in this grid, so there is nothing to free.
        if (item.positionInBag.x == -1 && item.positionInBag.y == -1)
        {
            return;
        }
        if (slots[item.pageInBag].TryGetValue(item.positionInBag, out var slot))
        {
            slot.SetUnOccupied();
        }
        itemDatas[item.pageInBag].Remove(item);
        OnPlaceItemChange(item, false);
    }

    /// <summary>
    /// Rebuilds TailorItems from scratch out of every page's itemDatas and then saves, so after
    /// each change outside initialization the save matches the grid.
    /// </summary>
    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
        if (!isInitializing)
        {
            AppData.saveData.TailorItems.Clear();
            foreach (var data in itemDatas)
            {
                foreach (var item1 in data)
                {
                    AppData.saveData.TailorItems.Add(new SaveItemData(item1));
                }
            }
            AppData.SaveData();

            if (CheckHasProp1000())
            {
                PlayerBagGrid.Instance.SetWaitOpen();
            }
        }
    }

    public bool CheckHasProp1000()
    {
        // Compares string ids while iterating over a copy of the item set.
        foreach (var item in itemDatas[0].ToList())
        {
            if (item.BagItemBase.GetId() == "1000")
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true when itemDatas[0] holds at least two items; only the first two enumerated are
    /// counted, so num never exceeds 2. Item kinds are not checked here, and OnClickGo rejects prop
    /// 1000 separately.
    /// </summary>
    bool CanGo()
    {
        int i = 0;
        int num = 0;
        foreach (var item in itemDatas[0])
        {
            if (i == 0 || i == 1)
            {
                num++;
            }
            i++;
        }

        if (num == 2)
        {
            return true;
        }

        return false;
    }

    public void OnClickGo()
    {
        // Does nothing while a synthesis is already running.
        if (isSynthing)
        {
            return;
        }
        if (!CanGo())
        {
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("需消耗 2 个背包碎片以合成 1 个格子").Content, 2f);
            return;
        }
        if (CheckHasProp1000())
        {
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("请先扩展你的背包").Content, 2f);
            return;
        }

        // Set before the coroutine starts, so repeated clicks return early.
        isSynthing = true;
        StartCoroutine(StartAnimation());
    }

    /// <summary>
    /// Returns the item at this position in itemDatas[0]'s enumeration order, or null when there
    /// are fewer items.
    /// </summary>
    BagItem GetBagItemByIndex(int index)
    {
        int i = 0;
        foreach (var item in itemDatas[0].ToList())
        {
            if (i == index)
            {
                return item;
            }
            i++;
        }
        return null;
    }

    IEnumerator StartAnimation()
    {
        // Key input stays disabled and both inputs stay locked for the whole animation, so they
        // cannot be moved before they are destroyed.
        UISingleton<UIManager>.Instance.disableKeydown = true;
        var item1 = GetBagItemByIndex(0);
        var item2 = GetBagItemByIndex(1);
        item1.isDragDisabled = true;
        item2.isDragDisabled = true;
        AudioManager.Instance.PlaySound(AudioHash.Taior_Synth);
        // With three effects, 0 and 1 turn on at once; after 0.3 s they turn off and 2 turns on,
        // and after another 0.2 s it turns off, about 0.5 s in all. Realtime waits keep this
        // timing even when the game is paused.
        for (int i = 0; i < slotEffects.Count; i++)
        {
            if (i < 2)
            {
                slotEffects[i].SetActive(true);
            }
            else
            {
                yield return new WaitForSecondsRealtime(0.3f);
                slotEffects[0].SetActive(false);
                slotEffects[1].SetActive(false);
                slotEffects[2].SetActive(true);
            }
        }
        yield return new WaitForSecondsRealtime(0.2f);
        slotEffects[2].SetActive(false);
        //添加道具
        PropData data = Singleton<DataSource>.Instance.propsDatabase.GetData(1000);
        // The output goes to (2,0), the column closed to manual placement, and is locked against
        // dragging.
        AddItem(data, new(2, 0)).isDragDisabled = true;
        // Both inputs leave the grid's records before their objects are destroyed.
        RemoveItem(item1);
        RemoveItem(item2);
        Destroy(item1.gameObject);
        Destroy(item2.gameObject);
        // The float Random.Range draws from 0 to 1 inclusive, so a chance of 0.25 refunds about
        // one time in four, and a chance of 0 never refunds. The shard goes through
        // AppData.AddItemByOrder, not into this grid.
        if (Random.Range(0f, 1f) < TalentManager.talentBonus.tailorReturnShardChance)
        {
            AppData.AddItemByOrder(Singleton<DataSource>.Instance.propsDatabase.GetData(27));
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("精打细算！返还 1 碎片").Content, 2f);
        }

        isSynthing = false;
        UISingleton<UIManager>.Instance.disableKeydown = false;
    }
}
