/*
 * Runs paged inventory grids inside a UI panel. Each page maps grid coordinates to slot objects
 * and keeps a matching list of the items placed on it. Placement first finds a free origin,
 * scanning the current page and then every page. It then instantiates the item view and hands it
 * to PlaceItemAt, which marks each non-star cell of the item's shape as occupied, records the page
 * and position, and layers the view among the anchor siblings; UnPlaceItemAt reverses those steps.
 * Subclasses fill slots and itemDatas in InitData during Awake, one entry per page in each list.
 * Show and Hide slide the panel with tweens, and a generation counter stops a late hide callback
 * from deactivating a panel that was shown again.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

/// <summary>
/// Draw layers for SetLayer; each value picks the anchor transform that the item is moved directly
/// after.
/// </summary>
public enum ItemLayer { Top, Middle, Lowest, Ground }
/// <summary>
/// One cell of an item's shape: pos is an offset from the item's origin. Cells whose type is Star
/// are skipped by every placement, occupancy and highlight check in this grid.
/// </summary>
[System.Serializable]
public class ItemSlotInfo
{
    public Vector2Int pos;
    public ItemSlotInfoType type;
    public ItemStar itemStar;

    public ItemSlotInfo(Vector2Int pos, ItemSlotInfoType type, ItemStar itemStar = null)
    {
        this.pos = pos;
        this.type = type;
        this.itemStar = itemStar;
    }
}
/// <summary>
/// A negative execution order runs this component's Awake, and so the subclass InitData, ahead of
/// default-order scripts.
/// </summary>
[DefaultExecutionOrder(-1003)]
public class BaseBagGrid : MonoBehaviour
{
    [Header("格子外框")] public Transform slotContent;
    [Header("道具预制体")] public GameObject itemPrefab;

    [Header("是否是临时加载，临时的开始不隐藏")]
    public bool isTempLoad;

    public int slotSize; // 每个格子像素大小
    public bool isDragDisabled;
    public int slotSpace = 0; // 格子之间间隔
    public Transform GroundAnchor;
    public Transform LowestAnchor;
    public Transform MiddleAnchor;
    public Transform TopAnchor;

    public bool isInitializing;
    /// <summary>
    /// Incremented by every Show and Hide. An animated hide captures the value and deactivates the
    /// object only if no later Show or Hide has changed it by the time the tween ends.
    /// </summary>
    private int _hideGeneration;


    /// <summary>
    /// Moves the item to just after its layer's anchor, so it sits ahead of items already in that
    /// layer and behind everything after them. The sibling index only has meaning when the item and
    /// the anchors share a parent.
    /// </summary>
    public void SetLayer(Transform item, ItemLayer layer)
    {
        switch (layer)
        {
            case ItemLayer.Ground:
                item.SetSiblingIndex(GroundAnchor.GetSiblingIndex() + 1);
                break;
            case ItemLayer.Lowest:
                item.SetSiblingIndex(LowestAnchor.GetSiblingIndex() + 1);
                break;
            case ItemLayer.Middle:
                item.SetSiblingIndex(MiddleAnchor.GetSiblingIndex() + 1);
                break;
            case ItemLayer.Top:
                item.SetSiblingIndex(TopAnchor.GetSiblingIndex() + 1);
                break;
        }
    }
    public BagGridType gridType;
    public GameObject bagGridSlotPrefab;
    public Vector2Int maxSize = new Vector2Int(12, 12); // 背包格子尺寸 12*12
    /// <summary>
    /// One dictionary per page, from grid coordinate to slot. The list index is the page number and
    /// must line up with itemDatas.
    /// </summary>
    public List<Dictionary<Vector2Int, BagGridSlot>> slots = new();
    /// <summary>
    /// Items placed on each page, kept in step with slot occupancy by PlaceItemAt and
    /// UnPlaceItemAt.
    /// </summary>
    public List<List<BagItem>> itemDatas = new();
    /// <summary>
    /// Slots tinted by HighlightSlots, remembered so ClearHighlights can reset them.
    /// </summary>
    public List<BagGridSlot> lastHighlighted = new();
    /// <summary>
    /// Items whose cells were flagged by UnReplaceSlots(true). ClearUnReplaces unflags them at each
    /// item's current positionInBag.
    /// </summary>
    public List<BagItem> lastUnReplaceItems = new();
    public int currentPage;

    public virtual void OnStart()
    {
    }

    private void Awake()
    {
        // Must fill slots and itemDatas here, because OnEnable runs right after Awake and
        // UpdateContentByPage indexes both lists per page.
        InitData();
        rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Sends every slot to the ground layer once, then runs subclass start logic. Grids that are
    /// not temporary are then hidden instantly.
    /// </summary>
    private void Start()
    {
        foreach (var page in slots)
        {
            foreach (var slot in page)
            {
                var go = slot.Value;
                SetLayer(go.transform, ItemLayer.Ground);
            }
        }

        OnStart();
        if (!isTempLoad)
        {
            Hide(false);
        }
    }

    public System.Action<BagItem> OnItemMouseLeftDown;

    public System.Action<BagItem> OnBagItemDrgingHandle;

    public virtual void OnBagItemDraging(BagItem item)
    {
        OnBagItemDrgingHandle?.Invoke(item);
    }

    public System.Action<BagItem> OnBagItemEndDragHandle;

    /// <summary>
    /// Invokes the end-drag handler whenever one is set. It returns true only when a handler exists
    /// and the item's current grid differs from the grid it started in.
    /// </summary>
    public virtual bool OnBagItemEndDrag(BagItem item)
    {
        if (OnBagItemEndDragHandle != null && item.OriginalGrid != item.curBagGrid)
        {
            OnBagItemEndDragHandle?.Invoke(item);
            return true;
        }

        OnBagItemEndDragHandle?.Invoke(item);
        return false;
    }

    // 背包内是否为空
    public bool IsBagEmpty()
    {
        foreach (var data in itemDatas)
        {
            if (data.Count > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Killing tweens and bumping the hide generation before activating stops a pending animated
    /// Hide from switching the panel off after this Show. SetUpdate(true) lets the slide run on
    /// unscaled time.
    /// </summary>
    public void Show(Vector2 pos, bool withAnimation = false, float aniTime = 0.3f)
    {
        var rectTransform = GetComponent<RectTransform>();

        rectTransform.DOKill();
        _hideGeneration++;
        gameObject.SetActive(true);

        if (withAnimation)
        {
            rectTransform
                .DOAnchorPos(pos, aniTime)
                .SetEase(Ease.OutSine).SetUpdate(true);
        }
        else
        {
            rectTransform.anchoredPosition = pos;
        }
    }

    /// <summary>
    /// 获取指定页面中，没有解锁且与已解锁相邻的槽位。
    /// </summary>
    /// <param name="pageIndex">页面索引</param>
    /// <returns>随机一个符合条件的网格坐标，若没有则返回 null。</returns>
    public Vector2Int? GetRandomLockedSlotNextToUnlocked(int pageIndex)
    {
        if (pageIndex < 0 || pageIndex >= slots.Count)
            return null;

        var page = slots[pageIndex];
        var validSlots = new List<Vector2Int>();

        // 四方向偏移
        Vector2Int[] neighbors = new[]
        {
            new Vector2Int(0, 1), new Vector2Int(0, -1),
            new Vector2Int(-1, 0), new Vector2Int(1, 0)
        };

        foreach (var kvp in page)
        {
            Vector2Int pos = kvp.Key;
            BagGridSlot slot = kvp.Value;

            if (slot.isOpen) continue;

            foreach (var offset in neighbors)
            {
                Vector2Int neighbor = pos + offset;
                if (page.TryGetValue(neighbor, out var neighborSlot) && neighborSlot.isOpen)
                {
                    validSlots.Add(pos);
                    break;
                }
            }
        }

        if (validSlots.Count > 0)
        {
            // The integer Random.Range excludes its upper bound, so every collected slot is
            // equally likely.
            return validSlots[Random.Range(0, validSlots.Count)];
        }


        return null;
    }

    /// <summary>
    /// With clearHandle, the drag and mouse-down callbacks are dropped, but the end-drag handler is
    /// kept.
    /// </summary>
    public void Hide(bool withAnimation = false, bool clearHandle = true, bool isRight = false)
    {
        // Unity's overloaded null check makes Hide on a destroyed grid return quietly.
        if (this == null || gameObject == null) return;
        if (clearHandle)
        {
            OnBagItemDrgingHandle = null;
            OnItemMouseLeftDown = null;
        }

        var rectTransform = GetComponent<RectTransform>();
        rectTransform.DOKill();
        var hideGen = ++_hideGeneration;
        // Parks the panel at x = 600 or -600 and keeps its current y.
        Vector2 pos = new Vector2(isRight ? 600 : -600, rectTransform.anchoredPosition.y);

        if (withAnimation)
        {
            rectTransform
                .DOAnchorPos(pos, 0.3f)
                .SetUpdate(true).OnComplete(() =>
                {
                    // A Show or Hide issued after this tween started has changed the generation,
                    // so this stale completion must not deactivate the panel.
                    if (hideGen != _hideGeneration) return;
                    gameObject.SetActive(false);
                });
        }
        else
        {
            rectTransform.anchoredPosition = pos;
            gameObject.SetActive(false);
        }
    }

    public virtual void OnEnable()
    {
        // Shows only the current page's slots and items, and deactivates those on other pages.
        UpdateContentByPage();
    }

    public virtual void OnAddItem(BagItemBase itemData)
    {
    }

    public virtual void OnDisable()
    {
    }

    /// <summary>
    /// Creates nothing and returns null when no origin fits. Otherwise the new view gets this grid
    /// as both its current and original grid before PlaceItemAt, and then OnAddItem runs.
    /// </summary>
    public BagItem AddItem(BagItemBase itemData)
    {
        var res = FindCanPlaceItemSlot(itemData.OccupiedSlots, itemData, out var page);
        if (res.HasValue)
        {
            var pos = res.Value;
            BagItem itemObj = Instantiate(itemPrefab, slotContent).GetComponent<BagItem>();
            itemObj.curBagGrid = this;
            itemObj.OriginalGrid = this;
            itemObj.positionInBag = pos;
           
            itemObj.BagItemBase = itemData;
            PlaceItemAt(page, pos, itemObj);
            OnAddItem(itemData);
            return itemObj;
        }

        return null;
    }
    /// <summary>
    /// Places the item at the given origin on page 0 without searching, and without calling
    /// OnAddItem.
    /// </summary>
    public BagItem AddItem(BagItemBase itemData,Vector2Int pos)
    {
        var page = 0;
        BagItem itemObj = Instantiate(itemPrefab, slotContent).GetComponent<BagItem>();
        itemObj.curBagGrid = this;
        itemObj.OriginalGrid = this;
        itemObj.positionInBag = pos;
        itemObj.BagItemBase = itemData;
        PlaceItemAt(page, pos, itemObj);
        return itemObj;
    }

    public bool HasWeaponItem()
    {
        foreach (var bagItems in itemDatas)
        {
            foreach (var item in bagItems)
            {
                // SwordBase items count as weapons here as well.
                if (item.BagItemBase.ItemType == BagItemType.Weapon || item.BagItemBase.ItemType == BagItemType.SwordBase)
                {
                    return true;
                }
            }
        }
        return false;
    }
    public bool HasPriceZeroItem()
    {
        foreach (var bagItems in itemDatas)
        {
            foreach (var item in bagItems)
            {
                if (item.GetRealPrice() == 0)
                {
                    return true;
                }
            }
        }
        return false;
    }
    public bool HasSwordHitItem()
    {
        foreach (var bagItems in itemDatas)
        {
            foreach (var item in bagItems)
            {
                if (item.BagItemBase.ItemType == BagItemType.SwordBase )
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Builds a new view in this grid that shares the source's BagItemBase and rotation; the source
    /// item is not removed here. It returns null while the source is rotating or when no origin
    /// fits.
    /// </summary>
    public BagItem TransferItem(BagItem fromBagItem)
    {
        if (fromBagItem.isRotating) return null;
        var res = FindCanPlaceItemSlot(fromBagItem.occupiedSlots, fromBagItem.BagItemBase, out var page);
        if (res.HasValue)
        {
            var pos = res.Value;
            BagItem itemObj = Instantiate(itemPrefab, slotContent).GetComponent<BagItem>();
            itemObj.curBagGrid = this;
            itemObj.OriginalGrid = this;
            itemObj.positionInBag = pos;
            itemObj.BagItemBase = fromBagItem.BagItemBase;
            itemObj.FitToContent(false);
            itemObj.SetRationAngle(fromBagItem.GetRationAngle());
            PlaceItemAt(page, pos, itemObj);
            AudioManager.Instance.PlaySound(AudioHash.Item_Place, 1, 1);
            // Coroutines cannot start on an inactive GameObject, so the outline flash is skipped
            // while the grid is hidden.
            if (gameObject.activeSelf)
            {
                StartCoroutine(itemObj.FlashOutLine());
            }

            return itemObj;
        }

        return null;
    }

    public virtual void OnPlaceRejected(BagItem item)
    {
    }

    public void DestroyItem(BagItem item)
    {
        // Unplacing before Destroy frees the slots and the itemDatas entry while the item's fields
        // are still readable.
        RemoveItem(item);
        Destroy(item.gameObject);
    }
    /// <summary>
    /// Destroys the view only and leaves slot occupancy and itemDatas as they are.
    /// </summary>
    public void DestroyItemOnly(BagItem item)
    {
        Destroy(item.gameObject);
    }
    public void RemoveItem(BagItem item)
    {
        UnPlaceItemAt(item);
    }

    /// <summary>
    /// Assumes itemDatas has at least as many pages as slots.
    /// </summary>
    private void UpdateContentByPage()
    {
        for (int p = 0; p < slots.Count; p++)
        {
            bool isVisible = p == currentPage;

            foreach (var item in itemDatas[p])
                item.gameObject.SetActive(isVisible);

            foreach (var kvp in slots[p])
                kvp.Value.gameObject.SetActive(isVisible);
        }
    }

    public virtual void GoToPage(int page)
    {
        currentPage = page;
        UpdateContentByPage();
    }

    /// <summary>
    /// Wraps around: with 3 pages, page 2 goes to 0.
    /// </summary>
    public void NextPage()
    {
        AudioManager.Instance.PlaySound(AudioHash.Menu_Click);
        currentPage++;
        if (currentPage >= slots.Count)
        {
            currentPage = 0;
        }

        UpdateContentByPage();
    }

    /// <summary>
    /// Wraps backwards: page 0 goes to the last page, for example 2 of 3.
    /// </summary>
    public void PrevPage()
    {
        AudioManager.Instance.PlaySound(AudioHash.Menu_Click);
        currentPage--;
        if (currentPage < 0)
        {
            currentPage = slots.Count - 1;
        }

        UpdateContentByPage();
    }

    /// <summary>
    /// Tries the current page first, then every page in order, the current one included again. Rows
    /// y are scanned in the outer loop, so the first fit is the top-most, then left-most origin. An
    /// origin fits when every non-star cell lands on an existing, open, unoccupied slot. For
    /// example, a shape with cells (0,0) and (1,0) on a page where only (0,0) is occupied fails at
    /// origin (0,0) and returns (1,0). On failure page is 0.
    /// </summary>
    public virtual Vector2Int? FindCanPlaceItemSlot(List<ItemSlotInfo> occupiedSlots, BagItemBase bagItemBase,
        out int page)
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (i == currentPage)
            {
                page = i;
                for (int y = 0; y < maxSize.y; y++)
                {
                    for (int x = 0; x < maxSize.x; x++)
                    {
                        Vector2Int origin = new Vector2Int(x, y);
                        bool canPlace = true;
                        foreach (var occupy in occupiedSlots)
                        {
                            if (occupy.type == ItemSlotInfoType.Star)
                                continue;
                            Vector2Int slotPos = origin + occupy.pos;

                            if (!slots[i].ContainsKey(slotPos) || slots[i][slotPos].occupied ||
                                !slots[i][slotPos].isOpen)
                            {
                                canPlace = false;
                                break;
                            }
                        }

                        if (canPlace)
                        {
                            return origin;
                        }
                    }
                }
            }
        }

        for (int i = 0; i < slots.Count; i++)
        {
            page = i;
            for (int y = 0; y < maxSize.y; y++)
            {
                for (int x = 0; x < maxSize.x; x++)
                {
                    Vector2Int origin = new Vector2Int(x, y);
                    bool canPlace = true;
                    foreach (var occupy in occupiedSlots)
                    {
                        if (occupy.type == ItemSlotInfoType.Star)
                            continue;
                        Vector2Int slotPos = origin + occupy.pos;

                        if (!slots[i].ContainsKey(slotPos) || slots[i][slotPos].occupied ||
                            !slots[i][slotPos].isOpen)
                        {
                            canPlace = false;
                            break;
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

    public void ClearBag()
    {
        foreach (var bagItems in itemDatas)
        {
            // Iterates a copy, because DestroyItem removes each item from the list being walked.
            foreach (var item in bagItems.ToList())
            {
                DestroyItem(item);
            }
        }
    }

    public virtual void InitData()
    {
    }

    private void Update()
    {
        OnUpdate();
    }

    public virtual void OnUpdate()
    {
    }

    public void RegisterSlot(int page, Vector2Int pos, BagGridSlot slot)
    {
        // Overwrites any slot already registered at that position; the page's dictionary must
        // already exist.
        slots[page][pos] = slot;
    }

    public virtual bool CanPlaceItemHandle(BagItem item)
    {
        return true;
    }

    /// <summary>
    /// Checks the current page only. It fails when the subclass vetoes the item or any non-star
    /// cell is off the grid or closed. Occupied cells do not fail: their items, except those
    /// flagged IsUnOccupySlot, are gathered into outItem without duplicates. outItem is a new list
    /// even when the result is false.
    /// </summary>
    public virtual bool CanPlaceItemAt(Vector2Int origin, BagItem item, out List<BagItem> outItem)
    {
        outItem = new List<BagItem>();
        if (!CanPlaceItemHandle(item))
        {
            return false;
        }

        foreach (var offset in item.occupiedSlots)
        {
            if (offset.type == ItemSlotInfoType.Star)
                continue;
            Vector2Int pos = origin + offset.pos;
            if (!slots[currentPage].ContainsKey(pos) || !slots[currentPage][pos].isOpen)
                return false;

            if (slots[currentPage][pos].occupied &&
                !slots[currentPage][pos].item.BagItemBase.IsUnOccupySlot)
            {
                outItem.Add(slots[currentPage][pos].item);
            }
        }

        outItem = outItem.Distinct().ToList();
        return true;
    }

    /// <summary>
    /// Flags the cells on the current page. Each call with true appends the item again, so
    /// ClearUnReplaces can visit it more than once.
    /// </summary>
    public virtual void UnReplaceSlots(Vector2Int origin, BagItem item, bool value)
    {
        foreach (var offset in item.occupiedSlots)
        {
            if (offset.type == ItemSlotInfoType.Star)
                continue;
            Vector2Int pos = origin + offset.pos;
            if (slots[currentPage].TryGetValue(pos, out var slot))
                slot.SetUnReplace(value);
        }

        if (value)
        {
            lastUnReplaceItems.Add(item);
        }
    }

    /// <summary>
    /// Every cell of the shape gets the same colour from a full CanPlaceItemAt check, rerun for
    /// each cell. Slots keep accumulating in lastHighlighted until ClearHighlights empties it.
    /// </summary>
    public virtual void HighlightSlots(Vector2Int origin, BagItem item)
    {
        foreach (var offset in item.occupiedSlots)
        {
            if (offset.type == ItemSlotInfoType.Star)
                continue;

            Vector2Int pos = origin + offset.pos;
            if (slots[currentPage].TryGetValue(pos, out var slot))
            {
                slot.SetHighlight(CanPlaceItemAt(origin, item, out var _));
                lastHighlighted.Add(slot);
            }
        }
    }

    public virtual void OnPlaceItemChange(BagItem item, bool isAdd)
    {
    }
    /// <summary>
    /// Empty or single-page grids always map to page 0. Otherwise the page is clamped, so page 5
    /// with 3 pages becomes 2 and -1 becomes 0.
    /// </summary>
    protected int NormalizePage(int page)
    {
        if (slots == null || slots.Count <= 1) return 0;
        return Mathf.Clamp(page, 0, slots.Count - 1);
    }
    /// <summary>
    /// Items flagged IsUnOccupySlot mark no slots but are still added to the page's item list,
    /// aligned, layered and given star effects. OnPlaceItemChange runs last, after the item is
    /// fully recorded.
    /// </summary>
    public virtual void PlaceItemAt(int page, Vector2Int origin, BagItem item)
    {
        page = NormalizePage(page);
        item.positionInBag = origin;
        item.pageInBag = page;
        if (!item.BagItemBase.IsUnOccupySlot)
        {
            foreach (var offset in item.occupiedSlots)
            {
                if (offset.type == ItemSlotInfoType.Star)
                    continue;
                Vector2Int pos = origin + offset.pos;
                if (slots[page].TryGetValue(pos, out var slot))
                {
                    slot.SetOccupied(item);
                    slot.SetUnHighlight();
                }
            }
        }

        item.AlignToGrid(item.positionInBag);
        itemDatas[page].Add(item);
        item.FitToContent(false);
        SetLayer(item.transform, item.BagItemBase.ItemLayer);
        item.ApplyStarEffect();
        OnPlaceItemChange(item, true);
    }

    /// <summary>
    /// Returns early for items not on a page or at (-1,-1). Only slots still pointing at this item
    /// are freed, so a cell retaken by another item stays occupied. Setting pageInBag to -1 makes a
    /// repeated call return early.
    /// </summary>
    public virtual void UnPlaceItemAt(BagItem item)
    {
        if (item.pageInBag < 0 || (item.positionInBag.x == -1 && item.positionInBag.y == -1)) return;
        int page = NormalizePage(item.pageInBag);
        foreach (var offset in item.occupiedSlots)
        {
            if (offset.type == ItemSlotInfoType.Star)
                continue;
            Vector2Int pos = item.positionInBag + offset.pos;
            if (slots[page].TryGetValue(pos, out var slot) && slot.item == item)
            {
                slot.SetUnOccupied();
            }
        }

        itemDatas[page].Remove(item);
        item.pageInBag = -1;
        item.ClearStarEffect();
        OnPlaceItemChange(item, false);
    }

    public void ClearUnReplaces()
    {
        foreach (var item in lastUnReplaceItems)
        {
            // Uses each item's current positionInBag, not the origin that was passed when the
            // cells were flagged.
            UnReplaceSlots(item.positionInBag, item, false);
        }

        lastUnReplaceItems.Clear();
    }

    public virtual void ClearHighlights()
    {
        foreach (var slot in lastHighlighted)
        {
            slot.SetUnHighlight();
        }

        lastHighlighted.Clear();
    }

    /// <summary>
    /// 查询物品是否在背包内
    /// </summary>
    /// <returns></returns>
    public bool IsInReact(BagItem item)
    {
        Vector2 dragPointerPos = item.transform.position;

        // 如果还想在拖动时检测是否在背包UI区域里：
        if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, dragPointerPos))
        {
            // 在背包区域内
            return true;
        }

        return false;
    }

    #region 辅助变量

    /// <summary>
    /// Cached in Awake for IsInReact; Show and Hide fetch the component themselves.
    /// </summary>
    private RectTransform rectTransform;

    #endregion
}
