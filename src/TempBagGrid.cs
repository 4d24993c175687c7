/*
 * Provides a paged holding grid with 3 pages plus the preparationAreaExpansion talent. InitData
 * builds a full maxSize grid of open slots with hidden images on every page, and the label shows
 * the current page over the total. OnUpdate turns pages with UI left and right input in two cases:
 * when a host window (character, converter or temporary mine cart) is open and UIManager lets it
 * use paging input, or, with no host open, whenever this grid is active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TempBagGrid : BaseBagGrid
{
    public static TempBagGrid Instance { get; private set; }
    [SerializeField] private TextMeshProUGUI txtPage;    // 页码文本
    [SerializeField] private GameObject btnDrop;
    [SerializeField] private GameObject btnDelete;
    /// <summary>
    /// A talent value of 2 gives 5 pages. InitData reads this once, so later talent changes do not
    /// resize the grid.
    /// </summary>
    public int GetPage()
    {
        return 3 + TalentManager.talentBonus.preparationAreaExpansion;
    }

    public override void InitData()
    {
        Instance = this;
        slotSize = 16;
        slotSpace = 1;
        int page = GetPage();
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
                    // Columns step right and rows step down by slotSize + slotSpace, which is 17
                    // units, so (2,3) sits at (34,-51).
                    slot.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                        x * (slotSize + slotSpace),
                        -y * (slotSize + slotSpace)
                    );
                    // Slot images are hidden, and every slot is opened, so the whole grid accepts
                    // items.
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
        UpdateTitle();
    }

    public void SetToolShow(bool value)
    {
        btnDelete.SetActive(value);
        btnDrop.SetActive(value);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // When a host window is open it decides whether paging input belongs here; with none open,
        // the grid pages only while active in the hierarchy.
        GameObject pagingInputHost = ResolvePagingInputHost();
        if (pagingInputHost != null)
        {
            var ui = UISingleton<UIManager>.Instance;
            if (ui == null || !ui.CanEmbeddedBagGridConsumePagingInput(pagingInputHost))
            {
                return;
            }
        }
        else if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (GameInput.UILeftPressed())
        {
            ClickPrevPage();
            // Returning here keeps both directions from firing in one frame; left wins.
            return;
        }
        if (GameInput.UIRightPressed())
        {
            ClickNextPage();
        }
    }

    GameObject ResolvePagingInputHost()
    {
        // Checks character, then converter, then temporary mine cart, and uses the first that is
        // open.
        var ui = UISingleton<UIManager>.Instance;
        if (ui == null)
        {
            return null;
        }
        if (UISingleton<UICharacter>.Instance != null && ui.HasUI(UISingleton<UICharacter>.Instance.gameObject))
        {
            return UISingleton<UICharacter>.Instance.gameObject;
        }
        if (UISingleton<UIConverter>.Instance != null && ui.HasUI(UISingleton<UIConverter>.Instance.gameObject))
        {
            return UISingleton<UIConverter>.Instance.gameObject;
        }
        if (UISingleton<UITempMineCart>.Instance != null && ui.HasUI(UISingleton<UITempMineCart>.Instance.gameObject))
        {
            return UISingleton<UITempMineCart>.Instance.gameObject;
        }
        return null;
    }

    public override void GoToPage(int page)
    {
        base.GoToPage(page);
        // The page label is refreshed after every page change, here and in both click handlers.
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
        // currentPage is zero-based, so page index 1 of 5 shows "2/5".
        txtPage.text = (currentPage + 1).ToString() + "/" + slots.Count.ToString();
    }
}
