/*
 * Forge station grid made of a fixed row of pre-placed slots, each accepting one item kind, so a
 * placement targets a single slot rather than fitting a shape. Every placement or removal flows
 * through OnPlaceItemChange. That call notifies the ForgeProgress component, saves the contents to
 * AppData.saveData.ForgeItems and refreshes two panels. One panel is the forge-rate list of weapon
 * shapes; the other is the summed attribute ranges of the placed materials. Loading saved items
 * sets isInitializing so the save step is skipped while the saved list is read. Placement locks
 * once ForgeProgress has counted any click.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForgeBagGrid : BaseBagGrid
{
    /// <summary>
    /// Size given to the slot at index 5, which InitData sizes apart from the others.
    /// </summary>
    public Vector2Int swordHiltSize;
    public GameObject btnQuestion;
    public GameObject btnForge;
    [SerializeField] private GameObject attrRangeRoot;
    [SerializeField] private List<GameObject> slotPrefabs = new();
    [SerializeField] private GameObject attrRowPrefab;
    [SerializeField] private List<ForgeBagGridAttrRow> forgeBagGridAttrRows = new();
    public GameObject bluePrintBox;
    public GameObject rateRoot;
    /// <summary>
    /// Display entries for the forge-rate panel, filled in order; entries past the number of
    /// results stay hidden.
    /// </summary>
    [SerializeField] private List<GameObject> rateItems = new();

    public static ForgeBagGrid Instance { get; private set; }

    public BagItem AddWeapon(BagItemBase itemData)
    {
        // (5, 0) is the slot InitData sizes with swordHiltSize; placing through PlaceItemAt
        // triggers the same save and panel refresh as any other placement.
        Vector2Int origin = new Vector2Int(5, 0);
        GameObject itemObj = Instantiate(itemPrefab, slotContent);
        var item = itemObj.GetComponent<BagItem>();
        item.curBagGrid = this;
        item.positionInBag = origin;
        item.BagItemBase = itemData;
        PlaceItemAt(0, origin, item);

        return item;
    }

    public override void InitData()
    {
        Instance = this;
        slotSize = 58; // 网格大小 
        slotSpace = 0;
        gridType = BagGridType.ForgeBag;

        // 初始化数据
        slots.Add(new());
        itemDatas.Add(new());

        // The slots are existing objects from slotPrefabs, not instantiated; slot i is registered
        // at grid position (i, 0) on page 0.
        for (int i = 0; i < slotPrefabs.Count; i++)
        {
            GameObject slotObj = slotPrefabs[i];
            Vector2Int gridPos = new Vector2Int(i, 0);
            BagGridSlot slot = slotObj.GetComponent<BagGridSlot>();
            slot.gridPos = gridPos;
            // Slot 6 is 20 units smaller per side than slotSize (38 by 38), slot 5 takes
            // swordHiltSize, and the rest are 58 by 58.
            if (i == 6)
            {
                slot.SetSize(new Vector2Int(slotSize - 20, slotSize - 20));
            }else if (i == 5)
            {
                slot.SetSize(swordHiltSize);
            }else
            {
                slot.SetSize(new Vector2Int(slotSize, slotSize));
            }
            
            slot.SetOpen();
            RegisterSlot(0, gridPos, slot);
        }

        // While this is set, OnPlaceItemChange skips saving, which would otherwise clear and
        // rebuild ForgeItems while this loop is still enumerating it.
        isInitializing = true;
        foreach (SaveItemData item in AppData.saveData.ForgeItems)
        {
            GameObject itemObj = Instantiate(itemPrefab, slotContent);
            var newItem = itemObj.GetComponent<BagItem>();
            newItem.positionInBag = item.pos;
            newItem.BagItemBase = item.GetItemData();
            newItem.curBagGrid = this;
            newItem.FitToContent(false);
            PlaceItemAt(0,item.pos, newItem);
        }
        isInitializing = false;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        UpdateAttrRange();
        // Backdoor mode adds five random materials and one generated hilt each time the grid is
        // enabled.
        if (AppData.isBackdoorMode)
        {
            List<int> itemIdRange = new() { 4, 9, 14, 19, 24, 29, 34, 39, 44, 49, 54, 59 };

            for (int i = 0; i < itemIdRange.Count; i++)
            {
                // Random.Range with int bounds excludes the upper bound, so each id is lowered by
                // 0 or 1.
                itemIdRange[i] -= UnityEngine.Random.Range(0,2);
            }
            
            System.Random rnd = new System.Random();
            // Shuffles by a random sort key and keeps the first five entries.
            var list = itemIdRange.OrderBy(x => rnd.Next()).Take(5).ToList();
            for (int i = 0; i < list.Count; i++)
            {
                MaterialData material = Singleton<DataSource>.Instance.materialsDatabase.GetData(list[i]);
                AddItem(material);
            }

            SwordHiltData swordHilt = WeaponFactory.CreateSwordHilt(30, 1.2f);

            AddItem(swordHilt);
        }
    }

    public override void OnStart()
    {
        // Reopens every registered slot on page 0 at start.
        foreach (var slot in slots[0])
        {
            slot.Value.SetOpen();
        }
    }

    public override Vector2Int? FindCanPlaceItemSlot(List<ItemSlotInfo> occupiedSlots, BagItemBase bagItemBase, out int page)
    {
        // Fit is decided per slot, not by shape. The method returns the first empty slot, in
        // slotPrefabs order, whose allowedItemType equals the item's type, and a prop qualifies
        // only as a blueprint. page is always 0, and null means no matching slot is free.
        int index = 0;
        page = index;
        for (int i = 0; i < slotPrefabs.Count; i++)
        {
            BagGridSlot slot = slotPrefabs[i].GetComponent<BagGridSlot>();
            if (slot.item) continue;
            if (bagItemBase.ItemType == slot.allowedItemType)
            {
                if (bagItemBase.ItemType == BagItemType.Prop && ((bagItemBase as PropData).IsBlueprint == false))
                {
                    continue;
                }
                return slot.gridPos;
            }
        }
        
        return null;
    }

    public override bool CanPlaceItemHandle(BagItem item)
    {
        // Once the ForgeProgress component has counted any click, the grid refuses all placements.
        if (gameObject.GetComponent<ForgeProgress>().clickTimes > 0)
        {
            return false;
        }
        return true;
    }

    public override bool CanPlaceItemAt(Vector2Int origin, BagItem item, out List<BagItem> outItem)
    {
        // A placement needs only the single slot at origin on currentPage to exist and accept the
        // item's type, and a prop must also be a blueprint. An occupied slot still accepts, and
        // its current item is returned in outItem.
        outItem = new();
        if (!CanPlaceItemHandle(item))
        {
            return false;
        }

        if (slots[currentPage].ContainsKey(origin))
        {
            BagGridSlot slot = slots[currentPage][origin];
            
            if (item.BagItemBase.ItemType != slot.allowedItemType)
            {
                return false;
            }

            if (item.BagItemBase.ItemType == BagItemType.Prop && ((item.BagItemBase as PropData).IsBlueprint == false))
            {
                return false;
            }

            if (slot.occupied)
            {
                outItem.Add(slot.item);
            }  
            return true;
        }
        
        return false;
    }

    public override void UnReplaceSlots(Vector2Int origin, BagItem item, bool value)
    {
        // Only the slot at origin is flagged; the item is tracked in lastUnReplaceItems only when
        // the flag is set.
        if (slots[item.pageInBag].TryGetValue(origin, out var slot))
        {
            slot.SetUnReplace(value);
        }

        if (value)
        {
            lastUnReplaceItems.Add(item);
        }
    }

    public override void ClearHighlights()
    {
        foreach (var slot in lastHighlighted)
        {
            slot.SetUnHighlight();
            // Undoes the enlarged scale that HighlightSlots applies, along with the highlight
            // state.
            slot.transform.localScale = Vector3.one;
        }
        lastHighlighted.Clear();
    }

    public override void HighlightSlots(Vector2Int origin, BagItem item)
    {
        // Only the anchor slot is highlighted and scaled to 1.1; clearing first keeps the previous
        // slot from staying enlarged.
        ClearHighlights();
        
        if (slots[currentPage].TryGetValue(origin, out BagGridSlot anchorSlot))
        {
            anchorSlot.SetHighlight(true);
            lastHighlighted.Add(anchorSlot);
            anchorSlot.transform.localScale = Vector3.one * 1.1f;
        }
    }

    public override void PlaceItemAt(int page, Vector2Int origin, BagItem item)
    {
        item.positionInBag = origin;
        item.pageInBag = page;
        // origin must be a registered slot on page, because slot is used without checking the
        // lookup result.
        slots[page].TryGetValue(origin, out BagGridSlot slot);
        slot.SetOccupied(item);
        item.AlignToGrid(item.positionInBag);
        itemDatas[page].Add(item);

        item.FitToContent(false);
        
        // Pops the slot to 1.2 and back to 1 over 0.2 seconds each; SetUpdate(true) makes both
        // tweens ignore Time.timeScale, so they play even when it is zero.
        slot.transform.DOScale(1.2f, 0.2f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            slot.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
        }).SetUpdate(true);
        
        // Every placement ends here, which saves and refreshes both panels.
        OnPlaceItemChange(item, true);
    }

    public PropData GetCurBlueprint()
    {
        // Returns the first prop item on page 0, or null when there is none.
        foreach (var item in itemDatas[0])
        {
            if (item.BagItemBase.ItemType == BagItemType.Prop)
            {
                return item.BagItemBase as PropData;
            }
        }
        return null;
    }
    
    public override void UnPlaceItemAt(BagItem item)
    {
        // (-1, -1) marks an item that sits in no slot, so there is nothing to free.
        if (item.positionInBag.x == -1 && item.positionInBag.y == -1) return;
        
        if (slots[item.pageInBag].TryGetValue(item.positionInBag, out BagGridSlot slot))
        {
            slot.SetUnOccupied();
        }
        itemDatas[item.pageInBag].Remove(item);
        
        OnPlaceItemChange(item, false);
    }

    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
        // ForgeProgress is told of every change, including those made while loading.
        GetComponent<ForgeProgress>().OnPlaceItemChange();

        if (!isInitializing)
        {
            // The saved list is rebuilt from every page rather than edited, so removals are saved
            // as well.
            AppData.saveData.ForgeItems.Clear();
            foreach (var itemList in itemDatas)
            {
                foreach (var itemData in itemList)
                {
                    AppData.saveData.ForgeItems.Add(new SaveItemData(itemData));
                }
            }
            AppData.SaveData();
        }

        UpdateForgeRate();

        UpdateAttrRange();
    }

    private void UpdateForgeRate()
    {
        // countDic counts materials per group key, and idDic remembers the id of the first
        // material seen in each group.
        Dictionary<int, int> countDic = new Dictionary<int, int>();
        Dictionary<int, int> idDic = new Dictionary<int, int>();
        int rateIndex = 0;
        foreach (var item in rateItems)
        {
            item.SetActive(false);
        }

        PropData blueprint = GetCurBlueprint();

        // A blueprint overrides materials: its first StarEffectBonus value, truncated to int, is
        // used as the weapon shape id and shown alone at 100%.
        if (blueprint != null)
        {
            rateRoot.SetActive(true);
            var bgRateItemTrns = rateItems[0].transform;
            bgRateItemTrns.gameObject.SetActive(true);

            int rng = (int)blueprint.StarEffectBonus[0];
            WeaponShapeData shapeData = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(rng);
            var forgeRateItem = bgRateItemTrns.GetComponent<ForgeRateItem>();
            forgeRateItem.icon.sprite = shapeData.Icon;
            forgeRateItem.txtContent.text = "100%";
            DOTween.Kill(forgeRateItem.txtContent.transform);
            forgeRateItem.txtContent.transform.localScale = Vector3.one;
            forgeRateItem.txtContent.transform.DOPunchScale(new Vector3(0.15f,0.15f,0f), 0.5f, 10, 1f)
                .SetUpdate(true);
            forgeRateItem.shapId = shapeData.Id;
            forgeRateItem.txtContent.color = Color.green;
            return;
        }
        
        List<int> itemIds = new List<int>() { };
        
        foreach (var item in itemDatas[0])
        {
            if (item.BagItemBase.ItemType == BagItemType.SwordBase) continue;
            // The group key is Grade * 100 + Type, so Grade 2 with Type 3 gives 203. Hilts are
            // skipped, and because any prop would have returned above as a blueprint, every
            // remaining item is treated as a material.
            int key = (item.BagItemBase as MaterialData).Grade * 100 + (int)(item.BagItemBase as MaterialData).Type;
            if (!countDic.ContainsKey(key))
            {
                countDic[key] = 0;
                idDic[key] = int.Parse(item.BagItemBase.GetId());
            }
            countDic[key] += 1;
            itemIds.Add(int.Parse(item.BagItemBase.GetId()));
        }

        int matchedWeaponId = -1;
        float matchRatio = 0f;
        bool isMatchedRecipe = false;
        // A recipe match counts only when the matched weapon id lies between 12 and 18 and the
        // note item mapped to that id has been obtained.
        if (itemIds.Count > 0 && AppData.TryMatchWeaponRecipe(itemIds, out matchedWeaponId, out matchRatio))
        {
            if (matchedWeaponId >= 12 && matchedWeaponId <= 18)
            {
                int noteItemId = AppData.GetItemIdByWeaponId(matchedWeaponId);
                if (noteItemId >= 0 && AppData.IsNoteObtained(noteItemId))
                {
                    isMatchedRecipe = true;
                }
            }
        }

        // With no materials, the panel is hidden.
        if (countDic.Count == 0)
        {
            rateRoot.SetActive(false);
            return;
        }
        else
        {
            rateRoot.SetActive(true);
        }

        // Finds the largest group count; every group with that count is shown in green, so tied
        // groups all turn green.
        int maxShowCount = 0;
        foreach (var kv in countDic)
        {
            var count = kv.Value;
            if (count > maxShowCount)
            {
                maxShowCount = count;
            }
        }

        float remainRate = 1f;
        // A counted recipe takes the first rate entry and shows its match ratio. At 1 or above it
        // is the only entry shown; otherwise the material rates share the remainder. For example,
        // a ratio of 0.6 shows 60% and leaves 0.4 for the materials.
        if (isMatchedRecipe && matchRatio > 0f)
        {
            rateRoot.SetActive(true);
            var index = matchRatio >= 1f ? 0 : rateIndex;
            var bgRateItemTrns = rateItems[index].transform;
            bgRateItemTrns.gameObject.SetActive(true);
            var shapeData = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(matchedWeaponId);
            var forgeRateItem = bgRateItemTrns.GetComponent<ForgeRateItem>();
            forgeRateItem.icon.sprite = shapeData.Icon;
            forgeRateItem.txtContent.text =  (matchRatio * 100) + "%";
            DOTween.Kill(forgeRateItem.txtContent.transform);
            forgeRateItem.txtContent.transform.localScale = Vector3.one;
            forgeRateItem.txtContent.transform.DOPunchScale(new Vector3(0.15f,0.15f,0f), 0.5f, 10, 1f)
                .SetUpdate(true);
            forgeRateItem.shapId = shapeData.Id;
            forgeRateItem.txtContent.color = Color.green;

            if (matchRatio >= 1f)
            {
                return;
            }

            remainRate = 1f - matchRatio;
            rateIndex++;
        }

        foreach (var kv in countDic)
        {
            // Groups beyond the number of rate entries are not shown.
            if (rateIndex >= rateItems.Count) break;
            var materailKey = kv.Key;
            var count = kv.Value;
            var rateItemTrns = rateItems[rateIndex].transform;
            rateItemTrns.gameObject.SetActive(true);
            var materialData = Singleton<DataSource>.Instance.materialsDatabase.GetData(idDic[materailKey]);
            // The shape shown is the first of the material's WeaponShapeIds, taken from the first
            // material seen in the group.
            var shapeData = Singleton<DataSource>.Instance.weaponShapesDatabase.GetData(materialData.WeaponShapeIds[0]);
            var forgeRateItem = rateItemTrns.GetComponent<ForgeRateItem>();
            forgeRateItem.icon.sprite = shapeData.Icon;
            // Each group's rate is its count out of 5, scaled by the remainder: 2 materials with
            // no recipe show 40%, and with 0.4 remaining they show 16%.
            float rate = (float)count / 5 * 100 * remainRate;
            forgeRateItem.txtContent.text = rate.ToString() + "%";
            DOTween.Kill(forgeRateItem.txtContent.transform);
            forgeRateItem.txtContent.transform.localScale = Vector3.one;
            forgeRateItem.txtContent.transform.DOPunchScale(new Vector3(0.15f,0.15f,0f), 0.5f, 10, 1f)
            .SetUpdate(true);
            forgeRateItem.shapId = shapeData.Id;
            if (count == maxShowCount) 
                forgeRateItem.txtContent.color = Color.green;
            else
                forgeRateItem.txtContent.color = Color.white;
            rateIndex++;
        }
    }

    public void OnClickQuestion()
    {
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UITutorial>.Instance.gameObject);
        UISingleton<UITutorial>.Instance.SetTabIndex(4);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        // The popup is hidden only if its singleton exists.
        if (UISingleton<WeaponmShapDescPop>.Instance != null)
            UISingleton<WeaponmShapDescPop>.Instance.Hide();
    }

    public void HideAttrRange()
    {
        attrRangeRoot.SetActive(false);
    }

    /// <summary>
    /// Sums each material's special bonus for six affixes into ranges whose x and y are the bonus
    /// times AppData.materialAbsRate.x and .y. A bonus of 10 with a rate of (0.8, 1.2) adds (8,
    /// 12). Hilts and props are skipped, and rows 0 to 5 show attack, attack interval, crit chance,
    /// crit damage, defense and multi attack.
    /// </summary>
    public void UpdateAttrRange()
    {
        // The panel is reshown on every update, undoing HideAttrRange.
        attrRangeRoot.SetActive(true);
        var atk = Vector2.zero;
        var atkSpeed = Vector2.zero;
        var crit = Vector2.zero;
        var cdmg = Vector2.zero;
        var def = Vector2.zero;
        var multi = Vector2.zero;
        
        foreach (var item in itemDatas[0])
        {
            if (item.BagItemBase.ItemType == BagItemType.SwordBase) continue;
            if (item.BagItemBase.ItemType == BagItemType.Prop) continue;
            MaterialData material = (item.BagItemBase as MaterialData);
            var att = material.GetStatsBonus(WeaponAffixesType.Attack, AffixesBonusType.special);
            atk += new Vector2(att * AppData.materialAbsRate.x, att * AppData.materialAbsRate.y);
             att = material.GetStatsBonus(WeaponAffixesType.AttackInterval, AffixesBonusType.special);
             atkSpeed += new Vector2(att * AppData.materialAbsRate.x, att * AppData.materialAbsRate.y);
             att = material.GetStatsBonus(WeaponAffixesType.CritChance, AffixesBonusType.special);
             crit += new Vector2(att * AppData.materialAbsRate.x, att * AppData.materialAbsRate.y);
             att = material.GetStatsBonus(WeaponAffixesType.CritDamage, AffixesBonusType.special);
             cdmg += new Vector2(att * AppData.materialAbsRate.x, att * AppData.materialAbsRate.y);
             att = material.GetStatsBonus(WeaponAffixesType.Defense, AffixesBonusType.special);
             def += new Vector2(att * AppData.materialAbsRate.x, att * AppData.materialAbsRate.y);
             att = material.GetStatsBonus(WeaponAffixesType.MultiAttack, AffixesBonusType.special);
             multi += new Vector2(att * AppData.materialAbsRate.x, att * AppData.materialAbsRate.y);
        }
        
        forgeBagGridAttrRows[0].UpdateContent(atk);
        forgeBagGridAttrRows[1].UpdateContent(atkSpeed);
        forgeBagGridAttrRows[2].UpdateContent(crit);
        forgeBagGridAttrRows[3].UpdateContent(cdmg);
        forgeBagGridAttrRows[4].UpdateContent(def);
        forgeBagGridAttrRows[5].UpdateContent(multi);
    }
}
