/*
 * Manages the mine cart's four-page temporary bag. InitData builds the slot grid for every page,
 * restores saved items and publishes the grid as Instance. Item changes made after loading are
 * written to save data outside battle and announced through OnContentsChanged. Page changes from
 * buttons or gamepad shoulder presses refresh a one-based page label and a tip that points to the
 * next page when it holds items. The Go button shows only in battle, while the first page holds an
 * item.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MineCartBagGrid : BaseBagGrid
{
    public static MineCartBagGrid Instance { get; private set; }

    public static event Action OnContentsChanged;

    public override void InitData()
    {
        Instance = this;
        slotSize = 16;
        slotSpace = 1;
        // Page count. Each page gets its own slot dictionary and item list at the same index.
        int curLen = 4;
        gridType = BagGridType.TempBag;
        for (int n = 0; n < curLen; n++)
        {
            slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
            itemDatas.Add(new List<BagItem>());
        }

        for (int i = 0; i < curLen; i++)
        {
            for (int x = 0; x < maxSize.x; x++)
            {
                for (int y = 0; y < maxSize.y; y++)
                {
                    GameObject newGrid = GameObject.Instantiate(bagGridSlotPrefab, slotContent);
                    // Slots are laid out 17 units apart (16 plus 1 spacing), growing rightward and
                    // downward, so cell (2,3) sits at (34,-51).
                    newGrid.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(x * (slotSize + slotSpace), -y * (slotSize + slotSpace));
                    Vector2Int gridPos = new Vector2Int(x, y);
                    var gridSlot = newGrid.GetComponent<BagGridSlot>();
                    gridSlot.gridPos = gridPos;
                    gridSlot.SetSize(new Vector2Int(slotSize, slotSize));
                    gridSlot.SetOpen();
                    RegisterSlot(i, gridPos, gridSlot);
                }
            }
        }
        // Marks the grid as restoring, so the placement callback neither saves nor raises change
        // events for items that came from the save.
        isInitializing = true;
        foreach (var item in AppData.saveData.MineCartItems)
        {
            GameObject newItem = GameObject.Instantiate(itemPrefab, slotContent);
            BagItem bagItem = newItem.GetComponent<BagItem>();
            bagItem.positionInBag = item.pos;
            bagItem.BagItemBase = item.GetItemData();
            bagItem.curBagGrid = this;
            bagItem.FitToContent(false);
            bagItem.SetRationAngle(item.rotationAngle);
            PlaceItemAt(item.page, item.pos, bagItem);
        }
        isInitializing = false;
        UpdateTitle();
    }


    [SerializeField] private GameObject title;

    public void SetShowTitle(bool value)
    {
        title.SetActive(value);
    }

    public override void OnUpdate() {
        if (AppData.isInBattle) {
            if (itemDatas[0].Count > 0) {
                btnGo.SetActive(true);
            } else {
                btnGo.SetActive(false);
            }
        } else {
            btnGo.SetActive(false);
        }

        // Gamepad paging only runs while the cart panel is the current UI and key input is not
        // disabled.
        if (!InputModeState.IsGamepad)
        {
            return;
        }

        UIMineCart panel = UISingleton<UIMineCart>.Instance;
        if (panel == null)
        {
            return;
        }

        if (UISingleton<UIManager>.Instance != null &&
            UISingleton<UIManager>.Instance.GetCurrentUI() != panel.gameObject)
        {
            return;
        }

        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.disableKeydown)
        {
            return;
        }

        // The left shoulder wins if both shoulders register in the same frame.
        if (GameInput.UIShoulderLeftPressed())
        {
            ClickPrevPage();
            return;
        }

        if (GameInput.UIShoulderRightPressed())
        {
            ClickNextPage();
        }
    }


    public override void OnPlaceItemChange(BagItem item, bool isAdd) {
        if (!isInitializing) {
            // Outside battle, every change is saved at once. In battle, the contents change
            // without touching save data.
            if (!AppData.isInBattle) {
                SaveItems();
            }
            OnContentsChanged?.Invoke();
            UpdateTitle();
        }

    }


    public void SaveItems()
    {
        // Rebuilds the saved list from scratch across all pages, so removed items drop out.
        AppData.saveData.MineCartItems.Clear();
        foreach (var pageItems in itemDatas)
        {
            foreach (BagItem item in pageItems)
            {
                SaveItemData d = new SaveItemData(item);
                AppData.saveData.MineCartItems.Add(d);
            }
        }

        AppData.SaveData();
    }


    [SerializeField] private TextMeshProUGUI txtPage;
    [SerializeField] private GameObject leftTip;
    [SerializeField] private GameObject RightTip;
    public GameObject btnGo;

    public override void GoToPage(int page)
    {
        base.GoToPage(page);
        UpdateTitle();
    }

    public void ClickNextPage()
    {
        // Paging forward dismisses the next-page tip until ResetPageTipsForOpen clears it.
        _rightTipDismissed = true;
        NextPage();
        UpdateTitle();
    }

    public void ClickPrevPage()
    {
        PrevPage();
        UpdateTitle();
    }

    public void ResetPageTipsForOpen()
    {
        _rightTipDismissed = false;
        UpdateTitle();
    }

    private void UpdateTitle()
    {
        // Shows a one-based page number, so the first of four pages reads 1/4.
        txtPage.text = (currentPage + 1).ToString() + "/" + slots.Count.ToString();
        UpdatePageTips();
    }

    private void UpdatePageTips()
    {
        if (leftTip == null || RightTip == null || slots.Count == 0)
        {
            return;
        }

        leftTip.SetActive(false);
        // Wraps around, so on the last page the tip looks at the first page's items.
        int nextPage = (currentPage + 1) % slots.Count;
        bool showRightTip = !_rightTipDismissed && itemDatas[nextPage].Count > 0;
        RightTip.SetActive(showRightTip);
    }

    private bool _rightTipDismissed;
}
