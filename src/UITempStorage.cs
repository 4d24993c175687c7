/*
 * Runs the temporary storage screen. On enable it shows the player bag, quick bag and temporary
 * storage grid and hides the storage grid with its background flipped. A click on a temporary
 * storage item moves it to whichever side is shown. Buttons or gamepad left/right switch that side
 * between the player bag (with quick bag) and the storage grid, and isShowStorage tracks which is
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITempStorage : UISingleton<UITempStorage>
{
    [SerializeField] ChoicesButton switchStorage;
    [SerializeField] ChoicesButton switchBag;
    bool isShowStorage;
    private float _switchCooldownUntil;

    void Start()
    {
    }
    private void OnEnable()
    {
        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.Shop;
            PlayerBagGrid.Instance.Show(new Vector2(150, -15), false, 0.3f);
        }
        if (StorageBagGrid.Instance)
        {
            StorageBagGrid.Instance.FlipBg(true);
            StorageBagGrid.Instance.Hide(false, true, true);
        }
        if (QuickBagGrid.Instance)
        {
            QuickBagGrid.Instance.Show(new Vector2(131.4f, 113.1f), false, 0.3f);
        }
        if (TempStorageBagGrid.Instance)
        {
            TempStorageBagGrid.Instance.Show(new Vector2(-167f, 0), false, 0.3f);

            // Each target's CanPlaceItemHandle is checked before moving; when it reports no room,
            // the click leaves the item where it is.
            TempStorageBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                //如果在容器界面点击了物品则优先移动到玩家仓库
                if (isShowStorage)
                {
                    //优先移动到容器界面
                    if (StorageBagGrid.Instance.CanPlaceItemHandle(bagItem))
                    {
                        MoveItem(bagItem, TempStorageBagGrid.Instance, StorageBagGrid.Instance, true);
                    }
                }
                else
                {
                    if (PlayerBagGrid.Instance.CanPlaceItemHandle(bagItem))
                    {
                        MoveItem(bagItem, TempStorageBagGrid.Instance, PlayerBagGrid.Instance, true);
                    }
                }
            };
        }

        // Every enable starts on the bag side with the switch cooldown cleared.
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
        isShowStorage = false;
        _switchCooldownUntil = 0f;
    }
    /// <summary>
    /// Adds a new item built from item's BagItemBase to the target grid. Only if that succeeds does
    /// it optionally turn the target to the item's page, then remove and destroy the original. It
    /// returns whether the move happened.
    /// </summary>
    bool MoveItem(BagItem item, BaseBagGrid from, BaseBagGrid to, bool isGoToPage = false)
    {
        BagItem newItem = to.AddItem(item.BagItemBase);
        if (newItem)
        {
            if (isGoToPage)
            {
                to.GoToPage(newItem.pageInBag);
            }
            from.RemoveItem(item);
            Destroy(item.gameObject);
            return true;
        }
        return false;
    }
    private void OnDisable()
    {
        //界面关闭拖拽的物块用移除时间销毁
        PlayerBagGrid.Instance.Hide(false, true, true);
        StorageBagGrid.Instance.Hide(false, true, true);
        QuickBagGrid.Instance.Hide(false, true, false);
        TempStorageBagGrid.Instance.Hide(false, true, false);
        AppData.OnDragDropOutside();
    }

    private void Update()
    {
        HandleGamepadShortcuts();
    }

    /// <summary>
    /// Only acts in gamepad mode, on the current UI, with keydown not disabled and the cooldown
    /// passed. Left acts only while storage is shown and right only while the bag is shown, each
    /// followed by a 0.18 s cooldown.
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

    //改成显示右边的仓库容器界面
    public void OnClickStorage()
    {
        //开启临时容器背包
        StorageBagGrid.Instance.FlipBg(true);
        StorageBagGrid.Instance.Show(new Vector2(150, 0), true, 0.3f);
        //结束背包界面
        PlayerBagGrid.Instance.Hide(true, false, true);
        QuickBagGrid.Instance.Hide(false, true, false);
        //更改按钮样式
        switchStorage.SetHighlight(true);
        switchBag.SetHighlight(false);
        isShowStorage = true;
    }
    /// <summary>
    /// Reverse of OnClickStorage: brings back the player and quick bags at their enable-time
    /// positions and hides the storage grid.
    /// </summary>
    public void OnClickBag()
    {
        PlayerBagGrid.Instance.Show(new Vector2(150, -15), true, 0.3f);
        StorageBagGrid.Instance.Hide(true, false, true);
        QuickBagGrid.Instance.Show(new Vector2(131.4f, 113.1f), false, 0.3f);
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
        isShowStorage = false;
    }
}
