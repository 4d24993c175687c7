/*
 * Adds gamepad control to the album panel on the same GameObject. It runs only while the input
 * mode is gamepad. It watches the panel's selected tab, and when the tab changes it re-resolves
 * the grid layout and scroll view. On the following frame it selects the first item. After that,
 * each frame handles directional moves on a cooldown, the South button and the East button. East
 * closes the top UI. Moves select items through UIAlbum.SelectGridItemAt, then scroll the grid so
 * the chosen row is visible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UIAlbum 手柄导航。
/// 关键词：
///   Tab 切换：交给 UseDirectionalNav 自己处理（气泡带动焦点）。
///   Tab 进入 Grid：监听 CurSelectTabIndex 变化，合成一次性 Enter；
///   Grid 内：方向键移动选中网格项（替代鼠标点击），A 确认首项不触发其他按钮；
///   ScrollRect 滚动：检测选中项越界时把 ScrollRect 滚到位（quantize）。
///   B 关闭图鉴页
/// 不假设 Grid 结构；通过 UIAlbum.GridItems + 其父节点上的 Grid/ScrollRect 组件定位。
/// </summary>
[RequireComponent(typeof(UseDirectionalNav))]
public sealed class UIAlbumGamepadNav : MonoBehaviour
{
    /// <summary>
    /// Minimum number of unscaled seconds between two grid moves.
    /// </summary>
    [Header("选中高亮色（格子边框 / 缩放已由 UIAlbumGridItem.IsSelect 处理）")]
    [SerializeField] private float navCooldown = 0.18f;

    /// <summary>
    /// Must sit on the same GameObject as the album, otherwise Update always returns early.
    /// </summary>
    private UIAlbum _album;
    private ScrollRect _scrollRect;
    private GridLayoutGroup _glg;

    // -2 表示"需要切到 Grid 后默认选中首项"；-1 起算
    private int _gridIndex = -1;

    private int _lastTabIndex = -1;

    private float _nextNavTime;

    /// <summary>
    /// Static fields shared by every instance, so each button press is handled at most once per
    /// frame across all instances.
    /// </summary>
    private static int _southConsumedFrame = -1;
    private static int _eastConsumedFrame = -1;

    private void Awake()
    {
        _album = GetComponent<UIAlbum>();
    }

    private void OnEnable()
    {
        _nextNavTime = 0f;
        ResolveGridRefs();
        _gridIndex = -1;
        _lastTabIndex = -1;
    }

    private void Update()
    {
        if (!InputModeState.IsGamepad) return;
        if (_album == null) return;

        int tab = _album.CurSelectTabIndex;
        // On a tab change, it refreshes references and returns, deferring the first-item selection
        // to the next frame.
        if (tab != _lastTabIndex)
        {
            _lastTabIndex = tab;
            ResolveGridRefs();
            _gridIndex = -2;
            return;
        }

        if (_gridIndex == -2)
        {
            // With no items, only East is checked, and _gridIndex stays -2 until items appear.
            if (_album.GridItems != null && _album.GridItems.Count > 0)
                SelectItem(0);
            else
                HandleCancel();
            return;
        }

        HandleGridNav();
        HandleConfirm();
        HandleCancel();
    }

    // -------- Grid 导航 --------

    private void HandleGridNav()
    {
        var items = _album.GridItems;
        if (items == null || items.Count == 0) return;
        if (Time.unscaledTime < _nextNavTime) return;

        Vector2Int dir = GameInput.NavigateDirPressedThisFrame();
        if (dir == Vector2Int.zero) return;

        int cols = GetColumnCount();
        int total = items.Count;
        // Before any selection, moves are computed from item 0.
        int cur = _gridIndex < 0 ? 0 : _gridIndex;
        int target = cur;

        // Horizontal input wins over vertical. For example, with 4 columns and cur = 5, right
        // gives 6, up gives 1 and down gives 9.
        if (dir.x > 0) target = cur + 1;
        else if (dir.x < 0) target = cur - 1;
        else if (dir.y > 0) target = cur - cols;
        else if (dir.y < 0) target = cur + cols;

        // Clamping keeps moves inside the list, so up from row 0 lands on item 0 and down from the
        // last row lands on the last item.
        target = Mathf.Clamp(target, 0, total - 1);
        // A move that lands back on the current item does not reset the cooldown.
        if (target == _gridIndex && _gridIndex >= 0) return;

        _nextNavTime = Time.unscaledTime + navCooldown;
        SelectItem(target);
    }

    private void HandleConfirm()
    {
        if (!GameInput.ButtonSouthPressedThisFrame()) return;
        if (_southConsumedFrame == Time.frameCount) return;
        _southConsumedFrame = Time.frameCount;

        // 选中状态下再按 A：保持已选中即可；这里不需要额外动作。
        // 整体导航点击会已经通过 SelectItem 触发了 OnItemClicked 中的预览刷新。
    }

    private void HandleCancel()
    {
        if (!GameInput.ButtonEastPressedThisFrame()) return;
        if (_eastConsumedFrame == Time.frameCount) return;
        _eastConsumedFrame = Time.frameCount;
        UISingleton<UIManager>.Instance.CloseTopUI();
        // CloseTopUI 会 OnDisable 此组件；下帧不会再处理导航
    }

    // -------- 选中 --------

    private void SelectItem(int index)
    {
        var items = _album.GridItems;
        if (items == null || index < 0 || index >= items.Count) return;

        _gridIndex = index;
        _album.SelectGridItemAt(index);
        ScrollToItem(index);
    }

    // -------- ScrollRect 越界回滚（quantize） --------

    private void ScrollToItem(int index)
    {
        if (_scrollRect == null || _glg == null) return;

        var content = _scrollRect.content;
        var viewport = _scrollRect.viewport;
        float contHeight = content.rect.height;
        float viewHeight = viewport.rect.height;
        // Content that fits inside the viewport needs no scrolling.
        if (contHeight <= viewHeight) return;

        int cols = GetColumnCount();
        int row = index / cols;

        // Example: padding 10, cell height 100, spacing 10, row 2 gives itemTop 230 and itemBottom
        // 330. With content 600 and viewport 300, maxScroll is 300. At position 1, the visible
        // range is 0 to 300, so targetTop becomes 30 and the position becomes 0.9.
        float itemTop = _glg.padding.top + row * (_glg.cellSize.y + _glg.spacing.y);
        float itemBottom = itemTop + _glg.cellSize.y;

        float maxScroll = contHeight - viewHeight;
        // Normalized position 1 is the top, so it is converted to a pixel offset from the top.
        float visibleTop = (1f - _scrollRect.verticalNormalizedPosition) * maxScroll;
        float visibleBottom = visibleTop + viewHeight;

        float targetTop = visibleTop;
        if (itemTop < visibleTop)
            targetTop = itemTop;
        else if (itemBottom > visibleBottom)
            targetTop = itemBottom - viewHeight;

        _scrollRect.verticalNormalizedPosition = 1f - Mathf.Clamp01(targetTop / maxScroll);
    }

    // -------- 结构解析 --------

    private int GetColumnCount()
    {
        // Without a layout group it falls back to 3 columns.
        if (_glg == null) return 3;
        if (_glg.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            return _glg.constraintCount;

        float width = ((RectTransform)_glg.transform).rect.width;
        if (width <= 0 && _scrollRect != null) width = _scrollRect.viewport.rect.width;
        if (width <= 0) width = 240f;

        float cellW = _glg.cellSize.x + _glg.spacing.x;
        // Example: width 240, spacing 10, padding 5 and 5, cell width 70 give available 240 and a
        // step of 80, so there are 3 columns. The result is never below 1.
        float available = width + _glg.spacing.x - _glg.padding.left - _glg.padding.right;
        return Mathf.Max(1, Mathf.FloorToInt(available / cellW));
    }

    private void ResolveGridRefs()
    {
        if (_album == null) return;
        var items = _album.GridItems;
        if (items != null && items.Count > 0)
        {
            // Prefers the live grid items' parent. When the grid is empty, it falls back to
            // searching children, including inactive ones.
            var parent = items[0].transform.parent;
            _glg = parent.GetComponent<GridLayoutGroup>();
            _scrollRect = parent.GetComponentInParent<ScrollRect>();
            return;
        }

        _glg = GetComponentInChildren<GridLayoutGroup>(true);
        _scrollRect = GetComponentInChildren<ScrollRect>(true);
    }
}
