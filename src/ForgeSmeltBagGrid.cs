/*
 * Runs the reforge panel: one slot that takes a weapon, a set of attribute rows that add to the
 * price and set value ranges, and a smelt action that spends soul ingots and replaces the weapon
 * with a newly built one. InitData registers the slots and restores the saved items. After that,
 * every place or unplace rewrites the saved item list and resets each row to the current weapon.
 * UpdateTotalCose sums a base cost and the row costs, and OnClickSmelt charges that total.
 * OnUpdate adds gamepad control: vertical input picks a row, and holding left or right repeats
 * edits on that row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using DG.Tweening;

public class ForgeSmeltBagGrid : BaseBagGrid
{
    /// <summary>
    /// 当前活跃的锻星网格实例（单例）。
    /// 在 InitData() 中赋值。
    /// </summary>
    public static ForgeSmeltBagGrid Instance { get; private set; }

    /// <summary>
    /// Put on the weapon icon while smelting; its "_RedIntensity" float is tweened up on the old
    /// icon and down on the new one.
    /// </summary>
    [SerializeField]
    private Material fireMaterial;
    /// <summary>
    /// Slot objects already in the scene. Index i becomes grid position (i, 0) on page 0, and
    /// FindCanPlaceItemSlot scans them in this order.
    /// </summary>
    [SerializeField] private List<GameObject> slotPrefabs = new List<GameObject>();

    /// <summary>
    /// Passed to SetSize for every slot in InitData.
    /// </summary>
    public Vector2Int swordHiltSize;
    /// <summary>
    /// btnForge's Button interactable state is set by UpdateTotalCose and cleared while a smelt is
    /// running.
    /// </summary>
    public GameObject btnQuestion, btnForge;

    [SerializeField]
    private TextMeshProUGUI txtTotalCost;

    /// <summary>
    /// 属性熔炼行的引用列表。
    /// </summary>
    [SerializeField] private List<ForgeSmeltRow> rows = new List<ForgeSmeltRow>();

    /// <summary>
    /// Tint for the gamepad row highlight; the unselected state uses the same RGB with zero alpha
    /// and also deactivates the object.
    /// </summary>
    [SerializeField] private Color selectedRowBgColor = new Color(1f, 0.75f, 0.2f, 0.18f);

    /// <summary>
    /// -1 means no row is selected; SetSelectedRow treats any out-of-range index as no selection.
    /// </summary>
    private int _selectedRowIndex = -1;
    /// <summary>
    /// Unscaled-time stamps. Vertical moves wait 0.16 s; edits wait EditHoldDelay after the first
    /// press and EditHoldInterval between repeats.
    /// </summary>
    private float _navCooldownUntil;
    private float _editCooldownUntil;
    /// <summary>
    /// Direction of the held horizontal edit, -1, 0 or 1. A change of value counts as a fresh
    /// press.
    /// </summary>
    private int _editHoldDir;
    private const float EditHoldDelay = 0.35f;
    private const float EditHoldInterval = 0.08f;

    /// <summary>
    /// Name of the background child added under a row; Transform.Find looks it up again, so each
    /// row gets only one.
    /// </summary>
    private const string NavRowBgName = "__NavRowBg__";

    /// <summary>
    /// Last computed total, shown in txtTotalCost, charged by OnClickSmelt and used as the start of
    /// SetFreeOnce's countdown.
    /// </summary>
    private int toitalCost;

    private bool isSmelting = false;

    public override void InitData()
    {
        Instance = this;
        slotSize = 58;
        slotSpace = 0;
        this.gridType = BagGridType.ForgeSmeltBag;
        // Only page 0 is used. Both the slot dictionary and the item list need that entry before
        // RegisterSlot and PlaceItemAt index them.
        this.slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
        this.itemDatas.Add(new List<BagItem>());
        for (int i = 0; i < slotPrefabs.Count; i++)
        {
            var slotPrefab = slotPrefabs[i];
            var pos = new Vector2Int(i, 0);
            var inst = slotPrefab.GetComponent<BagGridSlot>();
            inst.gridPos = pos;
            inst.SetSize(swordHiltSize);
            inst.SetOpen();
            this.RegisterSlot(0, pos, inst);
        }
        // Stops OnPlaceItemChange from clearing and rewriting ForgeSmeltItems while the loop below
        // is still enumerating it.
        isInitializing = true;
        foreach (var dat in AppData.saveData.ForgeSmeltItems)
        {
            var obj = Instantiate(itemPrefab, slotContent);
            var item = obj.GetComponent<BagItem>();
            item.positionInBag = dat.pos;
            item.BagItemBase = dat.GetItemData();
            item.curBagGrid = this;
            item.FitToContent(false);
            this.PlaceItemAt(0, dat.pos, item);
        }
        isInitializing = false;
    }

    /// <summary>
    /// Each time the panel is shown, refreshes the cost and rows, resets hold timers, re-enables
    /// dragging, and preselects the first row only in gamepad mode.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        UpdateTotalCose();
        UpdateRows();
        _navCooldownUntil = 0f;
        _editCooldownUntil = 0f;
        _editHoldDir = 0;
        isDragDisabled = false;
        if (InputModeState.IsGamepad && rows.Count > 0)
            SetSelectedRow(0);
        else
            SetSelectedRow(-1);
    }

    public override void OnStart()
    {
        foreach (var slot in this.slots[0])
        {
            slot.Value.SetOpen();
        }
    }

    /// <summary>
    /// Returns the first slot, in slotPrefabs order, that is empty and whose allowedItemType
    /// matches, or null if none fit. page is always 0 and occupiedSlots is not read.
    /// </summary>
    public override Vector2Int? FindCanPlaceItemSlot(List<ItemSlotInfo> occupiedSlots, BagItemBase bagItemBase, out int page)
    {
        var pos = 0;
        page = pos;
        for (int i = 0; i < this.slotPrefabs.Count; i++)
        {
            var slotPrefab = this.slotPrefabs[i];
            var slot = slotPrefab.GetComponent<BagGridSlot>();
            if (!slot.item && bagItemBase.ItemType == slot.allowedItemType)
            {
                return slot.gridPos;
            }
        }
        return null;
    }

    /// <summary>
    /// Accepts only weapons and always checks slot (0,0) whatever origin is. An occupying item goes
    /// into outItem, so it is swapped out rather than the placement being refused.
    /// </summary>
    public override bool CanPlaceItemAt(Vector2Int origin, BagItem item, out List<BagItem> outItem)
    {
        outItem = new List<BagItem>();
        if (item.BagItemBase.ItemType != BagItemType.Weapon) { return false; }
        var slot = slots[0][new Vector2Int(0, 0)];
        if (slot.occupied)
        {
            outItem.Add(slot.item);
        }
        return true;
    }

    /// <summary>
    /// The item is recorded in lastUnReplaceItems only when marking, not when unmarking.
    /// </summary>
    public override void UnReplaceSlots(Vector2Int origin, BagItem item, bool value)
    {
        if (slots[item.pageInBag].TryGetValue(origin, out var slot))
        {
            slot.SetUnReplace(value);
        }
        if (value)
        {
            this.lastUnReplaceItems.Add(item);
        }
    }

    public override void ClearHighlights()
    {
        foreach (var slot in this.lastHighlighted)
        {
            slot.SetUnHighlight();
            slot.transform.localScale = Vector3.one;
        }
        this.lastHighlighted.Clear();
    }

    /// <summary>
    /// Only the one slot at origin is lit, since each slot holds a whole item whatever its size.
    /// </summary>
    public override void HighlightSlots(Vector2Int origin, BagItem item)
    {
        ClearHighlights();

        if (slots[currentPage].TryGetValue(origin, out var slot))
        {
            slot.SetHighlight(true);
            this.lastHighlighted.Add(slot);
        }
    }

    /// <summary>
    /// origin must be a registered slot on page, because the lookup result is used without checking
    /// it.
    /// </summary>
    public override void PlaceItemAt(int page, Vector2Int origin, BagItem item)
    {
        item.positionInBag = origin;
        item.pageInBag = page;
        slots[page].TryGetValue(origin, out var slot);
        slot.SetOccupied(item);
        item.AlignToGrid(item.positionInBag);
        this.itemDatas[page].Add(item);
        item.FitToContent(false);
        // Triggers the save and the row refresh.
        this.OnPlaceItemChange(item, true);
    }

    public override void UnPlaceItemAt(BagItem item)
    {
        // Position (-1,-1) marks an item not in this grid, so nothing is freed or saved.
        if (item.positionInBag.x == -1 && item.positionInBag.y == -1) { return; }
        if (slots[item.pageInBag].TryGetValue(item.positionInBag, out var slot))
        {
            slot.SetUnOccupied();
        }
        this.itemDatas[item.pageInBag].Remove(item);
        this.OnPlaceItemChange(item, false);
    }

    /// <summary>
    /// Rebuilds the saved list from every page instead of patching it, so it mirrors itemDatas. On
    /// add, rows get the item as WeaponData (null if it is not one); on removal they get null.
    /// Count is reset either way.
    /// </summary>
    public override void OnPlaceItemChange(BagItem item, bool isAdd)
    {
        if (!isInitializing)
        {
            AppData.saveData.ForgeSmeltItems.Clear();
            foreach (var items in this.itemDatas)
            {
                foreach (var i in items)
                {
                    AppData.saveData.ForgeSmeltItems.Add(new SaveItemData(i));
                }
            }
            AppData.SaveData();
        }
        foreach (var row in this.rows)
        {
            row.UpdateContent(isAdd ? item.BagItemBase as WeaponData : null); row.Count = 0;
        }
    }

    /// <summary>
    /// Saves the free flag first, then counts the label down from toitalCost to 0 over one second.
    /// Only after that does it recompute the cost and clear the rows.
    /// </summary>
    public void SetFreeOnce()
    {
        AppData.saveData.isSmeltFree = true;
        AppData.SaveData();
        DOVirtual.Int(toitalCost, 0, 1.0f, (value) =>
        {
            txtTotalCost.text = value.ToString();
        }).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            UpdateTotalCose();
            foreach (var row in rows)
            {
                row.UpdateContent(null);
                row.Count = 0;
            }
        });
    }

    public void OnClickQuestion()
    {
        // Opens the tutorial on tab 4.
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UITutorial>.Instance.gameObject);
        UISingleton<UITutorial>.Instance.SetTabIndex(4);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        // Outside gamepad mode the highlight is dropped and no navigation runs.
        if (!InputModeState.IsGamepad)
        {
            if (_selectedRowIndex >= 0)
                SetSelectedRow(-1);
            return;
        }

        // Input is ignored while another UI is on top of the forge screen; if either manager is
        // missing, this check is skipped.
        if (UIManager.Instance != null && UIForge.Instance != null &&
            UIManager.Instance.GetCurrentUI() != UIForge.Instance.gameObject)
            return;
        if (rows == null || rows.Count == 0) return;

        if (_selectedRowIndex < 0) SetSelectedRow(0);

        Vector2Int navVert = GameInput.NavigateDirPressedThisFrame();
        // Up moves to a lower index and down to a higher one, clamped at both ends. With 6 rows
        // and row 5 selected, down gives Clamp(6, 0, 5) = 5, so the selection stays put.
        if (navVert.y != 0 && Time.unscaledTime >= _navCooldownUntil && rows.Count > 0)
        {
            int cur = _selectedRowIndex < 0 ? 0 : _selectedRowIndex;
            int step = navVert.y > 0 ? -1 : 1;
            int next = Mathf.Clamp(cur + step, 0, rows.Count - 1);
            SetSelectedRow(next);
            _navCooldownUntil = Time.unscaledTime + 0.16f;
            // Clearing the hold means the next horizontal input edits at once.
            _editHoldDir = 0;
            return;
        }

        int dirX = GetNavigateXHeld();
        // With both or neither direction held, the hold resets, so the next press acts
        // immediately.
        if (dirX == 0) { _editHoldDir = 0; return; }
        if (_selectedRowIndex < 0 || _selectedRowIndex >= rows.Count) return;
        var selectedRow = rows[_selectedRowIndex];
        if (selectedRow == null) return;
        // A new direction edits once and then waits EditHoldDelay. Holding right from t edits near
        // t, t+0.35, t+0.43, t+0.51 and so on, checked once per frame.
        if (dirX != _editHoldDir)
        {
            _editHoldDir = dirX;
            ApplyRowEdit(selectedRow, dirX);
            _editCooldownUntil = Time.unscaledTime + EditHoldDelay;
            return;
        }
        if (Time.unscaledTime < _editCooldownUntil) return;
        ApplyRowEdit(selectedRow, dirX);
        _editCooldownUntil = Time.unscaledTime + EditHoldInterval;
    }

    private static void ApplyRowEdit(ForgeSmeltRow row, int dirX)
    {
        // Negative subtracts and anything else adds; OnUpdate returns before calling this with 0.
        if (dirX < 0)
        {
            row.OnClcikSub();
            return;
        }

        row.OnClickAdd();
    }

    /// <summary>
    /// In mouse-keyboard mode, reads A/D and the arrow keys through the legacy Input class;
    /// otherwise reads the effective gamepad's d-pad. Opposite keys held together cancel to 0, as
    /// does having no gamepad.
    /// </summary>
    private static int GetNavigateXHeld()
    {
        if (InputModeState.IsMouseKeyboard)
        {
            bool moveLeft = Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow);
            bool moveRight = Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow);
            if (moveLeft == moveRight) return 0;
            return moveRight ? 1 : -1;
        }

        var gp = GameInput.GetEffectiveGamepad();
        if (gp != null)
        {
            bool moveLeft = gp.dpad.left.isPressed;
            bool moveRight = gp.dpad.right.isPressed;
            if (moveLeft == moveRight) return 0;
            return moveRight ? 1 : -1;
        }

        return 0;
    }

    private void SetSelectedRow(int index)
    {
        // Turns off the old row's highlight before switching, so at most one row shows it.
        if (_selectedRowIndex >= 0 && _selectedRowIndex < rows.Count && rows[_selectedRowIndex] != null)
            SetRowSelectionVisual(rows[_selectedRowIndex], false);
        _selectedRowIndex = index;
        if (_selectedRowIndex >= 0 && _selectedRowIndex < rows.Count && rows[_selectedRowIndex] != null)
            SetRowSelectionVisual(rows[_selectedRowIndex], true);
    }

    private void SetRowSelectionVisual(ForgeSmeltRow row, bool selected)
    {
        if (row == null) return;
        var root = row.transform;
        var existing = root.Find(NavRowBgName);
        Image bg;
        if (existing == null)
        {
            // Made once per row. It is placed first so it draws behind the row's other children,
            // stretched to fill the row, skipped by layout groups, and not a raycast target, so
            // clicks pass through it.
            var go = new GameObject(NavRowBgName, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(LayoutElement));
            go.transform.SetParent(root, false);
            go.transform.SetAsFirstSibling();
            var rt = go.transform as RectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            var le = go.GetComponent<LayoutElement>();
            le.ignoreLayout = true;
            bg = go.GetComponent<Image>();
            bg.raycastTarget = false;
        }
        else
        {
            bg = existing.GetComponent<Image>();
        }
        bg.color = selected ? selectedRowBgColor : new Color(selectedRowBgColor.r, selectedRowBgColor.g, selectedRowBgColor.b, 0f);
        bg.gameObject.SetActive(selected);
    }

    public void UpdateRows()
    {
        foreach (var row in rows)
        {
            row.RefreshValue();
        }
    }

    /// <summary>
    /// Base cost plus each row's GetRowCost; the free flag zeroes only the base. With a base of 10
    /// and row costs 3 and 2, the total is 15, or 5 when free.
    /// </summary>
    public void UpdateTotalCose()
    {
        if (AppData.saveData.isSmeltFree)
        {
            toitalCost = 0;
        }
        else
        {
            toitalCost = AppData.initSmeltCount;
        }
        foreach (var row in this.rows)
        {
            toitalCost += row.GetRowCost();
        }
        txtTotalCost.text = toitalCost.ToString();
        // The forge button is enabled only when the first item on page 0 is a weapon.
        if (itemDatas[0].Count > 0 && itemDatas[0][0].BagItemBase.ItemType == BagItemType.Weapon)
        {
            btnForge.GetComponent<Button>().interactable = true;
        }
        else
        {
            btnForge.GetComponent<Button>().interactable = false;
        }
    }

    public void OnClickSmelt()
    {
        // The weapon's SmeltTimes must stay below AppData.weaponSmeltTimes: with a limit of 3 and
        // SmeltTimes 3, the difference is 0 and the smelt is refused.
        BagItem weaponItem = itemDatas[0][0];
        if (weaponItem.BagItemBase.ItemType != BagItemType.Weapon) { return; }
        if (AppData.weaponSmeltTimes - (weaponItem.BagItemBase as WeaponData).SwordHilt.SmeltTimes <= 0)
        {
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("该武器的熔炼潜能已达极限").Content);
            return;
        }
        // The free flag is used up only after payment succeeds.
        if (AppData.UsePlayerSoulIngot(toitalCost))
        {
            if (AppData.saveData.isSmeltFree)
            {
                AppData.saveData.isSmeltFree = false;
                AppData.SaveData();
            }
            // Dragging, the forge button and UI key input stay locked until the sequence ends.
            // Keys are released in SmeltWeapon, and dragging once the new icon has cooled.
            btnForge.GetComponent<Button>().interactable = false;
            isDragDisabled = true;
            UISingleton<UIManager>.Instance.disableKeydown = true;
            var iconSword = weaponItem.icon;
            // Every tween uses SetUpdate(true), so it runs on unscaled time and keeps going when
            // the time scale is 0.
            iconSword.transform.DOScale(Vector3.one * 1.2f, 0.3f).SetLoops(4, LoopType.Yoyo).SetUpdate(true);
            iconSword.GetComponent<RectTransform>().DOShakeAnchorPos(2f, new Vector2(UnityEngine.Random.Range(5, 8), UnityEngine.Random.Range(5, 8)), 15, 90, false, true).SetUpdate(true);
            iconSword.material = fireMaterial;
            iconSword.material.SetFloat("_RedIntensity", 0f);
            // Red intensity goes from 0 to 2 over 2 s, alongside a 2 s shake. Then the screen
            // flashes, the old icon shrinks and fades, and SmeltWeapon runs once the fade ends.
            DOTween.To(() => iconSword.material.GetFloat("_RedIntensity"), x => iconSword.material.SetFloat("_RedIntensity", x), 2f, 2f)
            .SetEase(Ease.Linear)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                UISingleton<FlashScreen>.Instance.StartFlash(0.2f);
                iconSword.transform.DOScale(Vector3.zero, 0.3f).SetUpdate(true);
                iconSword.DOFade(0f, 0.3f).SetUpdate(true).OnComplete(SmeltWeapon);
            });
            var slotIcon = this.slots[0][Vector2Int.zero].GetItemBg().GetComponent<Image>();
            // A copied material keeps the _Width pulse (four 0.5 s yoyo loops, then reset to 0)
            // off the shared material.
            var matInstance = Object.Instantiate(slotIcon.material);
            slotIcon.material = matInstance;
            matInstance.DOFloat(2f, "_Width", 0.5f)
            .SetEase(Ease.InOutQuad).SetLoops(4, LoopType.Yoyo).SetUpdate(true).OnComplete(() =>
            {
                matInstance.SetFloat("_Width", 0);
            });
            void SmeltWeapon()
            {
                // Builds the new hilt from the old weapon and the value ranges of rows 0 to 5, so
                // rows needs at least six entries.
                SwordHiltData weaponData = WeaponFactory.SmeltWeapon(weaponItem.BagItemBase as WeaponData, rows[0].GetValueRange(), rows[1].GetValueRange(), rows[2].GetValueRange(), rows[3].GetValueRange(), rows[4].GetValueRange(), rows[5].GetValueRange());
                // This count is what the limit check above compares against.
                weaponData.SmeltTimes = weaponData.SmeltTimes + 1;
                // Carry-over roll: with keepEntryOnSmeltProb of 0.25, about one reforge in four
                // keeps one random affix from the old weapon and drops all the new weapon's
                // affixes. An old weapon with no affixes has none to keep, so its new ones stay.
                var affixes = (weaponItem.BagItemBase as WeaponData).Affixes;
                if (UnityEngine.Random.Range(0f, 1f) < TalentManager.talentBonus.keepEntryOnSmeltProb && affixes.Count > 0)
                {
                    var affixToKeep = affixes[UnityEngine.Random.Range(0, affixes.Count)];
                    weaponData.Affixes.Clear();
                    weaponData.Affixes.Add(affixToKeep);
                }
                // The old item is removed and destroyed before the new one is added into the same
                // slot.
                RemoveItem(weaponItem);
                Object.Destroy(weaponItem.gameObject);
                // The slot accepts SwordBase only for the AddItem call that places the new hilt
                // data, and goes back to Weapon right after.
                this.slots[0][new Vector2Int(0, 0)].allowedItemType = BagItemType.SwordBase;
                var newItem = AddItem(weaponData);
                this.slots[0][new Vector2Int(0, 0)].allowedItemType = BagItemType.Weapon;
                var icon = newItem.icon;
                icon.material = fireMaterial;
                // The new icon starts at intensity 3 and cools to 0 over 1 s. It then drops the
                // material, unlocks dragging and recomputes the cost.
                icon.material.SetFloat("_RedIntensity", 3f);
                DOTween.To(() => icon.material.GetFloat("_RedIntensity"), x => icon.material.SetFloat("_RedIntensity", x), 0f, 1f)
                .SetEase(Ease.Linear)
                .SetUpdate(true)
                .OnComplete(() =>
                {
                    icon.material = null;
                    isDragDisabled = false;
                    UpdateTotalCose();
                });
                // Saving and releasing keys happen at once, without waiting for the cool-down
                // tween.
                AppData.SaveData();
                UISingleton<UIManager>.Instance.disableKeydown = false;
            }
        }
        else
        {
            // When payment fails, only the prompt is shown and nothing else changes.
            InfoPromptManager.Instance.Show(Singleton<DataSource>.Instance.promptsDatabase.GetData("所需魂锭不足").Content);
        }
    }
}
