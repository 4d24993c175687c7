/*
 * Runs the forge screen. The player's bag or the storage sits on the left, and one of three work
 * grids (forge, smelt or reforge) sits on the right. Each grid's left-click callback moves the
 * clicked item to the grid across from it. Two fields, forgeStatus (0, 1 or 2) and isShowStorage,
 * choose which grids are active; the tab handlers, the click callbacks and the gamepad handler in
 * Update all read or write them. OnStartForge and OnEndForge run as a pair around a forge: the
 * first slides the buttons away and launches chains and sparks, the second puts the layout back.
 * Smelt and reforge stay locked until save data counts enough forges.
 */
using System.Collections.Generic;


using DG.Tweening;

using TMPro;

using UnityEngine.InputSystem;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

/// <summary>
/// Update compares UIManager's current UI with this gameObject, so gamepad shortcuts act only while
/// this panel is the top UI.
/// </summary>
public class UIForge : UISingleton<UIForge>, IGamepadNorthPrimaryAction
{
    /// <summary>
    /// Tab buttons. Storage and bag mark the left panel; forge, smelt and reforge mark the work
    /// grid. IsForgeTabAvailable reads the IsLocked state of smelt and reforge.
    /// </summary>
    [SerializeField] private ChoicesButton switchStorage;
    [SerializeField] private ChoicesButton switchBag;
    [SerializeField] private ChoicesButton switchForge;
    [SerializeField] private ChoicesButton switchSmelt;
    [SerializeField] private ChoicesButton switchReforge;

    public GameObject btnQuastion;
    [SerializeField]
    private Image mask;
    public GameObject btnClose;
    /// <summary>
    /// These particle systems are shown only during a forge. Start stores each system's start
    /// values in sparksDatas at the same index, so OnStartForge can restore them before tweening
    /// them to zero.
    /// </summary>
    [SerializeField] private List<ParticleSystem> sparksList = new List<ParticleSystem>();
    /// <summary>
    /// Each inner list holds two curves: [0] is startSpeed and [1] is startLifetime. Entry i
    /// belongs to sparksList[i].
    /// </summary>
    private List<List<ParticleSystem.MinMaxCurve>> sparksDatas = new List<List<ParticleSystem.MinMaxCurve>>();

    /// <summary>
    /// True while the storage grid, not the player bag, is the left panel. It decides where items
    /// leaving a work grid go and which panel OnEndForge brings back.
    /// </summary>
    public bool isShowStorage = false;
    /// <summary>
    /// 0 means forge, 1 smelt, 2 reforge. Only OnClickForge, OnClickSmelt and OnClickReforge set
    /// it, and it resets to 0 on enable. Bag clicks are routed by this value, and any other value
    /// makes them do nothing.
    /// </summary>
    public int forgeStatus = 0;

    /// <summary>
    /// OnStartForge indexes entries 0 to 7 directly, so this list needs at least eight segments.
    /// </summary>
    [SerializeField] public List<ForgeChainSegments> forgeChainSegments = new List<ForgeChainSegments>();

    /// <summary>
    /// Grid setup runs on every open. The tutorial opens on tab 4 only the first time; the flag is
    /// saved at once so it is not shown again.
    /// </summary>
    void OnEnable()
    {
        OnEnableForgeGrids();

        btnQuastion.SetActive(true);
        if (!AppData.saveData.isForgePrompted)
        {
            UISingleton<UIManager>.Instance.OpenUI(UISingleton<UITutorial>.Instance.gameObject);
            UISingleton<UITutorial>.Instance.SetTabIndex(4);
            AppData.saveData.isForgePrompted = true;
            AppData.SaveData();
        }
    }

    /// <summary>
    /// Grids are hidden first, then AppData.OnDragDropOutside is called, then the help button is
    /// hidden.
    /// </summary>
    void OnDisable()
    {
        OnDisableForgeGrids();

        AppData.OnDragDropOutside();
        btnQuastion.SetActive(false);
    }

    /// <summary>
    /// Spark values are cached here, before any tween changes them. Both tabs are locked first, so
    /// a demo build keeps them locked. Unlocking needs 3 forges for smelt and 5 for reforge. For
    /// example, forgeTotalTimes 4 unlocks smelt only. The save flag is set so later checks skip the
    /// count.
    /// </summary>
    void Start()
    {
        foreach (var p in sparksList)
        {
            p.gameObject.SetActive(false);
            List<ParticleSystem.MinMaxCurve> minMaxCurves = new List<ParticleSystem.MinMaxCurve>();
            minMaxCurves.Add(p.main.startSpeed);
            minMaxCurves.Add(p.main.startLifetime);
            sparksDatas.Add(minMaxCurves);
        }
        switchSmelt.SetLock(true);
        switchReforge.SetLock(true);
        if (!AppData.isDemo)
        {
            if (AppData.saveData.isForgeSmeltUnlock || AppData.saveData.forgeTotalTimes >= 3)
            {
                AppData.saveData.isForgeSmeltUnlock = true;
                switchSmelt.SetLock(false);
            }
            if (AppData.saveData.isForgeReforgeUnlock || AppData.saveData.forgeTotalTimes >= 5)
            {
                AppData.saveData.isForgeReforgeUnlock = true;
                switchReforge.SetLock(false);
            }
        }
    }


    /// <summary>
    /// Setting disableKeydown makes Update ignore gamepad shortcuts for the whole forge. The
    /// selection is cleared, bag and storage are hidden, and the forge grid is centred at (0, -37)
    /// and scaled to 1.2. SetUpdate(true) runs the tweens on unscaled time, so they still play when
    /// timeScale is zero.
    /// </summary>
    public void OnStartForge()
    {
        UISingleton<UIManager>.Instance.disableKeydown = true;

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        UIHammerCursor.Instance.EnableHammerCursor();

        PlayerBagGrid.Instance.Hide(true, false);
        StorageBagGrid.Instance.Hide(true, false);

        ForgeBagGrid.Instance.transform.GetComponent<RectTransform>()
        .DOAnchorPos(new Vector2(0, -37), 0.3f).SetUpdate(true);
        ForgeBagGrid.Instance.transform.DOScale(Vector3.one * 1.2f, 0.3f).SetUpdate(true);
        ForgeBagGrid.Instance.btnQuestion.SetActive(false);
        ForgeBagGrid.Instance.btnForge.SetActive(false);
        btnClose.SetActive(false);

        // Storage and bag buttons move down 100 and the tab buttons move up 100, all relative.
        // OnEndForge moves them back by the same amounts, so the two calls must stay paired or the
        // buttons drift.
        switchStorage.gameObject.GetComponent<RectTransform>().DOAnchorPosY(-100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);
        switchBag.gameObject.GetComponent<RectTransform>().DOAnchorPosY(-100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);

        switchForge.gameObject.GetComponent<RectTransform>().DOAnchorPosY(100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);
        switchSmelt.gameObject.GetComponent<RectTransform>().DOAnchorPosY(100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);
        switchReforge.gameObject.GetComponent<RectTransform>().DOAnchorPosY(100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);

        foreach (var c in forgeChainSegments)
        {
            c.gameObject.SetActive(true);
        }
        // t is 3 seconds: the chain launch time and the spark fade time. Each target is a base
        // offset times 3; for example, segment 0 goes to (-930, 570, 0). Segments 0 to 2 fly left
        // and segments 3 to 7 fly right.
        float t = 3f;
        forgeChainSegments[0].Launch(new Vector3(-310, 190, 0) * 3, t);
        forgeChainSegments[1].Launch(new Vector3(-310, -30, 0) * 3, t);
        forgeChainSegments[2].Launch(new Vector3(-310, -180, 0) * 3, t);

        forgeChainSegments[3].Launch(new Vector3(310, 330, 0) * 3, t);
        forgeChainSegments[4].Launch(new Vector3(310, 224, 0) * 3, t);
        forgeChainSegments[5].Launch(new Vector3(310, 100, 0) * 3, t);
        forgeChainSegments[6].Launch(new Vector3(310, -5, 0) * 3, t);
        forgeChainSegments[7].Launch(new Vector3(310, -150, 0) * 3, t);

        // Restoring the cached curves first makes each forge start from the original values, not
        // from the zeros the last fade left. main is a module struct that writes through to its
        // particle system.
        for (int i = 0; i < sparksList.Count; i++)
        {
            var p = sparksList[i];
            p.gameObject.SetActive(true);
            var main = p.main;
            main.startSpeed = sparksDatas[i][0];
            main.startLifetime = sparksDatas[i][1];

            // Each of the four tweens drives one constant to 0 over t. The curve is rebuilt from
            // the other constant's current value, so the min and max tweens on the same curve do
            // not overwrite each other's progress.
            DOTween.To(() => main.startSpeed.constantMin, x => main.startSpeed = new ParticleSystem.MinMaxCurve(x, main.startSpeed.constantMax), 0, t).SetEase(Ease.InSine).SetUpdate(true);

            DOTween.To(() => main.startSpeed.constantMax, x => main.startSpeed = new ParticleSystem.MinMaxCurve(main.startSpeed.constantMin, x), 0, t).SetEase(Ease.InSine).SetUpdate(true);


            DOTween.To(
                () => main.startLifetime.constantMin,
                x => main.startLifetime = new ParticleSystem.MinMaxCurve(x, main.startLifetime.constantMax),
                0,
                t
            ).SetEase(Ease.InSine).SetUpdate(true);

            DOTween.To(
                () => main.startLifetime.constantMax,
                x => main.startLifetime = new ParticleSystem.MinMaxCurve(main.startLifetime.constantMin, x),
                0,
                t
            ).SetEase(Ease.InSine).SetUpdate(true);
        }
        AudioManager.Instance.PlaySound(AudioHash.Chain_In, 1, 1);

        // The mask starts fully transparent and fades to alpha 0.6 over 0.6 seconds.
        mask.color = new Color(1, 1, 1, 0);

        DOTweenModuleUI.DOFade(mask, 0.6f, 0.6f).SetUpdate(true);
    }

    /// <summary>
    /// Reverses OnStartForge. It brings back whichever of storage or bag was shown before. The
    /// forge grid slides back to (135, -37) over 1 second while its scale resets over 0.3 seconds.
    /// Sparks are only hidden here; the next OnStartForge restores their values. The mask goes to
    /// alpha 0 at once, with no fade.
    /// </summary>
    public void OnEndForge()
    {
        UISingleton<UIManager>.Instance.disableKeydown = false;

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        UIHammerCursor.Instance.DisableHammerCursor();


        if (isShowStorage)
        {
            StorageBagGrid.Instance.Show(new Vector2(-167, 0), true, 1f);
        }
        else
        {
            PlayerBagGrid.Instance.Show(new Vector2(-167, 0), true, 1f);
        }
        ForgeBagGrid.Instance.transform.GetComponent<RectTransform>()
           .DOAnchorPos(new Vector2(135, -37), 1f).SetUpdate(true);

        ForgeBagGrid.Instance.transform.DOScale(Vector3.one, 0.3f).SetUpdate(true);
        ForgeBagGrid.Instance.btnQuestion.SetActive(true);
        ForgeBagGrid.Instance.btnForge.SetActive(true);

        btnClose.SetActive(true);

        switchStorage.gameObject.GetComponent<RectTransform>().DOAnchorPosY(100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);
        switchBag.gameObject.GetComponent<RectTransform>().DOAnchorPosY(100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);

        switchForge.gameObject.GetComponent<RectTransform>().DOAnchorPosY(-100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);
        switchSmelt.gameObject.GetComponent<RectTransform>().DOAnchorPosY(-100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);
        switchReforge.gameObject.GetComponent<RectTransform>().DOAnchorPosY(-100, 0.3f).SetRelative().SetEase(Ease.InSine).SetUpdate(true);

        // Each segment is retracted before it is deactivated.
        foreach (var c in forgeChainSegments)
        {
            c.Retract();
            c.gameObject.SetActive(false);
        }
        foreach (var p in sparksList)
        {
            p.gameObject.SetActive(false);
        }
        mask.color = new Color(1, 1, 1, 0);
    }

    /// <summary>
    /// The item's BagItemBase is added to the target first. Only if that succeeds is the item
    /// removed from the source and its UI object destroyed, so a full target leaves the item where
    /// it was and the method returns false. With isGoToPage, the target turns to the page holding
    /// the new entry f, so the moved item is in view.
    /// </summary>
    bool MoveItem(BagItem item, BaseBagGrid from, BaseBagGrid to, bool isGoToPage = false)
    {
        var f = to.AddItem(item.BagItemBase);
        if (f)
        {
            if (isGoToPage)
            {
                to.GoToPage(f.pageInBag);
            }
            from.RemoveItem(item);
            Destroy(item.gameObject);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Resets the screen to the forge tab with the bag shown, and reassigns every grid's click
    /// callback, replacing the callbacks from earlier opens. Each grid is used only if its instance
    /// exists.
    /// </summary>
    void OnEnableForgeGrids()
    {

        isShowStorage = false;
        forgeStatus = 0;
        if (PlayerBagGrid.Instance)
        {
            PlayerBagGrid.Instance.ShowType = PlayerBagGridShowType.Forge;
            PlayerBagGrid.Instance.Show(new Vector2(-167, 0), true);
            // A bag click sends the item to the active work grid chosen by forgeStatus. If the
            // move fails, the item stays in the bag.
            PlayerBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (forgeStatus == 0)
                {
                    MoveItem(bagItem, PlayerBagGrid.Instance, ForgeBagGrid.Instance);
                }
                else if (forgeStatus == 1)
                {
                    MoveItem(bagItem, PlayerBagGrid.Instance, ForgeSmeltBagGrid.Instance);
                }
                else if (forgeStatus == 2)
                {
                    MoveItem(bagItem, PlayerBagGrid.Instance, ForgeReforgeBagGrid.Instance);
                }
            };
        }

        if (StorageBagGrid.Instance)
        {
            // Storage is set up but hidden; OnClickStorage shows it later.
            StorageBagGrid.Instance.FlipBg();
            StorageBagGrid.Instance.Hide(false, true);
            StorageBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (forgeStatus == 0)
                {
                    MoveItem(bagItem, StorageBagGrid.Instance, ForgeBagGrid.Instance);
                }
                else if (forgeStatus == 1)
                {
                    MoveItem(bagItem, StorageBagGrid.Instance, ForgeSmeltBagGrid.Instance);
                }
                else if (forgeStatus == 2)
                {
                    MoveItem(bagItem, StorageBagGrid.Instance, ForgeReforgeBagGrid.Instance);
                }
            };
        }

        if (ForgeBagGrid.Instance)
        {
            ForgeBagGrid.Instance.Show(new Vector2(135, -37));
            // A click on a work grid returns the item, unless dragging is disabled. The item goes
            // to storage if storage is showing, otherwise to the bag. If the bag has no room, the
            // view switches to storage and the item moves there. If storage is full too, the item
            // stays put.
            ForgeBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (ForgeBagGrid.Instance.isDragDisabled)
                {
                    return;
                }
                if (isShowStorage)
                {
                    MoveItem(bagItem, ForgeBagGrid.Instance, StorageBagGrid.Instance, true);
                }
                else
                {
                    if (!MoveItem(bagItem, ForgeBagGrid.Instance, PlayerBagGrid.Instance))
                    {
                        OnClickStorage();
                        MoveItem(bagItem, ForgeBagGrid.Instance, StorageBagGrid.Instance, true);
                    }
                }
            };
        }

        if (ForgeSmeltBagGrid.Instance)
        {
            // Smelt grid items return by the same rule as the forge grid.
            ForgeSmeltBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (ForgeSmeltBagGrid.Instance.isDragDisabled)
                {
                    return;
                }
                if (isShowStorage)
                {
                    MoveItem(bagItem, ForgeSmeltBagGrid.Instance, StorageBagGrid.Instance, true);
                }
                else
                {
                    if (!MoveItem(bagItem, ForgeSmeltBagGrid.Instance, PlayerBagGrid.Instance))
                    {
                        OnClickStorage();
                        MoveItem(bagItem, ForgeSmeltBagGrid.Instance, StorageBagGrid.Instance, true);
                    }
                }
            };
        }
        if (ForgeReforgeBagGrid.Instance)
        {
            // Reforge grid items return by the same rule as the forge grid.
            ForgeReforgeBagGrid.Instance.OnItemMouseLeftDown = (bagItem) =>
            {
                if (ForgeReforgeBagGrid.Instance.isDragDisabled)
                {
                    return;
                }
                if (isShowStorage)
                {
                    MoveItem(bagItem, ForgeReforgeBagGrid.Instance, StorageBagGrid.Instance, true);
                }
                else
                {
                    if (!MoveItem(bagItem, ForgeReforgeBagGrid.Instance, PlayerBagGrid.Instance))
                    {
                        OnClickStorage();
                        MoveItem(bagItem, ForgeReforgeBagGrid.Instance, StorageBagGrid.Instance, true);
                    }
                }
            };

        }

        // Highlights match the reset state: bag on the left and the forge tab on the right.
        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);
        switchForge.SetHighlight(true);
        switchSmelt.SetHighlight(false);
        switchReforge.SetHighlight(false);
    }

    void OnDisableForgeGrids()
    {
        PlayerBagGrid.Instance?.Hide(false);
        StorageBagGrid.Instance?.Hide(false);
        ForgeBagGrid.Instance?.Hide(false);
        ForgeSmeltBagGrid.Instance?.Hide(false);
        ForgeReforgeBagGrid.Instance?.Hide(false);
    }

    /// <summary>
    /// Unscaled time before which the shoulder buttons are ignored. Each switch pushes it 0.18
    /// seconds ahead.
    /// </summary>
    private float _switchCooldownUntil = 0f;

    /// <summary>
    /// Acts only in gamepad mode, only while this panel is UIManager's current UI, and only while
    /// keydown is allowed, which excludes a forge in progress. If both shoulders are pressed in one
    /// frame, LB wins. The cooldown uses unscaled time, so it also runs while the game is paused.
    /// </summary>
    private void Update()
    {
        if (!InputModeState.IsGamepad)
        {
            return;
        }
        if (UISingleton<UIManager>.Instance != null &&
            UISingleton<UIManager>.Instance.GetCurrentUI() != gameObject)
        {
            return;
        }

        var gamepad = GameInput.GetEffectiveGamepad();
        if (gamepad == null)
        {
            return;
        }

        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.disableKeydown)
        {
            return;
        }

        bool lbPressed = gamepad.leftShoulder.wasPressedThisFrame;
        bool rbPressed = gamepad.rightShoulder.wasPressedThisFrame;
        if (Time.unscaledTime >= _switchCooldownUntil)
        {
            if (lbPressed)
            {
                ToggleBagStorage();
                _switchCooldownUntil = Time.unscaledTime + 0.18f;
            }
            else if (rbPressed)
            {
                SwitchForgeTab(1);
                _switchCooldownUntil = Time.unscaledTime + 0.18f;
            }
        }

        // D-pad up opens the tutorial and is not held back by the cooldown.
        if (gamepad.dpad.up.wasPressedThisFrame)
        {
            OnClickQustion();
        }
    }

    private void ToggleBagStorage()
    {
        if (isShowStorage)
        {
            OnClickBag();
        }
        else
        {
            OnClickStorage();
        }
    }

    /// <summary>
    /// The double modulo keeps a negative step in 0 to 2: from 0 with direction -1 gives (-1 % 3 +
    /// 3) % 3 = 2. A locked target shows its prompt first, and the prompt may unlock the tab. The
    /// search then picks the next open tab. For example, from 0 with smelt locked and reforge open,
    /// RB prompts for smelt and then moves to 2.
    /// </summary>
    private void SwitchForgeTab(int direction)
    {
        if (direction == 0)
        {
            return;
        }

        int target = ((forgeStatus + direction) % 3 + 3) % 3;
        if (!IsForgeTabAvailable(target))
        {
            ShowForgeTabLockPrompt(target);
        }

        int next = FindNextAvailableForgeTab(forgeStatus, direction);
        if (next != forgeStatus)
        {
            SetForgeTab(next);
        }
    }

    /// <summary>
    /// Steps up to three tabs in direction. Step 3 lands back on from, and from is also the result
    /// when no tab is open.
    /// </summary>
    private int FindNextAvailableForgeTab(int from, int direction)
    {
        for (int i = 1; i <= 3; i++)
        {
            int candidate = ((from + direction * i) % 3 + 3) % 3;
            if (IsForgeTabAvailable(candidate))
            {
                return candidate;
            }
        }
        return from;
    }

    /// <summary>
    /// A missing button counts as locked. Tab 0 is always available.
    /// </summary>
    private bool IsForgeTabAvailable(int tab)
    {
        switch (tab)
        {
            case 0:
                return true;
            case 1:
                return switchSmelt != null && !switchSmelt.IsLocked;
            case 2:
                return switchReforge != null && !switchReforge.IsLocked;
            default:
                return false;
        }
    }

    /// <summary>
    /// Tab 0 has no lock, so it shows no prompt.
    /// </summary>
    private void ShowForgeTabLockPrompt(int tab)
    {
        switch (tab)
        {
            case 1:
                OnClickSmeltLock();
                break;
            case 2:
                OnClickReforgeLock();
                break;
        }
    }

    /// <summary>
    /// Goes through the same handlers as the on-screen buttons, so highlights, grid visibility and
    /// forgeStatus stay in step.
    /// </summary>
    private void SetForgeTab(int tab)
    {
        switch (tab)
        {
            case 0:
                OnClickForge();
                break;
            case 1:
                OnClickSmelt();
                break;
            case 2:
                OnClickReforge();
                break;
        }
    }

    public void OnSmeltItemChange(BagItem item, bool isAdd)
    {
    }

    /// <summary>
    /// Also called by the work-grid callbacks when the bag is full, so items can go to storage.
    /// </summary>
    public void OnClickStorage()
    {
        StorageBagGrid.Instance.FlipBg();
        StorageBagGrid.Instance.Show(new Vector2(-167, 0), true);
        PlayerBagGrid.Instance.Hide(true, false);

        switchStorage.SetHighlight(true);
        switchBag.SetHighlight(false);
        isShowStorage = true;
    }


    public void OnClickBag()
    {
        PlayerBagGrid.Instance.Show(new Vector2(-167, 0), true);
        StorageBagGrid.Instance.Hide(true, false);


        switchStorage.SetHighlight(false);
        switchBag.SetHighlight(true);

        isShowStorage = false;
    }

    /// <summary>
    /// The forge grid sits at (135, -37). The smelt and reforge grids use (50, -50).
    /// </summary>
    public void OnClickForge()
    {
        switchForge.SetHighlight(true);
        switchSmelt.SetHighlight(false);
        switchReforge.SetHighlight(false);

        ForgeBagGrid.Instance.Show(new Vector2(135, -37));

        ForgeSmeltBagGrid.Instance.Hide(false, false);
        ForgeReforgeBagGrid.Instance.Hide(false, false);
        forgeStatus = 0;
    }
    public void OnClickSmelt()
    {
        switchForge.SetHighlight(false);
        switchSmelt.SetHighlight(true);
        switchReforge.SetHighlight(false);

        ForgeSmeltBagGrid.Instance.Show(new Vector2(50, -50));

        ForgeBagGrid.Instance.Hide(false, false);
        ForgeReforgeBagGrid.Instance.Hide(false, false);
        forgeStatus = 1;
    }
    public void OnClickReforge()
    {
        switchForge.SetHighlight(false);
        switchSmelt.SetHighlight(false);
        switchReforge.SetHighlight(true);

        ForgeReforgeBagGrid.Instance.Show(new Vector2(50, -50));

        ForgeBagGrid.Instance.Hide(false, false);
        ForgeSmeltBagGrid.Instance.Hide(false, false);
        forgeStatus = 2;
    }
    /// <summary>
    /// Does nothing in a demo build or when reforge is already unlocked. At 5 or more forges it
    /// unlocks the tab and opens it. Otherwise it formats the prompt with the forges still needed;
    /// for example, forgeTotalTimes 2 gives "3". The prompt is shown with a second argument of 2.
    /// </summary>
    public void OnClickReforgeLock()
    {
        Debug.Log("OnClickReforgeLock");
        if (AppData.isDemo == false && AppData.saveData.isForgeReforgeUnlock == false)
        {
            if (AppData.saveData.forgeTotalTimes >= 5)
            {
                AppData.saveData.isForgeReforgeUnlock = true;
                switchReforge.SetLock(false);
                OnClickReforge();
            }
            else
            {
                string PromptText = string.Format(Singleton<DataSource>.Instance.promptsDatabase.GetData("锻造N把武器解锁").Content, string.Format("{0}", 5 - AppData.saveData.forgeTotalTimes));

                InfoPromptManager.Instance.Show(PromptText, 2);
            }
        }

    }
    /// <summary>
    /// Same flow as the reforge lock with a threshold of 3. For example, forgeTotalTimes 1 shows
    /// "2" in the prompt.
    /// </summary>
    public void OnClickSmeltLock()
    {
        Debug.Log("OnClickSmeltLock");
        if (AppData.isDemo == false && AppData.saveData.isForgeSmeltUnlock == false)
        {
            if (AppData.saveData.forgeTotalTimes >= 3)
            {
                AppData.saveData.isForgeSmeltUnlock = true;
                switchSmelt.SetLock(false);
                OnClickSmelt();
            }
            else
            {
                string PromptText = string.Format(Singleton<DataSource>.Instance.promptsDatabase.GetData("锻造N把武器解锁").Content, string.Format("{0}", 3 - AppData.saveData.forgeTotalTimes));

                InfoPromptManager.Instance.Show(PromptText, 2);
            }
        }

    }

    /// <summary>
    /// Opens the same tutorial tab as the first-open prompt, without changing the saved flag.
    /// </summary>
    public void OnClickQustion()
    {
        UISingleton<UIManager>.Instance.OpenUI(UISingleton<UITutorial>.Instance.gameObject);
        UISingleton<UITutorial>.Instance.SetTabIndex(4);
    }
}
