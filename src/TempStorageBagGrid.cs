/*
 * Keeps a paged storage grid restored from TempStorageItems, with 5 pages plus the
 * preparationAreaExpansion talent. Every slot is open with its image hidden. Restored items return
 * to their saved page, position, rotation and layer, with OriginalGrid pointing here. Items cannot
 * be dropped in by hand, and each change outside initialization rewrites the save and sets
 * unReadCount to the item total. Gamepad shoulder buttons turn pages only while the temporary
 * storage window is the current UI and key input is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Steamworks;

public class TempStorageBagGrid : BaseBagGrid
{
    public static TempStorageBagGrid Instance { get; private set; }
    [SerializeField] private Image Bg;
    [SerializeField] private TextMeshProUGUI txtPage;    // 页码文本
    /// <summary>
    /// Set to the stored item count after every placement change, including restores.
    /// </summary>
    public int unReadCount = 0;

    public void FlipBg(bool value)
    {
    }

    public override void InitData()
    {
        Instance = this;
        slotSize = 16;
        slotSpace = 1;
        int page = 5;
        // A talent value of 1 gives 6 pages.
        page += TalentManager.talentBonus.preparationAreaExpansion;
        //页数
        for (int p = 0; p < page; p++)
        {
            slots.Add(new());
            //记录存在的物品
            itemDatas.Add(new());
        }
        // 初始化格子
        for (int p = 0; p < page; p++)
        {
            for (int x = 0; x < maxSize.x; x++)
            {
                for (int y = 0; y < maxSize.y; y++)
                {
                    GameObject slot = Instantiate(bagGridSlotPrefab, slotContent);
                    slot.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                        x * (slotSize + slotSpace),
                        -y * (slotSize + slotSpace)
                    );
                    slot.GetComponent<Image>().enabled = false;
                    Vector2Int pos = new Vector2Int(x, y);
                    var temp = slot.GetComponent<BagGridSlot>();
                    temp.gridPos = pos;
                    temp.SetSize(new Vector2Int(slotSize, slotSize));
                    temp.SetOpen();
                    RegisterSlot(p, pos, temp);
                }
            }
        }

        // 初始化物品
        isInitializing = true;
        foreach (var saveData in AppData.saveData.TempStorageItems)
        {
            var item = Instantiate(itemPrefab, slotContent).GetComponent<BagItem>();
            item.positionInBag = saveData.pos;
            item.BagItemBase = saveData.GetItemData();
            item.curBagGrid = this;
            // OriginalGrid points here so other code, such as TempBagDelete, removes the item from
            // this grid.
            item.OriginalGrid = this;
            item.FitToContent();
            item.SetRationAngle(saveData.rotationAngle);
            SetLayer(item.transform, item.BagItemBase.ItemLayer);
            // Each item goes back to its saved page, not page 0.
            PlaceItemAt(saveData.page, saveData.pos, item);
        }
        isInitializing = false;
        UpdateTitle();
    }

    public override void OnEnable()
    {
        base.OnEnable();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Only gamepad input turns pages in this method.
        if (!InputModeState.IsGamepad)
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        GameObject pagingInputHost = ResolvePagingInputHost();
        if (pagingInputHost == null)
        {
            return;
        }

        var ui = UISingleton<UIManager>.Instance;
        // The storage window must be the current UI, not just open, so shoulder presses meant for
        // a window on top do not page here.
        if (ui == null || ui.GetCurrentUI() != pagingInputHost)
        {
            return;
        }

        if (ui.disableKeydown)
        {
            return;
        }

        if (GameInput.UIShoulderLeftPressed())
        {
            ClickPrevPage();
            // If both shoulders are pressed in one frame, left wins.
            return;
        }
        if (GameInput.UIShoulderRightPressed())
        {
            ClickNextPage();
        }
    }

    static GameObject ResolvePagingInputHost()
    {
        var ui = UISingleton<UIManager>.Instance;
        if (ui == null || UISingleton<UITempStorage>.Instance == null)
        {
            return null;
        }
        if (!ui.HasUI(UISingleton<UITempStorage>.Instance.gameObject))
        {
            return null;
        }
        return UISingleton<UITempStorage>.Instance.gameObject;
    }

    /// <summary>
    /// Refuses every item, so items can leave this grid but never be dropped back in.
    /// </summary>
    public override bool CanPlaceItemHandle(BagItem item)
    {
        //不允许放回
        return false;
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
    public void UpdateTitle()
    {
        // currentPage 0 with 6 pages shows "1/6".
        txtPage.text = (currentPage + 1).ToString() + "/" + slots.Count.ToString();
    }

    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
        if (!isInitializing)
        {
            // Rebuilds the whole list from every page; each SaveItemData keeps its page, which
            // InitData uses to restore it.
            AppData.saveData.TempStorageItems.Clear();
            foreach (var data in itemDatas)
            {
                foreach (var item1 in data)
                {
                    var temp = new SaveItemData(item1);
                    AppData.saveData.TempStorageItems.Add(temp);
                }
            }
            AppData.SaveData();
        }
        // This also runs during InitData, where the list is unchanged, so after loading it equals
        // the number of restored items.
        unReadCount = AppData.saveData.TempStorageItems.Count;
    }
}
