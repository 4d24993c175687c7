/*
 * Runs the tailor screen, where items move by click between a tailor grid on the right and either
 * the player bag or the storage grid on the left. Only one of bag or storage is shown at a time,
 * and isShowStorage records which. Each OnEnable reinstalls the click handlers on the shared grid
 * singletons and resets to the bag view. OnDisable hides those grids again. On a gamepad, left and
 * right navigation switch views, with a short cooldown.
 */
using Fungus;
using UnityEngine;

public class UITailor : UISingleton<UITailor>, IGamepadNorthPrimaryAction {
    /// <summary>
    /// True while the storage grid, not the player bag, is the left-hand view. It decides where
    /// items clicked in the tailor grid are sent.
    /// </summary>
    public bool isShowStorage = false;
    [SerializeField] ChoicesButton switchStorage;
    [SerializeField] ChoicesButton switchBag;

    /// <summary>
    /// Unscaled time before which another gamepad view switch is ignored.
    /// </summary>
    private float _switchCooldownUntil;

    void Start() {
    }

    /// <summary>
    /// Each opening starts in the bag view with no cooldown pending. The grid handlers are
    /// overwritten here because the grid instances are shared with other screens.
    /// </summary>
    void OnEnable() {
        isShowStorage = false;
        _switchCooldownUntil = 0f;

        if (PlayerBagGrid.Instance) {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.MineCart;
            PlayerBagGrid.Instance.Show(new Vector2(-42f, 0f));
            // Clicking a bag item moves it into the tailor grid only if the tailor grid can accept
            // it. The original is removed and destroyed only when TransferItem returns a new item,
            // so a failed transfer leaves the source untouched.
            PlayerBagGrid.Instance.OnItemMouseLeftDown = (BagItem bagItem) => {
                if (TailorBagGrid.Instance.CanPlaceItemHandle(bagItem))
                {
                    BagItem newBagItem = TailorBagGrid.Instance.TransferItem(bagItem);
                    if (newBagItem)
                    {
                        PlayerBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }   
            };
        }
        if ( QuickBagGrid.Instance ) {
            QuickBagGrid.Instance.Show(new Vector2(-60.4f, 128.1f));
        }

        if (TailorBagGrid.Instance) {
            TailorBagGrid.Instance.Show(new Vector2(180f, 8f));
            TailorBagGrid.Instance.OnItemMouseLeftDown = (BagItem bagItem) => {
                // Items whose id is "1000" and drag-disabled items never leave the tailor grid.
                // Others go back to whichever left-hand grid is showing.
                if (bagItem.BagItemBase.GetId() != "1000" && !bagItem.isDragDisabled)
                {
                    if (isShowStorage)
                    {
                        BagItem newBagItem = StorageBagGrid.Instance.TransferItem(bagItem);
                        if (newBagItem)
                        {
                            TailorBagGrid.Instance.RemoveItem(bagItem);
                            Destroy(bagItem.gameObject);
                        }
                    }
                    else
                    {
                        BagItem newBagItem = PlayerBagGrid.Instance.TransferItem(bagItem);
                        if (newBagItem)
                        {
                            TailorBagGrid.Instance.RemoveItem(bagItem);
                            Destroy(bagItem.gameObject);
                        }
                    }
                }
            };
            // When the tailor grid holds a "1000" item, the player bag is put into its wait-open
            // state. OnDisable undoes this with SetUnWaitOpen.
            if (TailorBagGrid.Instance.CheckHasProp1000())
            {
                PlayerBagGrid.Instance.SetWaitOpen();
            }
        }
        if (StorageBagGrid.Instance) {
            StorageBagGrid.Instance.FlipBg(true);
            // Storage starts hidden because the screen opens on the bag view.
            StorageBagGrid.Instance.Hide(false, true, false);
            StorageBagGrid.Instance.OnItemMouseLeftDown = (BagItem bagItem) => {
                if (TailorBagGrid.Instance.CanPlaceItemHandle(bagItem))
                {
                    BagItem newBagItem = TailorBagGrid.Instance.TransferItem(bagItem);
                    if (newBagItem)
                    {
                        StorageBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }        
            };
        }

        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);

        if (UISingleton<CharaterStatsPanel>.Instance) {
            UISingleton<CharaterStatsPanel>.Instance.Show(new Vector2(-227f, 0f));
        }
    }

    void OnDisable() {
        // The grids are hidden only when all four checked instances exist. StorageBagGrid is
        // hidden here without being checked.
        if (PlayerBagGrid.Instance && QuickBagGrid.Instance && TailorBagGrid.Instance && UISingleton<CharaterStatsPanel>.Instance) {
            PlayerBagGrid.Instance.Hide(false, true, false);
            QuickBagGrid.Instance.Hide(false, true, false);
            TailorBagGrid.Instance.Hide(false, true, false);
            StorageBagGrid.Instance.Hide(false, true, false);

            UISingleton<CharaterStatsPanel>.Instance.Hide(false);
            PlayerBagGrid.Instance.SetUnWaitOpen();
        }

        AppData.OnDragDropOutside();
    }

    void Update() {
        HandleGamepadShortcuts();
    }

    public void OnClickQuestion() {
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UITutorial>.Instance.gameObject);
        UISingleton<UITutorial>.Instance.SetTabIndex(6);
    }

    public void OnClickStorage() {
        StorageBagGrid.Instance.FlipBg(true);
        StorageBagGrid.Instance.Show(new Vector2(-42f, 0f));
        PlayerBagGrid.Instance.Hide(false, false, false);
        QuickBagGrid.Instance.Hide(false, true, false);

        switchStorage.SetHighlight(true);
        switchBag.SetHighlight(false);

        isShowStorage = true;
    }

    public void OnClickBag() {
        PlayerBagGrid.Instance.Show(new Vector2(-42f, 0f));
        StorageBagGrid.Instance.Hide(false, false, false);
        QuickBagGrid.Instance.Show(new Vector2(-60.4f, 128.1f));

        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
        isShowStorage = false;
    }

    void HandleGamepadShortcuts()
    {
        if (!InputModeState.IsGamepad)
        {
            return;
        }

        // Shortcuts apply only when this screen is the top UI and key input is not disabled. Each
        // check is skipped when there is no UIManager.
        if (UIManager.Instance != null && UIManager.Instance.GetCurrentUI() != gameObject)
        {
            return;
        }

        if (UIManager.Instance != null && UIManager.Instance.disableKeydown)
        {
            return;
        }

        if (Time.unscaledTime < _switchCooldownUntil)
        {
            return;
        }

        var nav = GameInput.NavigateDirPressedThisFrame();
        // Left switches from storage back to the bag, and right switches from the bag to storage.
        // Pressing toward the view already shown does nothing and starts no cooldown.
        if (nav == Vector2Int.left && isShowStorage)
        {
            OnClickBag();
            // A switch blocks the next one for 0.18 seconds of unscaled time, so it also works
            // while the game is paused.
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
            return;
        }

        if (nav == Vector2Int.right && !isShowStorage)
        {
            OnClickStorage();
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
        }
    }
}
