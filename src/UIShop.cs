/*
 * Runs a shop screen that lays out the player bag, quick bar, storage and the shop's buy and sell
 * grids, and assigns each grid's click and drag callbacks so that items move between them while
 * gold is added or spent. Selling moves an item into the sell grid and adds its price. Buying,
 * from either shop grid, routes the item to storage, the quick bar or the bag and spends its
 * price. The flags isSell and isShowStorage record which left and right panels are showing, and
 * the OnClick methods keep the grids, button highlights and flags in step. Gamepad D-pad and
 * north-button presses in Update call those same methods, throttled by unscaled-time cooldowns.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIShop : UISingleton<UIShop>, IGamepadNorthPrimaryAction
{
    [SerializeField] private ChoicesButton btnBuy;
    [SerializeField] private ChoicesButton btnSell;

    [SerializeField] private ChoicesButton switchStorage;
    [SerializeField] private ChoicesButton switchBag;

    [SerializeField] private TextMeshProUGUI txtGold;

    /// <summary>
    /// True while the sell grid is shown in place of the buy grid; each sale callback checks it so
    /// the first sale switches the left panel to the sell grid.
    /// </summary>
    private bool isSell = false;
    /// <summary>
    /// True while storage replaces the player bag and quick bar on the right; it decides where
    /// items bought from either shop grid are placed.
    /// </summary>
    private bool isShowStorage = false;
    /// <summary>
    /// Unscaled time before which D-pad panel switches are ignored; resetting it to 0 lets the
    /// first press after opening act at once.
    /// </summary>
    private float _switchCooldownUntil;
    private float _actionCooldownUntil;

    private void Start()
    {

    }

    private void OnEnable()
    {
        // Each opening starts on the buy grid with the player bag shown, which matches the button
        // highlights set at the end of this method.
        isSell = false;
        isShowStorage = false;
        _switchCooldownUntil = 0f;
        _actionCooldownUntil = 0f;

        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.Shop;
            PlayerBagGrid.Instance.Show(new Vector2(150f, -15f));
            // A bag item is sold only if MoveItem succeeds; the price is read before the move, and
            // gold is added only on success, so a failed move costs nothing.
            PlayerBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                long price = bagItem.GetRealPrice();
                if (AppData.MoveItem(bagItem, PlayerBagGrid.Instance, ShopSellBagGrid.Instance, true, true))
                {
                    AppData.AddPlayerGold(price);

                    if (!isSell)
                    {
                        OnClickSell();
                    }
                }
            };
        }

        if (StorageBagGrid.Instance)
        {
            // Storage starts hidden because the bag is the default right panel; OnClickStorage
            // flips its background and shows it.
            StorageBagGrid.Instance.FlipBg();
            StorageBagGrid.Instance.Hide(false, true, true);
            StorageBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                long price = bagItem.GetRealPrice();
                if (AppData.MoveItem(bagItem, StorageBagGrid.Instance, ShopSellBagGrid.Instance, true, true))
                {
                    AppData.AddPlayerGold(price);

                    if (!isSell)
                    {
                        OnClickSell();
                    }
                }
            };
        }

        if (QuickBagGrid.Instance)
        {
            QuickBagGrid.Instance.Show(new Vector2(131.4f, 113.1f));
            QuickBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                long price = bagItem.GetRealPrice();
                if (AppData.MoveItem(bagItem, QuickBagGrid.Instance, ShopSellBagGrid.Instance, true, false))
                {
                    AppData.AddPlayerGold(price);

                    if (!isSell)
                    {
                        OnClickSell();
                    }
                }
            };
        }

        if (ShopBuyBagGrid.Instance)
        {
            ShopBuyBagGrid.Instance.Show(new Vector2(-167f, 0f));
            ShopBuyBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                bool isTransfered = false;
                long price = bagItem.GetRealPrice();

                // With storage showing, bought items go straight into storage, and any book among
                // them is recorded as an obtained note.
                if (isShowStorage)
                {
                    if (AppData.MoveItem(bagItem, ShopBuyBagGrid.Instance, StorageBagGrid.Instance, true, true))
                    {
                        AppData.UsePlayerGold(price);

                        if (bagItem.BagItemBase.ItemType == BagItemType.Prop && AppData.IsBookId((bagItem.BagItemBase as PropData).Id))
                        {
                            AppData.RecordNoteObtained((bagItem.BagItemBase as PropData).Id);
                        }
                    }
                }
                else
                {
                    // Otherwise the routing is: quick-use props try the quick bar first, then the
                    // bag, then storage. For example, a quick-use potion lands in storage if both
                    // the quick bar and the bag refuse it. Gold is spent only by the branch that
                    // succeeds, and nothing is spent if all of them fail.
                    if (bagItem.BagItemBase.ItemType == BagItemType.Prop && (bagItem.BagItemBase as PropData).IsQuickUse)
                    {
                        isTransfered = AppData.MoveItem(bagItem, ShopBuyBagGrid.Instance, QuickBagGrid.Instance, false, false);
                        if (isTransfered)
                        {
                            AppData.UsePlayerGold(price);
                        }
                    }

                    if (!isTransfered)
                    {
                        if (AppData.MoveItem(bagItem, ShopBuyBagGrid.Instance, PlayerBagGrid.Instance, false, true))
                        {
                            AppData.UsePlayerGold(price);

                            if (bagItem.BagItemBase.ItemType == BagItemType.Prop && AppData.IsBookId((bagItem.BagItemBase as PropData).Id))
                            {
                                AppData.RecordNoteObtained((bagItem.BagItemBase as PropData).Id);
                            }
                        }
                        else if (AppData.MoveItem(bagItem, ShopBuyBagGrid.Instance, StorageBagGrid.Instance, false, true))
                        {
                            // The item landed in storage, so the right panel switches to storage
                            // to show where it went.
                            OnClickStorage();
                            AppData.UsePlayerGold(price);

                            if (bagItem.BagItemBase.ItemType == BagItemType.Prop && AppData.IsBookId((bagItem.BagItemBase as PropData).Id))
                            {
                                AppData.RecordNoteObtained((bagItem.BagItemBase as PropData).Id);
                            }
                        }
                    }
                }
            };

            // Dropping an item dragged from the bag or from storage onto the buy grid counts as a
            // sale. The item is transferred into the sell grid first. Only if TransferItem returns
            // an item is the original removed from its grid, paid for and destroyed. Drags from
            // any other grid are not handled here.
            ShopBuyBagGrid.Instance.OnBagItemEndDragHandle = (bagItem) =>
            {
                if (bagItem.OriginalGrid == PlayerBagGrid.Instance || bagItem.OriginalGrid == StorageBagGrid.Instance)
                {
                    long price = bagItem.GetRealPrice();

                    // The drag is ended and the current grid's highlight state is cleared before
                    // the transfer, so no placement marks are left behind if the transfer fails
                    // and the method returns early.
                    bagItem.curBagGrid.ClearUnReplaces();
                    bagItem.curBagGrid.ClearHighlights();

                    bagItem.isDraging = false;

                    BagItem tmp = ShopSellBagGrid.Instance.TransferItem(bagItem);
                    if (tmp == null)
                    {
                        return;
                    }

                    bagItem.OriginalGrid.RemoveItem(bagItem);

                    AppData.AddPlayerGold(price);
                    Destroy(bagItem.gameObject);
                    // The dragged object has just been destroyed, so the global drag reference is
                    // cleared to stop it pointing at that object.
                    AppData.curDropingBagItem = null;

                    if (!isSell)
                    {
                        OnClickSell();
                    }
                }
            };
        }

        if (ShopSellBagGrid.Instance)
        {
            // The sell grid starts hidden because the buy grid is the default left panel.
            ShopSellBagGrid.Instance.Hide(false, true, false);

            // Buying back from the sell grid uses the same storage, quick bar, bag and storage
            // routing as the buy grid, but it records no book notes.
            ShopSellBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                bool isTransfered = false;
                long price = bagItem.GetRealPrice();

                if (isShowStorage)
                {
                    if (AppData.MoveItem(bagItem, ShopSellBagGrid.Instance, StorageBagGrid.Instance, true, false))
                    {
                        AppData.UsePlayerGold(price);
                    }
                }
                else
                {
                    if (bagItem.BagItemBase.ItemType == BagItemType.Prop && (bagItem.BagItemBase as PropData).IsQuickUse)
                    {
                        isTransfered = AppData.MoveItem(bagItem, ShopSellBagGrid.Instance, QuickBagGrid.Instance, false, false);
                        if (isTransfered)
                        {
                            AppData.UsePlayerGold(price);
                        }
                    }

                    if (!isTransfered)
                    {
                        if (AppData.MoveItem(bagItem, ShopSellBagGrid.Instance, PlayerBagGrid.Instance, false, true))
                        {
                            AppData.UsePlayerGold(price);
                        }
                        else if (AppData.MoveItem(bagItem, ShopSellBagGrid.Instance, StorageBagGrid.Instance, false, true))
                        {
                            OnClickStorage();
                            AppData.UsePlayerGold(price);
                        }
                    }
                }
            };
        }

        btnBuy.SetHighlight(true);
        btnSell.SetHighlight(false);
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
    }

    private void OnDisable()
    {
        // The null-conditional calls let the screen close even if a grid singleton no longer
        // exists.
        PlayerBagGrid.Instance?.Hide(false, true, true);
        StorageBagGrid.Instance?.Hide(false, true, true);
        QuickBagGrid.Instance?.Hide();
        ShopBuyBagGrid.Instance?.Hide();
        ShopSellBagGrid.Instance?.Hide();
        AppData.OnDragDropOutside();
    }

    // Update is called once per frame
    void Update()
    {
        // The gold label is rewritten every frame, so it reflects every callback's gold change
        // without needing an event.
        txtGold.text = AppData.saveData.playerGold.ToString();

        HandleGamepadShortcuts();
    }

    /// <summary>
    /// 手柄：D-pad 左右——背包 ↔ 储物柜；上下——购买 ↔ 出售；北键刷新商店货架。
    /// </summary>
    private void HandleGamepadShortcuts()
    {
        // The shortcuts act only in gamepad mode, only while this screen is UIManager's current
        // UI, and only while key input is not disabled. A missing UIManager does not block them.
        if (!InputModeState.IsGamepad)
        {
            return;
        }

        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.GetCurrentUI() != gameObject)
        {
            return;
        }

        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.disableKeydown)
        {
            return;
        }

        // A direction acts only when it would change state. For example, pressing left while the
        // bag is already showing does nothing and starts no cooldown. Unscaled time keeps the 0.18
        // s throttle working even when Time.timeScale is 0.
        if (Time.unscaledTime >= _switchCooldownUntil)
        {
            Vector2Int dir = GameInput.NavigateDirPressedThisFrame();
            if (dir != Vector2Int.zero)
            {
                if (dir == Vector2Int.left && isShowStorage)
                {
                    OnClickBag();
                    _switchCooldownUntil = Time.unscaledTime + 0.18f;
                }
                else if (dir == Vector2Int.right && !isShowStorage)
                {
                    OnClickStorage();
                    _switchCooldownUntil = Time.unscaledTime + 0.18f;
                }
                else if (dir == Vector2Int.up && isSell)
                {
                    OnClickBuy();
                    _switchCooldownUntil = Time.unscaledTime + 0.18f;
                }
                else if (dir == Vector2Int.down && !isSell)
                {
                    OnClickSell();
                    _switchCooldownUntil = Time.unscaledTime + 0.18f;
                }
            }
        }

        // TryConsumeNorth runs only on a frame with a north press. In sell mode the press is still
        // consumed and the cooldown still starts, but nothing is refreshed.
        if (Time.unscaledTime >= _actionCooldownUntil && GameInput.ButtonNorthPressedThisFrame() && UINavInputGuard.TryConsumeNorth())
        {
            if (!isSell)
            {
                ShopBuyBagGrid.Instance?.OnClickRefresh();
            }

            _actionCooldownUntil = Time.unscaledTime + 0.2f;
        }
    }

    /// <summary>
    /// Both shop grids share the same left position. These OnClick methods use the grid singletons
    /// without null checks, so the grids must exist when they are called.
    /// </summary>
    public void OnClickBuy()
    {
        ShopBuyBagGrid.Instance.Show(new Vector2(-167f, 0f));
        ShopSellBagGrid.Instance.Hide(false, false, false);

        btnBuy.SetHighlight(true);
        btnSell.SetHighlight(false);

        isSell = false;
    }

    public void OnClickSell()
    {
        ShopSellBagGrid.Instance.Show(new Vector2(-167f, 0f));
        ShopBuyBagGrid.Instance.Hide(false, false, false);

        btnBuy.SetHighlight(false);
        btnSell.SetHighlight(true);

        isSell = true;
    }

    /// <summary>
    /// Storage takes the place of both the bag and the quick bar; OnClickBag restores them at their
    /// OnEnable positions.
    /// </summary>
    public void OnClickStorage()
    {
        StorageBagGrid.Instance.FlipBg(true);
        StorageBagGrid.Instance.Show(new Vector2(150f, 0f), true);
        PlayerBagGrid.Instance.Hide(true, false, true);
        QuickBagGrid.Instance.Hide();

        switchStorage.SetHighlight(true);
        switchBag.SetHighlight(false);

        isShowStorage = true;
    }

    public void OnClickBag()
    {
        PlayerBagGrid.Instance.Show(new Vector2(150f, -15f), true);
        StorageBagGrid.Instance.Hide(true, false, true);
        QuickBagGrid.Instance.Show(new Vector2(131.4f, 113.1f));

        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);

        isShowStorage = false;
    }
}
