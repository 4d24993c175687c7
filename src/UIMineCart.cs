/*
 * Drives the mine-cart transfer screen, where a left click moves an item between the player bag,
 * storage and the mine-cart grid. OnEnable lays out the grids and the stats panel, starts on the
 * player-bag view and replaces each grid's OnItemMouseLeftDown handler. OnDisable hides them
 * again. isShowStorage records whether the player bag or storage fills the shared left slot, and
 * it decides where mine-cart items go. OnClickStorage and OnClickBag swap that slot, and gamepad
 * left/right presses call them at a rate limited by _switchCooldownUntil.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIMineCart : UISingleton<UIMineCart>
{
    [SerializeField] ChoicesButton switchStorage;
    [SerializeField] ChoicesButton switchBag;
    public bool isShowStorage;
    /// <summary>
    /// Unscaled time before which gamepad switching is ignored; OnEnable resets it to 0 so the
    /// first press works at once.
    /// </summary>
    private float _switchCooldownUntil;
    void Start()
    {

    }

    void Update()
    {
        HandleGamepadShortcuts();
    }

    void OnEnable()
    {
        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.MineCart;
            PlayerBagGrid.Instance.Show(new Vector2(-42f, 0), false);
            // Assignment replaces any handler set by another screen. The source grid removes and
            // destroys its item only when TransferItem returns a result; otherwise the item stays
            // where it was.
            PlayerBagGrid.Instance.OnItemMouseLeftDown = (bagItem) => {
                var result = MineCartBagGrid.Instance.TransferItem(bagItem);
                if (result)
                {
                    MineCartBagGrid.Instance.GoToPage(result.pageInBag);
                    PlayerBagGrid.Instance.RemoveItem(bagItem);
                    Destroy(bagItem.gameObject);
                }
            };
        }
        if (StorageBagGrid.Instance)
        {
            StorageBagGrid.Instance.FlipBg(true);
            // Storage shares the left slot at (-42, 0) with the player bag, so it starts hidden.
            StorageBagGrid.Instance.Hide(false, true);
            StorageBagGrid.Instance.OnItemMouseLeftDown = (bagItem) => {
                var result = MineCartBagGrid.Instance.TransferItem(bagItem);
                if (result)
                {
                    MineCartBagGrid.Instance.GoToPage(result.pageInBag);
                    StorageBagGrid.Instance.RemoveItem(bagItem);
                    Destroy(bagItem.gameObject);
                }
            };
        }
        if (QuickBagGrid.Instance)
        {
            QuickBagGrid.Instance.Show(new Vector2(-60.4f, 128.1f), false);
        }
        if (MineCartBagGrid.Instance)
        {
            MineCartBagGrid.Instance.Show(new Vector2(180f, 0), false);
            MineCartBagGrid.Instance.ResetPageTipsForOpen();
            MineCartBagGrid.Instance.OnItemMouseLeftDown = (bagItem) => {
                // Cart items go to whichever of storage or the player bag is currently shown.
                if (isShowStorage)
                {
                    var result = StorageBagGrid.Instance.TransferItem(bagItem);
                    if (result)
                    {
                        StorageBagGrid.Instance.GoToPage(result.pageInBag);
                        MineCartBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }
                else
                {
                    // Unlike the storage path, a successful move into the player bag does not
                    // change its page.
                    var result = PlayerBagGrid.Instance.TransferItem(bagItem);
                    if (result)
                    {
                        MineCartBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                    else
                    {
                        // When the player bag is full, the view switches to storage first, so it
                        // stays on storage even if the storage transfer also fails.
                        OnClickStorage();
                        //背包里没空间了，尝试放入仓库
                        result = StorageBagGrid.Instance.TransferItem(bagItem);
                        if (result)
                        {
                            StorageBagGrid.Instance.GoToPage(result.pageInBag);
                            MineCartBagGrid.Instance.RemoveItem(bagItem);
                            Destroy(bagItem.gameObject);
                        }
                    }
                }
            };
        }
        if (UISingleton<CharaterStatsPanel>.Instance)
        {
            UISingleton<CharaterStatsPanel>.Instance.Show(new Vector2(-227f, 0));
        }
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
        isShowStorage = false;
        _switchCooldownUntil = 0f;
    }

    void OnDisable()
    {
        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.Hide(false, true);
            StorageBagGrid.Instance.Hide(false, true);
            QuickBagGrid.Instance.Hide(false, true);
            MineCartBagGrid.Instance.Hide(false, true);
            UISingleton<CharaterStatsPanel>.Instance.Hide();
        }
        // This runs even when the grids are absent, because it sits outside the check.
        AppData.OnDragDropOutside();
    }

    /// <summary>
    /// Shows storage in the left slot and hides the player bag and quick bar. The full-bag fallback
    /// also calls it.
    /// </summary>
    public void OnClickStorage()
    {
        StorageBagGrid.Instance.FlipBg(true);
        StorageBagGrid.Instance.Show(new Vector2(-42f, 0));
        PlayerBagGrid.Instance.Hide(false, false);
        QuickBagGrid.Instance.Hide(false, false);
        switchStorage.SetHighlight(true);
        switchBag.SetHighlight(false);
        isShowStorage = true;
    }

    public void OnClickBag()
    {
        PlayerBagGrid.Instance.Show(new Vector2(-42f, 0));
        QuickBagGrid.Instance.Show(new Vector2(-60.4f, 128.1f));
        StorageBagGrid.Instance.Hide(false, false);
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
        isShowStorage = false;
    }

    /// <summary>
    /// 手柄左右切换：← 切到个人背包，→ 切到仓库。仅在拉车界面为当前界面时处理。
    /// </summary>
    void HandleGamepadShortcuts()
    {
        if (!InputModeState.IsGamepad)
            return;
        // If UIManager is absent, this check and the next are skipped and the shortcuts still run.
        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.GetCurrentUI() != gameObject)
        {
            return;
        }

        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.disableKeydown)
        {
            return;
        }

        // Unscaled time keeps the cooldown running while the game is paused. After a switch at
        // 2.00 s, the next one is accepted from 2.18 s.
        if (Time.unscaledTime < _switchCooldownUntil)
            return;

        Vector2Int navigate = GameInput.NavigateDirPressedThisFrame();
        if (navigate == Vector2Int.zero)
            return;

        // Each direction acts only when it would change the view. Vertical presses and repeats
        // toward the current view fall through without starting a cooldown.
        if (navigate == Vector2Int.left && isShowStorage)
        {
            OnClickBag();
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
            return;
        }

        if (navigate == Vector2Int.right && !isShowStorage)
        {
            OnClickStorage();
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
        }
    }
}
