/*
 * Runs a single-page converter grid that holds at most one Materail item and mirrors it into a map
 * building's curConvertItem. The Go button consumes that item and adds a random material of the
 * same grade, sometimes one quality higher. OnEnable rebuilds the view from the building's stored
 * item. OnDisable clears the stored item when the grid is left empty, and closes the building if
 * it has been used. OnUpdate sets the Go button and the used prompt every frame from the
 * building's usage count.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class ConverterBagGrid : BaseBagGrid
{
    [SerializeField] private Image bgImageLight;
    /// <summary>
    /// Set in InitData, so the most recently awakened instance wins.
    /// </summary>
    public static ConverterBagGrid Instance { get; private set; }

    public GameObject btnGo;
    public GameObject usedPrompt;
    public MapBuilding5 mapBuilding5;

    /// <summary>
    /// Runs from the base Awake. It builds one page of maxSize.x by maxSize.y open slots that
    /// accept only Materail items, each 16 px with 1 px spacing. Slot (x, y) sits at (x*17, -y*17),
    /// so rows run downward; with a 12x12 maxSize, (11,11) lands at (187, -187).
    /// </summary>
    public override void InitData()
    {
        Instance = this;
        slotSize = 16;
        slotSpace = 1;
        var pageCount = 1;
        for (int i = 0; i < pageCount; i++)
        {
            slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
            itemDatas.Add(new List<BagItem>());
        }

        for (int i = 0; i < pageCount; i++)
        {
            for (int x = 0; x < maxSize.x; x++)
            {
                for (int y = 0; y < maxSize.y; y++)
                {
                    var rectObj = Instantiate(bagGridSlotPrefab, slotContent);
                    rectObj.transform.GetComponent<RectTransform>().anchoredPosition =
                        new Vector2(x * (slotSize + slotSpace), -y * (slotSize + slotSpace));
                    Vector2Int pos = new Vector2Int(x, y);
                    var bagGridSlot = rectObj.GetComponent<BagGridSlot>();
                    // 只有金材可以放置
                    bagGridSlot.allowedItemType = BagItemType.Materail;
                    bagGridSlot.gridPos = pos;
                    bagGridSlot.SetSize(new Vector2Int(slotSize, slotSize));
                    bagGridSlot.SetOpen();
              
                    RegisterSlot(i, pos, bagGridSlot);
                }
            }
        }
    }
    /// <summary>
    /// Destroys any views left over, then re-adds the building's stored item. The page is now
    /// empty, so the overridden search returns origin (0,0).
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        foreach (var item in itemDatas[0].ToList())
        {
            RemoveItem(item);
            Destroy(item.gameObject);
        }
        if (mapBuilding5 && mapBuilding5.curConvertItem != null)
        {
            AddItem(mapBuilding5.curConvertItem);
        }
    }

    /// <summary>
    /// An empty grid forgets the stored item. If the building has already been used, it is closed
    /// as well.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        if (mapBuilding5)
        {
            if (itemDatas[0].Count == 0)
            {
                if (mapBuilding5.usageTimes > 0)
                {
                    mapBuilding5.curConvertItem = null;
                    mapBuilding5.CloseBuilding();
                }
                else
                {
                    mapBuilding5.curConvertItem = null;
                }
            }
        }
    }

    /// <summary>
    /// Before use, the Go button shows only while an item is placed. After use, the button is
    /// hidden and the used prompt is shown.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();
        if (mapBuilding5)
        {
            if (mapBuilding5.usageTimes == 0)
            {
                if (itemDatas[0].Count > 0)
                {
                    btnGo.SetActive(true);
                }
                else
                {
                    btnGo.SetActive(false);
                }

                usedPrompt.SetActive(false);
            }
            else
            {
                btnGo.SetActive(false);
                usedPrompt.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Ignores the item's shape: the result is origin (0,0) on page 0 for a Materail item while the
    /// grid is empty, and null otherwise.
    /// </summary>
    public override Vector2Int? FindCanPlaceItemSlot(List<ItemSlotInfo> occupiedSlots, BagItemBase bagItemBase,
        out int page)
    {
        page = 0;
        if (bagItemBase.ItemType != BagItemType.Materail)
        {
            return null;
        }

        if (itemDatas[0].Count > 0)
        {
            return null;
        }

        return new Vector2Int(0, 0);
    }

    public override bool CanPlaceItemHandle(BagItem item)
    {
        if (item.BagItemBase.ItemType != BagItemType.Materail)
        {
            return false;
        }

        if (itemDatas[0].Count > 0)
        {
            return false;
        }

        return true;
    }

    public override bool CanPlaceItemAt(Vector2Int origin, BagItem item, out List<BagItem> outItem)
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

            if (slots[currentPage][pos].occupied && !slots[currentPage][pos].item.BagItemBase.IsUnOccupySlot)
            {
                outItem.Add(slots[currentPage][pos].item);
            }
        }

        outItem = outItem.Distinct().ToList();
        return true;
    }

    /// <summary>
    /// Only additions update the building. Removals leave curConvertItem set until OnDisable or
    /// OnClickGo replaces it.
    /// </summary>
    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
        if (isAdd)
        {
            if (mapBuilding5)
            {
                mapBuilding5.curConvertItem = item.BagItemBase;
            }
        }
    }

    /// <summary>
    /// The consumed item's quality is the base, or Green when the grid is empty. With probability
    /// building5QualityBonus it rises one step, but never above AppData.GetMaxQuality(); for
    /// example, a bonus of 0.25 and a roll of 0.1 raises it.
    /// </summary>
    public void OnClickGo()
    {
        QualityType maxQuality = QualityType.Green;
        BagItemBase curItem = null;
        foreach (var item in itemDatas[0].ToList())
        {
            curItem = item.BagItemBase;
            maxQuality = curItem.GetQualityType();
            RemoveItem(item);
            Destroy(item.gameObject);
        }

        if (Random.Range(0.0f, 1.0f) < TalentManager.talentBonus.building5QualityBonus)
        {
            if ((int)maxQuality + 1 <= (int)AppData.GetMaxQuality())
            {
                maxQuality = (QualityType)((int)maxQuality + 1);
            }
        }

        bgImageLight.DOFade(1, 0.6f)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                // Runs after the 0.6 s fade-in. It picks one random material of the consumed
                // item's grade at the chosen quality, passing the consumed item's id parsed as an
                // integer, stores it in the building and places it.
                var mat = Singleton<DataSource>.Instance.materialsDatabase
                    .GetRandomNByQuality(1, maxQuality, (curItem as MaterialData).Grade,
                        int.Parse(curItem.GetId()))[0];
                mapBuilding5.curConvertItem = mat;
                AddItem(mat);
                bgImageLight.DOFade(0, 0.3f).SetUpdate(true);
            });

        // Runs at once, before the tween completes and the new material is added.
        mapBuilding5.OnClickGo();
        btnGo.SetActive(false);
    }
}
