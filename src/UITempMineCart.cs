/*
 * Runs the temporary mine cart screen. On enable it lays out the player bag, quick bag, cart grid
 * and stats panel and hides the temporary storage grid. It also installs click handlers that move
 * a clicked item between the cart and whichever side is shown. Buttons or gamepad left/right
 * switch that side between the player bag (with quick bag) and the temporary storage grid, and
 * isShowStorage records which is shown. curMineCarGrid must be assigned before enabling, since the
 * handlers and OnDisable use it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITempMineCart : UISingleton<UITempMineCart>, IGamepadNorthPrimaryAction
{
    public bool isShowStorage = false;
    /// <summary>
    /// Unscaled time before which gamepad left/right is ignored; set 0.18 s ahead after each switch
    /// and reset to 0 on enable.
    /// </summary>
    private float _switchCooldownUntil;
    [SerializeField] ChoicesButton switchStorage;
    [SerializeField] ChoicesButton switchBag;
    TempMineCartBagGrid _curMineCarGrid;
    public TempMineCartBagGrid curMineCarGrid { get => _curMineCarGrid; set => _curMineCarGrid = value; }
    [SerializeField] GameObject tempMineCartPrefab;

    void Start()
    {

    }

    /// <summary>
    /// Instantiates the cart prefab as a child of this screen and returns it; it does not set
    /// curMineCarGrid.
    /// </summary>
    public GameObject CreateTempMineCart()
    {
        return Instantiate(tempMineCartPrefab, transform);
    }
    private void Update()
    {
        HandleGamepadShortcuts();
    }

    private void OnEnable()
    {
        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.MineCart;
            PlayerBagGrid.Instance.Show(new Vector2(-42, 0), false, 0.3f);
            // A clicked player bag item moves into the cart. The original is removed and destroyed
            // only when the cart accepts it; otherwise it stays where it was.
            PlayerBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (curMineCarGrid.TransferItem(bagItem))
                {
                    PlayerBagGrid.Instance.RemoveItem(bagItem);
                    Destroy(bagItem.gameObject);
                }
            };
        }
        if (TempBagGrid.Instance)
        {
            TempBagGrid.Instance.Hide(false, true, false);
            TempBagGrid.Instance.SetToolShow(false);
            // Storage items are added to the cart from their BagItemBase data, with the same
            // remove-only-on-success rule.
            TempBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (curMineCarGrid.AddItem(bagItem.BagItemBase))
                {
                    TempBagGrid.Instance.RemoveItem(bagItem);
                    Destroy(bagItem.gameObject);
                }
            };
        }
        if (QuickBagGrid.Instance)
        {
            QuickBagGrid.Instance.Show(new Vector2(-60.4f, 128.1f), false, 0.3f);
        }
        if (curMineCarGrid)
        {
            curMineCarGrid.Show(new Vector2(180, 0), false, 0.3f);
            curMineCarGrid.OnItemMouseLeftDown = (bagItem) =>
            {

                // With storage shown, cart items go to temporary storage, which turns to the page
                // where the item landed.
                if (isShowStorage)
                {
                    BagItem newItem = TempBagGrid.Instance.TransferItem(bagItem);
                    if (newItem)
                    {
                        //原本没有任何物块时自动打开对应界面会看不到位置
                        TempBagGrid.Instance.GoToPage(newItem.pageInBag);
                        curMineCarGrid.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }
                else
                {
                    //只要有一个背包可以直接放入就立即放入，避免丢入仓库找不到
                    if (PlayerBagGrid.Instance.TransferItem(bagItem))
                    {
                        curMineCarGrid.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                        return;
                    }
                    OnClickStorage();
                    BagItem newItem = TempBagGrid.Instance.TransferItem(bagItem);
                    if (newItem)
                    {
                        //原本没有任何物块时自动打开对应界面会看不到位置
                        TempBagGrid.Instance.GoToPage(newItem.pageInBag);
                        curMineCarGrid.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }
            };
        }
        if (UISingleton<CharaterStatsPanel>.Instance)
        {
            UISingleton<CharaterStatsPanel>.Instance.Show(new Vector2(-227, 0), false);
        }
        // Every enable starts on the bag side with the switch cooldown cleared.
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
        isShowStorage = false;
        _switchCooldownUntil = 0f;
    }
    private void OnDisable()
    {
        //界面关闭拖拽的物块用移除时间销毁
        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.Hide(false, true, false);
            QuickBagGrid.Instance.Hide(false, true, false);
            curMineCarGrid.Hide(false, true, false);
            UISingleton<CharaterStatsPanel>.Instance.Hide(false);
            TempBagGrid.Instance.Hide(false, true, false);
        }
        AppData.OnDragDropOutside();
    }

    //改成显示右边的仓库容器界面
    public void OnClickStorage()
    {
        //开启临时容器背包
        TempBagGrid.Instance.Show(new Vector2(-42, 0), false, 0.3f);
        //结束背包界面
        PlayerBagGrid.Instance.Hide(false, false, false);
        QuickBagGrid.Instance.Hide(false, false, false);
        //更改按钮样式
        switchStorage.SetHighlight(true);
        switchBag.SetHighlight(false);
        isShowStorage = true;
    }
    /// <summary>
    /// Reverse of OnClickStorage: restores the player and quick bags at their enable-time positions
    /// and hides temporary storage.
    /// </summary>
    public void OnClickBag()
    {
        PlayerBagGrid.Instance.Show(new Vector2(-42, 0), false, 0.3f);
        QuickBagGrid.Instance.Show(new Vector2(-60.4f, 128.1f), false, 0.3f);
        TempBagGrid.Instance.Hide(false, false, false);
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
        isShowStorage = false;
    }

    /// <summary>
    /// Only acts in gamepad mode, on the current UI, with keydown not disabled and the cooldown
    /// passed. Left acts only while storage is shown and right only while the bag is shown, so
    /// repeated presses in one direction do nothing.
    /// </summary>
    private void HandleGamepadShortcuts()
    {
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

        if (Time.unscaledTime < _switchCooldownUntil)
        {
            return;
        }

        Vector2Int dir = GameInput.NavigateDirPressedThisFrame();
        if (dir == Vector2Int.zero)
        {
            return;
        }

        if (dir == Vector2Int.left && isShowStorage)
        {
            OnClickBag();
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
            return;
        }

        if (dir == Vector2Int.right && !isShowStorage)
        {
            OnClickStorage();
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
        }
    }
}
