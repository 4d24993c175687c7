/*
 * Runs the player's main bag, a grid of slots on page 0 whose open cells and items are rebuilt
 * from save data in InitData. Each later placement change is saved, charged against gold when the
 * item came from a shop grid, and followed by refreshes of the primary weapon, star links, item
 * timers and stats panel. The ShowType setter restyles the grid for the bag, forge, shop, game
 * over, mine cart and convert screens, and that mode decides whether coins are polled and whether
 * the skill icon may show. AddItemsWithBacktrackingPlacement fits a batch of items by a
 * depth-first search over rotations and cells, then falls back to placing them one by one, then to
 * the storage grids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerBagGrid : BaseBagGrid {
    
    [SerializeField]
    private Sprite spriteBg1;
        
    [SerializeField]
    private Sprite spriteBg2;
        
    [SerializeField]
    private Sprite spriteBg3;
        
    [SerializeField]
    private Image skillIcon;

    [SerializeField]
    private Image bgImage;
    
    [SerializeField]
    private TextMeshProUGUI txtCoin;
    
    [SerializeField]
    private GameObject shopContent;
    
    /// <summary>
    /// Read by OnUpdate and UpdateSkill to decide whether gold is polled and whether the skill icon
    /// may be shown.
    /// </summary>
    private PlayerBagGridShowType showType;
    
    
    /// <summary>
    /// Last gold value written to txtCoin; starting at -1 makes the first shop-mode update write
    /// the text for any non-negative gold.
    /// </summary>
    private long lastCoin=-1;
    /// <summary>
    /// Assigned in InitData, so it is null until this grid has initialized; OnStart and
    /// UpdateItemStarEnable read it.
    /// </summary>
    public static PlayerBagGrid Instance { get; private set; }
    
    
    /// <summary>
    /// Each mode sets the background sprite and the alpha of this object's own Image; GameOver uses
    /// alpha 0 so only this Image disappears while child objects are unaffected by it.
    /// </summary>
    public PlayerBagGridShowType ShowType
    {
        set
        {
            showType = value;
            if (showType == PlayerBagGridShowType.Bag)
            {
                bgImage.sprite = spriteBg1;

                GetComponent<Image>().color = new Color(1, 1, 1, 1f);
                
          
                // UpdateSkill reads showType, so the field must be assigned before this call or
                // the icon would be judged against the previous mode.
                UpdateSkill();

                
                shopContent.SetActive(false);
                
                
            }
            else if (showType == PlayerBagGridShowType.Forge)
            {
                bgImage.sprite = spriteBg2;

                GetComponent<Image>().color = new Color(1, 1, 1, 1f);
                
                skillIcon.gameObject.SetActive(false);
                shopContent.SetActive(false);
                

            }
            else if (showType == PlayerBagGridShowType.Shop)
            {
                bgImage.sprite = spriteBg3;
                GetComponent<Image>().color = new Color(1, 1, 1, 1f);
                skillIcon.gameObject.SetActive(false);
            }
            else if (showType == PlayerBagGridShowType.GameOver)
            {
                bgImage.sprite = spriteBg1;

                GetComponent<Image>().color = new Color(1, 1, 1, 0f);
                
                skillIcon.gameObject.SetActive(false);
                shopContent.SetActive(false);
            }else if (showType == PlayerBagGridShowType.MineCart||showType == PlayerBagGridShowType.Convert)
            {
                bgImage.sprite = spriteBg3;
                GetComponent<Image>().color = new Color(1, 1, 1, 1f);
                skillIcon.gameObject.SetActive(false);
                shopContent.SetActive(false);
            }
        }
        get { return showType; }
    }

    public override void OnStart()
    {
        base.OnStart();
        
        // Depends on InitData having run, since the calls below go through Instance; item timers
        // are initialized before the weapon, star and skill refreshes.
        Singleton<PlayerManager>.Instance.ItemTimerManager.InitData();
        PlayerBagGrid.Instance.UpdatePrimaryWeapon();
        PlayerBagGrid.Instance.UpdateApplyStarEffect();
        
        PlayerBagGrid.Instance.UpdateStarEnable();
        PlayerBagGrid.Instance.UpdateSkill();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        
        // Gold is polled every frame only while the shop is shown; other modes leave txtCoin
        // untouched.
        if (showType==PlayerBagGridShowType.Shop)
            UpdateCoin();
        
    }

    void UpdateCoin()
    {
        // Comparing with the cached value means the text string is rebuilt only when gold changes,
        // not every frame.
        if (lastCoin != AppData.saveData.playerGold)
        {
            txtCoin.text = AppData.saveData.playerGold.ToString();
            
            lastCoin = AppData.saveData.playerGold;
        }
    }

    /// <summary>
    /// Builds page 0 as maxSize.x by maxSize.y slots stepped by slotSize + slotSpace = 17 units, x
    /// to the right and y downward; for example cell (2,3) lands at (34, -51).
    /// </summary>
    public override void InitData()
    {
        Instance = this;
         
        slotSize = 16;
        slotSpace = 1;
        
        slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
        this.itemDatas.Add(new List<BagItem>());
        for (int i=0;i<maxSize.x;i++)
        {
            for (int j=0;j<maxSize.y;j++)
            {
                GameObject obj = GameObject.Instantiate(bagGridSlotPrefab, slotContent);
                obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(i * (slotSize+slotSpace),  -j * (slotSize+slotSpace));
                
                Vector2Int pos = new Vector2Int(i, j);

                BagGridSlot gridSlot = obj.GetComponent<BagGridSlot>();

                gridSlot.gridPos = pos;
                   
                gridSlot.SetSize(new Vector2Int(slotSize, slotSize));
                
                this.RegisterSlot(0, pos, gridSlot);
            }
        }

        // Slots start closed and only cells recorded in BagOpenSlot are opened; each recorded cell
        // must exist in the grid, because the dictionary indexer throws on an unknown key.
        foreach (Vector2Int openSlot in AppData.saveData.BagOpenSlot)
        {
            slots[0][openSlot].SetOpen();
        }
        
        // While this flag is set, OnPlaceItemChange skips saving, gold charges and refreshes, so
        // restoring the save neither writes it back nor charges for items again.
        isInitializing = true;
        
        foreach (SaveItemData itemData in AppData.saveData.BagItems)
        {
            GameObject itemObj = GameObject.Instantiate(itemPrefab, slotContent);
            BagItem bagItem=itemObj.GetComponent<BagItem>();
            
            bagItem.positionInBag = itemData.pos;
            bagItem.pageInBag = 0;
            bagItem.BagItemBase= itemData.GetItemData();
            bagItem.curBagGrid = this;
            // Both grid references point here, so CanPlaceItemHandle and OnPlaceItemChange never
            // treat a restored item as a shop purchase.
            bagItem.OriginalGrid = this;

            
            bagItem.FitToContent();
            

            // The saved rotation is restored before PlaceItemAt registers the item.
            bagItem.SetRationAngle( itemData.rotationAngle);
                
            SetLayer(bagItem.transform, bagItem.BagItemBase.ItemLayer);
            
            PlaceItemAt(0,itemData.pos, bagItem);
            
            
        }
        
        
        isInitializing = false;

        // Raised once, after every saved item is in place.
        EventBus.MaxHpChanged();
    }

    /// <summary>
    /// Only in modes other than forge, shop, game over, mine cart and convert does this touch the
    /// icon; those modes return at once, and their ShowType branches hide the icon themselves.
    /// </summary>
    public void UpdateSkill()
    {
        if (showType == PlayerBagGridShowType.Forge||showType==PlayerBagGridShowType.Shop||showType==PlayerBagGridShowType.GameOver||showType==PlayerBagGridShowType.MineCart||showType==PlayerBagGridShowType.Convert)
        {
            return;
        }
        // Hidden first, so a missing primary weapon, a non-weapon primary item or a weapon without
        // skills all leave the icon off.
        skillIcon.gameObject.SetActive(false);
        BagItem bagItem = AppData.GetPrimaryWeaponItem();
        if (bagItem!=null)
        {
            if (bagItem.BagItemBase is WeaponData weaponData)
            {
                // 武器只能有一个技能槽位
                if (weaponData.Skills .Count>0)
                {
                    // Only Skills[0] is looked up; any later entries are ignored.
                    SkillData skillData = Singleton<DataSource>.Instance.skillsDatabase.GetData(weaponData.Skills[0].SkillId);
                    {
                        skillIcon.sprite=skillData.Icon;
                    }

                    skillIcon.gameObject.SetActive(true);
                }
                else
                {
                    skillIcon.gameObject.SetActive(false);
                }


            }
            else
            {
                skillIcon.gameObject.SetActive(false);
            }
              
        }
    }
    /// <summary>
    /// Allows every placement except a shop item the player can't afford: with 100 gold and a real
    /// price of 120, 100 - 120 = -20 fails, while a price of exactly 100 leaves 0 and passes.
    /// </summary>
    public override bool CanPlaceItemHandle(BagItem item)
    {
        if (item.OriginalGrid!=null)
        {
            if (item.OriginalGrid==ShopBuyBagGrid.Instance||item.OriginalGrid==ShopSellBagGrid.Instance)
            {
                // 购买
                long realprice = item.GetRealPrice();
                if (AppData.saveData.playerGold - realprice >= 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                
            }
        }
        return true;
    }

    public override void OnPlaceRejected(BagItem item)
    {
        // Re-runs the affordability check so the not-enough-gold prompt appears only when gold
        // caused the rejection, not for other refusals.
        if (!CanPlaceItemHandle(item))
        {
            //你没有足够的金币
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("你没有足够的金币").Content, 2f);
        }
    }

    /// <summary>
    /// Closed slots are raised to the Top layer while waiting to open; SetUnWaitOpen puts them back
    /// on Ground.
    /// </summary>
    public void SetWaitOpen()
    {
        foreach (BagGridSlot bagGridSlot in slots[0].Values)
        {
            if (!bagGridSlot.isOpen)
            {
                bagGridSlot.SetWaitOpen();
                SetLayer(bagGridSlot.transform, ItemLayer.Top);
            }
        }
    }

    public void SetUnWaitOpen()
    {
        // Only slots still closed are reset, so a slot opened in between keeps its current layer.
        foreach (BagGridSlot bagGridSlot in slots[0].Values)
        {
            if (!bagGridSlot.isOpen)
            {
                bagGridSlot.SetUnWaitOpen();
                SetLayer(bagGridSlot.transform, ItemLayer.Ground);
            }
        }
    }
    /// <summary>
    /// On a real placement change this saves outside battle, charges gold for shop items, and rolls
    /// the material bonus. It then refreshes the primary weapon, stars and timed props for the moved
    /// item. The reset for removals runs even during initialization.
    /// </summary>
    public override void OnPlaceItemChange(BagItem item,bool isAdd)
    {
        // Skipped while isInitializing is set by InitData or AddItemsWithBacktrackingPlacement.
        if (!isInitializing)
        {
            // Bag changes made during a battle are not written to the save here.
            if (!AppData.isInBattle)
            {
                SaveItems();
            }
            
            if (item.OriginalGrid!=null)
            {
                // Gold is deducted at placement time for items from either shop grid, using the
                // same real price CanPlaceItemHandle checked.
                if (item.OriginalGrid==ShopBuyBagGrid.Instance|| item.OriginalGrid == ShopSellBagGrid.Instance)
                {                 

                    // 扣钱     购买
                    AppData.UsePlayerGold(item.GetRealPrice(), true);


                    // “买一送一” 购买
                    if (item.OriginalGrid == ShopBuyBagGrid.Instance)
                    {
                        if (item.BagItemBase.ItemType == BagItemType.Materail)
                        {
                            // Random.Range with float bounds returns a value in [0,1], so a talent
                            // probability of 0.25 grants a free copy about one time in four, and 0
                            // never does.
                            if (UnityEngine.Random.Range(0.0f, 1f) < TalentManager.talentBonus.materialBuyOneGetOneProb)
                            {
                                AppData.AddItemByOrder(item.BagItemBase);
                                //触发买一送一
                                InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("触发买一送一").Content, 2f);
                            }
                        }
                    }
                        
                }
            }



            // The primary-weapon refresh runs only when a sword base or weapon moved.
            if (item.BagItemBase.ItemType == BagItemType.SwordBase || item.BagItemBase.ItemType == BagItemType.Weapon)
            {
                UpdatePrimaryWeapon();
            }
            
            // Stars, item timers and the stats panel are refreshed for every item type.
            UpdateItemStarEnable(item);
            Singleton<PlayerManager>.Instance.ItemTimerManager.OnItemChange(item, isAdd);
            // 更新角色属性面板
            UISingleton<CharaterStatsPanel>.Instance.UpdateStats();
            
            
        }
        
        if (!isAdd)
        {
            // 退回 
            Color color = item.GetComponent<Image>().color;
            // Full alpha and a cleared isInvalid undo the dimming that UpdatePrimaryWeapon gives
            // non-primary weapons, so an item leaving the bag is not left looking unusable.
            color.a = 1;
            item.GetComponent<Image>().color = color;
            
            item.isInvalid = false;
        }
        
    }

    public void SaveItems()
    {
        // BagItems is rebuilt from scratch from every page, so the save holds exactly the current
        // contents before it is written.
        AppData.saveData.BagItems.Clear();

        foreach (List<BagItem> item1 in itemDatas)
        {
            foreach (BagItem item in item1)
            {
                SaveItemData saveItemData = new SaveItemData(item);

                AppData.saveData.BagItems.Add(saveItemData);
            }    
        }
        

        AppData.SaveData();
    }
    
    //出售所有
    public void OnClickSellAll()
    {
        UISingleton<UIShop>.Instance.OnClickSell();
        long addgold = 0;
        foreach (var item1 in itemDatas)
        {
            // Iterates a snapshot, because RemoveItem changes the page list during the loop.
            foreach (var item in item1.ToList())
            {
                // Only items that TransferItem accepts are priced, removed and destroyed; the rest
                // stay in the bag.
                if (ShopSellBagGrid.Instance.TransferItem(item))
                {
                    
                    addgold +=item. GetRealPrice();
                    
                    RemoveItem(item);
                    Destroy(item.gameObject);
                }
                
            }
        }
        
        // Credited once with the total; two items priced 30 and 45 add 75 in a single call.
        AppData.AddPlayerGold(addgold,true);
    }

    /// <summary>
    /// Restores the primary weapon to full alpha and dims every other sword base or weapon to alpha
    /// 0.3 and marks it invalid, then lets PlayerManager and the skill icon follow.
    /// </summary>
    public void UpdatePrimaryWeapon()
    {
        foreach (var item1 in itemDatas)
        {
            foreach (var item in item1)
            {
                if (item.BagItemBase.ItemType == BagItemType.SwordBase || item.BagItemBase.ItemType == BagItemType.Weapon)
                {
                    // 改变 武器的透明度
                    Color color = item.GetComponent<Image>().color;
                    
                    if (AppData.IsPrimaryWeaponItem(item))
                    {
                        
                        color.a = 1;
                        item.isInvalid = false;
                    }
                    else
                    {
                        color.a = 0.3f;
                        item.isInvalid = true;
                    }
                    
                    item.GetComponent<Image>().color = color;
                }
            }
        }
        Singleton<PlayerManager>.Instance.UpdatePrimaryWeapon();
        UpdateSkill();
    }

    public void UpdateApplyStarEffect()
    {
        // Asks every item on every page to apply its star effect.
        foreach (var item1 in itemDatas)
        {
            foreach (var item in item1)
            {
                item.ApplyStarEffect();
            }
        }
    }

    /// <summary>
    /// Re-evaluates stars two ways: the moved item's own star slots, then stars of props on page 0
    /// that point at a cell covered by the moved item's body.
    /// </summary>
    public void UpdateItemStarEnable(BagItem bagItem)
    {
        
        foreach (ItemSlotInfo slot in bagItem.occupiedSlots)
        {
            // Slots of any type other than Item have their itemStar switched on or off.
            if (slot.type != ItemSlotInfoType.Item)
            {
                BagItem sourceItem ;
                // An item that is not in this grid gets all its stars switched off, whatever its
                // neighbours.
                if (bagItem.curBagGrid == PlayerBagGrid.Instance && AppData.IsStarActive(bagItem.positionInBag, bagItem, slot, out sourceItem))
                {
                    
                    slot.itemStar.SetEnable(true);
                    slot.itemStar.Flash();
                }
                else
                {
                    slot.itemStar.SetEnable(false);
                }
            }
        }
        
        // Only props on page 0 are scanned.
        foreach (BagItem item in itemDatas[0])
        {
            if (item.BagItemBase.ItemType==BagItemType.Prop)
            {
                foreach (ItemSlotInfo slot1 in item.occupiedSlots)
                {
                    if (slot1.type != ItemSlotInfoType.Item)
                    {
                        foreach (var slot in bagItem.occupiedSlots)
                        {
                            if (slot.type != ItemSlotInfoType.Star)
                            {
                                // Compares absolute cells: a prop at (2,3) with a star offset
                                // (1,0) points at (3,3), which matches a moved item at (3,2) whose
                                // body slot has offset (0,1), so that star is re-checked; any
                                // other pair is skipped.
                                if (item.positionInBag + slot1.pos != bagItem.positionInBag + slot.pos)
                                {
                                    continue;
                                }
                
                                BagItem sourceItem ;
                                if (AppData.IsStarActive(item.positionInBag, item, slot1, out sourceItem))
                                {
                                    slot1.itemStar.SetEnable(true);
                                    slot1.itemStar.Flash();
                                }
                                else
                                {
                                    slot1.itemStar.SetEnable(false);
                                }
                            }
                        }
                    }
                }
            }
            
        }
        
    }

     
    


    /// <summary>
    /// A full pass over every item on every page, used by OnStart after loading.
    /// </summary>
    public void UpdateStarEnable()
    {
        foreach (var item1 in itemDatas)
        {
            foreach (var item in item1)
            {
                UpdateItemStarEnable(item);
            }
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        CheckActiveItems();
    }

    public override void OnDisable()
    {
        base.OnDisable();
        HideActiveItemEffects();
    }

    private void CheckActiveItems()
    {
    }

    private void HideActiveItemEffects()
    {
    }
    
    /// <summary>
    /// 添加物品，按照逆时针旋转90度的方式确认摆放位置
    /// </summary>
    public void AddItemsWithBacktrackingPlacement(IList<BagItemBase> items)
    {
        // A null or empty list, or one holding only nulls, returns before any state changes.
        if (items == null || items.Count == 0)
        {
            return;
        }

        List<BagItemBase> validItems = items.Where(i => i != null).ToList();
        if (validItems.Count == 0)
        {
            return;
        }

        // Kept set for the whole batch so OnPlaceItemChange skips saving, gold and refreshes for
        // each spawned item; the finally block clears it even if placement throws.
        isInitializing = true;
        try
        {
            List<PlacementPlan> plans = new List<PlacementPlan>();
            // All or nothing first: items are spawned only when one plan fits every item at once.
            if (TryPlanAllItemsWithBacktracking(validItems, plans))
            {
                ApplyPlacementPlans(plans);
                return;
            }

            // The fallback keeps list order and uses the first spot FindCanPlaceItemSlot reports
            // for any rotation; items that still don't fit go to storage.
            foreach (BagItemBase item in validItems)
            {
                if (!TryAddSingleItemWithRotation(item))
                {
                    // 单个物品仍然无法放入背包，按顺序存入储物袋或临时储物袋
                    AddOverflowItemToStorage(item);
                }
            }
        }
        finally
        {
            isInitializing = false;
        }
    }

    /// <summary>
    /// Tries the given order first against cells the bag already fills; only lists of at most eight
    /// items then retry other orders, since eight items already have 8! = 40320 orders.
    /// </summary>
    private bool TryPlanAllItemsWithBacktracking(List<BagItemBase> items, List<PlacementPlan> plans)
    {
        plans.Clear();
        HashSet<Vector2Int> occupied = BuildOccupiedCellsFromBag();

        if (TryBacktrackPlace(items, 0, occupied, plans))
        {
            return true;
        }

        if (items.Count <= 8)
        {
            List<int> indices = Enumerable.Range(0, items.Count).ToList();
            return TryBacktrackWithPermutations(items, indices, 0, plans);
        }

        return false;
    }

    /// <summary>
    /// Generates orders by swapping indices[start] with each later index, recursing and swapping
    /// back; each full order is tried from a fresh occupied set, and the first order that fits
    /// leaves its plans in the list.
    /// </summary>
    private bool TryBacktrackWithPermutations(List<BagItemBase> items, List<int> indices, int start, List<PlacementPlan> plans)
    {
        if (start >= indices.Count)
        {
            List<BagItemBase> orderedItems = indices.Select(i => items[i]).ToList();
            plans.Clear();
            HashSet<Vector2Int> occupied = BuildOccupiedCellsFromBag();
            return TryBacktrackPlace(orderedItems, 0, occupied, plans);
        }

        for (int i = start; i < indices.Count; i++)
        {
            (indices[start], indices[i]) = (indices[i], indices[start]);
            if (TryBacktrackWithPermutations(items, indices, start + 1, plans))
            {
                return true;
            }
            (indices[start], indices[i]) = (indices[i], indices[start]);
        }

        return false;
    }

    /// <summary>
    /// Depth-first search: for the current item, each rotation and each cell scanned row by row,
    /// the cells are marked and a plan added before recursing, and both are undone when the rest
    /// can't fit. On true, plans holds one entry per item in item order.
    /// </summary>
    private bool TryBacktrackPlace(List<BagItemBase> items, int itemIndex, HashSet<Vector2Int> occupied, List<PlacementPlan> plans)
    {
        if (itemIndex >= items.Count)
        {
            return true;
        }

        BagItemBase itemData = items[itemIndex];

        foreach (int rotation in BacktrackRotationAngles)
        {
            List<ItemSlotInfo> rotatedSlots = BagItem.RotateAroundCenter(itemData.OccupiedSlots, rotation);

            for (int row = 0; row < maxSize.y; row++)
            {
                for (int col = 0; col < maxSize.x; col++)
                {
                    Vector2Int origin = new Vector2Int(col, row);
                    if (!CanPlaceAtVirtual(origin, rotatedSlots, occupied))
                    {
                        continue;
                    }

                    MarkVirtualOccupied(origin, rotatedSlots, occupied);
                    plans.Add(new PlacementPlan { itemData = itemData, origin = origin, rotation = rotation });

                    if (TryBacktrackPlace(items, itemIndex + 1, occupied, plans))
                    {
                        return true;
                    }

                    plans.RemoveAt(plans.Count - 1);
                    UnmarkVirtualOccupied(origin, rotatedSlots, occupied);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Collects the non-star cells of every placed item on every page, skipping items flagged
    /// IsUnOccupySlot, so star cells never block a placement.
    /// </summary>
    private HashSet<Vector2Int> BuildOccupiedCellsFromBag()
    {
        HashSet<Vector2Int> occupied = new HashSet<Vector2Int>();
        foreach (List<BagItem> page in itemDatas)
        {
            foreach (BagItem bagItem in page)
            {
                if (bagItem.BagItemBase.IsUnOccupySlot)
                {
                    continue;
                }

                foreach (ItemSlotInfo slot in bagItem.occupiedSlots)
                {
                    if (slot.type == ItemSlotInfoType.Star)
                    {
                        continue;
                    }

                    occupied.Add(bagItem.positionInBag + slot.pos);
                }
            }
        }

        return occupied;
    }

    /// <summary>
    /// A cell passes only if it is inside maxSize, exists on page 0, is open and is not already
    /// occupied; star slots are not checked at all.
    /// </summary>
    private bool CanPlaceAtVirtual(Vector2Int origin, List<ItemSlotInfo> rotatedSlots, HashSet<Vector2Int> occupied)
    {
        foreach (ItemSlotInfo slot in rotatedSlots)
        {
            if (slot.type == ItemSlotInfoType.Star)
            {
                continue;
            }

            Vector2Int target = origin + slot.pos;
            if (target.x < 0 || target.x >= maxSize.x || target.y < 0 || target.y >= maxSize.y)
            {
                return false;
            }

            if (!slots[0].ContainsKey(target) || !slots[0][target].isOpen)
            {
                return false;
            }

            if (occupied.Contains(target))
            {
                return false;
            }
        }

        return true;
    }

    private static void MarkVirtualOccupied(Vector2Int origin, List<ItemSlotInfo> rotatedSlots, HashSet<Vector2Int> occupied)
    {
        foreach (ItemSlotInfo slot in rotatedSlots)
        {
            if (slot.type == ItemSlotInfoType.Star)
            {
                continue;
            }

            occupied.Add(origin + slot.pos);
        }
    }

    /// <summary>
    /// Removes exactly the non-star cells MarkVirtualOccupied added; CanPlaceAtVirtual has ruled
    /// out overlap with earlier cells, so no other item's cell is removed.
    /// </summary>
    private static void UnmarkVirtualOccupied(Vector2Int origin, List<ItemSlotInfo> rotatedSlots, HashSet<Vector2Int> occupied)
    {
        foreach (ItemSlotInfo slot in rotatedSlots)
        {
            if (slot.type == ItemSlotInfoType.Star)
            {
                continue;
            }

            occupied.Remove(origin + slot.pos);
        }
    }

    /// <summary>
    /// Plans target page 0, because the planner searches only page 0 cells.
    /// </summary>
    private void ApplyPlacementPlans(List<PlacementPlan> plans)
    {
        foreach (PlacementPlan plan in plans)
        {
            SpawnBagItemAt(plan.itemData, plan.origin, plan.rotation, 0);
        }
    }

    /// <summary>
    /// Tries rotations in order and spawns at the first rotation for which FindCanPlaceItemSlot
    /// returns a cell, on whatever page it reports.
    /// </summary>
    private bool TryAddSingleItemWithRotation(BagItemBase itemData)
    {
        foreach (int rotation in BacktrackRotationAngles)
        {
            List<ItemSlotInfo> rotatedSlots = BagItem.RotateAroundCenter(itemData.OccupiedSlots, rotation);
            Vector2Int? origin = FindCanPlaceItemSlot(rotatedSlots, itemData, out int page);
            if (origin.HasValue)
            {
                SpawnBagItemAt(itemData, origin.Value, rotation, page);
                return true;
            }
        }

        return false;
    }

    private void SpawnBagItemAt(BagItemBase itemData, Vector2Int origin, int rotation, int page = 0)
    {
        GameObject itemObj = Instantiate(itemPrefab, slotContent);
        BagItem bagItem = itemObj.GetComponent<BagItem>();
        bagItem.curBagGrid = this;
        bagItem.OriginalGrid = this;
        bagItem.positionInBag = origin;
        bagItem.BagItemBase = itemData;
        // Only weapons and sword bases are fitted to content before rotation.
        if (itemData.ItemType == BagItemType.Weapon || itemData.ItemType == BagItemType.SwordBase)
        {
            bagItem.FitToContent();
        }
        bagItem.SetRationAngle(rotation);
        SetLayer(bagItem.transform, itemData.ItemLayer);
        PlaceItemAt(page, origin, bagItem);
        // OnAddItem runs after placement for every spawned item.
        OnAddItem(itemData);
    }

    /// <summary>
    /// The storage bag is tried first; the temporary storage bag gets the item only if the first is
    /// missing or its AddItem returns null. If both fail, no message is shown.
    /// </summary>
    private void AddOverflowItemToStorage(BagItemBase itemData)
    {
        if (StorageBagGrid.Instance != null && StorageBagGrid.Instance.AddItem(itemData) != null)
        {
            MessageManager.Instance.ShowMessage(itemData, BagGridType.StorageBag);
            return;
        }

        if (TempStorageBagGrid.Instance != null && TempStorageBagGrid.Instance.AddItem(itemData) != null)
        {
            MessageManager.Instance.ShowMessage(itemData, BagGridType.TempStorageBag);
        }
    }

    /// <summary>
    /// Order of rotations tried by both the planner and the single-item fallback, so unrotated
    /// placements come first.
    /// </summary>
    private static readonly int[] BacktrackRotationAngles = { 0, 90, 180, 270 };

    /// <summary>
    /// One planned spawn: the item data, its grid origin and its rotation in degrees.
    /// </summary>
    private struct PlacementPlan
    {
        public BagItemBase itemData;
        public Vector2Int origin;
        public int rotation;
    }
   
}
