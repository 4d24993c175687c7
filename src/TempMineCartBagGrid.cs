/*
 * Holds one page of items to send by mine cart. Slots are created closed, and InitData opens the
 * positions saved in TempMineCartOpenSlot plus whole columns granted by talents, then restores
 * saved MineCartItems with their rotation. The go button shows only while something is loaded.
 * OnClickGo copies every item into ScenePlayerData with a page tag taken from the transport count,
 * then starts the transport. Placement changes are not written back to the save here, because
 * OnPlaceItemChange is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TempMineCartBagGrid : BaseBagGrid
{
    [SerializeField] private GameObject title;
    public GameObject btnGo;
    public MapBuilding0 mapBuilding0;
    public override void InitData()
    {
        slotSize = 16;
        slotSpace = 1;
        gridType = BagGridType.TempBag;
        int page = 1;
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
                    Vector2Int pos = new Vector2Int(x, y);
                    var temp = slot.GetComponent<BagGridSlot>();
                    temp.gridPos = pos;
                    temp.SetSize(new Vector2Int(slotSize, slotSize));
                    RegisterSlot(p, pos, temp);
                }
            }
        }

        // Each saved position must be a registered slot on page 0, or the dictionary indexer
        // throws.
        foreach (var pos in AppData.saveData.TempMineCartOpenSlot)
        {
            slots[0][pos].SetOpen();
        }

        // The talent columns open rows 0 to 4 at x 0 and at x 4, so maxSize must be at least 5 by
        // 5.
        if (TalentManager.talentBonus.mineCartExpansion1 > 0)
        {
            for (int i = 0; i < 5; i++)
            {
                Vector2Int pos = new(0, i);
                slots[0][pos].SetOpen();
            }
        }
        if (TalentManager.talentBonus.mineCartExpansion2 > 0)
        {
            for (int i = 0; i < 5; i++)
            {
                Vector2Int pos = new(4, i);
                slots[0][pos].SetOpen();
            }
        }

        isInitializing = true;
        // 初始化物品
        foreach (var saveData in AppData.saveData.MineCartItems)
        {
            var item = Instantiate(itemPrefab, slotContent).GetComponent<BagItem>();
            item.positionInBag = saveData.pos;
            item.BagItemBase = saveData.GetItemData();
            item.curBagGrid = this;
            item.FitToContent();
            // Rotation is set before PlaceItemAt, so the item is placed with its saved
            // orientation.
            item.SetRationAngle(saveData.rotationAngle);
            PlaceItemAt(0, saveData.pos, item);
        }
        isInitializing = false;
    }

    public void SetShowTitle(bool value)
    {
        title.SetActive(value);
    }

    /// <summary>
    /// Does not call base.OnUpdate; it only shows btnGo while page 0 holds at least one item.
    /// </summary>
    public override void OnUpdate()
    {
        if (itemDatas[0].Count > 0)
        {
            btnGo.SetActive(true);
        }
        else
        {
            btnGo.SetActive(false);
        }
    }

    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
    }

    public void SaveItems()
    {
    }

    public void OnClickGo()
    {
        // The top UI is closed before the items are handed over.
        UISingleton<UIManager>.Instance.CloseTopUI();
        // The transport count, clamped to 0–3, picks the page tag: the first trip tags page 0, and
        // the fourth and later trips tag page 3.
        int page = Mathf.Clamp(ScenePlayerData.mineCarTransportTimes, 0, 3);

        foreach (var item in itemDatas[0])
        {
            ScenePlayerData.mineCarItems.Add(item.BagItemBase);
            var data = new SaveItemData(item);
            data.page = page;
            ScenePlayerData.mineCarSaveItems.Add(data);
        }
        // The counter stops at 4, one past the highest tag, so repeated trips keep tagging page 3.
        ScenePlayerData.mineCarTransportTimes = Mathf.Min(ScenePlayerData.mineCarTransportTimes + 1, 4);
        AchieveManager.OnMineCartUsed();
        mapBuilding0.TransportToVillage();
    }
}
