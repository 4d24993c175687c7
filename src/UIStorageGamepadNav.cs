/*
 * Drives gamepad selection over the storage container's current page. Each frame in gamepad mode,
 * Update does four things in order: it checks for a page flip, moves an outlined selection with
 * the D-pad, moves the selected item into the player bag on the west button, and closes the top UI
 * on the east button. The selection is a single BagItem reference. SelectItem and ClearSelection
 * keep at most one item outlined by hiding the old outline before showing a new one. Directional
 * moves pick among the page's items by their grid positions. Both moves and transfers are
 * rate-limited by unscaled-time cooldowns, so a timeScale of zero does not stall them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 存储箱界面的手柄网格导航。
///
/// 与 <see cref="UIStorage"/> 的鼠标拖放互不冲突（只有手柄模式才响应）。
///
/// 键位：
///   D-Pad / 左摇杆 = 在格子间移动选中
///   西键           = 把选中格子物品转入背包
///   东键 (B)       = 关闭存储箱界面
///
/// 不依赖任何手柄 SDK，只依赖场景里已有的 <see cref="StorageBagGrid"/> 和 <see cref="PlayerBagGrid"/>。
/// </summary>
[RequireComponent(typeof(UseDirectionalNav))]
public sealed class UIStorageGamepadNav : MonoBehaviour
{
    /// <summary>
    /// Seconds that must pass after a selection move (navCooldown) or a west-button transfer
    /// (actionCooldown) before the next one is accepted, measured against Time.unscaledTime.
    /// </summary>
    [Header("导航冷却")]
    [SerializeField] private float navCooldown = 0.18f;
    [SerializeField] private float actionCooldown = 0.3f;

    // 同一帧内已消费过的键必须跳过。
    static int _eastConsumedFrame = -1;
    /// <summary>
    /// These frame stamps are static, so every instance of this component shares them; -1 never
    /// equals a real frameCount, so the first press is never skipped.
    /// </summary>
    static int _westConsumedFrame = -1;

    /// <summary>
    /// Item currently outlined as the gamepad selection; null when the page is empty or no storage
    /// grid exists.
    /// </summary>
    BagItem _selectedItem;
    float _nextNavTime;
    float _nextActionTime;
    /// <summary>
    /// Compared with currentPage every frame to detect page flips; -1 until OnEnable records the
    /// page.
    /// </summary>
    int _lastPage = -1;

    void Awake()
    {
        // 存储箱界面的指针仍需在手柄导航激活时保持可用，因此保留 allowVirtualMouse = true。
        var nav = GetComponent<UseDirectionalNav>();
        if (nav != null) nav.SetAllowVirtualMouse(true);
    }

    void OnEnable()
    {
        _nextNavTime = 0f;
        _nextActionTime = 0f;
        // Falls back to page 0 when no storage grid exists.
        _lastPage = StorageBagGrid.Instance ? StorageBagGrid.Instance.currentPage : 0;

        // In mouse mode nothing is outlined on open; once gamepad input is active, HandleGridNav
        // selects the first item on its own.
        if (InputModeState.IsGamepad)
        {
            SelectFirstItem();
        }
    }

    void OnDisable()
    {
        ClearSelection();
    }

    void Update()
    {
        if (!InputModeState.IsGamepad) return;

        // Page tracking runs first so that navigation and transfer this frame act on the new
        // page's item list.
        TrackPageChange();
        HandleGridNav();
        HandleQuickTransferToPlayerBag();
        HandleCancel();
    }

    /// <summary>
    /// 翻页后的 Grid 可能把物品摆放位置完全变了，缓存的 <see cref="_selectedItem"/> 可能仍
    /// 存在但已不在新当前页列表里。这里替换选中项到当前页第一格，保证导航、显示、
    /// 以及后续的存/取操作都操作在当前页上。
    /// </summary>
    void TrackPageChange()
    {
        var storage = StorageBagGrid.Instance;
        if (storage == null) return;

        if (storage.currentPage != _lastPage)
        {
            _lastPage = storage.currentPage;
            ClearSelection();
            SelectFirstItem();
        }
    }

    // ============================================================
    // 导航
    // ============================================================

    /// <summary>
    /// 简化的网格导航：在 4 个主方向（上下左右）选取最近候选物品。
    /// 用点积 + 垂直偏移当作评分，挑选最近的那个候选。
    /// </summary>
    void HandleGridNav()
    {
        var storage = StorageBagGrid.Instance;
        if (storage == null) return;

        // The Unity null check is also true for a destroyed item, so a removed or hidden selection
        // is replaced before the cooldown check, even between moves.
        if (_selectedItem == null || !_selectedItem.gameObject.activeInHierarchy)
        {
            SelectFirstItem();
        }

        if (Time.unscaledTime < _nextNavTime) return;

        Vector2Int dir = GameInput.NavigateDirPressedThisFrame();
        // Zero means no direction was pressed this frame, so nothing moves and no cooldown starts.
        if (dir == Vector2Int.zero) return;

        var itemDatas = GetCurrentPageItems(storage);
        if (itemDatas == null || itemDatas.Count == 0) return;

        if (_selectedItem == null)
        {
            SelectItem(itemDatas[0]);
            _nextNavTime = Time.unscaledTime + navCooldown;
            return;
        }

        BagItem closest = FindClosestInDirection(_selectedItem, dir, itemDatas);
        // When no candidate lies in that direction the selection stays put and the cooldown is not
        // armed, so the next press is read at once.
        if (closest != null && closest != _selectedItem)
        {
            SelectItem(closest);
            _nextNavTime = Time.unscaledTime + navCooldown;
        }
    }

    // ============================================================
    // 动作
    // ============================================================

    /// <summary>
    /// 把当前导航选中的存储箱物品快速转入玩家背包。
    /// </summary>
    void HandleQuickTransferToPlayerBag()
    {
        if (!GameInput.ButtonWestPressedThisFrame()) return;
        if (_westConsumedFrame == Time.frameCount) return;
        if (_selectedItem == null) return;
        if (Time.unscaledTime < _nextActionTime) return;

        // The stamp and cooldown are set before the transfer is tried, so a press whose transfer
        // fails still waits actionCooldown.
        _westConsumedFrame = Time.frameCount;
        _nextActionTime = Time.unscaledTime + actionCooldown;

        StorageBagGrid storage = StorageBagGrid.Instance;
        PlayerBagGrid bag = PlayerBagGrid.Instance;
        if (storage == null || bag == null) return;

        var item = _selectedItem;
        // The item leaves storage and its object is destroyed only when the bag accepts it; the
        // selection then moves to the first item on the page.
        if (bag.TransferItem(item))
        {
            storage.RemoveItem(item);
            Destroy(item.gameObject);
            SelectFirstItem();
        }
    }

    void HandleCancel()
    {
        if (!GameInput.ButtonEastPressedThisFrame()) return;
        if (_eastConsumedFrame == Time.frameCount) return;

        // 直接关闭最上层界面。
        _eastConsumedFrame = Time.frameCount;
        UIManager.Instance.CloseTopUI();
    }

    // ============================================================
    // 选中管理
    // ============================================================

    void SelectFirstItem()
    {
        var storage = StorageBagGrid.Instance;
        if (storage == null)
        {
            _selectedItem = null;
            return;
        }

        var itemDatas = GetCurrentPageItems(storage);
        if (itemDatas != null && itemDatas.Count > 0)
        {
            SelectItem(itemDatas[0]);
            return;
        }
        _selectedItem = null;
    }

    void SelectItem(BagItem item)
    {
        // Selecting the item that is already selected is a no-op, so its outline is not toggled.
        if (_selectedItem == item) return;

        if (_selectedItem != null) _selectedItem.HideOutline();

        _selectedItem = item;
        if (_selectedItem != null)
        {
            _selectedItem.ShowOutline();
        }
    }

    void ClearSelection()
    {
        if (_selectedItem != null) _selectedItem.HideOutline();
        _selectedItem = null;
    }

    // ============================================================
    // 翻页
    //
    // 存储箱是带页概念的容器，`GetCurrentPageItems` 返回当前页的物品集合。
    // ============================================================

    static List<BagItem> GetCurrentPageItems(StorageBagGrid storage)
    {
        // Returns null for a missing page list or an out-of-range page index; callers treat null
        // like an empty page.
        int idx = storage.currentPage;
        if (storage.itemDatas == null || idx < 0 || idx >= storage.itemDatas.Count)
            return null;
        return storage.itemDatas[idx];
    }

    static BagItem FindClosestInDirection(BagItem current, Vector2Int dir, List<BagItem> candidates)
    {
        if (current == null)
        {
            return candidates.Count > 0 ? candidates[0] : null;
        }

        Vector2Int pos = current.positionInBag;
        BagItem best = null;
        float bestScore = float.MaxValue;

        foreach (var candidate in candidates)
        {
            if (candidate == current || candidate == null) continue;
            Vector2Int delta = candidate.positionInBag - pos;

            float dot = delta.x * dir.x + delta.y * dir.y;
            // Candidates level with or behind the current item along dir are excluded.
            if (dot <= 0f) continue;

            // A 2D cross product, i.e. the candidate's offset perpendicular to the pressed
            // direction.
            float lateral = Mathf.Abs(delta.x * dir.y - delta.y * dir.x);
            float distance = delta.magnitude;
            // Sideways offset counts double. Moving right from (2,1): (4,1) scores 0*2+2=2 and
            // (3,2) scores 1*2+1.41=3.41, so the farther item in the same row wins.
            float score = lateral * 2f + distance;
            if (score < bestScore)
            {
                bestScore = score;
                best = candidate;
            }
        }

        return best;
    }
}
