/*
 * Moves a gamepad-driven software cursor from one visible item icon to the next, one step per
 * navigation press or snap-stick push. TrySnapCursorToItem gathers the active items on the current
 * page of every open grid, finds the item under the cursor, scores candidates in the pressed
 * screen direction and returns the winner's screen center, while a shared cooldown timestamp
 * spaces steps apart. Static hold-timer fields track how long the snap stick stays pushed so
 * callers can switch to free aim, and ShouldUseItemSnap clears that timer whenever snapping is
 * off, the input is not a gamepad, or an item is being dragged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

/// <summary>
/// 手柄软件光标·吸附：有图标时，一次摇杆方向把光标稳定到下一件图标中心（距离+方向评分）。
/// 背包面板、商店等图标网格均适用；拖拽物品时不启用。
/// </summary>
public static class BagGridGamepadSnap
{
    /// <summary>
    /// Minimum unscaled seconds between two snap steps; a stick held over the deadzone therefore
    /// steps about seven times per second.
    /// </summary>
    const float StepCooldown = 0.14f;
    /// <summary>
    /// Stick magnitude a push must exceed to count as a snap direction; where compared squared it
    /// becomes 0.2025.
    /// </summary>
    const float SnapStickDeadzone = 0.45f;
    /// <summary>自由移动的摇杆死区（低于 SnapStickDeadzone）。</summary>
    const float FreeAimStickDeadzone = 0.25f;
    /// <summary>吸附摇杆持续按住（大于 Deadzone）此时长后转为自由瞄准。</summary>
    const float SnapStickHoldFreeAimSeconds = 0.4f;
    /// <summary>
    /// Radius in screen pixels within which the cursor counts as over an item; also the cutoff for
    /// deciding the cursor already sits on the chosen item.
    /// </summary>
    const float CursorHitRadius = 72f; // px, 点击/重叠判定

    /// <summary>
    /// Unscaled time before which TrySnapCursorToItem refuses another step; shared by every caller
    /// because the class is static.
    /// </summary>
    static float _nextStepTime;

    /// <summary>吸附是否使用右摇杆（见存档设置）。</summary>
    static bool SnapUsesRightStick => AudioSave.Data.bagItemSnapUseRightStick;

    /// <summary>吸附供给摇杆（左/右，见存档）按住超过 <see cref="SnapStickHoldFreeAimSeconds"/> 且仍偏转超过 <see cref="SnapStickDeadzone"/> 时为 true。</summary>
    public static bool IsSnapStickHoldFreeAim(Gamepad pad)
    {
        // A missing pad also clears the hold timer, so a later pad starts timing from zero.
        if (pad == null)
        {
            ResetSnapStickHold();
            return false;
        }

        var v = GetSnapStickValue(pad);
        if (v.sqrMagnitude <= SnapStickDeadzone * SnapStickDeadzone)
        {
            ResetSnapStickHold();
            return false;
        }

        // The first frame over the deadzone stamps the start time; after 0.4 s the flag latches
        // true and stays so until the stick falls back inside the deadzone or the timer is reset.
        if (_snapStickHeldSince < 0f)
            _snapStickHeldSince = Time.unscaledTime;
        if (!_snapStickLongPressFree && Time.unscaledTime - _snapStickHeldSince >= SnapStickHoldFreeAimSeconds)
            _snapStickLongPressFree = true;

        return _snapStickLongPressFree;
    }

    /// <summary>
    /// Unscaled time the snap stick first left the deadzone, or -1 while it is not held.
    /// </summary>
    static float _snapStickHeldSince = -1f;

    static bool _snapStickLongPressFree;

    static void ResetSnapStickHold()
    {
        _snapStickHeldSince = -1f;
        _snapStickLongPressFree = false;
    }

    public static bool IsOppositeStickFreeAimActive(Gamepad pad)
    {
        if (pad == null) return false;
        return GetOppositeStickValue(pad).sqrMagnitude > FreeAimStickDeadzone * FreeAimStickDeadzone;
    }

    public static bool IsSnapStickActiveForFreeMove(Gamepad pad)
    {
        if (pad == null) return false;
        var v = GetSnapStickValue(pad);
        return v.sqrMagnitude > FreeAimStickDeadzone * FreeAimStickDeadzone;
    }

    /// <summary>
    /// Returns the raw stick vector once past the free-aim deadzone, without rescaling, so the
    /// output magnitude jumps from 0 to just over 0.25.
    /// </summary>
    public static Vector2 GetOppositeStickFreeMove(Gamepad pad)
    {
        if (pad == null) return Vector2.zero;
        var v = GetOppositeStickValue(pad);
        if (v.sqrMagnitude <= FreeAimStickDeadzone * FreeAimStickDeadzone) return Vector2.zero;
        return v;
    }

    public static Vector2 GetSnapStickFreeMove(Gamepad pad)
    {
        if (pad == null) return Vector2.zero;
        var v = GetSnapStickValue(pad);
        if (v.sqrMagnitude <= FreeAimStickDeadzone * FreeAimStickDeadzone) return Vector2.zero;
        return v;
    }

    /// <summary>
    /// The setting is read on every call, so switching which stick snaps takes effect on the next
    /// read.
    /// </summary>
    static Vector2 GetSnapStickValue(Gamepad pad) =>
        SnapUsesRightStick ? GameInput.GetRightStickValue(pad) : GameInput.GetLeftStickValue(pad);

    static Vector2 GetOppositeStickValue(Gamepad pad) =>
        SnapUsesRightStick ? GameInput.GetLeftStickValue(pad) : GameInput.GetRightStickValue(pad);

    /// <summary>是否适合在本帧启用「摇杆=吸附 / 跳转图标」行为。
    /// 需要：全局开关 + 手柄模式 + 当前可见至少 1 件图标 + 非拖拽中。</summary>
    public static bool ShouldUseItemSnap()
    {
        // Each early exit clears the hold timer so a stale long press cannot carry over once
        // snapping becomes possible again.
        if (!AudioSave.Data.enableBagItemSnap) { ResetSnapStickHold(); return false; }
        if (InputModeState.IsGamepad == false) { ResetSnapStickHold(); return false; }
        if (AppData.curDropingBagItem != null) { ResetSnapStickHold(); return false; }
        // The candidate list is built here only to be counted; TrySnapCursorToItem builds it again
        // after this check.
        return CollectVisibleItems().Count > 0;
    }

    /// <summary>按导航方向或吸附摇杆一次，把光标吸附到该方向的下一件图标；无图标/摇杆很小/冷却中返回 false。
    /// 从当前光标出发找方向上评分最优的一件。</summary>
    public static bool TrySnapCursorToItem(Vector2 currentCursor, out Vector2 newCursor)
    {
        newCursor = currentCursor;
        if (!ShouldUseItemSnap()) return false;
        // The cooldown is checked before input is read, so a press during the cooldown is dropped
        // rather than queued.
        if (Time.unscaledTime < _nextStepTime) return false;

        var dir = ReadNavDirection();
        if (dir == Vector2Int.zero) return false;

        var items = CollectVisibleItems();
        if (items.Count == 0) return false;

        // If an item lies within the hit radius, the search starts from that item's center and
        // excludes it; otherwise it starts from the raw cursor position.
        var under = FindItemAtScreenPoint(currentCursor, items);

        BagItem bestItem = under != null
            ? FindClosestInScreenDirection(GetItemScreenCenter(under), dir, items, under)
            : FindFirstInScreenDirection(currentCursor, dir, items);

        // When nothing lies in the pressed direction, fall back to the item nearest the cursor,
        // which may be the one already under it.
        if (bestItem == null) bestItem = FindNearestItemToScreenPoint(currentCursor, items);
        if (bestItem == null) return false;

        var center = GetItemScreenCenter(bestItem);
        // Returning here does not start the cooldown, so the next press is tried at once.
        if (bestItem == under && (center - currentCursor).sqrMagnitude <= CursorHitRadius * CursorHitRadius)
            return false; // 没有别的方向可移了（已到头或后面无此方向的物品）

        // Only a successful move starts the cooldown.
        _nextStepTime = Time.unscaledTime + StepCooldown;
        newCursor = center;
        return true;
    }

    public static Vector2 GetItemScreenCenter(BagItem item)
    {
        if (item == null) return Vector2.zero;
        var rt = item.GetComponent<RectTransform>();
        if (rt == null) return Vector2.zero;
        var corners = new Vector3[4];
        rt.GetWorldCorners(corners);
        var cam = Camera.main;
        if (cam == null) return Vector2.zero;
        // Corners 0 and 2 are bottom-left and top-right, so their midpoint is the rect's world
        // center, projected with the main camera. A missing RectTransform or camera yields
        // Vector2.zero, which scores the item as if it sat at the screen origin.
        return RectTransformUtility.WorldToScreenPoint(cam, (corners[0] + corners[2]) * 0.5f);
    }

    // —— 候选收集 —— 仅可见网格，遍历当前页的 itemDatas。
    static List<BagItem> CollectVisibleItems()
    {
        // Items are appended grid by grid in this fixed order, and because scoring compares with
        // strict less-than, ties go to the item added first.
        var result = new List<BagItem>();
        TryAddGridItems(PlayerBagGrid.Instance, result);
        TryAddGridItems(StorageBagGrid.Instance, result);
        TryAddGridItems(QuickBagGrid.Instance, result);
        TryAddGridItems(TempBagGrid.Instance, result);
        TryAddGridItems(TempStorageBagGrid.Instance, result);
        TryAddGridItems(MineCartBagGrid.Instance, result);
        TryAddGridItems(ForgeBagGrid.Instance, result);
        TryAddGridItems(ForgeSmeltBagGrid.Instance, result);
        TryAddGridItems(ForgeReforgeBagGrid.Instance, result);
        TryAddGridItems(ShopBuyBagGrid.Instance, result);
        TryAddGridItems(ShopSellBagGrid.Instance, result);
        TryAddGridItems(SynthBagGrid.Instance, result);
        TryAddGridItems(ConverterBagGrid.Instance, result);
        TryAddGridItems(TailorBagGrid.Instance, result);
        TryAddGridItems(FailCartBagGrid.Instance, result);
        return result;
    }

    static void TryAddGridItems(BaseBagGrid grid, List<BagItem> dst)
    {
        // Skips grids that do not exist or are inactive, and the page check makes an out-of-range
        // currentPage add nothing.
        if (grid == null || !grid.isActiveAndEnabled) return;
        int page = grid.currentPage;
        if (grid.itemDatas == null || page < 0 || page >= grid.itemDatas.Count) return;
        foreach (var it in grid.itemDatas[page])
        {
            // Null entries and items hidden in the hierarchy are left out.
            if (it != null && it.gameObject.activeInHierarchy) dst.Add(it);
        }
    }

    // —— 命中/方向挑选 —— 屏幕坐标评分（轴向偏差 + 距离加权）
    static BagItem FindItemAtScreenPoint(Vector2 screen, List<BagItem> items)
    {
        BagItem best = null;
        // Starting from the squared hit radius means only items whose centers lie strictly within
        // 72 px qualify; null means nothing is under the cursor.
        float bestDist = CursorHitRadius * CursorHitRadius;
        foreach (var it in items)
        {
            float d = (GetItemScreenCenter(it) - screen).sqrMagnitude;
            if (d < bestDist) { bestDist = d; best = it; }
        }
        return best;
    }

    static BagItem FindNearestItemToScreenPoint(Vector2 screen, List<BagItem> items)
    {
        BagItem best = null;
        float bestD = float.MaxValue;
        foreach (var it in items)
        {
            float d = (GetItemScreenCenter(it) - screen).sqrMagnitude;
            if (d < bestD) { bestD = d; best = it; }
        }
        return best;
    }

    static BagItem FindFirstInScreenDirection(Vector2 fromScreen, Vector2Int dir, List<BagItem> items)
    {
        BagItem best = null;
        float bestScore = float.MaxValue;
        foreach (var it in items)
        {
            if (it == null) continue;
            Vector2 p = GetItemScreenCenter(it);
            Vector2 delta = p - fromScreen;
            // A non-positive dot product drops items behind the start point or exactly
            // perpendicular to the direction.
            if (delta.x * dir.x + delta.y * dir.y <= 0f) continue;
            // For a unit axis direction this cross product is the perpendicular offset from the
            // line through the start point.
            float axial = Mathf.Abs(delta.x * dir.y - delta.y * dir.x);
            // Sideways offset costs double: pressing right with candidates at offsets (100, 30)
            // and (150, 0) gives 30*2+104.4=164.4 against 0+150=150, so the farther but
            // straight-ahead item wins.
            float score = axial * 2f + delta.magnitude;
            if (score < bestScore) { bestScore = score; best = it; }
        }
        return best;
    }

    /// <summary>
    /// Same scoring as FindFirstInScreenDirection, but measured from the current item's center and
    /// never returning that item.
    /// </summary>
    static BagItem FindClosestInScreenDirection(Vector2 fromScreen, Vector2Int dir, List<BagItem> items, BagItem current)
    {
        BagItem best = null;
        float bestScore = float.MaxValue;
        foreach (var it in items)
        {
            if (it == null || it == current) continue;
            Vector2 p = GetItemScreenCenter(it);
            Vector2 delta = p - fromScreen;
            if (delta.x * dir.x + delta.y * dir.y <= 0f) continue;
            float axial = Mathf.Abs(delta.x * dir.y - delta.y * dir.x);
            float score = axial * 2f + delta.magnitude; // 越小越好：方向越正越靠近，优先最直接最近的那件
            if (score < bestScore) { bestScore = score; best = it; }
        }
        return best;
    }

    static Vector2Int ReadNavDirection()
    {
        // A discrete navigation press this frame takes priority over the stick.
        var nav = GameInput.NavigateDirPressedThisFrame();
        if (nav != Vector2Int.zero) return nav;
        var pad = GameInput.GetEffectiveGamepad();
        if (pad == null) return Vector2Int.zero;
        var stick = GetSnapStickValue(pad);
        if (stick.magnitude < SnapStickDeadzone) return Vector2Int.zero;
        // The dominant axis picks one of four directions, with a tie going horizontal; a stick at
        // (0.5, -0.6) has magnitude 0.78, past the deadzone, and |y| is larger, so the result is
        // down.
        if (Mathf.Abs(stick.x) >= Mathf.Abs(stick.y))
            return stick.x >= 0 ? Vector2Int.right : Vector2Int.left;
        return stick.y >= 0 ? Vector2Int.up : Vector2Int.down;
    }
}
