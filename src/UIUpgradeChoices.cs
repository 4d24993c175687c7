/*
 * Runs the upgrade-choice screen. On each enable it rolls the upgrade cards, either from
 * GetMagicUpgradeData while the extra-spell talent is unused or from a random roll that honours
 * deleted and remembered upgrades, then resets the bottom tool buttons and focus. Each frame it
 * reads gamepad, keyboard and mouse input. Focus is split between the cards on top (topIndex) and
 * the tool buttons below (bottomIndex); every move ends in UpdateSelection, which redraws the
 * keyboard-style highlight. Mouse hover is found by raycasting under the pointer each frame, and
 * keyboardNavActive decides whether keyboard or mouse owns the highlight. While a tool function is
 * armed in UpgradeChoicesManager, a card click applies that function (Memory or Delete) instead of
 * picking the upgrade; a plain pick closes all UI.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
/// Negative execution order makes Unity run this component's Awake, OnEnable and Update before
/// scripts at the default order of 0.
/// </summary>
[DefaultExecutionOrder(-50)]
public class UIUpgradeChoices : UISingleton<UIUpgradeChoices> , IGamepadNorthPrimaryAction
{
    [SerializeField] private UIUpgradeProperites upgradePropertiesPanel;

    [SerializeField] private List<UpgradeChoicesItem> items = new List<UpgradeChoicesItem>();

    [SerializeField] private List<UpgradeChoicesButton> choicesButtons = new List<UpgradeChoicesButton>();

    /// <summary>
    /// Base card count; the effective count is ItemCount, which adds the stage bonus.
    /// </summary>
    private int itemCount = 3;

    /// <summary>
    /// Top is the row of upgrade cards, indexed by topIndex into items; Bottom is the tool buttons,
    /// indexed by bottomIndex into choicesButtons.
    /// </summary>
    private enum FocusArea { Top, Bottom }
    public int topIndex = 0;
    /// <summary>
    /// Can be -1 when choicesButtons is empty, because FindFirstUnlockedBottomIndex returns -1 in
    /// that case.
    /// </summary>
    public int bottomIndex = 0;

    private FocusArea currentFocus = FocusArea.Top;

    /// <summary>
    /// Held-stick repeat timer, set to 0.2 s whenever the stick produces a step.
    /// </summary>
    private float stickNavCooldown;
    /// <summary>
    /// Shared timer, set after any move, shortcut or cancel. While it runs, the shortcut and
    /// shoulder-switch handlers do nothing.
    /// </summary>
    private float navCooldown;
    /// <summary>
    /// Per-axis repeat timers: a fresh press on an axis is ignored until that axis's timer runs
    /// out. All timers count down in unscaled time, so they keep working when timeScale is 0.
    /// </summary>
    private float navCooldownX;
    private float navCooldownY;
    private const float navCooldownDuration = 0.18f;

    /// <summary>
    /// Last card and tool button that received a pointer enter from this panel. They are used to
    /// send the matching exits and to check that a mouse confirm targets what is under the pointer.
    /// </summary>
    private UpgradeChoicesItem mouseHoveredItem;
    private UpgradeChoicesButton mouseHoveredToolButton;

    /// <summary>
    /// True while arrow, Q/E or Space input owns the highlight in non-gamepad mode. A mouse click
    /// or a move of more than 2 pixels hands control back to the mouse.
    /// </summary>
    private bool keyboardNavActive;
    private Vector2 lastTrackedMousePos;
    private bool lastTrackedMousePosValid;
    /// <summary>
    /// Squared pixel distance, so the threshold is 2 pixels: a move of (1,1) gives 2 and does not
    /// count, while (2,1) gives 5 and does.
    /// </summary>
    private const float MouseTakeoverThresholdSqr = 4f;

    /// <summary>
    /// Example: a stage bonus of 1 gives 4 cards. Every loop below indexes items up to this count,
    /// so the items list must hold at least this many entries.
    /// </summary>
    private int ItemCount => itemCount + (int)MapLevelStageConfig.UpgradeCountBonus;

    /// <summary>
    /// True only while this panel is active and is the current top UI, or when no UIManager exists.
    /// </summary>
    public static bool BlocksGlobalCancel =>
        Instance != null && Instance.gameObject.activeSelf && Instance.IsTopUpgradeUI();

    private bool IsTopUpgradeUI()
    {
        // Without a UIManager, or with an empty UI stack, this panel counts as the top UI.
        if (UIManager.Instance == null) return true;
        GameObject top = UIManager.Instance.GetCurrentUI();
        return top == null || top == gameObject;
    }

    protected override void Awake()
    {
        base.Awake();

        // Adds the UseDirectionalNav component if the prefab lacks it, so that component is always
        // present.
        if (GetComponent<UseDirectionalNav>() == null)
        {
            gameObject.AddComponent<UseDirectionalNav>();
        }

        // Runs once per Awake, not on each enable, so the manager's counts survive the panel being
        // hidden and reopened.
        UpgradeChoicesManager.ResetAllCounts();
    }

    /// <summary>
    /// Each time the panel is shown: hide the properties panel, roll new cards, reset the buttons,
    /// clear any armed tool and focus state, then pick the first highlight one frame later.
    /// </summary>
    private void OnEnable()
    {
        if (upgradePropertiesPanel != null && upgradePropertiesPanel.gameObject != null)
        {
            upgradePropertiesPanel.HideImmediately();
        }

        var rememberDatas = UpgradeChoicesManager.GetRememberDatas();
        var deletedIds = UpgradeChoicesManager.GetDeletedIds();

        List<UpgradeChoiceDataInfo> infos = new List<UpgradeChoiceDataInfo>();
        // Nothing in this class sets startWithExtraSpellUsed, so this branch repeats on every
        // enable until other code sets it.
        if (TalentManager.talentBonus.startWithExtraSpell && !ScenePlayerData.startWithExtraSpellUsed)
        {
            infos = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetMagicUpgradeData(ItemCount);
        }
        else
        {
            infos = Singleton<DataSource>.Instance.upgradeChoicesDatabase
                .GetRandomUpgradeData(ItemCount, deletedIds, rememberDatas);
        }

        rememberDatas.Clear();

        // Every card slot is hidden first, so slots beyond ItemCount stay hidden when the card
        // count drops.
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i] != null && items[i].gameObject != null)
            {
                items[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < ItemCount; i++)
        {
            // Relies on the roll returning at least ItemCount entries.
            UpgradeChoiceDataInfo info = infos[i];
            if (items[i] == null || items[i].gameObject == null) continue;

            items[i].gameObject.SetActive(true);
            // Passes the slot index and OnClickItem, so a card click comes back with its index and
            // data.
            items[i].Init(i, info, OnClickItem);

            if (upgradePropertiesPanel != null && upgradePropertiesPanel.gameObject != null)
            {
                items[i].SetPropertiesPanel(upgradePropertiesPanel);
            }

            items[i].ResetVisualState();
        }

        // Only the first three buttons are set up; each is given its own list position as its
        // index.
        for (int i = 0; i < choicesButtons.Count && i < 3; i++)
        {
            if (choicesButtons[i] == null || choicesButtons[i].gameObject == null) continue;

            choicesButtons[i].index = i;
            choicesButtons[i].UpdateSubTitle();
            choicesButtons[i].SetSelected(false);
            choicesButtons[i].ClearHoverVisual();
        }

        // This else-if chain locks at most one button per enable. Button 0 is checked first, then
        // 1, then 2, so when several disable flags are set only the first button in that order is
        // locked.
        if (MapLevelStageConfig.UpgradeResetDisable && choicesButtons.Count > 0 &&
            choicesButtons[0] != null)
        {
            choicesButtons[0].SetLock(true);
        }
        else if (MapLevelStageConfig.UpgradeRecordDisable && choicesButtons.Count > 1 &&
                 choicesButtons[1] != null)
        {
            choicesButtons[1].SetLock(true);
        }
        else if (MapLevelStageConfig.UpgradeDeleteDisable && choicesButtons.Count > 2 &&
                 choicesButtons[2] != null)
        {
            choicesButtons[2].SetLock(true);
        }

        topIndex = 0;
        // Starts on the first unlocked button, scanning forward from 0 with wrap-around.
        bottomIndex = FindFirstUnlockedBottomIndex(0);
        currentFocus = FocusArea.Top;
        navCooldown = 0f;
        navCooldownX = 0f;
        navCooldownY = 0f;
        stickNavCooldown = 0f;

        UpgradeChoicesManager.ClearRememberedIds();
        // Disarms any tool left selected from the last time the panel was open.
        CancelToolTargeting();

        mouseHoveredItem = null;
        mouseHoveredToolButton = null;
        keyboardNavActive = false;
        lastTrackedMousePosValid = false;

        // The first highlight is chosen one frame after enabling. In gamepad mode it is the
        // keyboard-style highlight on card 0; in mouse mode it is whatever sits under the pointer.
        StartCoroutine(DelayedUpdateSelection());
    }

    private IEnumerator DelayedUpdateSelection()
    {
        yield return null;

        if (InputModeState.IsGamepad)
        {
            UpdateSelection();
        }
        else
        {
            RefreshMouseHoverFromPointer();
        }
    }

    /// <summary>
    /// Sends a pointer enter to the first raycast hit that belongs to this panel. For each hit a
    /// tool button is checked before a card, so a button over a card wins.
    /// </summary>
    private void RefreshMouseHoverFromPointer()
    {
        if (InputModeState.IsGamepad) return;

        EventSystem es = EventSystem.current;
        if (es == null) return;

        // Uses UIManager's pointer position when there is one, and otherwise the legacy mouse
        // position.
        Vector2 pointer = UIManager.Instance != null
            ? UIManager.Instance.GetPointerScreenPosition()
            : (Vector2)Input.mousePosition;

        var ped = new PointerEventData(es) { position = pointer };
        var results = new List<RaycastResult>();
        es.RaycastAll(ped, results);

        for (int i = 0; i < results.Count; i++)
        {
            var tool = results[i].gameObject.GetComponentInParent<UpgradeChoicesButton>();
            if (tool != null && tool.gameObject.activeInHierarchy &&
                GetToolButtonListIndex(tool) >= 0)
            {
                tool.OnPointerEnter(ped);
                return;
            }

            var item = results[i].gameObject.GetComponentInParent<UpgradeChoicesItem>();
            if (item != null && item.gameObject.activeInHierarchy &&
                GetItemListIndex(item) >= 0)
            {
                item.OnPointerEnter(ped);
                return;
            }
        }
    }

    /// <summary>
    /// Callback from a tool button on hover. Buttons not in choicesButtons are ignored. Other
    /// unselected buttons drop their hover look, while an armed (selected) button keeps it.
    /// </summary>
    public void OnToolButtonMouseEnter(UpgradeChoicesButton button)
    {
        if (button == null) return;

        // Any mouse hover hands the highlight back from the keyboard to the mouse.
        keyboardNavActive = false;

        int idx = GetToolButtonListIndex(button);
        if (idx < 0) return;

        mouseHoveredToolButton = button;
        bottomIndex = idx;
        currentFocus = FocusArea.Bottom;

        if (choicesButtons == null) return;
        foreach (var other in choicesButtons)
        {
            if (other != null && other != button && !other.IsSelected)
            {
                other.ClearHoverVisual();
            }
        }
    }

    /// <summary>
    /// Callback from a card on hover; it ignores indices outside ItemCount and cards that are
    /// hidden.
    /// </summary>
    public void OnItemMouseEnter(int index)
    {
        if (index < 0 || index >= ItemCount || !IsTopItemActive(index)) return;

        keyboardNavActive = false;
        mouseHoveredItem = items[index];

        // Cancels pending delayed hides on every card first, then removes the hover visual from
        // every other active card, so only the hovered card stays highlighted.
        foreach (UpgradeChoicesItem item in items)
        {
            if (item != null && item.gameObject != null)
            {
                item.CancelDelayedHide();
            }
        }

        UpgradeChoicesItem hoveredItem = items[index];
        foreach (UpgradeChoicesItem item in items)
        {
            if (item != null && item.gameObject != null &&
                item.gameObject.activeInHierarchy && item != hoveredItem)
            {
                item.OnPointerExitVisualOnly();
            }
        }

        topIndex = index;
        currentFocus = FocusArea.Top;
    }

    /// <summary>
    /// Each frame in mouse mode, compares what is under the pointer with the last hovered card and
    /// button. Exits are sent before enters, and nothing is sent when neither has changed, so an
    /// enter is not repeated every frame.
    /// </summary>
    private void PollMouseHoverItems()
    {
        if (keyboardNavActive) return;

        EventSystem es = EventSystem.current;
        if (es == null) return;

        Vector2 pointer = UIManager.Instance != null
            ? UIManager.Instance.GetPointerScreenPosition()
            : (Vector2)Input.mousePosition;

        var ped = new PointerEventData(es) { position = pointer };
        UpgradeChoicesItem targetItem = RaycastUpgradeItemUnderPointer(ped);
        UpgradeChoicesButton targetTool = RaycastToolButtonUnderPointer(ped);

        // When the pointer is over both a button and a card, the button wins and the card counts
        // as not hovered.
        if (targetTool != null)
        {
            targetItem = null;
        }

        if (targetItem == mouseHoveredItem && targetTool == mouseHoveredToolButton) return;

        if (mouseHoveredItem != null && targetItem != mouseHoveredItem)
        {
            mouseHoveredItem.OnPointerExit(ped);
        }

        if (mouseHoveredToolButton != null && targetTool != mouseHoveredToolButton)
        {
            mouseHoveredToolButton.OnPointerExit(ped);
        }

        if (targetItem != null && targetItem != mouseHoveredItem)
        {
            targetItem.OnPointerEnter(ped);
        }

        if (targetTool != null && targetTool != mouseHoveredToolButton)
        {
            targetTool.OnPointerEnter(ped);
        }

        mouseHoveredItem = targetItem;
        mouseHoveredToolButton = targetTool;
    }

    /// <summary>
    /// Returns the first hit in raycast order (EventSystem sorts results front to back) that is an
    /// active card from items.
    /// </summary>
    private UpgradeChoicesItem RaycastUpgradeItemUnderPointer(PointerEventData ped)
    {
        EventSystem es = EventSystem.current;
        if (es == null) return null;

        var results = new List<RaycastResult>();
        es.RaycastAll(ped, results);

        for (int i = 0; i < results.Count; i++)
        {
            var item = results[i].gameObject.GetComponentInParent<UpgradeChoicesItem>();
            if (item != null && item.gameObject.activeInHierarchy &&
                GetItemListIndex(item) >= 0)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Among all hits, picks the button with the lowest list index rather than the front-most one;
    /// for example, hits on buttons 2 and 0 return button 0.
    /// </summary>
    private UpgradeChoicesButton RaycastToolButtonUnderPointer(PointerEventData ped)
    {
        EventSystem es = EventSystem.current;
        if (es == null) return null;

        var results = new List<RaycastResult>();
        es.RaycastAll(ped, results);

        UpgradeChoicesButton topTool = null;
        int topIdx = int.MaxValue;

        for (int i = 0; i < results.Count; i++)
        {
            var tool = results[i].gameObject.GetComponentInParent<UpgradeChoicesButton>();
            if (tool == null || !tool.gameObject.activeInHierarchy) continue;

            int idx = GetToolButtonListIndex(tool);
            if (idx < 0) continue;

            if (idx < topIdx)
            {
                topIdx = idx;
                topTool = tool;
            }
        }

        return topTool;
    }

    /// <summary>
    /// Returns -1 for null or for a component that is not in this panel's list; callers use this to
    /// ignore anything outside the panel.
    /// </summary>
    private int GetToolButtonListIndex(UpgradeChoicesButton button)
    {
        if (choicesButtons == null || button == null) return -1;
        return choicesButtons.IndexOf(button);
    }

    private int GetItemListIndex(UpgradeChoicesItem item)
    {
        if (items == null || item == null) return -1;
        return items.IndexOf(item);
    }

    public void OnClickClose() { }

    /// <summary>
    /// True while the manager holds a function other than None, meaning the next card confirm
    /// applies that tool.
    /// </summary>
    public bool IsToolTargeting =>
        UpgradeChoicesManager.GetSelectedFunction() != UpgradeChoicesManager.FunctionType.None;

    /// <summary>
    /// Called once a tool is armed: focus moves to the cards to choose a target, and topIndex is
    /// moved onto an active card in case the old one was hidden.
    /// </summary>
    public void OnToolArmed()
    {
        if (!IsToolTargeting) return;

        currentFocus = FocusArea.Top;
        topIndex = ClampTopIndex(topIndex);
        UpdateSelection();
    }

    public void OnToolDisarmed()
    {
        currentFocus = FocusArea.Bottom;
        UpdateSelection();
    }

    /// <summary>
    /// Draws the keyboard-style highlight only in gamepad mode or while keyboardNavActive is true;
    /// in mouse mode it changes nothing. Without a properties panel it returns at once.
    /// </summary>
    private void UpdateSelection()
    {
        if (upgradePropertiesPanel == null || upgradePropertiesPanel.gameObject == null) return;

        bool keyboardStyle = InputModeState.IsGamepad || keyboardNavActive;

        UpgradeChoicesItem hoveredItem = null;
        if (currentFocus == FocusArea.Top && topIndex >= 0 && topIndex < ItemCount)
        {
            hoveredItem = items[topIndex];
        }

        if (keyboardStyle)
        {
            // Pending hides are cancelled first, then every card except the focused one loses its
            // hover visual.
            foreach (UpgradeChoicesItem item in items)
            {
                if (item != null && item.gameObject != null)
                {
                    item.CancelDelayedHide();
                }
            }

            foreach (UpgradeChoicesItem item in items)
            {
                if (item != null && item.gameObject != null &&
                    item.gameObject.activeInHierarchy && item != hoveredItem)
                {
                    item.OnPointerExitVisualOnly();
                }
            }
        }

        if (keyboardStyle)
        {
            // Armed (selected) buttons keep their look; all others are cleared before the focused
            // one is redrawn.
            foreach (UpgradeChoicesButton btn in choicesButtons)
            {
                if (btn == null || btn.gameObject == null) continue;
                if (!btn.gameObject.activeInHierarchy) continue;
                if (!btn.IsSelected)
                {
                    btn.OnPointerExitVisualOnly();
                }
            }
        }

        if (!keyboardStyle) return;

        if (currentFocus == FocusArea.Top)
        {
            if (hoveredItem != null && hoveredItem.gameObject.activeInHierarchy)
            {
                // A focused card is highlighted and its data shown in the properties panel.
                hoveredItem.OnPointerEnterVisualOnly();
                var info = hoveredItem.GetUpgradeData();
                if (info != null)
                {
                    upgradePropertiesPanel.ShowProperties(info);
                }
            }
        }
        else
        {
            if (bottomIndex >= 0 && bottomIndex < choicesButtons.Count &&
                choicesButtons[bottomIndex] != null && choicesButtons[bottomIndex].gameObject.activeInHierarchy)
            {
                choicesButtons[bottomIndex].OnPointerEnterVisualOnly();
                // The tab sound plays on every refresh with bottom focus, including refreshes
                // after a tool action.
                AudioManager.Instance.PlaySound(AudioHash.Upgrade_Tab, 1f, 1f);
            }
        }
    }

    /// <summary>
    /// Order matters. A cancel or a shortcut sets navCooldown, so the handlers after it in the same
    /// frame (the shortcuts, the shoulder switch) do nothing.
    /// </summary>
    private void Update()
    {
        if (navCooldown > 0f) navCooldown -= Time.unscaledDeltaTime;
        if (navCooldownX > 0f) navCooldownX -= Time.unscaledDeltaTime;
        if (navCooldownY > 0f) navCooldownY -= Time.unscaledDeltaTime;
        if (stickNavCooldown > 0f) stickNavCooldown -= Time.unscaledDeltaTime;

        HandleCancelTool();
        HandleToolButtonShortcuts();
        // Runs after the cancel and shortcut handlers, so it only consumes East or Escape presses
        // they did not use.
        BlockCancelCloseInput();
        HandleShoulderToolSwitch();

        Vector2Int dir = ReadNavigationDirection();
        bool moved = ApplyDirectionNavigation(dir);
        if (moved)
        {
            if (!InputModeState.IsGamepad)
            {
                if (!keyboardNavActive) lastTrackedMousePosValid = false;
                keyboardNavActive = true;
            }
            if (dir.x != 0) navCooldownX = navCooldownDuration;
            if (dir.y != 0) navCooldownY = navCooldownDuration;
            // Also sets the shared timer, which blocks the shoulder switch and shortcuts for 0.18
            // s after a directional move.
            navCooldown = navCooldownDuration;
            UpdateSelection();
        }

        TryHandleConfirm();

        if (!InputModeState.IsGamepad)
        {
            DetectMouseTakeover();
            PollMouseHoverItems();
        }
    }

    /// <summary>
    /// Only runs while the keyboard owns the highlight. Any mouse button press hands control back
    /// at once. Otherwise, the first call stores the pointer as a baseline, and a later move of
    /// more than 2 pixels from it hands control back and re-applies the hover under the pointer.
    /// </summary>
    private void DetectMouseTakeover()
    {
        if (!keyboardNavActive) return;

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) ||
            Input.GetMouseButtonDown(2))
        {
            keyboardNavActive = false;
            RefreshMouseHoverFromPointer();
            return;
        }

        Vector2 pointer = UIManager.Instance != null
            ? UIManager.Instance.GetPointerScreenPosition()
            : (Vector2)Input.mousePosition;

        if (!lastTrackedMousePosValid)
        {
            lastTrackedMousePos = pointer;
            lastTrackedMousePosValid = true;
            return;
        }

        if ((pointer - lastTrackedMousePos).sqrMagnitude > MouseTakeoverThresholdSqr)
        {
            keyboardNavActive = false;
            lastTrackedMousePos = pointer;
            RefreshMouseHoverFromPointer();
        }
    }

    /// <summary>
    /// Invalidates the pointer baseline only on the switch into keyboard mode, so a stale position
    /// from an earlier session is never compared.
    /// </summary>
    private void ActivateKeyboardNav()
    {
        if (InputModeState.IsGamepad) return;
        if (!keyboardNavActive) lastTrackedMousePosValid = false;
        keyboardNavActive = true;
    }

    /// <summary>
    /// While this panel is on top and no tool is armed, East and Escape are consumed so they cannot
    /// trigger a global cancel. Escape goes through the West guard, the same slot HandleCancelTool
    /// uses for Escape.
    /// </summary>
    private void BlockCancelCloseInput()
    {
        if (!IsTopUpgradeUI())
        {
            return;
        }

        if (IsToolTargeting)
        {
            return;
        }

        if (GameInput.ButtonEastPressedThisFrame() && !UINavInputGuard.IsEastConsumed)
        {
            UINavInputGuard.TryConsumeEast();
        }

        if (GameInput.EscapePressed())
        {
            UINavInputGuard.TryConsumeWest();
        }
    }

    /// <summary>
    /// Gamepad only: West arms button 0 and North arms button 1. East arms button 2 only when no
    /// tool is armed, because East cancels an armed tool. The first matching press wins.
    /// </summary>
    private void HandleToolButtonShortcuts()
    {
        if (!InputModeState.IsGamepad || !IsTopUpgradeUI()) return;
        if (navCooldown > 0f) return;

        int shortcutIndex = -1;
        if (GameInput.ButtonWestPressedThisFrame() && UINavInputGuard.TryConsumeWest())
        {
            shortcutIndex = 0;
        }
        else if (GameInput.ButtonNorthPressedThisFrame() && UINavInputGuard.TryConsumeNorth())
        {
            shortcutIndex = 1;
        }
        else if (!IsToolTargeting &&
                 GameInput.ButtonEastPressedThisFrame() && UINavInputGuard.TryConsumeEast())
        {
            shortcutIndex = 2;
        }

        if (shortcutIndex < 0) return;

        ActivateToolShortcut(shortcutIndex);
    }

    /// <summary>
    /// Clicking a button may arm a tool; if it does, OnToolArmed moves focus up to the cards so a
    /// target can be chosen.
    /// </summary>
    private void ActivateToolShortcut(int index)
    {
        if (choicesButtons == null || index < 0 || index >= choicesButtons.Count) return;

        UpgradeChoicesButton button = choicesButtons[index];
        if (button == null || !button.gameObject.activeInHierarchy) return;

        bottomIndex = index;
        currentFocus = FocusArea.Bottom;
        button.PerformClick();

        if (IsToolTargeting)
        {
            OnToolArmed();
        }

        navCooldown = navCooldownDuration;
        UpdateSelection();
    }

    /// <summary>
    /// Gamepad East or keyboard Escape disarms an armed tool. Escape is only checked when East did
    /// not fire, so one frame never consumes both guard slots.
    /// </summary>
    private void HandleCancelTool()
    {
        if (!IsToolTargeting) return;

        bool cancelGamepad = GameInput.ButtonEastPressedThisFrame() && UINavInputGuard.TryConsumeEast();
        bool cancelKeyboard = !cancelGamepad && Input.GetKeyDown(KeyCode.Escape) && UINavInputGuard.TryConsumeWest();
        if (!cancelGamepad && !cancelKeyboard) return;

        CancelToolTargeting();
        navCooldown = navCooldownDuration;
        UpdateSelection();
    }

    /// <summary>
    /// LB/RB in gamepad mode, or Q/E otherwise, steps among unlocked buttons with wrap-around.
    /// While a tool is armed, the new button is armed in its place. This handler is skipped while
    /// navCooldown runs.
    /// </summary>
    private void HandleShoulderToolSwitch()
    {
        if (choicesButtons == null || choicesButtons.Count == 0) return;

        int delta = 0;
        if (InputModeState.IsGamepad)
        {
            var gp = GameInput.GetEffectiveGamepad();
            if (gp == null) return;
            if (gp.leftShoulder.wasPressedThisFrame) delta = -1;
            else if (gp.rightShoulder.wasPressedThisFrame) delta = 1;
        }
        else if (Input.GetKeyDown(KeyCode.Q))
        {
            delta = -1;
        }
        else if (Input.GetKeyDown(KeyCode.E))
        {
            delta = 1;
        }

        if (delta == 0 || navCooldown > 0f) return;

        if (!InputModeState.IsGamepad)
        {
            ActivateKeyboardNav();
        }

        int nextIndex = FindNextUnlockedBottomIndex(bottomIndex, delta);
        // Example: with only one unlocked button the step returns the same index. Nothing happens
        // if focus is already on that button and no tool is armed; if focus was on the cards, it
        // still moves down to the button.
        if (nextIndex == bottomIndex && currentFocus == FocusArea.Bottom && !IsToolTargeting)
        {
            return;
        }

        bottomIndex = nextIndex;
        currentFocus = FocusArea.Bottom;

        if (IsToolTargeting)
        {
            ArmBottomButton(bottomIndex);
        }

        navCooldown = navCooldownDuration;
        UpdateSelection();
    }

    /// <summary>
    /// A fresh press on an axis whose cooldown is still running has that axis zeroed.
    /// </summary>
    private Vector2Int ReadNavigationDirection()
    {
        Vector2Int pressed = GameInput.NavigateDirPressedThisFrame();

        if (pressed.x != 0 && navCooldownX > 0f)
        {
            pressed = new Vector2Int(0, pressed.y);
        }

        if (pressed.y != 0 && navCooldownY > 0f)
        {
            pressed = new Vector2Int(pressed.x, 0);
        }

        // The stick is read only in gamepad mode, only when no press came through, and only once
        // its 0.2 s repeat has elapsed.
        if (pressed == Vector2Int.zero && stickNavCooldown <= 0f &&
            InputModeState.IsGamepad)
        {
            Vector2 stick = GameInput.Move();
            // 0.36 is the squared deadzone, so the stick must be pushed past a magnitude of 0.6.
            // The larger axis wins and ties go to x: (0.5, 0.5) gives 0.5 > 0.36 and becomes a
            // step right.
            if (stick.sqrMagnitude > 0.36f)
            {
                if (Mathf.Abs(stick.x) >= Mathf.Abs(stick.y))
                {
                    pressed = stick.x > 0f ? Vector2Int.right : Vector2Int.left;
                }
                else
                {
                    pressed = stick.y > 0f ? Vector2Int.up : Vector2Int.down;
                }
                stickNavCooldown = 0.2f;
            }
        }

        return pressed;
    }

    /// <summary>
    /// Returns true only when the focus or an index actually changed; the caller then starts the
    /// cooldowns and redraws.
    /// </summary>
    private bool ApplyDirectionNavigation(Vector2Int dir)
    {
        if (dir == Vector2Int.zero) return false;

        bool toolTargeting = IsToolTargeting;

        if (dir.y != 0)
        {
            // From the buttons, up returns to the cards unless a tool is armed; down does nothing.
            if (currentFocus == FocusArea.Bottom)
            {
                if (dir.y > 0 && !toolTargeting)
                {
                    currentFocus = FocusArea.Top;
                    topIndex = ClampTopIndex(topIndex);
                    return true;
                }
                return false;
            }

            int activeCount = GetActiveItemCount();
            if (activeCount <= 0) return false;

            // On the cards, up moves to a lower index and down to a higher one. There is no
            // wrap-around, so at either end the move returns false.
            int delta = dir.y > 0 ? -1 : 1;
            int nextIndex = FindNextActiveTopIndex(topIndex, delta);
            if (nextIndex == topIndex) return false;
            topIndex = nextIndex;
            return true;
        }

        if (dir.x != 0)
        {
            // Horizontal input from the cards with no tool armed does nothing on gamepad. On
            // keyboard it drops to the buttons and also steps once, so with bottomIndex 0 a right
            // press lands on button 1.
            if (currentFocus != FocusArea.Bottom && !toolTargeting)
            {
                if (InputModeState.IsGamepad)
                {
                    return false;
                }

                int delta = dir.x < 0 ? -1 : 1;
                bottomIndex = FindNextUnlockedBottomIndex(bottomIndex, delta);
                currentFocus = FocusArea.Bottom;
                return true;
            }

            // Otherwise horizontal input steps among unlocked buttons with wrap-around. While a
            // tool is armed, it also arms the new button, which sets focus to Bottom.
            int toolDelta = dir.x < 0 ? -1 : 1;
            int nextIndex = FindNextUnlockedBottomIndex(bottomIndex, toolDelta);
            if (nextIndex == bottomIndex) return false;
            bottomIndex = nextIndex;
            currentFocus = FocusArea.Bottom;

            if (toolTargeting)
            {
                ArmBottomButton(bottomIndex);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Confirm is the Action button or Space. A press with no valid target is still consumed
    /// through the South guard so it goes no further. If the guard was already used this frame,
    /// nothing happens.
    /// </summary>
    private bool TryHandleConfirm()
    {
        bool confirmPressed = GameInput.ActionPressed() ||
                              Input.GetKeyDown(KeyCode.Space);
        if (!confirmPressed) return false;

        if (!HasValidConfirmTarget())
        {
            UINavInputGuard.TryConsumeSouth();
            return true;
        }

        if (!UINavInputGuard.TryConsumeSouth()) return false;

        if (!InputModeState.IsGamepad)
        {
            ActivateKeyboardNav();
        }

        // While a tool is armed, confirm always applies it to the card at topIndex, even when
        // focus is on the buttons.
        if (currentFocus == FocusArea.Top || IsToolTargeting)
        {
            var info = items[topIndex].GetUpgradeData();
            if (info != null)
            {
                OnClickItem(topIndex, info);
            }
            return true;
        }

        if (currentFocus == FocusArea.Bottom)
        {
            choicesButtons[bottomIndex].PerformClick();
            if (IsToolTargeting)
            {
                OnToolArmed();
            }
        }

        return true;
    }

    /// <summary>
    /// In mouse mode, a confirm counts only when the pointer is over the element the index points
    /// at, so Space cannot pick a card the user is not hovering.
    /// </summary>
    private bool HasValidConfirmTarget()
    {
        if (IsToolTargeting || currentFocus == FocusArea.Top)
        {
            return HasValidTopConfirmTarget() && HasActiveTopSelection();
        }

        if (currentFocus == FocusArea.Bottom)
        {
            return HasValidBottomConfirmTarget() && HasActiveBottomSelection();
        }

        return false;
    }

    private bool HasActiveTopSelection()
    {
        if (InputModeState.IsGamepad) return true;
        if (keyboardNavActive) return true;
        return mouseHoveredItem != null &&
               GetItemListIndex(mouseHoveredItem) == topIndex;
    }

    private bool HasActiveBottomSelection()
    {
        if (InputModeState.IsGamepad) return true;
        if (keyboardNavActive) return true;
        return mouseHoveredToolButton != null &&
               GetToolButtonListIndex(mouseHoveredToolButton) == bottomIndex;
    }

    private bool HasValidTopConfirmTarget()
    {
        // A card is confirmable only inside ItemCount, when active, and when it carries upgrade
        // data.
        if (items == null || topIndex < 0 || topIndex >= ItemCount) return false;

        var item = items[topIndex];
        if (item == null || item.gameObject == null || !item.gameObject.activeInHierarchy)
        {
            return false;
        }

        return item.GetUpgradeData() != null;
    }

    private bool HasValidBottomConfirmTarget()
    {
        if (choicesButtons == null || bottomIndex < 0 || bottomIndex >= choicesButtons.Count)
        {
            return false;
        }

        var button = choicesButtons[bottomIndex];
        // A locked button cannot be confirmed.
        return button != null && button.gameObject != null &&
               button.gameObject.activeInHierarchy && !button.IsLocked;
    }

    /// <summary>
    /// Arms only Memory or Delete buttons that are unlocked and not already selected, so an already
    /// armed button is not clicked again.
    /// </summary>
    private void ArmBottomButton(int index)
    {
        if (choicesButtons == null || index < 0 || index >= choicesButtons.Count) return;
        UpgradeChoicesButton btn = choicesButtons[index];
        if (btn == null || btn.IsLocked) return;
        if (btn.FunctionType != TempFunctionType3.Memory &&
            btn.FunctionType != TempFunctionType3.Delete) return;
        if (!btn.IsSelected)
        {
            btn.PerformClick();
        }
    }

    /// <summary>
    /// Clears the manager's function first, then deselects every button.
    /// </summary>
    private void CancelToolTargeting()
    {
        UpgradeChoicesManager.ClearSelectedFunction();

        if (choicesButtons == null) return;
        foreach (UpgradeChoicesButton btn in choicesButtons)
        {
            if (btn != null) btn.SetSelected(false);
        }
    }

    private bool IsTopItemActive(int index)
    {
        return index >= 0 && index < ItemCount &&
               items[index] != null &&
               items[index].gameObject != null &&
               items[index].gameObject.activeInHierarchy;
    }

    private int GetActiveItemCount()
    {
        int count = 0;
        for (int i = 0; i < ItemCount; i++)
        {
            if (IsTopItemActive(i)) count++;
        }
        return count;
    }

    private int GetFirstActiveTopIndex()
    {
        for (int i = 0; i < ItemCount; i++)
        {
            if (IsTopItemActive(i)) return i;
        }
        return 0;
    }

    /// <summary>
    /// Walks in one direction without wrap-around, skipping hidden cards. Example with 3 cards
    /// where card 1 was deleted: from 0 with +1 it returns 2; from 2 with +1 it hits index 3,
    /// stops, and returns 2.
    /// </summary>
    private int FindNextActiveTopIndex(int from, int delta)
    {
        if (delta == 0) return from;
        for (int step = 1; step <= ItemCount; step++)
        {
            int candidate = from + delta * step;
            if (candidate < 0 || candidate >= ItemCount) break;
            if (IsTopItemActive(candidate)) return candidate;
        }
        return from;
    }

    /// <summary>
    /// Keeps the index if its card is active; otherwise it takes the nearest active card after it,
    /// then before it, and finally 0 when none are active. Example: index 1 hidden and 2 active
    /// returns 2.
    /// </summary>
    private int ClampTopIndex(int index)
    {
        if (IsTopItemActive(index)) return index;
        for (int i = index + 1; i < ItemCount; i++)
        {
            if (IsTopItemActive(i)) return i;
        }
        for (int i = index - 1; i >= 0; i--)
        {
            if (IsTopItemActive(i)) return i;
        }
        return GetFirstActiveTopIndex();
    }

    /// <summary>
    /// Scans forward from the clamped start with wrap-around and returns the first unlocked button.
    /// It returns -1 for an empty list and the start itself when every button is locked or null.
    /// </summary>
    private int FindFirstUnlockedBottomIndex(int start)
    {
        if (choicesButtons == null || choicesButtons.Count == 0) return -1;

        start = Mathf.Clamp(start, 0, choicesButtons.Count - 1);
        for (int step = 0; step < choicesButtons.Count; step++)
        {
            int idx = (start + step) % choicesButtons.Count;
            UpgradeChoicesButton btn = choicesButtons[idx];
            if (btn != null && !btn.IsLocked) return idx;
        }
        return start;
    }

    /// <summary>
    /// Adding count * 8 keeps the modulo non-negative for backward steps: with count 3, from 0 and
    /// delta -1, (0 - 1 + 24) % 3 = 2. It returns 0 for an empty list, and from when every other
    /// button is locked.
    /// </summary>
    private int FindNextUnlockedBottomIndex(int from, int delta)
    {
        if (choicesButtons == null || choicesButtons.Count == 0) return 0;

        int count = choicesButtons.Count;
        for (int step = 1; step <= count; step++)
        {
            int idx = (from + delta * step + count * 8) % count;
            UpgradeChoicesButton btn = choicesButtons[idx];
            if (btn != null && !btn.IsLocked) return idx;
        }
        return from;
    }

    /// <summary>
    /// With a tool armed, the click applies that tool to the card. Otherwise it plays the pick
    /// sound, hides the properties panel, hands the pick to the manager and closes all UI.
    /// </summary>
    public void OnClickItem(int index, UpgradeChoiceDataInfo dataInfo)
    {
        var functionType = UpgradeChoicesManager.GetSelectedFunction();

        if (functionType != UpgradeChoicesManager.FunctionType.None)
        {
            // The cast maps by underlying numeric value, so Memory and Delete must have the same
            // values in both enums.
            HandleFunctionSelection(dataInfo, (TempFunctionType)functionType);
            return;
        }

        AudioManager.Instance.PlaySound(AudioHash.Upgrade_Choise, 1f, 1f);

        if (upgradePropertiesPanel != null && upgradePropertiesPanel.gameObject != null)
        {
            upgradePropertiesPanel.HideImmediately();
        }

        UpgradeChoicesManager.OnChoiceUpgrade(dataInfo);
        UIManager.Instance.CloseAllUI();
    }

    private void HandleFunctionSelection(UpgradeChoiceDataInfo info, TempFunctionType functionType)
    {
        UpgradeChoicesItem targetItem = null;
        // The card is found by matching the upgrade Id, because the callback carries only the
        // data.
        foreach (var item in items)
        {
            if (item != null && item.GetUpgradeData() != null &&
                item.GetUpgradeData().upgradeChoiceData.Id == info.Id)
            {
                targetItem = item;
                break;
            }
        }

        switch (functionType)
        {
            case TempFunctionType.Memory:
                // If the manager refuses the remember or delete, the card is left unchanged, but
                // the tool is still disarmed below.
                if (UpgradeChoicesManager.RememberUpgrade(info) && targetItem != null)
                {
                    targetItem.SetRememberedState();
                }
                break;

            case TempFunctionType.Delete:
                if (UpgradeChoicesManager.DeleteUpgrade(info.Id) &&
                    targetItem != null && targetItem.gameObject != null)
                {
                    targetItem.gameObject.SetActive(false);
                }
                break;
        }

        // After any tool action: disarm, refresh the button subtitles, close the screen if no real
        // choice remains, then put focus on the first unlocked button from the current one.
        CancelToolTargeting();
        RefreshBottomButtons();
        CheckAndCloseIfNoRemainingChoices();

        currentFocus = FocusArea.Bottom;
        bottomIndex = FindFirstUnlockedBottomIndex(bottomIndex);
        topIndex = ClampTopIndex(topIndex);
        UpdateSelection();
    }

    private void RefreshBottomButtons()
    {
        if (choicesButtons == null) return;

        foreach (var btn in choicesButtons)
        {
            if (btn != null)
            {
                btn.SetSelected(false);
                btn.UpdateSubTitle();
            }
        }
    }

    /// <summary>
    /// Closes all UI when no card is active or when every active card is remembered. Example: of 3
    /// cards, one deleted and two remembered, the screen closes.
    /// </summary>
    private void CheckAndCloseIfNoRemainingChoices()
    {
        if (GetActiveItemCount() == 0)
        {
            UIManager.Instance.CloseAllUI();
            return;
        }

        for (int i = 0; i < ItemCount; i++)
        {
            if (!IsTopItemActive(i)) continue;
            if (!items[i].IsRemembered())
            {
                return;
            }
        }

        UIManager.Instance.CloseAllUI();
    }

    /// <summary>
    /// Rerolls the cards in place using the same source rule as OnEnable. Every slot up to
    /// ItemCount is reactivated, so cards hidden by Delete come back with new data. Any armed tool
    /// is disarmed and focus returns to card 0.
    /// </summary>
    public void RefreshUpgradeChoices()
    {
        var rememberDatas = UpgradeChoicesManager.GetRememberDatas();
        var deletedIds = UpgradeChoicesManager.GetDeletedIds();

        List<UpgradeChoiceDataInfo> infos = new List<UpgradeChoiceDataInfo>();
        if (TalentManager.talentBonus.startWithExtraSpell && !ScenePlayerData.startWithExtraSpellUsed)
        {
            infos = Singleton<DataSource>.Instance.upgradeChoicesDatabase.GetMagicUpgradeData(ItemCount);
        }
        else
        {
            infos = Singleton<DataSource>.Instance.upgradeChoicesDatabase
                .GetRandomUpgradeData(ItemCount, deletedIds, rememberDatas);
        }

        rememberDatas.Clear();

        for (int i = 0; i < ItemCount; i++)
        {
            UpgradeChoiceDataInfo info = infos[i];
            if (items[i] == null || items[i].gameObject == null) continue;

            items[i].gameObject.SetActive(true);
            items[i].Init(i, info, OnClickItem);

            if (upgradePropertiesPanel != null && upgradePropertiesPanel.gameObject != null)
            {
                items[i].SetPropertiesPanel(upgradePropertiesPanel);
            }

            items[i].ResetVisualState();
        }

        CancelToolTargeting();
        topIndex = 0;
        bottomIndex = FindFirstUnlockedBottomIndex(0);
        currentFocus = FocusArea.Top;
        UpdateSelection();
    }
}
