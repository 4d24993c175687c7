/*
 * Fills and refreshes the shop's single page of items for sale. It rolls material picks from the
 * current level's drop list, weapon picks from the props database, and free or discount tags from
 * talent bonuses. RefreshItems first clears every item that is not shop-locked, then adds the new
 * stock. Refresh clicks spend free refreshes first and gold after that. OnEnable runs the normal
 * refresh only on the second enable, while backdoor mode restocks on every enable. Items dragged
 * in from the player's bag pay their real price out as gold.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopBuyBagGrid : BaseBagGrid
{
    public static ShopBuyBagGrid Instance { get; private set; }


    [SerializeField] private TextMeshProUGUI txtRefreshCost;
    [SerializeField] private TextMeshProUGUI txtRefreshTitle;
    [SerializeField] private TextMeshProUGUI txtFreeRefreshTitle;


    public GameObject tagFreePrefab;
    public GameObject tagDiscountPrefab;
    public GameObject tagLockPrefab;

    /// <summary>
    /// Counts discount tags given in the current refresh. RefreshItems resets it, and UpdateItemTag
    /// caps it at 1 plus the talent's discountItemCount.
    /// </summary>
    private int curDiscountNum = 0;

    private int isFirstRefreshedCount; //防止进游戏先刷新一次物品 导致固定刷新

    /// <summary>
    /// Talent allowance minus refreshes already used, so 3 allowed with 1 used leaves 2. Callers
    /// only test for more than zero, so a negative value also means no free refresh.
    /// </summary>
    private int freeTimesRemain => TalentManager.talentBonus.freeRefreshCount - AppData.saveData.curFreeRefreshShopTimes;
    public override void InitData()
    {
        Instance = this;
        slotSize = 16;
        slotSpace = 1;

        var slotArrayNum = 1;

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
                    // Slots sit 17 units apart (16 plus a spacing of 1), with y going downward, so
                    // slot (2,3) lands at (34,-51).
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
    }

    public void RefreshItems()
    {
        if (AppData.isBackdoorMode)
        {
            RefreshBackdoorItems();
            return;
        }

        ClearUnlockedShopItems();
        curDiscountNum = 0;

        // A third of the extra talent slots, rounded down, go to weapons and the rest to
        // materials. For example, 5 extra gives 1 weapon and 4 materials, for 10 materials and 5
        // weapons in all.
        int extraPropNum = TalentManager.talentBonus.extraShopSlotCount;
        int weaponNum = extraPropNum / 3;
        int matNum = extraPropNum - weaponNum;

        var curLevelData = AppData.GetCurMaxLevelReward();
        int maxMatGrade = 0;
        int maxMatId = 0;
        List<int> curMatIdList = new();
        for (int i = 0; i < curLevelData.DropMaterialIds.Count; i++)
        {
            int id = curLevelData.DropMaterialIds[i].id;
            // The grade is the id modulo 5. The loop keeps the first id holding the highest grade,
            // so ids 12 and 18 give grade 3 for id 18.
            int curGrade = id % 5;

            if (curGrade > maxMatGrade)
            {
                maxMatGrade = curGrade;
                maxMatId = id;
            }

            curMatIdList.Add(id);
        }

        if (Random.Range(0f, 1f) < TalentManager.talentBonus.rareMaterialSellProb)
        {
            for (int i = 0; i < curMatIdList.Count; i++)
            {
                // Each copy of the top id is raised by one unless its grade is already 4, so id 13
                // becomes 14 but id 14 stays as it is.
                if (curMatIdList[i] == maxMatId && maxMatId % 5 < 4)
                    curMatIdList[i] = maxMatId + 1;
            }
        }

        // The list is shuffled by sorting on random keys and then cut to 6 plus the extra count. A
        // shorter drop list simply yields fewer items.
        foreach (var id in curMatIdList.OrderBy(x => Random.value).Take(6 + matNum).ToList())
        {
            var buyItem = AddItem(Singleton<DataSource>.Instance.materialsDatabase.GetData(id));
            UpdateItemTag(buyItem);
        }

        //生成武器
        List<PropData> weaponStageList;
        if (TalentManager.talentBonus.canSellSuperWeapon) weaponStageList = Singleton<DataSource>.Instance.propsDatabase.GetrPropsRandomN(4 + weaponNum);
        else weaponStageList = Singleton<DataSource>.Instance.propsDatabase.GetrPropsNoSuperWeaponRandomN(4 + weaponNum);
        foreach (var data in weaponStageList)
        {
            BagItem buyItem = AddItem(data);
            UpdateItemTag(buyItem);
        }

        //生成剑柄
        if (!PlayerBagGrid.Instance.HasWeaponItem() && !StorageBagGrid.Instance.HasWeaponItem() && !ForgeBagGrid.Instance.HasWeaponItem() && !MineCartBagGrid.Instance.HasWeaponItem()
            && !Instance.HasSwordHitItem())
        {
            var data = WeaponFactory.CreateSwordHilt(15, 0.8f);
            data.Price = 0;
            Instance.AddItem(data);
        }
    }

    private void RefreshBackdoorItems()
    {
        ClearUnlockedShopItems();
        foreach (var data in Singleton<DataSource>.Instance.propsDatabase.GetGMDatas(BackdoorItemCount))
        {
            AddItem(data);
        }
    }


    private void ClearUnlockedShopItems()
    {
        foreach (var itemList in itemDatas)
        {
            // The loop runs over a snapshot, so it is unaffected if RemoveItem changes the list.
            // Shop-locked items survive every refresh.
            foreach (var item in itemList.ToList())
            {
                if (!item.GetComponent<BagItemTag>().isShopLock)
                {
                    item.GetComponent<BagItemTag>().ClearTag();
                    RemoveItem(item);
                    Destroy(item.gameObject);
                }
            }
        }
    }


    public void UpdateRefreshContent()
    {
        //免费刷新
        if (freeTimesRemain > 0)
        {
            txtRefreshCost.text = "0";
            txtRefreshCost.transform.parent.gameObject.SetActive(false);
            txtFreeRefreshTitle.gameObject.SetActive(true);
            // Shows the localized free label followed by the remaining count, for example "(2)".
            txtFreeRefreshTitle.text = Singleton<DataSource>.Instance.promptsDatabase.GetData("免费").Content + $"({freeTimesRemain})";
            txtRefreshTitle.gameObject.SetActive(false);
        }
        else
        {
            txtRefreshCost.text = AppData.refreshShopCost.ToString();
            txtRefreshCost.transform.parent.gameObject.SetActive(true);
            txtFreeRefreshTitle.gameObject.SetActive(false);
            txtRefreshTitle.gameObject.SetActive(true);
        }

        // The rebuild runs right away so the parent layout fits whichever label was just turned
        // on.
        LayoutRebuilder.ForceRebuildLayoutImmediate(txtRefreshTitle.transform.parent as RectTransform);
    }

    public void OnClickRefresh()
    {
        //免费刷新
        if (freeTimesRemain > 0)
        {
            // The refresh happens before the free count is used up. The label update comes last so
            // it shows the new remaining count.
            RefreshItems();
            AppData.UseFreeRefreshShopTimes(1);
            UpdateRefreshContent();
            return;
        }

        // The price is read back from the label, so UpdateRefreshContent must already have written
        // refreshShopCost into it.
        if (AppData.UsePlayerGold(long.Parse(txtRefreshCost.text), true))
        {
            RefreshItems();
            UpdateRefreshContent();
        }
        else
        {
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("金币不足").Content, 2f);
        }
    }

    private void UpdateItemTag(BagItem bagItem)
    {
        var discountCount = 1 + TalentManager.talentBonus.discountItemCount;

        //免费商品概率
        if (Random.Range(0f, 1f) < TalentManager.talentBonus.freeItemProb)
        {
            // The free roll comes first, so free items never use up the discount quota.
            bagItem.GetComponent<BagItemTag>().SetFree();
            return;
        }

        // Once curDiscountNum reaches 1 plus discountItemCount, no further items in this refresh
        // can be discounted, whatever the probability.
        if ((curDiscountNum < discountCount) && Random.Range(0f, 1f) < TalentManager.talentBonus.discountItemProb)
        {
            curDiscountNum++;
            bagItem.GetComponent<BagItemTag>().SetDiscount(TalentManager.talentBonus.discountItemRate);
        }
    }

    public override void OnEnable()
    {
        UpdateRefreshContent();

        // The counter keeps rising with each enable, so the normal refresh runs only on the second
        // enable and never on later ones.
        isFirstRefreshedCount++;
        if (AppData.isBackdoorMode)
        {
            RefreshBackdoorItems();
            return;
        }

        if (isFirstRefreshedCount == 2)
        {
            RefreshItems();
        }
    }

    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
        // Items moved here from the player's bag pay the player their real price. Items from any
        // other grid pay nothing.
        if (item.OriginalGrid != null && item.OriginalGrid == PlayerBagGrid.Instance)
        {
            AppData.AddPlayerGold(item.GetRealPrice(), true);
        }
    }

    private const int BackdoorItemCount = 30;
}
