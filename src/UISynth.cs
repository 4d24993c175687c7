// UISynth.cs

using UnityEngine;
using TMPro;

/// <summary>
/// 制作界面
/// </summary>
public class UISynth : UISingleton<UISynth>, IGamepadNorthPrimaryAction
{
    /// <summary>
    /// Tab buttons; the code highlights one and unhighlights the other to match isShowStorage.
    /// </summary>
    [SerializeField] private ChoicesButton switchStorage;
    [SerializeField] private ChoicesButton switchBag;
    /// <summary>当前是否显示存储箱</summary>
    public bool isShowStorage = false;

    /// <summary>
    /// Unscaled time before which D-pad tab switching is ignored; reset to 0 on enable so the first
    /// press works at once.
    /// </summary>
    private float _switchCooldownUntil;

    private void Start()
    {

    }

    private void Update()
    {
        HandleGamepadShortcuts();
    }

    private void OnEnable()
    {
        // Each opening starts on the bag tab, matching the highlights set further down.
        isShowStorage = false;
        _switchCooldownUntil = 0f;

        if (PlayerBagGrid.Instance != null)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.MineCart;
            PlayerBagGrid.Instance.Show(new Vector2(-32f, 0f), false, 0.3f);
                    // Clicking a bag item moves it into the synth grid. It is removed and
                    // destroyed only when the synth grid both allows and accepts it, so a refused
                    // item stays in the bag.
                    PlayerBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (SynthBagGrid.Instance.CanPlaceItemHandle(bagItem))
                {
                    if (SynthBagGrid.Instance.TransferItem(bagItem))
                    {
                        PlayerBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }
            };

            QuickBagGrid.Instance.Show(new Vector2(-50.4f, 128.1f), false, 0.3f);

            SynthBagGrid.Instance.Show(new Vector2(180f, 0f), false, 0.3f);


            // Synth items go back to whichever container tab is showing. isShowStorage is read at
            // click time, so switching tabs changes the destination without rebinding the handler.
            SynthBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (isShowStorage)
                {
                    if (StorageBagGrid.Instance.TransferItem(bagItem))
                    {
                        SynthBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }
                else
                {
                    if (PlayerBagGrid.Instance.TransferItem(bagItem))
                    {
                        SynthBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }
            };


            UISingleton<CharaterStatsPanel>.Instance.Show(new Vector2(-227f, 0f), false);
        }
        if (StorageBagGrid.Instance != null)
        {
            // Storage starts hidden because the bag tab opens first; its click handler mirrors the
            // bag's and moves items into the synth grid.
            StorageBagGrid.Instance.FlipBg(true);
            StorageBagGrid.Instance.Hide(false, true, false);
            StorageBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (SynthBagGrid.Instance.CanPlaceItemHandle(bagItem))
                {
                    if (SynthBagGrid.Instance.TransferItem(bagItem))
                    {
                        StorageBagGrid.Instance.RemoveItem(bagItem);
                        Destroy(bagItem.gameObject);
                    }
                }
            };
        }

        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);

        // first time open prompt tutorial
        if (!AppData.saveData.isSynthPrompted)
        {
            // The flag is saved right after the tutorial opens, so it opens automatically only
            // once per save data.
            OnClickQuestion();
            AppData.saveData.isSynthPrompted = true;
            AppData.SaveData();
        }
    }

    private void OnDisable()
    {
        if (PlayerBagGrid.Instance != null)
        {
            // 禁用以前显示的UI(opacity 0)
            PlayerBagGrid.Instance.Hide(false, true, false);
            QuickBagGrid.Instance.Hide(false, true, false);
            SynthBagGrid.Instance.Hide(false, true, false);
            StorageBagGrid.Instance.Hide(false, true, false);

            UISingleton<CharaterStatsPanel>.Instance.Hide(false);
        }

        // 删除可能留在CellGrid的空格子
        AppData.OnDragDropOutside();
    }

    /// <summary>
    /// 点击问号
    /// </summary>
    public void OnClickQuestion()
    {
        UIManager.Instance.OpenUI(UITutorial.Instance.gameObject);
        UITutorial.Instance.SetTabIndex(3);
    }

    /// <summary>
    /// 点击存储箱
    /// </summary>
    public void OnClickStorage()
    {
        // Storage appears at the same position (-32, 0) the bag uses, and the bag and quick bar
        // are hidden, so the two containers swap in place.
        StorageBagGrid.Instance.FlipBg(true);
        StorageBagGrid.Instance.Show(new Vector2(-32f, 0f), false, 0.3f);

        PlayerBagGrid.Instance.Hide(false, false, false);
        QuickBagGrid.Instance.Hide(false, true, false);

        switchStorage.SetHighlight(true);
        switchBag.SetHighlight(false);

        // This flag decides where synth items return on click and which D-pad direction switches
        // tabs.
        isShowStorage = true;
    }

    /// <summary>
    /// 点击背包
    /// </summary>
    public void OnClickBag()
    {
        //手提背包
        PlayerBagGrid.Instance.Show(new Vector2(-32f, 0f), false, 0.3f);

        // Reverse of OnClickStorage: the bag and quick bar return to their OnEnable positions and
        // storage is hidden.
        StorageBagGrid.Instance.Hide(false, false, false);
        QuickBagGrid.Instance.Show(new Vector2(-50.4f, 128.1f), false, 0.3f);

        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);

        isShowStorage = false;
    }


    #region 一般管理界面: keyboard shortcuts

    /// <summary>
    /// 手柄快捷入口: 方向键左右 = 切换 Storage / Bag 标签。
    /// </summary>
    private void HandleGamepadShortcuts()
    {
        if (!InputModeState.IsGamepad) return;
        // Reacts only when this panel is UIManager's current UI and key input is not disabled;
        // without a UIManager both checks are skipped.
        if (UIManager.Instance != null && UIManager.Instance.GetCurrentUI() != gameObject) return;
        if (UIManager.Instance != null && UIManager.Instance.disableKeydown) return;
        if (Time.unscaledTime < _switchCooldownUntil) return;

        UnityEngine.Vector2Int dir = GameInput.NavigateDirPressedThisFrame();
        // Left only leaves the storage tab and right only leaves the bag tab. Pressing toward the
        // tab already shown does nothing and starts no cooldown; 0.18 s equals the storage
        // navigation's default navCooldown.
        if (dir == UnityEngine.Vector2Int.left && isShowStorage)
        {
            OnClickBag();
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
        }
        else if (dir == UnityEngine.Vector2Int.right && !isShowStorage)
        {
            OnClickStorage();
            _switchCooldownUntil = Time.unscaledTime + 0.18f;
        }
    }

    #endregion
}
