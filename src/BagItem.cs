using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The on-screen item of every bag grid. The grid that holds it places, highlights, transfers and
/// removes it; the item keeps its data, its shape for the current rotation (occupiedSlots, offsets
/// from positionInBag) and its look, and turns the pointer into grid calls: a left click goes to the
/// grid's OnItemMouseLeftDown, a drag lifts it out of its grid (AppData.curDropingBagItem) and the
/// drop places it in the grid under it, in the temp bag's drop or delete zone, or, over nothing,
/// goes through AppData.OnDragDropOutside.
/// </summary>
public class BagItem : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerEnterHandler,
    IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("图标")]
    public Image icon;
    [Header("描边")]
    [SerializeField] private GameObject outLine;
    [Header("计时遮罩")]
    [SerializeField] private Image timerMask;
    [Header("星星预制体")]
    [SerializeField] private ItemStar starPrefab;

    /// <summary>
    /// The grid the item sits in, or, while it is dragged, the grid under it (null over nothing).
    /// </summary>
    public BaseBagGrid curBagGrid;
    /// <summary>
    /// The grid the item came from. Grids read it when the item is placed (shop purchases and sales
    /// are charged by it); after a drop it becomes the grid the item landed in.
    /// </summary>
    public BaseBagGrid OriginalGrid;
    /// <summary>
    /// (-1,-1) while the item is not placed, e.g. while it is dragged.
    /// </summary>
    public Vector2Int positionInBag = new Vector2Int(-1, -1);
    public int pageInBag = -1;
    /// <summary>
    /// The data's shape turned by the current rotation; the Star and Both cells carry their ItemStar.
    /// </summary>
    public List<ItemSlotInfo> occupiedSlots = new List<ItemSlotInfo>();
    public UIItemTimer itemTimerLabel;

    /// <summary>
    /// Set by BagItemTimerManager while a timed prop's condition holds.
    /// </summary>
    public bool isActive;
    public bool isDragDisabled;
    public bool isDraging;
    /// <summary>
    /// A weapon that is not the primary one; its stats do not count.
    /// </summary>
    public bool isInvalid;
    /// <summary>
    /// True while the turn animation of a rotation runs.
    /// </summary>
    public bool isRotating;

    private BagItemBase bagItemBase;
    /// <summary>
    /// Unrotated copies of the data's cells; the shared data is never given this item's stars.
    /// </summary>
    private List<ItemSlotInfo> baseSlots = new List<ItemSlotInfo>();
    private readonly List<ItemStar> stars = new List<ItemStar>();
    private float rotationAngle;
    private Tween rotateTween;
    private bool isOutlineShown;

    // Where the drag started, to put the item back when the drop is refused or cancelled.
    private Vector2Int dragStartPos;
    private int dragStartPage;
    private float dragStartAngle;
    private Vector3 grabOffset;
    private Vector2 lastPointerPosition;
    private TempBagDrop hoverDropZone;
    private TempBagDelete hoverDeleteZone;

    /// <summary>
    /// Setting the data rebuilds the shape at the current rotation and one star per star cell.
    /// </summary>
    public BagItemBase BagItemBase
    {
        get => bagItemBase;
        set
        {
            bagItemBase = value;
            BuildSlots();
        }
    }

    private void Awake()
    {
        if (icon == null)
        {
            icon = GetComponent<Image>();
        }
        if (outLine != null)
        {
            outLine.SetActive(false);
        }
        UpdateTimerMask(0);
    }

    /// <summary>
    /// A right click while dragging turns the item 90 degrees counter-clockwise.
    /// </summary>
    private void Update()
    {
        if (!isDraging || isRotating)
        {
            return;
        }
        if (GameInput.UIRightClickPressedThisFrame())
        {
            RotateBy90();
            UpdateDragHover(lastPointerPosition);
        }
    }

    #region 形状与旋转

    /// <summary>
    /// Turns the cells counter-clockwise (as seen on screen, with grid y pointing down) by angle
    /// (a multiple of 90) around the centre of their bounding box. Cells that land between grid
    /// cells (a box whose width and height differ in parity) go half a cell right and down. Any such
    /// shift is absorbed by AlignToGrid, which centres the item on its turned cells, and the same
    /// input always gives the same result, so saved positions with a rotation load back alike.
    /// </summary>
    public static List<ItemSlotInfo> RotateAroundCenter(List<ItemSlotInfo> slots, int angle)
    {
        var result = new List<ItemSlotInfo>();
        int turns = ((Mathf.RoundToInt(angle / 90f) % 4) + 4) % 4;
        int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
        foreach (var slot in slots)
        {
            minX = Mathf.Min(minX, slot.pos.x);
            minY = Mathf.Min(minY, slot.pos.y);
            maxX = Mathf.Max(maxX, slot.pos.x);
            maxY = Mathf.Max(maxY, slot.pos.y);
        }

        // Worked in doubled units so the centre of an even-sized box stays an integer.
        int centerX2 = minX + maxX;
        int centerY2 = minY + maxY;
        foreach (var slot in slots)
        {
            int dx = 2 * slot.pos.x - centerX2;
            int dy = 2 * slot.pos.y - centerY2;
            int rx, ry;
            switch (turns)
            {
                case 1:
                    rx = dy;
                    ry = -dx;
                    break;
                case 2:
                    rx = -dx;
                    ry = -dy;
                    break;
                case 3:
                    rx = -dy;
                    ry = dx;
                    break;
                default:
                    rx = dx;
                    ry = dy;
                    break;
            }
            var pos = new Vector2Int(Mathf.FloorToInt((rx + centerX2 + 1) / 2f), Mathf.FloorToInt((ry + centerY2 + 1) / 2f));
            result.Add(new ItemSlotInfo(pos, slot.type, slot.itemStar));
        }

        return result;
    }

    public float GetRationAngle()
    {
        return rotationAngle;
    }

    /// <summary>
    /// Turns the item at once (no animation) to angle, snapped to 0, 90, 180 or 270.
    /// </summary>
    public void SetRationAngle(float angle)
    {
        if (rotateTween != null && rotateTween.IsActive())
        {
            rotateTween.Kill();
        }
        rotateTween = null;
        isRotating = false;
        rotationAngle = NormalizeAngle(angle);
        occupiedSlots = RotateAroundCenter(baseSlots, Mathf.RoundToInt(rotationAngle));
        transform.localEulerAngles = new Vector3(0, 0, rotationAngle);
    }

    /// <summary>
    /// The shape turns at once, the picture follows in 0.1 s on unscaled time; isRotating is set
    /// meanwhile, so a transfer waits for the picture to match the shape.
    /// </summary>
    private void RotateBy90()
    {
        rotationAngle = NormalizeAngle(rotationAngle + 90f);
        occupiedSlots = RotateAroundCenter(baseSlots, Mathf.RoundToInt(rotationAngle));
        isRotating = true;
        rotateTween = transform.DOLocalRotate(new Vector3(0, 0, rotationAngle), 0.1f, RotateMode.Fast)
            .SetUpdate(true)
            .SetLink(gameObject)
            .OnComplete(() =>
            {
                isRotating = false;
                rotateTween = null;
            });
    }

    private static float NormalizeAngle(float angle)
    {
        float a = angle % 360f;
        if (a < 0)
        {
            a += 360f;
        }
        return (Mathf.Round(a / 90f) * 90f) % 360f;
    }

    private void BuildSlots()
    {
        foreach (var star in stars)
        {
            Destroy(star.gameObject);
        }
        stars.Clear();

        baseSlots = new List<ItemSlotInfo>();
        foreach (var slot in bagItemBase.OccupiedSlots)
        {
            var copy = new ItemSlotInfo(slot.pos, slot.type);
            if (slot.type != ItemSlotInfoType.Item)
            {
                copy.itemStar = CreateStar();
                stars.Add(copy.itemStar);
            }
            baseSlots.Add(copy);
        }
        occupiedSlots = RotateAroundCenter(baseSlots, Mathf.RoundToInt(rotationAngle));
    }

    /// <summary>
    /// Stars are children of the item, so they turn with it. Without a star prefab a plain image
    /// star is made. Stars never catch the pointer, so drags start on the item.
    /// </summary>
    private ItemStar CreateStar()
    {
        ItemStar star;
        if (starPrefab != null)
        {
            star = Instantiate(starPrefab, transform);
        }
        else
        {
            var go = new GameObject("ItemStar", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(transform, false);
            star = go.AddComponent<ItemStar>();
        }
        foreach (var graphic in star.GetComponentsInChildren<Graphic>(true))
        {
            graphic.raycastTarget = false;
        }
        return star;
    }

    /// <summary>
    /// Bounds of the cells the picture covers (Item and Both).
    /// </summary>
    private static bool GetItemCellBounds(List<ItemSlotInfo> slots, out Vector2Int min, out Vector2Int max)
    {
        min = Vector2Int.zero;
        max = Vector2Int.zero;
        bool found = false;
        foreach (var slot in slots)
        {
            if (slot.type == ItemSlotInfoType.Star)
            {
                continue;
            }
            if (!found)
            {
                min = slot.pos;
                max = slot.pos;
                found = true;
            }
            else
            {
                min = new Vector2Int(Mathf.Min(min.x, slot.pos.x), Mathf.Min(min.y, slot.pos.y));
                max = new Vector2Int(Mathf.Max(max.x, slot.pos.x), Mathf.Max(max.y, slot.pos.y));
            }
        }
        return found;
    }

    #endregion

    #region 布局

    /// <summary>
    /// Sizes the item to its unrotated cells at the grid's cell size (cells plus the spaces between
    /// them), centres its pivot, shows the item's sprite and lays out its stars. With resetRotation
    /// (the default) the item is also turned back to 0; grids that keep a rotation pass false.
    /// </summary>
    public void FitToContent(bool resetRotation = true)
    {
        if (resetRotation)
        {
            SetRationAngle(0);
        }

        if (icon != null)
        {
            Sprite sprite = AppData.GetItemSprite(bagItemBase);
            if (sprite != null)
            {
                icon.sprite = sprite;
            }
        }

        if (curBagGrid == null || curBagGrid.slotSize <= 0 || !GetItemCellBounds(baseSlots, out var min, out var max))
        {
            return;
        }

        float step = curBagGrid.slotSize + curBagGrid.slotSpace;
        int width = max.x - min.x + 1;
        int height = max.y - min.y + 1;
        var size = new Vector2(width * step - curBagGrid.slotSpace, height * step - curBagGrid.slotSpace);

        var rt = GetComponent<RectTransform>();
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = size;
        if (icon != null && icon.transform != transform)
        {
            icon.rectTransform.sizeDelta = size;
        }

        LayoutStars();
    }

    /// <summary>
    /// Puts each star on its cell and sizes it to one cell of curBagGrid. Offsets are measured from
    /// the centre of the unrotated picture (grid y pointing down); the item's own rotation turns
    /// them with it.
    /// </summary>
    private void LayoutStars()
    {
        if (curBagGrid == null || curBagGrid.slotSize <= 0 || !GetItemCellBounds(baseSlots, out var min, out var max))
        {
            return;
        }
        float cell = curBagGrid.slotSize;
        float step = curBagGrid.slotSize + curBagGrid.slotSpace;
        float centerX = (min.x + max.x) / 2f;
        float centerY = (min.y + max.y) / 2f;
        foreach (var slot in baseSlots)
        {
            if (slot.itemStar == null)
            {
                continue;
            }
            slot.itemStar.transform.localPosition = new Vector3((slot.pos.x - centerX) * step, -(slot.pos.y - centerY) * step, 0);
            slot.itemStar.GetComponent<RectTransform>().sizeDelta = new Vector2(cell, cell);
        }
    }

    /// <summary>
    /// Centres the item on the cells its turned shape covers from origin in curBagGrid, measured on
    /// the grid's own slots, so grids with hand-placed slots (forge, quick bar) line up too. When
    /// none of those cells has a slot, the slot at origin is used, then the grid's cell step.
    /// </summary>
    public void AlignToGrid(Vector2Int origin)
    {
        if (curBagGrid == null || curBagGrid.slots == null || curBagGrid.slots.Count == 0)
        {
            return;
        }
        int page = Mathf.Clamp(pageInBag >= 0 ? pageInBag : curBagGrid.currentPage, 0, curBagGrid.slots.Count - 1);
        var centers = GetSlotCenters(curBagGrid, page);
        if (!TryGetCellsCenter(centers, origin, out Vector3 center) && !TryGetStepCenter(curBagGrid, page, origin, out center))
        {
            return;
        }
        GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
        transform.position = center;
    }

    private static Dictionary<Vector2Int, Vector3> GetSlotCenters(BaseBagGrid grid, int page)
    {
        var centers = new Dictionary<Vector2Int, Vector3>();
        if (page < 0 || page >= grid.slots.Count)
        {
            return centers;
        }
        foreach (var kv in grid.slots[page])
        {
            if (kv.Value != null)
            {
                centers[kv.Key] = GetSlotCenter(kv.Value);
            }
        }
        return centers;
    }

    private static Vector3 GetSlotCenter(BagGridSlot slot)
    {
        var rt = slot.GetComponent<RectTransform>();
        return rt.TransformPoint(rt.rect.center);
    }

    /// <summary>
    /// Midpoint of the slot centres under the item's cells (star cells excluded) placed at origin;
    /// falls back to the slot at origin. False when neither exists.
    /// </summary>
    private bool TryGetCellsCenter(Dictionary<Vector2Int, Vector3> centers, Vector2Int origin, out Vector3 center)
    {
        center = Vector3.zero;
        bool found = false;
        float minX = 0, minY = 0, maxX = 0, maxY = 0, z = 0;
        foreach (var slot in occupiedSlots)
        {
            if (slot.type == ItemSlotInfoType.Star)
            {
                continue;
            }
            if (!centers.TryGetValue(origin + slot.pos, out Vector3 c))
            {
                continue;
            }
            if (!found)
            {
                minX = maxX = c.x;
                minY = maxY = c.y;
                z = c.z;
                found = true;
            }
            else
            {
                minX = Mathf.Min(minX, c.x);
                maxX = Mathf.Max(maxX, c.x);
                minY = Mathf.Min(minY, c.y);
                maxY = Mathf.Max(maxY, c.y);
            }
        }
        if (found)
        {
            center = new Vector3((minX + maxX) / 2f, (minY + maxY) / 2f, z);
            return true;
        }
        if (centers.TryGetValue(origin, out Vector3 originCenter))
        {
            center = originCenter;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The centre worked out from any slot of the page and the grid's cell step (rows run down).
    /// </summary>
    private bool TryGetStepCenter(BaseBagGrid grid, int page, Vector2Int origin, out Vector3 center)
    {
        center = Vector3.zero;
        if (!GetItemCellBounds(occupiedSlots, out var min, out var max))
        {
            return false;
        }
        foreach (var kv in grid.slots[page])
        {
            if (kv.Value == null)
            {
                continue;
            }
            Transform parent = kv.Value.transform.parent;
            Vector3 refCenter = GetSlotCenter(kv.Value);
            Vector3 local = parent != null ? parent.InverseTransformPoint(refCenter) : refCenter;
            float step = grid.slotSize + grid.slotSpace;
            float cx = origin.x + (min.x + max.x) / 2f;
            float cy = origin.y + (min.y + max.y) / 2f;
            local += new Vector3((cx - kv.Key.x) * step, -(cy - kv.Key.y) * step, 0);
            center = parent != null ? parent.TransformPoint(local) : local;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The origin on the grid's current page whose placement would centre the item nearest to where
    /// it is now. Candidates put the top-left of the item's box, or its origin, on a slot.
    /// </summary>
    private bool TryGetDropOrigin(BaseBagGrid grid, out Vector2Int origin)
    {
        origin = new Vector2Int(-1, -1);
        int page = grid.currentPage;
        if (grid.slots == null || page < 0 || page >= grid.slots.Count || occupiedSlots.Count == 0)
        {
            return false;
        }
        GetItemCellBounds(occupiedSlots, out var min, out _);
        var centers = GetSlotCenters(grid, page);
        Vector3 here = transform.position;
        float best = float.MaxValue;
        bool found = false;
        foreach (var cell in centers.Keys)
        {
            for (int i = 0; i < 2; i++)
            {
                Vector2Int candidate = i == 0 ? cell - min : cell;
                if (i == 1 && min == Vector2Int.zero)
                {
                    continue;
                }
                if (!TryGetCellsCenter(centers, candidate, out Vector3 c))
                {
                    continue;
                }
                float distance = new Vector2(c.x - here.x, c.y - here.y).sqrMagnitude;
                if (distance < best)
                {
                    best = distance;
                    origin = candidate;
                    found = true;
                }
            }
        }
        return found;
    }

    private void AttachTo(BaseBagGrid grid)
    {
        Transform parent = grid.slotContent != null ? grid.slotContent : grid.transform;
        if (transform.parent != parent)
        {
            transform.SetParent(parent, true);
        }
    }

    #endregion

    #region 外观

    /// <summary>
    /// Puts the stars on their cells; whether each is lit is PlayerBagGrid's call.
    /// </summary>
    public void ApplyStarEffect()
    {
        LayoutStars();
    }

    /// <summary>
    /// Dims every star of the item once it leaves a grid.
    /// </summary>
    public void ClearStarEffect()
    {
        foreach (var star in stars)
        {
            star.SetEnable(false);
        }
    }

    public void ShowOutline()
    {
        isOutlineShown = true;
        if (outLine != null)
        {
            outLine.SetActive(true);
        }
    }

    public void HideOutline()
    {
        isOutlineShown = false;
        if (outLine != null)
        {
            outLine.SetActive(false);
        }
    }

    /// <summary>
    /// Blinks the outline three times on unscaled time, then leaves it as ShowOutline/HideOutline
    /// last set it. Ends quietly if the item is destroyed meanwhile.
    /// </summary>
    public IEnumerator FlashOutLine()
    {
        for (int i = 0; i < 3; i++)
        {
            if (outLine == null) yield break;
            outLine.SetActive(true);
            yield return new WaitForSecondsRealtime(0.1f);
            if (outLine == null) yield break;
            outLine.SetActive(false);
            yield return new WaitForSecondsRealtime(0.1f);
        }
        if (outLine != null)
        {
            outLine.SetActive(isOutlineShown);
        }
    }

    /// <summary>
    /// value is the elapsed part of a timed prop's cycle, 0 to 1; at 0 the mask is hidden.
    /// </summary>
    public void UpdateTimerMask(float value)
    {
        if (timerMask == null)
        {
            return;
        }
        value = Mathf.Clamp01(value);
        timerMask.fillAmount = value;
        timerMask.gameObject.SetActive(value > 0f);
    }

    #endregion

    #region 数据

    /// <summary>
    /// The data's price; an item offered by the shop is free when tagged free, discounted when
    /// tagged (BagItemTag keeps the price multiplier), and lowered by the shop price talent; any other
    /// item's price is raised by the sell price talent (its rate added to 1).
    /// </summary>
    public long GetRealPrice()
    {
        long price = bagItemBase.Price;
        if (OriginalGrid != null && OriginalGrid == ShopBuyBagGrid.Instance)
        {
            var itemTag = GetComponent<BagItemTag>();
            if (itemTag != null && itemTag.isShopFree)
            {
                return 0;
            }
            double factor = 1;
            if (itemTag != null && itemTag.isDiscount)
            {
                factor *= itemTag.discountValue;
            }
            factor *= 1 - TalentManager.talentBonus.shopPriceReduction;
            price = (long)System.Math.Round(price * factor);
        }
        else
        {
            price = (long)System.Math.Round(price * (1 + (double)TalentManager.talentBonus.itemSellPriceRate));
        }
        return price;
    }

    /// <summary>
    /// Swaps in other data at the same page, position and rotation: the item leaves its grid and is
    /// placed again, so the grid saves, refreshes and re-counts stars for the new data.
    /// </summary>
    public void ReplaceDataKeepLayout(MaterialData data)
    {
        BaseBagGrid grid = curBagGrid;
        int page = pageInBag;
        Vector2Int pos = positionInBag;
        bool placed = grid != null && page >= 0 && pos != new Vector2Int(-1, -1);
        if (placed)
        {
            grid.RemoveItem(this);
        }
        BagItemBase = data;
        FitToContent(false);
        if (placed)
        {
            grid.PlaceItemAt(page, pos, this);
        }
    }

    /// <summary>
    /// Throws the carried item out of the bags onto the ground at the player's feet, as a pickup
    /// that waits a few seconds before it can be absorbed again (village: into the drop layer, as
    /// an unpicked item).
    /// </summary>
    public void DropItem()
    {
        SpawnGroundDrop();
        ReleaseDrag();
        Destroy(gameObject);
    }

    private void SpawnGroundDrop()
    {
        EffectType effectType = bagItemBase.ItemType == BagItemType.Materail
            ? AppData.GetDropEffectType(bagItemBase.GetQualityType())
            : EffectType.Item_Drop_Prop;
        GameObject dropObj = UISingleton<EffectPool>.Instance.SpawnEffect(effectType);
        if (AppData.isInBattle)
        {
            dropObj.transform.parent = UISingleton<GameManager>.Instance.effectLayer;
        }
        else
        {
            dropObj.transform.parent = UISingleton<VillageManager>.Instance.dropLayer;
            UISingleton<VillageManager>.Instance.unPickItems.Add(dropObj);
        }
        var itemDrop = dropObj.GetComponent<ItemDrop>();
        itemDrop.SetItemData(bagItemBase, effectType);
        itemDrop.SetDealyAbsorb();
        DropGroupManager.DoDrop(Singleton<PlayerManager>.Instance.transform, new List<GameObject> { dropObj });
    }

    #endregion

    #region 指针与拖拽

    public void OnPointerDown(PointerEventData eventData)
    {
        // Kept so the item does not jump under the pointer when the drag starts.
        grabOffset = transform.position - (Vector3)eventData.position;
    }

    /// <summary>
    /// A left click hands the item to its grid's OnItemMouseLeftDown, which the open screen sets
    /// (move to storage, buy, sell, ...).
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        if (isDraging || AppData.curDropingBagItem != null || curBagGrid == null)
        {
            return;
        }
        HideStats();
        curBagGrid.OnItemMouseLeftDown?.Invoke(this);
    }

    /// <summary>
    /// Materials and props show their stats panel while the pointer is on them.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isDraging || AppData.curDropingBagItem != null || bagItemBase == null)
        {
            return;
        }
        if ((bagItemBase.ItemType == BagItemType.Materail || bagItemBase.ItemType == BagItemType.Prop) && PropStats.Instance != null)
        {
            PropStats.Instance.Show(this);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HideStats();
    }

    private void HideStats()
    {
        if (PropStats.Instance != null)
        {
            PropStats.Instance.Hide();
        }
    }

    /// <summary>
    /// Lifts the item out of its grid (its cells are freed at once, and the grid reacts as to a
    /// removal) and carries it above every panel. Nothing happens for a drag-locked item or grid,
    /// or while another item is carried.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (isDraging || isDragDisabled || isRotating || curBagGrid == null || curBagGrid.isDragDisabled)
        {
            return;
        }
        if (AppData.curDropingBagItem != null && AppData.curDropingBagItem != this)
        {
            return;
        }
        HideStats();
        isDraging = true;
        AppData.curDropingBagItem = this;

        BaseBagGrid grid = curBagGrid;
        OriginalGrid = grid;
        dragStartPos = positionInBag;
        dragStartPage = pageInBag;
        dragStartAngle = rotationAngle;

        // The shop tags look at the grid the item is still in.
        var itemTag = GetComponent<BagItemTag>();
        if (itemTag != null)
        {
            itemTag.OnBeginDrag();
        }

        curBagGrid = null;
        grid.RemoveItem(this);
        positionInBag = new Vector2Int(-1, -1);
        pageInBag = -1;
        ClearStarEffect();

        Transform top = GetTopCanvas();
        if (top != null && transform.parent != top)
        {
            transform.SetParent(top, true);
        }
        transform.SetAsLastSibling();
        lastPointerPosition = eventData.position;
        transform.position = (Vector3)eventData.position + grabOffset;
        AudioManager.Instance.PlaySound(AudioHash.Item_Pick);
        UpdateDragHover(eventData.position);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDraging)
        {
            return;
        }
        lastPointerPosition = eventData.position;
        transform.position = (Vector3)eventData.position + grabOffset;
        UpdateDragHover(eventData.position);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDraging)
        {
            return;
        }
        lastPointerPosition = eventData.position;
        transform.position = (Vector3)eventData.position + grabOffset;
        OnEndDrag(false);
    }

    /// <summary>
    /// Ends the drag where the item is. isCancel puts it back where it was picked up. Otherwise:
    /// the temp bag's delete or drop zone takes it; over a grid, the grid's end-drag handler gets it
    /// first (it may take the item, e.g. the shop selling it) and else the grid places it, the items
    /// in the way going to the grid it came from; a refused drop goes back; over nothing,
    /// AppData.OnDragDropOutside decides.
    /// </summary>
    public void OnEndDrag(bool isCancel)
    {
        if (!isDraging)
        {
            return;
        }
        isDraging = false;
        ExitZones();
        if (curBagGrid != null)
        {
            curBagGrid.ClearHighlights();
            curBagGrid.ClearUnReplaces();
        }

        if (isCancel)
        {
            ReturnToOriginal();
            FinishDrag();
            return;
        }

        Vector2 pointer = lastPointerPosition;
        var deleteZone = FindZone<TempBagDelete>(pointer);
        if (deleteZone != null)
        {
            ReleaseDrag();
            deleteZone.OnDelete(this);
            return;
        }
        var dropZone = FindZone<TempBagDrop>(pointer);
        if (dropZone != null)
        {
            ReleaseDrag();
            dropZone.OnDrop(this);
            return;
        }

        BaseBagGrid grid = FindGridUnder();
        curBagGrid = grid;
        if (grid == null)
        {
            AppData.OnDragDropOutside();
            return;
        }

        bool handled = grid.OnBagItemEndDrag(this);
        // A handler that took the item clears the carried item.
        if (AppData.curDropingBagItem != this)
        {
            return;
        }
        if (handled)
        {
            ReturnToOriginal();
        }
        else if (!TryPlaceInto(grid))
        {
            grid.OnPlaceRejected(this);
            ReturnToOriginal();
        }
        FinishDrag();
    }

    private void ReleaseDrag()
    {
        isDraging = false;
        if (AppData.curDropingBagItem == this)
        {
            AppData.curDropingBagItem = null;
        }
        grabOffset = Vector3.zero;
    }

    private void FinishDrag()
    {
        ReleaseDrag();
        var itemTag = GetComponent<BagItemTag>();
        if (itemTag == null)
        {
            return;
        }
        // Back in the shop the tags move to the item's new cells; an item that left the shop has
        // no shop tags any more.
        if (curBagGrid != null && curBagGrid == ShopBuyBagGrid.Instance)
        {
            if (gameObject.activeInHierarchy)
            {
                itemTag.OnEndDrag();
            }
        }
        else
        {
            itemTag.ClearTag();
        }
    }

    /// <summary>
    /// Highlights the cells the item would take in the grid under it and marks the items in the
    /// way; over a temp bag zone, lights that zone instead.
    /// </summary>
    private void UpdateDragHover(Vector2 pointer)
    {
        TempBagDelete deleteZone = FindZone<TempBagDelete>(pointer);
        TempBagDrop dropZone = deleteZone == null ? FindZone<TempBagDrop>(pointer) : null;
        if (hoverDeleteZone != deleteZone)
        {
            if (hoverDeleteZone != null) hoverDeleteZone.OnItemExit();
            if (deleteZone != null) deleteZone.OnItemIn();
            hoverDeleteZone = deleteZone;
        }
        if (hoverDropZone != dropZone)
        {
            if (hoverDropZone != null) hoverDropZone.OnItemExit();
            if (dropZone != null) dropZone.OnItemIn();
            hoverDropZone = dropZone;
        }

        BaseBagGrid grid = deleteZone == null && dropZone == null ? FindGridUnder() : null;
        if (curBagGrid != null)
        {
            curBagGrid.ClearHighlights();
            curBagGrid.ClearUnReplaces();
        }
        curBagGrid = grid;
        if (grid == null)
        {
            return;
        }
        if (!grid.isDragDisabled && TryGetDropOrigin(grid, out Vector2Int origin))
        {
            grid.HighlightSlots(origin, this);
            if (grid.CanPlaceItemAt(origin, this, out var inTheWay))
            {
                foreach (var other in inTheWay)
                {
                    grid.UnReplaceSlots(other.positionInBag, other, true);
                }
            }
        }
        grid.OnBagItemDraging(this);
    }

    private void ExitZones()
    {
        if (hoverDeleteZone != null) hoverDeleteZone.OnItemExit();
        if (hoverDropZone != null) hoverDropZone.OnItemExit();
        hoverDeleteZone = null;
        hoverDropZone = null;
    }

    private static T FindZone<T>(Vector2 pointer) where T : Component
    {
        foreach (var zone in FindObjectsOfType<T>())
        {
            if (!zone.gameObject.activeInHierarchy)
            {
                continue;
            }
            if (RectTransformUtility.RectangleContainsScreenPoint(zone.GetComponent<RectTransform>(), pointer))
            {
                return zone;
            }
        }
        return null;
    }

    /// <summary>
    /// The shown grid whose rectangle holds the item's centre (BaseBagGrid.IsInReact).
    /// </summary>
    private BaseBagGrid FindGridUnder()
    {
        foreach (var grid in FindObjectsOfType<BaseBagGrid>())
        {
            if (grid.isActiveAndEnabled && grid.IsInReact(this))
            {
                return grid;
            }
        }
        return null;
    }

    /// <summary>
    /// The outermost canvas above the item, so the carried item draws over every panel.
    /// </summary>
    private Transform GetTopCanvas()
    {
        Canvas canvas = GetComponentInParent<Canvas>();
        while (canvas != null && canvas.transform.parent != null)
        {
            Canvas outer = canvas.transform.parent.GetComponentInParent<Canvas>();
            if (outer == null)
            {
                break;
            }
            canvas = outer;
        }
        return canvas != null ? canvas.transform : null;
    }

    /// <summary>
    /// Places the carried item in grid at the origin nearest to it. Items in the way leave the grid
    /// and go to the grid the carried item came from, at the spot it left if they fit there, else
    /// at the first free spot; if one finds no room, everything is put back and false is returned.
    /// </summary>
    private bool TryPlaceInto(BaseBagGrid grid)
    {
        if (grid.isDragDisabled || !TryGetDropOrigin(grid, out Vector2Int origin))
        {
            return false;
        }
        if (!grid.CanPlaceItemAt(origin, this, out var inTheWay))
        {
            return false;
        }
        inTheWay.Remove(this);
        BaseBagGrid from = OriginalGrid;
        if (inTheWay.Count > 0)
        {
            if (from == null)
            {
                return false;
            }
            if (from != grid)
            {
                foreach (var other in inTheWay)
                {
                    if (!from.CanPlaceItemHandle(other) ||
                        (!FitsAtDragStart(from, other) && !from.FindCanPlaceItemSlot(other.occupiedSlots, other.BagItemBase, out _).HasValue))
                    {
                        return false;
                    }
                }
            }
        }

        var oldPositions = new List<Vector2Int>();
        var oldPages = new List<int>();
        foreach (var other in inTheWay)
        {
            oldPositions.Add(other.positionInBag);
            oldPages.Add(other.pageInBag);
            grid.RemoveItem(other);
        }

        int page = grid.currentPage;
        curBagGrid = grid;
        AttachTo(grid);
        grid.PlaceItemAt(page, origin, this);

        int moved = 0;
        for (; moved < inTheWay.Count; moved++)
        {
            if (!MoveAside(inTheWay[moved], from))
            {
                break;
            }
        }
        if (moved < inTheWay.Count)
        {
            grid.RemoveItem(this);
            positionInBag = new Vector2Int(-1, -1);
            pageInBag = -1;
            curBagGrid = null;
            for (int i = 0; i < inTheWay.Count; i++)
            {
                BagItem other = inTheWay[i];
                if (i < moved && other.curBagGrid != null)
                {
                    other.curBagGrid.RemoveItem(other);
                }
                other.curBagGrid = grid;
                other.OriginalGrid = grid;
                other.AttachTo(grid);
                grid.PlaceItemAt(oldPages[i] >= 0 ? oldPages[i] : page, oldPositions[i], other);
            }
            return false;
        }

        OriginalGrid = grid;
        AudioManager.Instance.PlaySound(AudioHash.Item_Place, 1, 1);
        if (grid.gameObject.activeInHierarchy)
        {
            grid.StartCoroutine(FlashOutLine());
        }
        return true;
    }

    private bool FitsAtDragStart(BaseBagGrid grid, BagItem other)
    {
        return dragStartPage >= 0 && grid.currentPage == dragStartPage &&
               grid.CanPlaceItemAt(dragStartPos, other, out var blockers) && blockers.Count == 0;
    }

    /// <summary>
    /// Places an item pushed out of a grid into target; target charges or pays for it as for any
    /// item coming from that grid.
    /// </summary>
    private bool MoveAside(BagItem other, BaseBagGrid target)
    {
        if (target == null || !target.CanPlaceItemHandle(other))
        {
            return false;
        }
        int page;
        Vector2Int pos;
        if (FitsAtDragStart(target, other))
        {
            page = dragStartPage;
            pos = dragStartPos;
        }
        else
        {
            var free = target.FindCanPlaceItemSlot(other.occupiedSlots, other.BagItemBase, out page);
            if (!free.HasValue)
            {
                return false;
            }
            pos = free.Value;
        }
        other.curBagGrid = target;
        other.AttachTo(target);
        target.PlaceItemAt(page, pos, other);
        other.OriginalGrid = target;
        return true;
    }

    /// <summary>
    /// Puts the item back where the drag started, turned as it was. If that spot has been taken, a
    /// copy goes to the first free spot of that grid; with no room at all the item is dropped.
    /// </summary>
    private void ReturnToOriginal()
    {
        BaseBagGrid grid = OriginalGrid;
        SetRationAngle(dragStartAngle);
        curBagGrid = grid;
        AttachTo(grid);
        bool startExists = dragStartPage >= 0 && dragStartPage < grid.slots.Count && dragStartPos != new Vector2Int(-1, -1);
        if (startExists && IsFreeFor(grid, dragStartPage, dragStartPos))
        {
            grid.PlaceItemAt(dragStartPage, dragStartPos, this);
            return;
        }
        if (grid.TransferItem(this) == null)
        {
            SpawnGroundDrop();
            curBagGrid = null;
        }
        Destroy(gameObject);
    }

    private bool IsFreeFor(BaseBagGrid grid, int page, Vector2Int origin)
    {
        foreach (var slot in occupiedSlots)
        {
            if (slot.type == ItemSlotInfoType.Star)
            {
                continue;
            }
            if (grid.slots[page].TryGetValue(origin + slot.pos, out var gridSlot) && gridSlot.occupied && gridSlot.item != this)
            {
                return false;
            }
        }
        return true;
    }

    #endregion
}
