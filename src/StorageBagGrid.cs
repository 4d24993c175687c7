/*
 * Builds and runs a multi-page storage grid. The page count comes from saved data, each page gets
 * a full maxSize grid of slots, and saved storage items are placed back on load. UpdatePage grows
 * or shrinks the per-page slot dictionaries and item lists to match the current total, then
 * UpdateTitle and RebuildPageBar refresh the page text and the generated page-number buttons.
 * Paging input (left/right actions, mouse wheel, button clicks) is consumed only when a hosting UI
 * allows it. After loading, each item change rewrites the whole saved storage list, passes shop
 * item prices to UsePlayerGold and saves.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// 通用仓储背包类（支持节点扩容：未解锁/已解锁/当前页）
/// </summary>
public class StorageBagGrid : BaseBagGrid
{
  [SerializeField] private Image Bg;
  [SerializeField] private TextMeshProUGUI txtPage;

  /// <summary>
  /// 页码条 UI 参数：按可用宽度动态计算槽位数与按钮尺寸。
  /// 翻页由快捷键、鼠标滚轮和页码按钮完成。
  /// </summary>
  [Header("页码条")]
  [SerializeField] private RectTransform pageBarRoot;
  /// <summary>
  /// Height is applied both when the bar root is created in code and on every rebuild; the bottom
  /// offset is applied only when the root is created here.
  /// </summary>
  [SerializeField] private float pageBarHeight = 8f;
  [SerializeField] private float pageBarBottom = 2f;
  /// <summary>
  /// Side padding is subtracted twice, once per side, both from the created root's width and from
  /// the width used to fit buttons.
  /// </summary>
  [SerializeField] private float pageBarSidePadding = 3f;
  /// <summary>单个页码按钮方框边长（参考背包槽位尺寸 16×16，页码条上缩小）</summary>
  [SerializeField] private float pageBtnSize = 8f;
  /// <summary>
  /// Spacing enters both the button-count formula and the centered x positions; the border is
  /// raised to at least 1 when insetting each button's fill.
  /// </summary>
  [SerializeField] private float pageBtnSpacing = 1.5f;
  [SerializeField] private float pageBtnBorder = 1f;

  // ── 页码按钮配色（当前页 = 暖色；有物品 = 米色；无物品 = 暗色）──
  [SerializeField] private Color pageHasBg = new Color(58f / 255f, 38f / 255f, 32f / 255f, 1f);
  [SerializeField] private Color pageHasBorder = new Color(122f / 255f, 90f / 255f, 68f / 255f, 1f);
  [SerializeField] private Color pageHasText = new Color(232f / 255f, 208f / 255f, 176f / 255f, 1f);
  [SerializeField] private Color pageEmptyBg = new Color(46f / 255f, 29f / 255f, 24f / 255f, 1f);
  [SerializeField] private Color pageEmptyBorder = new Color(74f / 255f, 52f / 255f, 40f / 255f, 1f);
  [SerializeField] private Color pageEmptyText = new Color(106f / 255f, 80f / 255f, 64f / 255f, 1f);
  [SerializeField] private Color pageSelectedBg = new Color(232f / 255f, 168f / 255f, 74f / 255f, 1f);
  [SerializeField] private Color pageSelectedBorder = new Color(196f / 255f, 122f / 255f, 40f / 255f, 1f);
  [SerializeField] private Color pageSelectedText = new Color(58f / 255f, 38f / 255f, 32f / 255f, 1f);

  // 页码条按钮及其组件（与生成结果一一对应）
  private readonly List<Button> _pageButtons = new List<Button>();
  private readonly List<Image> _pageBtnBorders = new List<Image>();
  private readonly List<Image> _pageBtnFills = new List<Image>();
  private readonly List<TextMeshProUGUI> _pageBtnLabels = new List<TextMeshProUGUI>();
  /// <summary>
  /// 每个页码按钮对应的实际目标页索引：
  ///  = -1 表示是"…"省略按钮（点击跳到最后可见编号页的下一页）；
  ///  ≥ 0 表示点击后直接跳到该页。
  ///  这样省略按钮不影响当前页码显示。
  /// </summary>
  private readonly List<int> _pageBtnTargets = new List<int>();

  // 已构建时记录的快照，用于判断是否需要重建
  private int _builtPageCount = -1;
  private int _builtCurrentPage = -1;

  /// <summary>
  /// Receives the total page count from GetPage, not the shown page index; the shown page is the
  /// inherited currentPage.
  /// </summary>
  private int curPage;
  /// <summary>
  /// Unscaled time before which wheel paging is ignored, so a continuous scroll turns at most one
  /// page per ScrollPageCooldown seconds regardless of time scale.
  /// </summary>
  private float _scrollCooldownUntil;
  private const float ScrollPageCooldown = 0.08f;

  /// <summary>
  /// Assigned in InitData.
  /// </summary>
  public static StorageBagGrid Instance { get; private set; }

  public void FlipBg(bool value = true)
  {
  }

  #region 生命周期

  /// <summary>
  /// Re-syncs the page count on every enable because the saved total may differ from what was
  /// built; the second RebuildPageBar usually hits the snapshot check and only recolors.
  /// </summary>
  public override void OnEnable()
  {
    base.OnEnable();
    UpdatePage();
    RebuildPageBar();
  }

  #endregion

  public int GetPage()
  {
    // Returns the total number of pages, not the current page.
    return AppData.GetStorageTotalPage();
  }

  private void UpdatePage()
  {
    // Pages are only added or removed at the end, so existing pages keep their slots and items;
    // e.g. going from 3 built pages to 5 builds pages 3 and 4, going from 5 to 3 removes pages 4
    // then 3.
    int targetPage = GetPage();
    int builtPage = slots.Count;
    // 差异化更新
    if (targetPage > builtPage)
    {
      for (int i = builtPage; i < targetPage; i++)
      {
        slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
        itemDatas.Add(new List<BagItem>());
        CreateSlotsForPage(i);
      }
    }
    else if (targetPage < builtPage)
    {
      // Walking down from the highest index keeps the lower indices valid while RemoveAt shrinks
      // both lists.
      for (int i = builtPage - 1; i >= targetPage; i--)
      {
        foreach (var slot in slots[i].Values)
        {
          if (slot != null)
            Destroy(slot.gameObject);
        }

        slots.RemoveAt(i);
        itemDatas.RemoveAt(i);
      }
    }

    // 记录当前总页数快照
    curPage = targetPage;
    // Both refreshes read slots.Count, so they must run after the lists are resized.
    UpdateTitle();
    RebuildPageBar();
  }

  private void CreateSlotsForPage(int pageIndex)
  {
    // Every page shares slotContent and the same positions: column x sits at
    // x*(slotSize+slotSpace) and row y goes downward, so with size 16 and space 1 cell (2,3) lands
    // at (34, -51).
    for (int x = 0; x < maxSize.x; x++)
    {
      for (int y = 0; y < maxSize.y; y++)
      {
        GameObject obj = Instantiate(bagGridSlotPrefab, slotContent);
        obj.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(x * (slotSize + slotSpace),
          -y * (slotSize + slotSpace));
        // The slot image is turned off, so the slot backgrounds are not drawn.
        obj.GetComponent<Image>().enabled = false;
        Vector2Int gridPos = new Vector2Int(x, y);
        BagGridSlot slot = obj.GetComponent<BagGridSlot>();
        slot.gridPos = gridPos;
        slot.SetSize(new Vector2Int(slotSize, slotSize));
        slot.SetOpen();
        SetLayer(obj.transform, ItemLayer.Ground);
        // RegisterSlot keys each slot by page index and grid position, matching the dictionary
        // added for that page.
        RegisterSlot(pageIndex, gridPos, slot);
      }
    }
  }

  public override void InitData()
  {
    // Size and spacing are fixed here before any slot is built, overriding whatever the inspector
    // held.
    Instance = this;
    slotSize = 16;
    slotSpace = 1;

    int initPage = GetPage();
    curPage = initPage;
    for (int i = 0; i < initPage; i++)
    {
      slots.Add(new Dictionary<Vector2Int, BagGridSlot>());
      itemDatas.Add(new List<BagItem>());
      CreateSlotsForPage(i);
    }

    // While this flag is set, OnPlaceItemChange skips saving and the shop gold handling, so
    // restoring items neither rewrites the save nor spends gold.
    isInitializing = true;
    foreach (var item in AppData.saveData.StorageItems)
    {
      GameObject obj = Instantiate(itemPrefab, slotContent);
      BagItem bagItem = obj.GetComponent<BagItem>();
      bagItem.positionInBag = item.pos;
      bagItem.BagItemBase = item.GetItemData();
      bagItem.curBagGrid = this;
      bagItem.OriginalGrid = this;

      bagItem.FitToContent(false);
      bagItem.SetRationAngle(item.rotationAngle);
      SetLayer(bagItem.transform, bagItem.BagItemBase.ItemLayer);
      // The saved page index chooses which page the item is restored to.
      PlaceItemAt(item.page, item.pos, bagItem);
    }

    isInitializing = false;

    // ─── 页码条初始化 ───
    EnsurePageBarRoot();
    UpdateTitle();
    RebuildPageBar();
  }

  public override void OnUpdate()
  {
    base.OnUpdate();
    // Base update still runs every frame; only the paging part is gated.
    if (!CanConsumePagingInput())
    {
      return;
    }

    // Left wins over right in the same frame, but the wheel is still checked afterward, so one
    // frame can turn two pages.
    if (GameInput.UILeftPressed())
    {
      ClickPrevPage();
    }
    else if (GameInput.UIRightPressed())
    {
      ClickNextPage();
    }

    // 鼠标滚轮翻页
    HandleMouseWheelPaging();
  }

  private bool CanConsumePagingInput()
  {
    // When one of the known host UIs is open, UIManager decides; with no host found, paging is
    // allowed only while this object is active in the hierarchy.
    var pagingInputHost = ResolvePagingInputHost();
    if (pagingInputHost != null)
    {
      if (UISingleton<UIManager>.Instance == null ||
          !UISingleton<UIManager>.Instance.CanEmbeddedBagGridConsumePagingInput(pagingInputHost))
      {
        return false;
      }
    }
    else if (!gameObject.activeInHierarchy)
    {
      return false;
    }

    return true;
  }

  private void HandleMouseWheelPaging()
  {
    // 仅键鼠模式生效
    if (!InputModeState.IsMouseKeyboard)
      return;
    // Cooldown uses unscaled time so it still expires while the game is paused.
    if (Time.unscaledTime < _scrollCooldownUntil)
      return;
    // Wheel input only pages when the pointer is over this grid's own rect.
    if (!IsPointerOverStorage())
      return;

    var scroll = 0f;
    if (Mouse.current != null)
      scroll = Mouse.current.scroll.ReadValue().y;

    // 兼容旧输入 API：InputSystem 没有返回滚轮时再读一次 legacy 值
    if (Mathf.Abs(scroll) < 0.01f)
      scroll = Input.mouseScrollDelta.y;

    if (Mathf.Abs(scroll) < 0.01f)
      return;

    // Scrolling up (positive y) goes to the previous page, scrolling down to the next.
    if (scroll > 0f)
      ClickPrevPage();
    else
      ClickNextPage();

    // The cooldown starts only after a scroll actually turned a page.
    _scrollCooldownUntil = Time.unscaledTime + ScrollPageCooldown;
  }

  private bool IsPointerOverStorage()
  {
    var rt = transform as RectTransform;
    if (rt == null)
      return false;

    // Uses UIManager's pointer position rather than reading the mouse directly.
    var screenPos = UIManager.GetUIScreenPointerPosition();
    var canvas = GetComponentInParent<Canvas>();
    Camera eventCamera = null;
    // Overlay canvases need a null camera for RectangleContainsScreenPoint; other render modes use
    // the canvas camera, falling back to Camera.main.
    if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay)
    {
      eventCamera = canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
    }

    return RectTransformUtility.RectangleContainsScreenPoint(rt, screenPos, eventCamera);
  }

  private GameObject ResolvePagingInputHost()
  {
    // Hosts are checked in a fixed order and the first one UIManager reports as open wins; null
    // means no host is open or UIManager is missing.
    var uiManager = UISingleton<UIManager>.Instance;
    if (uiManager == null)
    {
      return null;
    }

    if (UISingleton<UIStorage>.Instance != null &&
        uiManager.HasUI(UISingleton<UIStorage>.Instance.gameObject))
    {
      return UISingleton<UIStorage>.Instance.gameObject;
    }

    if (UISingleton<UIForge>.Instance != null &&
        uiManager.HasUI(UISingleton<UIForge>.Instance.gameObject))
    {
      return UISingleton<UIForge>.Instance.gameObject;
    }

    if (UISingleton<UIShop>.Instance != null &&
        uiManager.HasUI(UISingleton<UIShop>.Instance.gameObject))
    {
      return UISingleton<UIShop>.Instance.gameObject;
    }

    if (UISingleton<UIMineCart>.Instance != null &&
        uiManager.HasUI(UISingleton<UIMineCart>.Instance.gameObject) &&
        UISingleton<UIMineCart>.Instance.isShowStorage)
    {
      return UISingleton<UIMineCart>.Instance.gameObject;
    }

    if (UISingleton<UISynth>.Instance != null &&
        uiManager.HasUI(UISingleton<UISynth>.Instance.gameObject))
    {
      return UISingleton<UISynth>.Instance.gameObject;
    }

    return null;
  }


  public override bool CanPlaceItemHandle(BagItem item)
  {
    // Only items coming from the shop buy or sell grids are checked: with 30 gold and a price of
    // 40 the result is -10 and placement is refused, while equal amounts leave 0 and pass. Items
    // from any other grid are accepted.
    if (item.OriginalGrid != null)
    {
      if (item.OriginalGrid == ShopBuyBagGrid.Instance || item.OriginalGrid == ShopSellBagGrid.Instance)
      {
        if (AppData.saveData.playerGold - item.GetRealPrice() < 0)
        {
          return false;
        }
      }
    }

    return true;
  }

  public override void OnPlaceRejected(BagItem item)
  {
    // The prompt appears only when the gold check is the reason for rejection; other rejections
    // show nothing here.
    if (!CanPlaceItemHandle(item))
    {
      InfoPromptManager.Instance.Show(
        Singleton<DataSource>.Instance.promptsDatabase
          .GetData("你没有足够的金币").Content, 2f);
    }
  }

  /// <summary>
  /// 跳转到指定页并刷新页码显示
  /// </summary>
  /// <param name="page"></param>
  public override void GoToPage(int page)
  {
    // UpdateTitle runs after the base switch so the text and the bar read the new currentPage.
    base.GoToPage(page);
    UpdateTitle();
  }

  public void ClickNextPage()
  {
    // NextPage and PrevPage come from the base grid; the title refresh afterward also rebuilds the
    // bar when the current page changed.
    NextPage();
    UpdateTitle();
  }

  public void ClickPrevPage()
  {
    PrevPage();
    UpdateTitle();
  }

  public void ClickGoToPage(int page)
  {
    // Out-of-range and same-page requests return before the click sound, so clicking the current
    // page is silent.
    if (page < 0 || page >= slots.Count)
      return;
    if (page == currentPage)
      return;
    AudioManager.Instance.PlaySound(AudioHash.Menu_Click, 1f, 1);
    GoToPage(page);
  }

  /// <summary>
  /// 刷新页码文本（当前页/总页数）并刷新页码条高亮。
  /// </summary>
  public void UpdateTitle()
  {
    if (txtPage != null)
    {
      // Shows a 1-based page over the total, e.g. currentPage 0 with 4 pages reads 1/4.
      txtPage.text = ((currentPage + 1) + "/" + slots.Count);
    }

    RefreshPageBarSelection();
  }

  #region 页码条

  private void EnsurePageBarRoot()
  {
    // An assigned field wins, then an existing child named PageBar, and only then a new root
    // anchored across the bottom edge.
    if (pageBarRoot != null) return;

    var existing = transform.Find("PageBar");
    if (existing != null)
    {
      // If that child is not a RectTransform the field stays null and RebuildPageBar returns
      // without building.
      pageBarRoot = existing as RectTransform;
      return;
    }

    GameObject go = new GameObject("PageBar", typeof(RectTransform));
    go.layer = gameObject.layer;
    pageBarRoot = go.GetComponent<RectTransform>();
    pageBarRoot.SetParent(transform, false);
    pageBarRoot.anchorMin = new Vector2(0f, 0f);
    pageBarRoot.anchorMax = new Vector2(1f, 0f);
    pageBarRoot.pivot = new Vector2(0.5f, 0f);
    pageBarRoot.anchoredPosition = new Vector2(0f, pageBarBottom);
    // Negative width delta with full-width anchors insets the bar by the side padding on each
    // side.
    pageBarRoot.sizeDelta = new Vector2(-pageBarSidePadding * 2f, pageBarHeight);
  }

  /// <summary>
  /// 按节点总数重建页码按钮，自动铺满整条可用宽度（宽屏时可多页一起显示）。
  ///
  /// 计算规则：
  ///  1）可用宽度 = 背包宽度 (rect.width) - 左右 padding；
  ///  2）可容纳槽位数 = floor((可用宽度 + 间距) / (按钮边长 + 间距))，至少为 1；
  ///  3）可容纳槽位数 &lt; 总页数时，最后一个槽位保留为“…”，点击后跳到最后可见编号页的下一页。
  /// </summary>
  private void RebuildPageBar()
  {
    EnsurePageBarRoot();
    if (pageBarRoot == null) return;

    int pageCount = slots.Count;
    if (pageCount <= 0) return;

    // Width falls back to sizeDelta and then to a fixed 208 while layout has not produced a usable
    // width (under 1).
    float availableWidth = ((RectTransform)transform).rect.width;
    if (availableWidth < 1f)
      availableWidth = ((RectTransform)transform).sizeDelta.x;
    if (availableWidth < 1f)
      availableWidth = 208f;

    float innerWidth = Mathf.Max(1f, availableWidth - pageBarSidePadding * 2f);
    pageBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, innerWidth);
    pageBarRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, pageBarHeight);

    float numberSize = pageBtnSize;
    // With innerWidth 202, button size 8 and spacing 1.5: floor(203.5 / 9.5) = 21 buttons fit.
    int maxNumberSlots = Mathf.Max(
      1,
      Mathf.FloorToInt((innerWidth + pageBtnSpacing) / (numberSize + pageBtnSpacing))
    );

    // E.g. 30 pages over 21 buttons needs the ellipsis, leaving 20 numbered buttons plus one
    // ellipsis button.
    bool needEllipsis = pageCount > maxNumberSlots;

    int numberSlots = needEllipsis
      ? Mathf.Max(1, maxNumberSlots - 1)
      : pageCount;

    // 总宽放不下时压缩按钮尺寸
    if (!needEllipsis)
    {
      // This shrink can only happen with a single page on a bar narrower than one button, e.g.
      // innerWidth 5 gives numberSize 5, which the floor below raises to 6.
      if (pageCount * numberSize + (pageCount - 1) * pageBtnSpacing > innerWidth && pageCount > 0)
      {
        numberSize = (innerWidth - (pageCount - 1) * pageBtnSpacing) / pageCount;
      }

      numberSlots = pageCount;
    }
    else
    {
      // Spacing is counted numberSlots times because numberSlots + 1 buttons have that many gaps;
      // this only overflows when the bar fits fewer than two buttons.
      float totalNeeded = (numberSlots + 1) * numberSize + numberSlots * pageBtnSpacing;
      if (totalNeeded > innerWidth)
      {
        numberSize = (innerWidth - numberSlots * pageBtnSpacing) / (numberSlots + 1);
      }
    }

    // Buttons never go below 6 units, even after shrinking.
    numberSize = Mathf.Max(6f, numberSize);

    List<int> visiblePages = BuildVisiblePageList(pageCount, numberSlots, currentPage, needEllipsis);
    int slotCount = visiblePages.Count;

    // 快照未变化时无需重建
    if (_builtPageCount == pageCount &&
        _builtCurrentPage == currentPage &&
        _pageButtons.Count == slotCount)
    {
      RefreshPageBarSelection();
      return;
    }

    // ─── 清理旧按钮 ───
    for (int i = pageBarRoot.childCount - 1; i >= 0; i--)
    {
      // Unity destroys these at the end of the frame, so the lists are cleared right away to keep
      // lookups on the new buttons only.
      Destroy(pageBarRoot.GetChild(i).gameObject);
    }

    _pageButtons.Clear();
    _pageBtnBorders.Clear();
    _pageBtnFills.Clear();
    _pageBtnLabels.Clear();
    _pageBtnTargets.Clear();

    // ─── 重算整条起始坐标以居中（按实际槽位 = 编号槽 + 可能的省略槽）──
    float startX = -(slotCount * numberSize + Mathf.Max(0, slotCount - 1) * pageBtnSpacing) * 0.5f + numberSize * 0.5f;

    // Falls back to the default font when no pixel font is set, and leaves TextMeshPro's own font
    // if both are null.
    TMP_FontAsset pixelFontAsset = LanguageManager.CurrentPixelFont != null
      ? LanguageManager.CurrentPixelFont
      : LanguageManager.CurrentDefaultFont;

    for (int i = 0; i < slotCount; i++)
    {
      int targetPage = visiblePages[i];   // -1 == 省略槽
      GameObject go = new GameObject(targetPage >= 0 ? $"Page_{targetPage + 1}" : "Page_Ellipsis", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
      go.layer = gameObject.layer;

      var rt = go.GetComponent<RectTransform>();
      rt.SetParent(pageBarRoot, false);
      rt.anchorMin = new Vector2(0.5f, 0.5f);
      rt.anchorMax = new Vector2(0.5f, 0.5f);
      rt.pivot = new Vector2(0.5f, 0.5f);
      rt.sizeDelta = new Vector2(numberSize, numberSize);
      rt.anchoredPosition = new Vector2(startX + i * (numberSize + pageBtnSpacing), 0f);

      var border = go.GetComponent<Image>();
      // Buttons start in the empty colors; RefreshPageBarSelection at the end applies the real
      // state.
      border.color = pageEmptyBorder;
      border.raycastTarget = true;

      var btn = go.GetComponent<Button>();
      // No transition is used, so button colors come only from RefreshPageBarSelection.
      btn.transition = Selectable.Transition.None;
      btn.targetGraphic = border;

      // Copies the loop value into a local for the listener; -1 routes to ClickEllipsisPage,
      // anything else to ClickGoToPage.
      int captured = targetPage;
      btn.onClick.AddListener(() =>
      {
        if (captured < 0)
        {
          // 省略槽：点击跳到最后可见编号页的下一页
          ClickEllipsisPage();
          return;
        }

        ClickGoToPage(captured);
      });

      // 外层 Image 作为边框，内层填充色块区分页码状态
      float borderW = Mathf.Max(1f, pageBtnBorder);

      var fillGo = new GameObject("Fill", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
      fillGo.layer = gameObject.layer;
      var fillRt = fillGo.GetComponent<RectTransform>();
      fillRt.SetParent(rt, false);
      fillRt.anchorMin = Vector2.zero;
      fillRt.anchorMax = Vector2.one;
      // Insetting the fill by the border width lets the outer Image show only as a frame.
      fillRt.offsetMin = new Vector2(borderW, borderW);
      fillRt.offsetMax = new Vector2(-borderW, -borderW);

      var fill = fillGo.GetComponent<Image>();
      fill.color = pageEmptyBg;
      fill.raycastTarget = false;

      var labelGo = new GameObject("Label", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
      labelGo.layer = gameObject.layer;
      var labelRt = labelGo.GetComponent<RectTransform>();
      labelRt.SetParent(fillRt, false);
      labelRt.anchorMin = Vector2.zero;
      labelRt.anchorMax = Vector2.one;
      labelRt.offsetMin = Vector2.zero;
      labelRt.offsetMax = Vector2.zero;
      var label = labelGo.GetComponent<TextMeshProUGUI>();
      if (pixelFontAsset != null)
        label.font = pixelFontAsset;
      label.text = targetPage >= 0
        ? (targetPage + 1).ToString()
        : "…";
      label.alignment = TextAlignmentOptions.Center;
      label.color = pageEmptyText;
      label.raycastTarget = false;
      label.enableAutoSizing = true;
      label.fontSizeMin = 4f;
      // E.g. numberSize 8 gives a maximum of 7, while 6 gives 5.
      label.fontSizeMax = Mathf.Clamp(numberSize - 1f, 5f, 7f); // 像素字体真实尺寸最合适是 5~7px
      label.characterSpacing = -2f;

      _pageButtons.Add(btn);
      _pageBtnBorders.Add(border);
      _pageBtnFills.Add(fill);
      _pageBtnLabels.Add(label);
      _pageBtnTargets.Add(targetPage);
    }

    // The snapshot is recorded only after a full build, so early returns above leave it unchanged.
    _builtPageCount = pageCount;
    _builtCurrentPage = currentPage;
    RefreshPageBarSelection();
  }

  /// <summary>
  /// 根据 (总页数, 可用槽位数, 当前页, 是否需要省略号) 四个条件，
  /// 生成本次应当显示的"编号槽列表"。
  /// 规则：
  ///  - 无需省略号或页数 ≤ numberSlots 时直接把 0..N-1 全部铺满；
  ///  - 否则取以当前页为中心的滑动窗口 [windowStart, windowStart+numberSlots)；
  ///    窗口已覆盖最后一页时只返回编号页，
  ///    否则在编号串最后再追加一个省略槽（-1）。
  ///  - 与 RebuildPageBar 配合，实现“滑动窗口 + 省略号”的显示。
  /// </summary>
  private static List<int> BuildVisiblePageList(int pageCount, int numberSlots, int currentPage, bool needEllipsis)
  {
    var result = new List<int>(numberSlots + 1);

    if (!needEllipsis || pageCount <= numberSlots)
    {
      for (int i = 0; i < pageCount; i++)
        result.Add(i);
      return result;
    }

    // 编号槽数量 + 1 个省略槽，滑动窗口以当前页居中
    int maxNumber = numberSlots;
    // E.g. 30 pages, 20 numbered buttons, current page 15: start = clamp(5, 0, 10) = 5, giving
    // pages 5..24 followed by the ellipsis.
    int windowStart = Mathf.Clamp(currentPage - maxNumber / 2, 0, pageCount - maxNumber);
    // With current page 25 the start clamps to 10, the window 10..29 reaches the last page, and no
    // ellipsis is added.
    if (windowStart + maxNumber >= pageCount)
    {
      // 窗口已到末尾，退到最后一个窗口（不带省略槽，直接给出全部有编号页）
      windowStart = pageCount - maxNumber;
      for (int i = 0; i < maxNumber; i++)
        result.Add(windowStart + i);
      return result;
    }

    for (int i = 0; i < maxNumber; i++)
      result.Add(windowStart + i);
    result.Add(-1);
    return result;
  }

  /// <summary>
  /// 省略号按钮被点击时跳到"最后一个可见编号页 + 1"，超出时取最后一页。
  /// </summary>
  private void ClickEllipsisPage()
  {
    // Takes the last non-negative target on the current buttons; e.g. visible pages 5..24 jump to
    // page 25, clamped to the last page.
    int lastVisibleNum = -1;
    for (int i = 0; i < _pageBtnTargets.Count; i++)
    {
      if (_pageBtnTargets[i] >= 0)
        lastVisibleNum = _pageBtnTargets[i];
    }
    int targetPage = lastVisibleNum + 1;
    if (targetPage >= slots.Count) targetPage = slots.Count - 1;
    ClickGoToPage(targetPage);
  }

  /// <summary>
  /// 按当前页及各页是否有物品刷新页码按钮配色；当前页变化时先重建页码条。
  /// </summary>
  private void RefreshPageBarSelection()
  {
    // Does nothing before the first build has created buttons.
    if (_pageButtons.Count == 0) return;

    // 当前页已变但页码条没重建过时先重建，避免高亮错页
    if (_builtCurrentPage != currentPage)
    {
      // The rebuild calls back here after updating its snapshot, so the colors still get applied.
      RebuildPageBar();
      return;
    }

    for (int i = 0; i < _pageButtons.Count; i++)
    {
      int btnTarget = _pageBtnTargets[i];
      bool isEllipsis = btnTarget < 0;
      // Current-page colors take priority over the has-items colors; the ellipsis always uses the
      // has-items colors.
      bool isCurrent = !isEllipsis && btnTarget == currentPage;
      // Bounds and null checks keep a button whose page has no item list from throwing.
      bool hasItems = !isEllipsis
                      && btnTarget < itemDatas.Count
                      && itemDatas[btnTarget] != null
                      && itemDatas[btnTarget].Count > 0;

      Color border, fill, text;
      if (isCurrent)
      {
        border = pageSelectedBorder;
        fill = pageSelectedBg;
        text = pageSelectedText;
      }
      else if (isEllipsis || hasItems)
      {
        border = pageHasBorder;
        fill = pageHasBg;
        text = pageHasText;
      }
      else
      {
        border = pageEmptyBorder;
        fill = pageEmptyBg;
        text = pageEmptyText;
      }

      if (_pageBtnBorders[i] != null)
        _pageBtnBorders[i].color = border;
      if (_pageBtnFills[i] != null)
        _pageBtnFills[i].color = fill;
      if (_pageBtnLabels[i] != null)
        _pageBtnLabels[i].color = text;
    }
  }

  #endregion


  #region 数据保存和读取

  public override void OnPlaceItemChange(BagItem item, bool isAdd)
  {
    if (!isInitializing)
    {
      // The saved list is rebuilt from every page's items in page order rather than patched, so
      // removals and moves are covered too.
      AppData.saveData.StorageItems.Clear();
      foreach (var list in itemDatas)
      {
        foreach (var i in list)
        {
          SaveItemData saveItemData = new SaveItemData(i);
          AppData.saveData.StorageItems.Add(saveItemData);
        }
      }

      if (item.OriginalGrid != null)
      {
        // For items from a shop grid, the price is passed to UsePlayerGold; materials then get a
        // random chance at one extra copy via AddItemByOrder.
        if (item.OriginalGrid == ShopBuyBagGrid.Instance || item.OriginalGrid == ShopSellBagGrid.Instance)
        {
          AppData.UsePlayerGold(item.GetRealPrice(), true);
          if (item.BagItemBase.ItemType == BagItemType.Materail)
          {
            // A probability of 0 never triggers because the roll must be strictly below it.
            if (UnityEngine.Random.Range(0f, 1f) < TalentManager.talentBonus.materialBuyOneGetOneProb)
            {
              AppData.AddItemByOrder(item.BagItemBase);
              InfoPromptManager.Instance.Show(
                Singleton<DataSource>.Instance.promptsDatabase
                  .GetData("触发买一送一").Content, 2f);
            }
          }
        }
      }

      AppData.SaveData();

      // Recolors the bar so pages that gained or lost items change color.
      RefreshPageBarSelection();
    }
  }

  #endregion
}
