/*
 * Drives the talent tree screen. Clicking a talent item selects it and slides a detail board in
 * from the right edge of its parent. Clicking the same item again slides the board back out.
 * Picking a different item refills the board, sliding it out first if it is shown. The isAnimated
 * flag blocks further clicks until a tween's completion callback or a disabled-talent prompt
 * clears it. Resetting charges 500 gold, refunds the amounts the icon script reports, and
 * refreshes items, lines, nav bar and currency display. With a gamepad, the right stick pans the
 * scroll view and the west button triggers the reset.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UITalent : UISingleton<UITalent>
{
    public GameObject board;
    public TalentBoardScript boardScript;
    public TalentNavScript navScript;
    public TalentIconScript iconScript;
    /// <summary>
    /// Seconds for every board slide and also the delay SwitchContent waits before sliding the
    /// board back in, so both timings move together when this changes.
    /// </summary>
    private float animationDuration = 0.3f;
    public TalentItemScript[] talentSp;
    public LineScript[] lineSp;
    /// <summary>
    /// Id of the talent shown on the board. It starts at 0, which TalentClick rejects as a click
    /// target, so the first real click always takes the switch branch.
    /// </summary>
    private int currentTalent;
    /// <summary>
    /// Flipped only inside the slide completion callbacks, so while a slide is running it still
    /// holds the state from before the slide.
    /// </summary>
    private bool isBoardIn;
    private RectTransform _boardRect;
    private Vector2 _boardInitialPosition;
    private Vector2 _boardInPosition;
    /// <summary>
    /// Vertical offset cached once on the first refresh, so recomputing positions never alters the
    /// Y set in the editor.
    /// </summary>
    private float _boardAnchoredY;
    private bool _boardYInitialized;
    /// <summary>
    /// Set before a slide starts and cleared when it ends. While set, TalentClick ignores clicks
    /// and OnScrollChanged will not start a slide-out.
    /// </summary>
    private bool isAnimated;
    /// <summary>
    /// Lets a scroll close the board only once per appearance; BoardIn's completion clears it
    /// again.
    /// </summary>
    private bool hasScrolledOut = false;

    [Header("Gamepad Navigation")]
    [SerializeField] private ScrollRect talentScrollRect;
    [SerializeField, Tooltip("手柄 X（西键）等价于点击重置天赋按钮")] private bool westResets = true;
    [SerializeField] private Button resetTalentButton;
    [SerializeField]
    private float gamepadPanSpeed = 1.2f;
    [SerializeField]
    private float gamepadPanDeadzone = 0.25f;
    /// <summary>
    /// Unscaled time before which the west-button reset is ignored; pushed 0.25 s ahead after each
    /// accepted press.
    /// </summary>
    private float _gamepadActionCooldown;

    protected override void Awake()
    {
        base.Awake();
        isBoardIn = false;
        hasScrolledOut = false;
        ResolveResetTalentButton();
    }

    private void Start()
    {
        InitializeBoardPositions();
        InitializeScrollViewContent();
    }

    private AudioSource audioSourceBg;

    void OnEnable()
    {
        // The returned source is kept so OnDisable can stop the background sound when the screen
        // closes.
        audioSourceBg = AudioManager.Instance.PlaySound(AudioHash.Talent_Bg);

        ResolveScrollRectIfNeeded();
        // Repeated on every enable so each opening starts from the same scroll offset and a board
        // placed for the current parent size.
        InitializeScrollViewContent();
        RefreshBoardPositions();
    }
    void OnDisable()
    {
        if (audioSourceBg)
        {
            audioSourceBg.Stop();
        }
    }

    private void InitializeBoardPositions()
    {
        RefreshBoardPositions();
    }

    /// <summary>
    /// Computes two anchored positions relative to the anchor centre and pivot. "In" puts the
    /// board's right edge on the parent's right edge; "initial" puts its left edge there, just
    /// off-screen. Example: parent x from -960 to 960, anchors at 0.5 so anchorCenterX 0, width
    /// 400, pivot 0.5 gives in x = 960 - 0 - 200 = 760 and initial x = 960 + 200 = 1160. With
    /// applyCurrentState false only the fields are updated; otherwise the board is snapped.
    /// </summary>
    private void RefreshBoardPositions(bool applyCurrentState = true)
    {
        if (board == null)
        {
            return;
        }

        if (_boardRect == null)
        {
            _boardRect = board.GetComponent<RectTransform>();
        }

        if (_boardRect == null)
        {
            return;
        }

        // 只读取 Y，不动 X/Top/Right/Left/Bottom，保留编辑器拉伸布局。
        if (!_boardYInitialized)
        {
            _boardAnchoredY = _boardRect.anchoredPosition.y;
            _boardYInitialized = true;
        }

        var parentRect = _boardRect.parent as RectTransform;
        if (parentRect == null)
        {
            return;
        }

        // Forces canvas and layout rebuilds so rect sizes read below reflect the current layout
        // rather than stale values.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_boardRect);

        float boardWidth = _boardRect.rect.width;
        float anchorCenterX = Mathf.Lerp(parentRect.rect.xMin, parentRect.rect.xMax,
            (_boardRect.anchorMin.x + _boardRect.anchorMax.x) * 0.5f);
        float parentRightX = parentRect.rect.xMax;
        float pivotX = _boardRect.pivot.x;

        _boardInPosition = new Vector2(
            parentRightX - anchorCenterX - (1f - pivotX) * boardWidth,
            _boardAnchoredY
        );

        _boardInitialPosition = new Vector2(
            parentRightX - anchorCenterX + pivotX * boardWidth,
            _boardAnchoredY
        );

        if (!applyCurrentState)
        {
            return;
        }

        // Kills any running slide first so it cannot overwrite the snapped position on its next
        // update.
        _boardRect.DOKill();
        _boardRect.anchoredPosition = isBoardIn ? _boardInPosition : _boardInitialPosition;
    }

    private void Update()
    {
        HandleGamepadNavAndPan();
    }

    private void ResolveScrollRectIfNeeded()
    {
        if (talentScrollRect == null)
        {
            talentScrollRect = GetComponentInChildren<ScrollRect>(true);
        }
    }

    private void InitializeScrollViewContent()
    {
        ResolveScrollRectIfNeeded();
        if (talentScrollRect == null || talentScrollRect.content == null)
        {
            return;
        }

        // The scroll content is placed at this fixed anchored offset each time it is initialised.
        talentScrollRect.content.anchoredPosition = new Vector2(-400, 500);
    }

    /// <summary>
    /// 手柄交互：
    /// - 右摇杆 → 平移天赋树视口
    /// - 手柄西键 → 重置天赋（按钮点击）
    /// </summary>
    private void HandleGamepadNavAndPan()
    {
        // Only acts in gamepad mode and when the UI manager reports this screen as the current UI;
        // the current-UI check is skipped if no UIManager exists.
        if (!InputModeState.IsGamepad) return;
        if (UISingleton<UIManager>.Instance != null && UISingleton<UIManager>.Instance.GetCurrentUI() != gameObject) return;

        var pad = GameInput.GetEffectiveGamepad();
        if (pad == null) return;

        HandleGamepadPan(pad);
        HandleWestReset();
    }

    /// <summary>
    /// Used only when no button is assigned. It looks for a button whose persistent onClick calls
    /// ResetTalent on this component, checking this object's Button first, then children including
    /// inactive ones. The west button can then go through that button.
    /// </summary>
    private void ResolveResetTalentButton()
    {
        if (resetTalentButton != null)
        {
            return;
        }

        Button root = GetComponent<Button>();
        if (root != null && ButtonInvokesMethod(root, this, nameof(ResetTalent)))
        {
            resetTalentButton = root;
            return;
        }

        Button[] buttons = GetComponentsInChildren<Button>(true);
        for (int i = 0; i < buttons.Length; i++)
        {
            Button button = buttons[i];
            if (button == null || button == root)
            {
                continue;
            }

            if (ButtonInvokesMethod(button, this, nameof(ResetTalent)))
            {
                resetTalentButton = button;
                return;
            }
        }
    }

    /// <summary>
    /// Only inspects persistent, inspector-set listeners; listeners added at runtime with
    /// AddListener are not counted. Target and method name must both match, so ResetTalent on
    /// another instance does not count.
    /// </summary>
    private static bool ButtonInvokesMethod(Button button, Object target, string methodName)
    {
        int persistentEventCount = button.onClick.GetPersistentEventCount();
        for (int i = 0; i < persistentEventCount; i++)
        {
            if (button.onClick.GetPersistentTarget(i) != target)
            {
                continue;
            }

            if (button.onClick.GetPersistentMethodName(i) == methodName)
            {
                return true;
            }
        }

        return false;
    }

    private void HandleWestReset()
    {
        if (!westResets) return;
        // Cooldown and press are checked before the shared guard, so the guard is consumed only
        // when a reset is about to run.
        if (Time.unscaledTime < _gamepadActionCooldown) return;
        if (!GameInput.ButtonWestPressedThisFrame()) return;
        if (!UINavInputGuard.TryConsumeWest()) return;

        _gamepadActionCooldown = Time.unscaledTime + 0.25f;
        // Invoking onClick runs every listener on an active, interactable button. Otherwise
        // ResetTalent is called directly.
        if (resetTalentButton != null && resetTalentButton.gameObject.activeInHierarchy && resetTalentButton.interactable)
        {
            resetTalentButton.onClick.Invoke();
        }
        else
        {
            ResetTalent();
        }
    }

    /// <summary>
    /// 右摇杆平移天赋树视口：把 <see cref="Gamepad.rightStick"/> 的输入累加到
    /// <see cref="ScrollRect.normalizedPosition"/>，速度按 <see cref="gamepadPanSpeed"/>（归一化/秒）缩放。
    /// 当视口不滚动（content 小于 viewport）时，仅修改 normalizedPosition 也不会有视觉变化。
    /// </summary>
    private void HandleGamepadPan(Gamepad pad)
    {
        ResolveScrollRectIfNeeded();
        if (talentScrollRect == null) return;

        Vector2 stick = pad.rightStick.ReadValue();
        // Compares squared lengths to avoid a square root: with deadzone 0.25, any stick length
        // under 0.25 (squared 0.0625) is ignored.
        if (stick.sqrMagnitude < gamepadPanDeadzone * gamepadPanDeadzone) return;

        Vector2 normalized = talentScrollRect.normalizedPosition;
        // Unscaled delta keeps panning working while time scale is 0. Example: stick (1, 0), speed
        // 1.2, about 0.0167 s per frame gives about 0.02 per frame, crossing the full range in
        // about 0.83 s.
        normalized += stick * gamepadPanSpeed * Time.unscaledDeltaTime;
        normalized.x = Mathf.Clamp01(normalized.x);
        normalized.y = Mathf.Clamp01(normalized.y);
        talentScrollRect.normalizedPosition = normalized;
    }
    //点击天赋
    public void TalentClick(TalentItemScript sp)
    {
        if (sp == null)
        {
            return;
        }
        // The demo lock is checked before the id-0 and animation checks, so locked demo talents
        // always show their prompt.
        if (AppData.isDemo && System.Array.IndexOf(AppData.demoUnLockIds, sp.talentId) < 0)
        {
            PromptData prompt = Singleton<DataSource>.Instance.promptsDatabase.GetData("demo版本此天赋未解锁");
            InfoPromptManager.Instance.Show(prompt.Content, 2f);
            return;
        }
        if (sp.talentId == 0)
        {
            PromptData prompt = Singleton<DataSource>.Instance.promptsDatabase.GetData("未解锁");
            InfoPromptManager.Instance.Show(prompt.Content, 2f);
            return;
        }
        if (isAnimated)
        {
            return;
        }
        // Clicking the already-current talent toggles the board: out if shown, otherwise refill
        // and slide in. A disabled talent only shows a prompt and leaves the board as it is.
        if (currentTalent == sp.talentId)
        {
            if (sp.IsClosed())
            {
                PromptData prompt = Singleton<DataSource>.Instance.promptsDatabase.GetData("此天赋已禁用");
                InfoPromptManager.Instance.Show(prompt.Content, 2f);
                return;
            }
            sp.SetSelected(false);
            isAnimated = true;
            if (isBoardIn)
            {
                BoardOut();
            }
            else
            {
                // Board variant comes from the id's hundreds band: 300–399 gives 1, 400–499 gives
                // 2, 500–599 gives 3, anything else 0. For example, id 412 gives 2.
                int signboard = 0;
                if (sp.talentId >= 300 && sp.talentId < 400)
                {
                    signboard = 1;
                }
                else if (sp.talentId >= 400 && sp.talentId < 500)
                {
                    signboard = 2;
                }
                else if (sp.talentId >= 500 && sp.talentId < 600)
                {
                    signboard = 3;
                }
                boardScript.SetData(currentTalent, sp.type, signboard, sp.unlockIds);
                sp.SetSelected(true);
                BoardIn();
            }
        }
        else
        {
            //取消之前的选中状态
            var oldTalent = GetTalentItemScriptById(currentTalent);
            if (oldTalent != null)
            {
                oldTalent.SetSelected(false);
            }
            sp.SetSelected(true);
            //执行切换动画
            isAnimated = true;
            // SwitchContent sets currentTalent, so the previous selection must be cleared above
            // while currentTalent still names it.
            SwitchContent(sp);
        }
    }
    /// <summary>
    /// Returns early if the board is already in. Since isBoardIn flips only on completion, a call
    /// made while the board is still sliding out also does nothing.
    /// </summary>
    public void BoardIn()
    {
        if (isBoardIn)
        {
            return;
        }
        if (_boardRect == null)
        {
            return;
        }
        // Positions are recomputed without snapping, then the board is placed off-screen so the
        // slide always starts from there. SetUpdate(true) runs the tween on unscaled time, so it
        // plays while paused.
        RefreshBoardPositions(applyCurrentState: false);
        _boardRect.DOKill();
        _boardRect.anchoredPosition = _boardInitialPosition;
        _boardRect.DOAnchorPos(_boardInPosition, animationDuration)
            .SetEase(Ease.OutCubic)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                isBoardIn = true;
                isAnimated = false;
                hasScrolledOut = false;
            });
    }
    /// <summary>
    /// Slides from wherever the board currently is back to the off-screen position, easing in.
    /// </summary>
    public void BoardOut()
    {
        if (!isBoardIn)
        {
            return;
        }
        if (_boardRect == null)
        {
            return;
        }
        RefreshBoardPositions(applyCurrentState: false);
        _boardRect.DOKill();
        _boardRect.DOAnchorPos(_boardInitialPosition, animationDuration)
            .SetEase(Ease.InCubic)
            .SetUpdate(true)
            .OnComplete(() =>
            {
                isBoardIn = false;
                isAnimated = false;
            });
    }

    //刷新天赋展示
    public void UpdateTalent()
    {
        //展示天赋
        if (talentSp != null)
        {
            foreach (var sp in talentSp)
            {
                if (sp != null)
                {
                    sp.UpdateData();
                }
            }
        }
        //更新连线
        if (lineSp != null)
        {
            foreach (var sp in lineSp)
            {
                if (sp != null)
                {
                    sp.UpdateData();
                }
            }
        }
        //刷新底部天赋点消耗和分配情况
        navScript.UpdateData();
        //刷新上方货币数量
        iconScript.UpdateData();
    }
    /// <summary>
    /// Refund amounts are read from the icon script before the talents are reset and credited
    /// afterwards. It returns silently when there is nothing to refund. It shows a prompt and stops
    /// if the storage extension page holds items or the 500-gold charge fails. The gold refund is
    /// added after the fee is taken, then data is saved and the display refreshed.
    /// </summary>
    public void ResetTalent()
    {
        //重置天赋
        var soulThread = iconScript.GetRefund(CurrencyType.SoulThread);
        var soulDust = iconScript.GetRefund(CurrencyType.SoulDust);
        var soulIngot = iconScript.GetRefund(CurrencyType.SoulIngot);
        var gold = iconScript.GetRefund(CurrencyType.Gold);
        if (soulThread == 0 && soulDust == 0 && soulIngot == 0 && gold == 0)
        {
            return;
        }

        if (AppData.IsItemInStorageExtendedPage())
        {
            PromptData prompt = Singleton<DataSource>.Instance.promptsDatabase.GetData("仓库扩展页未清空，请清空后再重置天赋");
            InfoPromptManager.Instance.Show(prompt.Content, 2f);
            return;
        }

        if (!AppData.UsePlayerGold(500))
        {
            PromptData prompt = Singleton<DataSource>.Instance.promptsDatabase.GetData("重置天赋");
            InfoPromptManager.Instance.Show(prompt.Content, 2f);
            return;
        }

        BoardOut();

        TalentManager.ResetTalents();

        AppData.AddPlayerSoulThread(soulThread);
        AppData.AddPlayerSoulDust(soulDust);
        AppData.AddPlayerSoulIngot(soulIngot);
        AppData.AddPlayerGold(gold);

        AppData.SaveData();

        UpdateTalent();
    }
    //更新某个天赋的数据，增加了动画效果
    public void UpdateTalent(TalentItemScript sp)
    {
        //更新所有天赋
        if (talentSp != null)
        {
            foreach (var item in talentSp)
            {
                if (item != null)
                {
                    item.UpdateData();
                }
            }
        }
        //更新连线数据
        if (lineSp != null)
        {
            foreach (var item in lineSp)
            {
                if (item != null)
                {
                    item.UpdateData();
                }
            }
        }
        int signboard = 0;
        if (sp.talentId >= 300 && sp.talentId < 400)
        {
            signboard = 1;
        }
        else if (sp.talentId >= 400 && sp.talentId < 500)
        {
            signboard = 2;
        }
        else if (sp.talentId >= 500 && sp.talentId < 600)
        {
            signboard = 3;
        }
        boardScript.SetData(currentTalent, sp.type, signboard, sp.unlockIds);
        //顶部货币数量更新
        iconScript.UpdateData();
    }

    //切换天赋展示内容，需要判断是否需要缩小再放大
    public void SwitchContent(TalentItemScript sp)
    {
        if (isBoardIn)
        {
            //先缩小再放大
            BoardOut();
            if (sp.IsClosed())
            {
                currentTalent = sp.talentId;
                PromptData prompt = Singleton<DataSource>.Instance.promptsDatabase.GetData("此天赋已禁用");
                InfoPromptManager.Instance.Show(prompt.Content, 2f);
                isAnimated = false;
                return;
            }
            DOVirtual.DelayedCall(animationDuration, () =>
            {
                currentTalent = sp.talentId;
                UpdateTalent(sp);
                // Set again before BoardIn because the slide-out's completion may already have
                // cleared it, keeping clicks blocked until the slide-in ends.
                isAnimated = true;
                BoardIn();
            });
        }
        else
        {
            if (sp.IsClosed())
            {
                currentTalent = sp.talentId;
                PromptData prompt = Singleton<DataSource>.Instance.promptsDatabase.GetData("此天赋已禁用");
                InfoPromptManager.Instance.Show(prompt.Content, 2f);
                isAnimated = false;
                return;
            }
            currentTalent = sp.talentId;
            sp.SetSelected(true);
            UpdateTalent(sp);
            BoardIn();
        }
    }

    public void ManualInitializePositions()
    {
        RefreshBoardPositions();
    }

    //当天赋界面滚动时，关闭天赋板显示
    public void OnScrollChanged(Vector2 vector)
    {
        if (isBoardIn)
        {
            if (!isAnimated && !hasScrolledOut)
            {
                isAnimated = true;
                hasScrolledOut = true;
                Debug.Log("scroll:" + isAnimated);
                var oldTalent = GetTalentItemScriptById(currentTalent);
                if (oldTalent != null)
                {
                    oldTalent.SetSelected(false);
                }
                BoardOut();
            }
        }
    }

    /// <summary>
    /// 根据 talentId 查询当前树上的天赋脚本，找不到时返回 null。
    /// </summary>
    private TalentItemScript GetTalentItemScriptById(int talentId)
    {
        if (talentSp != null)
        {
            foreach (var item in talentSp)
            {
                if (item != null && item.talentId == talentId)
                {
                    return item;
                }
            }
        }
        return null;
    }

}
