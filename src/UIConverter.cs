/*
 * Runs the conversion screen. OnEnable always starts in bag view: it shows the player bag in
 * Convert mode, the quick bag, the converter bag and the stats panel, and hides the temporary bag.
 * It also installs click handlers: player-bag and temporary-bag items go into the converter bag,
 * while converter-bag items go to the player bag or, in storage view, to the temporary bag.
 * OnClickStorage and OnClickBag swap which of the temporary and player bags occupies the shared
 * slot, and keep isShowStorage and both button highlights in step. A gamepad left or right press
 * also switches views, with a 0.18 s cooldown.
 */
using UnityEngine;

/// <summary>
/// 转化UI界面（实现转化功能）
/// </summary>
public class UIConverter : UISingleton<UIConverter>, IGamepadNorthPrimaryAction
{
    //展示仓库还是展示背包
    public bool isShowStorage;

    [SerializeField]
    ChoicesButton switchStorage;//切换为仓库
    [SerializeField]
    ChoicesButton switchBag;//切换为背包

    //手柄切换的冷却结束时间
    private float _switchCooldownUntil;

    //一个界面被激活的时候
    private void OnEnable()
    {

        //界面激活展示的时候，一定要从背包开始
        isShowStorage = false;
        // Zero lets the first gamepad press after opening switch immediately.
        _switchCooldownUntil = 0f;

        //显示玩家背包
        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.Convert;
            PlayerBagGrid.Instance.Show(new Vector2(-42, 0));
            //玩家背包要监听转移物品事件
            PlayerBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                //玩家背包的物品是点一下，就向转化仓库转入
                if (ConverterBagGrid.Instance.TransferItem(bagItem))
                {
                    PlayerBagGrid.Instance.RemoveItem(bagItem);//移除数据
                    Destroy(bagItem.gameObject);//移除UI
                }
            };
        }

        //显示快捷背包
        if(QuickBagGrid.Instance)
        {
            QuickBagGrid.Instance.Show(new Vector2(-60.4f, 128.1f));
        }

        //隐藏临时背包
        if (TempBagGrid.Instance)
        {
            // The temporary bag starts hidden but still receives its click handler, which takes
            // effect once OnClickStorage shows it.
            TempBagGrid.Instance.Hide(false, true);
            TempBagGrid.Instance.SetToolShow(false);

            //临时背包要监听转移事件
            //转移事件
            TempBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                // Unlike the other handlers, this passes only the item's data to AddItem. The
                // temporary-bag entry is removed only when AddItem returns true.
                if (ConverterBagGrid.Instance.AddItem(bagItem.BagItemBase))
                {
                    TempBagGrid.Instance.RemoveItem(bagItem);//移除数据
                    Destroy(bagItem.gameObject);//移除UI
                }

            };
        }


        //显示转化仓库
        if (ConverterBagGrid.Instance)
        {
            ConverterBagGrid.Instance.Show(new Vector2(180, 8), false, 0.3f);

            ConverterBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                //点击转化仓库的物品，根据isShowStorage参数，转移至对应
                if (isShowStorage)
                {
                    //显示临时背包，尝试转入临时背包
                    var newitem = TempBagGrid.Instance.TransferItem(bagItem);
                    // In storage view a failed TransferItem simply leaves the item in the
                    // converter bag, with no fallback.
                    if (newitem)
                    {
                        //转入成功，显示出转入的新物品
                        TempBagGrid.Instance.GoToPage(newitem.pageInBag);
                        //移除这个背包的物品
                        ConverterBagGrid.Instance.RemoveItem(bagItem);//移除数据
                        Destroy(bagItem.gameObject);//移除UI
                    }
                }
                else
                {
                    //显示背包，尝试转入玩家背包
                    if (PlayerBagGrid.Instance.TransferItem(bagItem))
                    {
                        //移除这个背包的物品
                        ConverterBagGrid.Instance.RemoveItem(bagItem);//移除数据
                        Destroy(bagItem.gameObject);//移除UI

                    }
                    else
                    {
                        //背包满了，就切换一下，转向临时背包
                        OnClickStorage();

                        var newitem = TempBagGrid.Instance.TransferItem(bagItem);
                        if (newitem)
                        {
                            //转入成功，显示出转入的新物品
                            TempBagGrid.Instance.GoToPage(newitem.pageInBag);
                            //移除这个背包的物品
                            ConverterBagGrid.Instance.RemoveItem(bagItem);//移除数据
                            Destroy(bagItem.gameObject);//移除UI
                        }
                    }
                }

            };
        }

        // 显示角色属性UI面板
        if (UISingleton<CharaterStatsPanel>.Instance)
        {
            UISingleton<CharaterStatsPanel>.Instance.Show(new Vector2(-227, 0));
        }

        // These highlights match isShowStorage being reset to false above.
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
    }

    //一个界面被关闭的时候
    private void OnDisable()
    {
        //关闭转化仓库
        if (PlayerBagGrid.Instance && QuickBagGrid.Instance && ConverterBagGrid.Instance && UISingleton<CharaterStatsPanel>.Instance)
        {
            PlayerBagGrid.Instance.Hide(false, true);
            QuickBagGrid.Instance.Hide(false, true);
            ConverterBagGrid.Instance.Hide(false, true);
            UISingleton<CharaterStatsPanel>.Instance.Hide(false);
            TempBagGrid.Instance.Hide(false, true);

        }
    }

    // Update is called once per frame
    void Update()
    {
        HandleGamepadShortcuts();
    }

    // 手柄方向键切换仓库/背包显示
    private void HandleGamepadShortcuts()
    {
        // Keyboard and mouse users switch only with the buttons.
        if (!InputModeState.IsGamepad)
            return;

        var uiManager = UISingleton<UIManager>.Instance;
        // 当前显示的界面不是本界面时不响应
        if (uiManager != null && uiManager.GetCurrentUI() != gameObject)
            return;
        // 按键被禁用时不响应
        if (uiManager != null && uiManager.disableKeydown)
            return;
        // 冷却中不响应
        if (Time.unscaledTime < _switchCooldownUntil)
            return;

        Vector2Int dir = GameInput.NavigateDirPressedThisFrame();
        if (dir == Vector2Int.zero)
            return;

        // Left works only from bag view and right only from storage view. A press toward the view
        // already shown does nothing and starts no cooldown.
        if (dir == Vector2Int.left && !isShowStorage)
        {
            OnClickStorage();
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
        }
        else if (dir == Vector2Int.right && isShowStorage)
        {
            OnClickBag();
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
        }
    }

    // 点击仓库按钮，实现切换到仓库显示的功能
    public void OnClickStorage()
    {
        // Both bags use the same position, so one is shown while the other is hidden in its place.
        TempBagGrid.Instance.Show(new Vector2(-42, 0));
        PlayerBagGrid.Instance.Hide(false, false);
        switchStorage.SetHighlight(true);
        switchBag.SetHighlight(false);
        isShowStorage = true;
    }
    // 点击背包按钮，实现切换到背包显示的功能
    public void OnClickBag()
    {
        PlayerBagGrid.Instance.Show(new Vector2(-42, 0));
        TempBagGrid.Instance.Hide(false, false);
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
        isShowStorage = false;
    }


}
