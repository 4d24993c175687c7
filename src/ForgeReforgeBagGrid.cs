/*
 * Runs the forge reforge panel: a single weapon slot on page 0 whose placed weapon produces one
 * ForgeReforgeRow per affix, with hilt affixes first and weapon affixes after. Placing or removing
 * an item goes through PlaceItemAt or UnPlaceItemAt into OnPlaceItemChange, which rewrites the
 * saved ForgeReforgeItems and then rebuilds the rows. Each row's fix toggle calls back into
 * UpdateTotalCose, which prices the fixed rows and enables or disables the forge button.
 * OnClickReforge charges that total, rerolls the affixes, animates the icon and saves again when
 * the animation completes. With a gamepad, OnUpdate moves a highlighted row and toggles its fix
 * state.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForgeReforgeBagGrid : BaseBagGrid
{
    /// <summary>
    /// Set in InitData; rows call it to refresh the cost whenever their fix state changes.
    /// </summary>
    public static ForgeReforgeBagGrid Instance { get; private set; }



    [SerializeField] private Material fireMaterial;



    [SerializeField] private List<GameObject> slotPrefabs = new List<GameObject>();
    public Vector2Int swordHiltSize;
    [SerializeField] private List<ForgeReforgeRow> rows = new List<ForgeReforgeRow>();
    public GameObject btnQuestion;
    public GameObject btnForge;
    [SerializeField] private TextMeshProUGUI txtTotalCost;
    [SerializeField] private GameObject rowPrefab;
    [SerializeField] private Transform reforgeAttr;
    [SerializeField] private Color selectedRowBgColor = new Color(1f, 0.75f, 0.2f, 0.18f);

    /// <summary>
    /// Index into rows of the gamepad-highlighted row; -1 means no row is highlighted.
    /// </summary>
    private int _selectedRowIndex = -1;
    /// <summary>
    /// Unscaled-time moments before which another vertical move or fix toggle is ignored.
    /// </summary>
    private float _navCooldownUntil;
    private float _editCooldownUntil;
    /// <summary>
    /// Name of the background child that SetRowSelectionVisual creates once per row and finds again
    /// later.
    /// </summary>
    private const string NavRowBgName = "__NavRowBg__";

    /// <summary>
    /// Last total computed by UpdateTotalCose; OnClickReforge charges this value rather than
    /// recomputing it.
    /// </summary>
    int toitalCost = 0;
    public override void InitData()
    {
        Instance = this;
        slotSize = 58;
        slotSpace = 0;
        gridType = BagGridType.ForgeReforgeBag;
        // The grid has one page, index 0, which holds both the slot map and the placed items.
        slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
        itemDatas.Add(new List<BagItem>());
        
        // Each slot prefab becomes slot (i, 0), so the first prefab sits at (0, 0), the position
        // that CanPlaceItemAt and OnClickReforge read.
        for (int i = 0; i < slotPrefabs.Count; i++)
        {
            GameObject prefab = slotPrefabs[i];
            Vector2Int curPos = new Vector2Int(i, 0);
            
            BagGridSlot slotCom = prefab.GetComponent<BagGridSlot>();
            slotCom.gridPos = curPos;
            slotCom.SetSize(swordHiltSize);
            slotCom.SetOpen();
            RegisterSlot(0, curPos, slotCom);
        }

        // While this flag is set, OnPlaceItemChange does not rewrite the save, so loading saved
        // items does not write them straight back; OnWeaponChange still runs and builds the rows.
        isInitializing = true;
        foreach (SaveItemData itemData in AppData.saveData.ForgeReforgeItems)
        {
            GameObject itemObj = Instantiate(itemPrefab, slotContent);
            BagItem item = itemObj.GetComponent<BagItem>();
            item.positionInBag = itemData.pos;
            item.BagItemBase = itemData.GetItemData();
            item.curBagGrid = this;
            item.FitToContent(false);
            PlaceItemAt(0, itemData.pos, item);
        }

        isInitializing = false;

    }
    public override void OnEnable()
    {
        base.OnEnable();
        UpdateTotalCose();
        foreach (var row in rows) row.RefreshContent();
        _navCooldownUntil = 0f;
        _editCooldownUntil = 0f;
        // Clears the drag lock that OnClickReforge sets until its animation completes.
        isDragDisabled = false;
        // With a gamepad the first row starts highlighted; otherwise any highlight is cleared.
        if (InputModeState.IsGamepad && rows.Count > 0)
        {
            SetSelectedRow(0);
            return;
        }
        SetSelectedRow(-1);
    }
    public override void OnStart()
    {
        foreach (KeyValuePair<Vector2Int, BagGridSlot> item in slots[0])
        {

            item.Value.SetOpen();
        }
    }


    /// <summary>
    /// Returns the first slot that has no item and whose allowedItemType matches the item's type,
    /// always on page 0, or null when no such slot exists.
    /// </summary>
    public override Vector2Int? FindCanPlaceItemSlot(List<ItemSlotInfo> occupiedSlots, BagItemBase bagItemBase, out int page)
    {
        page = 0;
       
        for (int i = 0; i < slotPrefabs.Count; i++)
        {
            BagGridSlot slotCom = slotPrefabs[i].GetComponent<BagGridSlot>();
            if (!slotCom.item && bagItemBase.ItemType == slotCom.allowedItemType)
            {
                return slotCom.gridPos;

            }
        }
        return null;
    }

    public override bool CanPlaceItemAt(Vector2Int origin, BagItem item, out List<BagItem> outItem)
    {
        outItem = new List<BagItem>();
        // Only weapons are accepted, and the check always looks at slot (0, 0) whatever origin is
        // passed; an item already there is returned through outItem and the method still returns
        // true.
        if (item.BagItemBase.ItemType != BagItemType.Weapon) return false;
        BagGridSlot slot = slots[0][new Vector2Int(0, 0)];
        if (slot.occupied)
        {
            outItem.Add(slot.item);
        }
        return true;

    }


    public override void UnReplaceSlots(Vector2Int origin, BagItem item, bool value)
    {
        if (slots[item.pageInBag].TryGetValue(origin, out BagGridSlot slot))
        {
            slot.SetUnReplace(value);
        }
        // Only items being flagged are remembered in lastUnReplaceItems; clearing the flag does
        // not remove them from the list.
        if (value) lastUnReplaceItems.Add(item);

    }

    public override void ClearHighlights()
    {
        foreach (BagGridSlot lastSlot in lastHighlighted)
        {
            lastSlot.SetUnHighlight();
            lastSlot.transform.localScale = Vector3.one;
        }
        lastHighlighted.Clear();
    }


    /// <summary>
    /// Highlights just the one slot at origin on currentPage, after clearing the previous
    /// highlight.
    /// </summary>
    public override void HighlightSlots(Vector2Int origin, BagItem item)
    {
        ClearHighlights();
        if (slots[currentPage].TryGetValue(origin, out var slot))
        {

            slot.SetHighlight(true);
            lastHighlighted.Add(slot);
        }
    }




    public override void PlaceItemAt(int page, Vector2Int origin, BagItem item)
    {
        // Position and page are recorded before the slot is marked, so AlignToGrid and the later
        // save both see the new location.
        item.positionInBag = origin;
        item.pageInBag = page;
        slots[page].TryGetValue(origin, out var slot);
        slot.SetOccupied(item);
        item.AlignToGrid(item.positionInBag);
        itemDatas[page].Add(item);
        item.FitToContent(false);
        // Saves, unless initializing, and builds the affix rows for the placed weapon.
        OnPlaceItemChange(item, true);

    }


    public override void UnPlaceItemAt(BagItem item)
    {

        // (-1, -1) marks an item that is not in this grid, so there is no slot to free.
        if (item.positionInBag.x == -1 && item.positionInBag.y == -1) return;
        if (slots[item.pageInBag].TryGetValue(item.positionInBag, out var slot))
        {
            slot.SetUnOccupied();
        }

        itemDatas[item.pageInBag].Remove(item);

        // Saves and destroys every affix row.
        OnPlaceItemChange(item, false);
    }


    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
        if (!isInitializing)
        {

            // The saved list is cleared and refilled from every page on each change, so it mirrors
            // itemDatas instead of being patched item by item.
            AppData.saveData.ForgeReforgeItems.Clear();
            foreach (List<BagItem> pages in itemDatas)
            {
                foreach (BagItem curItem in pages)
                {

                    AppData.saveData.ForgeReforgeItems.Add(new SaveItemData(curItem));
                }
            }
            AppData.SaveData();
        }
        // Row rebuilding runs even while initializing, so saved weapons get their rows on load.
        OnWeaponChange(item, isAdd);


    }



    /// <summary>
    /// Rewrites each row from the item's current affixes after a reforge, with animation. Rows are
    /// expected in the order OnWeaponChange builds them: hilt affixes first, then weapon affixes.
    /// With 2 hilt affixes and 3 weapon affixes, rows 0 and 1 read SwordHilt.Affixes[0] and [1],
    /// and row 3 reads Affixes[3 - 2] = Affixes[1].
    /// </summary>
    void UpdateAffixes(BagItem item)
    {

        for (int i = 0; i < rows.Count; i++)
        {
            ForgeReforgeRow row = rows[i];
            if (row.isSwordAffix)
            {
                WeaponAffixes curAffixes = (item.BagItemBase as WeaponData).SwordHilt.Affixes[i];
                row.UpdateContent(curAffixes, true);
            }
            else
            {
                int index = i - (item.BagItemBase as WeaponData).SwordHilt.Affixes.Count;
                WeaponAffixes curAffixes = (item.BagItemBase as WeaponData).Affixes[index];
                row.UpdateContent(curAffixes, true);
            }
        }

    }




    /// <summary>
    /// On add, appends one new row per hilt affix and then one per weapon affix, matching the order
    /// UpdateAffixes relies on; on remove, destroys and forgets all rows. Either way the highlight
    /// is reset and the cost recomputed, because the row list has changed.
    /// </summary>
    void OnWeaponChange(BagItem item, bool isAdd)
    {
        if (isAdd)
        {
            foreach (WeaponAffixes swordAffixes in (item.BagItemBase as WeaponData).SwordHilt.Affixes)
            {
                ForgeReforgeRow row = Instantiate(rowPrefab, reforgeAttr).GetComponent<ForgeReforgeRow>();
                row.isSwordAffix = true;
                
                
                row.gameObject.SetActive(true);
                row.UpdateContent(swordAffixes, false);
                rows.Add(row);
            }
            foreach (WeaponAffixes weaponAffixes in (item.BagItemBase as WeaponData).Affixes)
            {
                ForgeReforgeRow row = Instantiate(rowPrefab, reforgeAttr).GetComponent<ForgeReforgeRow>();


                row.gameObject.SetActive(true);
                row.UpdateContent(weaponAffixes, false);
                rows.Add(row);
            }
        }
        else
        {
            foreach (ForgeReforgeRow row in rows)
            {
                Destroy(row.gameObject);
            }
            rows.Clear();
        }
        if (InputModeState.IsGamepad && rows.Count > 0)
        {
            SetSelectedRow(0);
        }
        else
        {
            SetSelectedRow(-1);
        }
        UpdateTotalCose();
    }
    public void OnClickQuestion()
    {
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UITutorial>.Instance.gameObject);
        UISingleton<UITutorial>.Instance.SetTabIndex(4);
    }

    /// <summary>
    /// Starts from AppData.initReforgeCount and adds GetRowCost for every fixed row, except that
    /// the first freeLockEntryCount fixed rows in list order cost nothing. With 3 fixed rows and
    /// freeLockEntryCount 1, the first is free and the other two are charged, giving
    /// initReforgeCount + 2 × reforgeRowCost.
    /// </summary>
    public void UpdateTotalCose()
    {
        toitalCost = AppData.initReforgeCount;
        // Count 已固定的词条数量作为打折计数器
        int discountUsed = 0;

        foreach (var row in rows)
        {
            if (row.IsFix)
            {
                int rowCost = row.GetRowCost();
                if (discountUsed < TalentManager.talentBonus.freeLockEntryCount)
                {
                    rowCost = 0;
                    discountUsed++;
                }
                toitalCost += rowCost;
            }
        }
        txtTotalCost.text = toitalCost.ToString();
        // The forge button is usable only while the first item on page 0 is a weapon; an empty
        // slot disables it.
        if (itemDatas[0].Count > 0 && itemDatas[0][0].BagItemBase.ItemType == BagItemType.Weapon)
        {
            btnForge.GetComponent<Button>().interactable = true;
            return;
        }
        btnForge.GetComponent<Button>().interactable = false;

    }


    public override void OnUpdate()
    {
        base.OnUpdate();

        // Leaving gamepad mode drops the row highlight and skips navigation.
        if (!InputModeState.IsGamepad)
        {
            if (_selectedRowIndex >= 0) SetSelectedRow(-1);
            return;
        }

        // Navigation runs only while UIForge is the current UI, so input aimed at another open
        // panel does not move the highlight.
        if (UISingleton<UIManager>.Instance != null &&
            UISingleton<UIForge>.Instance != null &&
            UISingleton<UIManager>.Instance.GetCurrentUI() != UISingleton<UIForge>.Instance.gameObject)
            return;

        if (rows == null || rows.Count == 0) return;
        // Rows built while not in gamepad mode get a default highlight here.
        if (_selectedRowIndex < 0) SetSelectedRow(0);

        Vector2Int dir = GameInput.NavigateDirPressedThisFrame();
        if (dir == Vector2Int.zero) return;

        // Unscaled time keeps the cooldowns running when the time scale is zero.
        float now = Time.unscaledTime;
        // Vertical: change selected row with cooldown
        if (dir.y != 0 && now >= _navCooldownUntil)
        {
            int cur = _selectedRowIndex < 0 ? 0 : _selectedRowIndex;
            // Up (positive y) moves toward the first row, and clamping stops at either end instead
            // of wrapping: from row 0, up stays at 0.
            int next = dir.y > 0 ? cur - 1 : cur + 1;
            next = Mathf.Clamp(next, 0, rows.Count - 1);
            SetSelectedRow(next);
            _navCooldownUntil = now + 0.16f;
            return;
        }

        // Horizontal: left/right controls fix state with cooldown
        if (dir.x != 0 && now >= _editCooldownUntil &&
            _selectedRowIndex >= 0 && _selectedRowIndex < rows.Count)
        {
            ForgeReforgeRow row = rows[_selectedRowIndex];
            if (row == null) return;

            // Right fixes the row and left unfixes it; pressing toward the state the row already
            // has changes nothing but still starts the cooldown.
            if (dir.x > 0 && !row.IsFix) row.OnClickFix();
            else if (dir.x < 0 && row.IsFix) row.OnClickFix();

            _editCooldownUntil = now + 0.12f;
        }
    }

    /// <summary>
    /// Unhighlights the previous row, stores the new index, then highlights that row; an index
    /// outside rows, such as -1, only clears the old highlight.
    /// </summary>
    private void SetSelectedRow(int index)
    {
        if (_selectedRowIndex >= 0 && _selectedRowIndex < rows.Count &&
            rows[_selectedRowIndex] != null)
        {
            SetRowSelectionVisual(rows[_selectedRowIndex], false);
        }

        _selectedRowIndex = index;

        if (_selectedRowIndex >= 0 && _selectedRowIndex < rows.Count &&
            rows[_selectedRowIndex] != null)
        {
            SetRowSelectionVisual(rows[_selectedRowIndex], true);
        }
    }

    private void SetRowSelectionVisual(ForgeReforgeRow row, bool selected)
    {
        if (row == null) return;
        Transform rowTf = row.transform;
        Transform navBgTf = rowTf.Find(NavRowBgName);
        Image bgImg;
        if (navBgTf == null)
        {
            // The background is created the first time a row is highlighted and found by name
            // afterwards.
            GameObject bgObj = new GameObject(NavRowBgName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(LayoutElement));
            bgObj.transform.SetParent(rowTf, false);
            // First sibling so it draws behind the row's own graphics, stretched over the full row
            // with zero offsets.
            bgObj.transform.SetAsFirstSibling();
            RectTransform bgRect = (RectTransform)bgObj.transform;
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            bgRect.offsetMin = Vector2.zero;
            bgRect.offsetMax = Vector2.zero;
            // ignoreLayout keeps a layout group on the row from positioning it, and raycastTarget
            // false lets clicks reach the row beneath.
            bgObj.GetComponent<LayoutElement>().ignoreLayout = true;
            bgImg = bgObj.GetComponent<Image>();
            bgImg.raycastTarget = false;
        }
        else
        {
            bgImg = navBgTf.GetComponent<Image>();
        }
        // Deselected rows get a fully transparent color and an inactive background.
        bgImg.color = selected ? selectedRowBgColor : new Color(selectedRowBgColor.r, selectedRowBgColor.g, selectedRowBgColor.b, 0f);
        bgImg.gameObject.SetActive(selected);
    }



    /// <summary>
    /// Collects the positions in rows of fixed rows, split into hilt and weapon lists, and passes
    /// them to WeaponFactory.ReforgeWeapon with the weapon at page 0, index 0. If
    /// UsePlayerSoulIngot returns false, nothing is rerolled and a prompt is shown instead.
    /// </summary>
    public void OnClickReforge()
    {
        List<int> normalIndex = new List<int>();
        List<int> swordHiltIndex = new List<int>();
        for (int i = 0; i < rows.Count; i++)
        {
            if (rows[i].IsFix)
            {
                int cost = rows[i].GetRowCost();
                if (rows[i].isSwordAffix)
                {
                    swordHiltIndex.Add(i);
                }
                else
                {
                    normalIndex.Add(i);
                }
            }

        }
        if (AppData.UsePlayerSoulIngot(toitalCost, false))
        {
            // The forge button, dragging and key input stay disabled until the 2-second
            // red-intensity tween below completes.
            btnForge.GetComponent<Button>().interactable = false;
            isDragDisabled = true;
            UISingleton<UIManager>.Instance.disableKeydown = true;
            BagItem curItem = itemDatas[0][0];
            WeaponFactory.ReforgeWeapon(curItem.BagItemBase as WeaponData, normalIndex, swordHiltIndex);
            // Rows are updated at once; unfixed ones play their own delayed text reveal.
            UpdateAffixes(curItem);

            Image iconSword = curItem.icon;

            // 铁锤锻造动画：快速抖动 + 红色闪烁 + 火焰材质
            iconSword.transform.DOScale(Vector3.one * 1.2f, 0.3f).SetUpdate(true).SetLoops(4, LoopType.Yoyo);
            //抖动
            iconSword.GetComponent<RectTransform>().DOShakeAnchorPos(2, new Vector2(UnityEngine.Random.Range(5, 8), UnityEngine.Random.Range(5, 8)), 15, 90, false, true, ShakeRandomnessMode.Full).SetUpdate(true);

            // 火焰材质 + 红色闪烁（锻造特效）
            iconSword.material = fireMaterial;
            // Reset to 0 so each reforge tweens red intensity from 0 to 2 over 2 seconds.
            iconSword.material.SetFloat("_RedIntensity", 0f);
            DOTween.To(
                () => iconSword.material.GetFloat("_RedIntensity"),
                x => iconSword.material.SetFloat("_RedIntensity", x),
                2f, 2f
            ).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() =>
            {
                // 锻造完成闪光
                UISingleton<FlashScreen>.Instance.StartFlash(0.2f);
                // Stops the icon's scale and shake tweens and restores its default material and
                // scale before the rerolled affixes are saved.
                DOTween.Kill(iconSword.transform);
                iconSword.material = null;
                iconSword.transform.localScale = Vector3.one;
                AppData.saveData.ForgeReforgeItems.Clear();
                foreach (List<BagItem> pages in itemDatas)
                {
                    foreach (BagItem savedItem in pages)
                    {
                        AppData.saveData.ForgeReforgeItems.Add(new SaveItemData(savedItem));
                    }
                }
                UpdateTotalCose();
                isDragDisabled = false;
                AppData.SaveData();
                UISingleton<UIManager>.Instance.disableKeydown = false;
            });
            Image itemBg = slots[0][Vector2Int.zero].GetItemBg().GetComponent<Image>();

            // The background material is copied so tweening _Width changes only this image; four
            // yoyo loops of 0.5 seconds last 2 seconds, after which _Width is set back to 0.
            Material matInstance = Instantiate(itemBg.material);
            itemBg.material = matInstance;
            matInstance.DOFloat(2, "_Width", 0.5f).SetEase(Ease.InOutQuad).SetLoops(4, LoopType.Yoyo).OnComplete(() =>
            {
                matInstance.SetFloat("_Width", 0);
            }).SetUpdate(true);

        }
        else
        {
            // Shown for 2 seconds when the charge fails.
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("所需魂锭不足").Content, 2f);
        }
    }

}
