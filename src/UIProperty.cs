/*
 * Runs the attribute-allocation screen. Each UIPropertyItem holds a current level that can sit
 * above its saved level, and the positive differences are the pending points. Level edits arrive
 * through the static UIPropertyItem.OnLevelChanged event, which refreshes the related book items'
 * temporary bonus, the "+N" text and every item's add buttons, then the summed costs one frame
 * later. Update also polls the current level and the pending sum, so changes made outside that
 * event still refresh the display. OnClickConfirm checks the level cap and both currencies, spends
 * them, applies pending levels through CharactersAdvManager.LevelAdd, reloads the items, saves and
 * raises OnPropertyConfirmed.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIProperty : UISingleton<UIProperty>, IGamepadNorthPrimaryAction
{
    /// <summary>
    /// Raised only at the end of a successful confirm, after the save.
    /// </summary>
    public static event Action OnPropertyConfirmed;
    [SerializeField] private TextMeshProUGUI Name;
    [SerializeField] private TextMeshProUGUI Level;
    [SerializeField] private TextMeshProUGUI tempLevel;
    [SerializeField] private TextMeshProUGUI cost1;
    [SerializeField] private TextMeshProUGUI cost2;
    [SerializeField] private Image cost1Icon;
    [SerializeField] private Image cost2Icon;
    [SerializeField] private List<UIPropertyBookItem> bookItems;
    [SerializeField] private List<UIPropertyItem> propertyItems;
    [SerializeField] private PropertyIconScript propertyIconScript;
    [SerializeField] private GameObject gold1;
    [SerializeField] private GameObject gold2;
    public PannelUpgradeDesc pannelUpgradeDesc;
    /// <summary>
    /// Handle of the pending one-frame cost refresh. It is kept so repeated level changes replace
    /// it and OnDisable can stop it.
    /// </summary>
    private Coroutine _refreshCostCoroutine;
    /// <summary>
    /// Totals cached by the last RefreshCosts; OnClickConfirm refreshes them before it checks and
    /// spends.
    /// </summary>
    private float _totalCost1;
    private float _totalCost2;
    /// <summary>
    /// The level Update last compared against. Only RefreshLevelDisplay updates it, and only when
    /// Level is assigned.
    /// </summary>
    private float _lastCurLevel = float.MinValue;
    /// <summary>
    /// A sum is never negative, so -1 never matches and the first Update after enabling refreshes
    /// the add buttons.
    /// </summary>
    private int _lastPendingSum = -1;
    private void OnEnable()
    {
        UIPropertyItem.OnLevelChanged += OnPropertyLevelChanged;
        _lastCurLevel = float.MinValue;
        _lastPendingSum = -1;
        RefreshLevelDisplay();
        RefreshTempLevelDisplay();
        RefreshAllPropertyAddButtonsState();
        // The temporary-bonus refresh waits one frame; this coroutine is not tracked in
        // _refreshCostCoroutine.
        StartCoroutine(RefreshAllBookItemsTempBonusOnEnable());
        RefreshCosts();
    }
    private System.Collections.IEnumerator RefreshAllBookItemsTempBonusOnEnable()
    {
        yield return null;
        RefreshAllBookItemsTempBonus();
    }
    private void Update()
    {
        float curLv = CharactersAdvManager.GetCurLevel();
        int sum = GetPendingLevelAddSum();
        // Approximately keeps tiny float differences in the level from counting as a change.
        bool curChanged = !Mathf.Approximately(curLv, _lastCurLevel);
        bool pendingChanged = sum != _lastPendingSum;

        if (curChanged)
        {
            RefreshLevelDisplay();
        }

        if (curChanged || pendingChanged)
        {
            _lastPendingSum = sum;
            RefreshAllPropertyAddButtonsState();
        }
    }

    public bool IsAddBlockedByLevelCap()
    {
        // Uses >=, so adding is blocked once the cap is reached exactly: current 48 plus pending 2
        // against max 50 blocks further adds.
        return CharactersAdvManager.GetCurLevel() + GetPendingLevelAddSum() >= CharactersAdvManager.GetMaxLevel();
    }

    public void RefreshAllPropertyAddButtonsState()
    {
        if (propertyItems == null)
            return;
        for (int i = 0; i < propertyItems.Count; i++)
        {
            var item = propertyItems[i];
            if (item == null)
                continue;
            item.RefreshLevelButtonsState();
        }
    }

    public List<UIPropertyItem> GetPropertyItemsForNav()
    {
        return propertyItems;
    }

    /// <summary>
    /// Returns the current level, pending points included, of the first item with the type, or 0
    /// when none matches.
    /// </summary>
    public int GetPropertyValueByType(WeaponAffixesType type)
    {
        if (propertyItems == null)
            return 0;
        for (int i = 0; i < propertyItems.Count; i++)
        {
            var item = propertyItems[i];
            if (item != null && item.Type == type)
                return item.GetCurrentLevel();
        }

        return 0;
    }

    private void RefreshLevelDisplay()
    {
        if (Level == null)
            return;
        float lv = CharactersAdvManager.GetCurLevel();
        _lastCurLevel = lv;
        Level.text = string.Format("lv {0}", (int)lv);
    }

    private void OnDisable()
    {
        UIPropertyItem.OnLevelChanged -= OnPropertyLevelChanged;
        if (_refreshCostCoroutine != null)
        {
            StopCoroutine(_refreshCostCoroutine);
            _refreshCostCoroutine = null;
        }
    }

    private void OnPropertyLevelChanged(WeaponAffixesType changedType, int level)
    {
        RefreshBookItemsTempBonusForType(changedType, level);
        RefreshTempLevelDisplay();
        // Storing the sum here keeps Update from refreshing the buttons a second time. Restarting
        // the coroutine merges several changes in one frame into a single cost refresh.
        _lastPendingSum = GetPendingLevelAddSum();
        RefreshAllPropertyAddButtonsState();
        if (_refreshCostCoroutine != null)
        {
            StopCoroutine(_refreshCostCoroutine);
        }
        _refreshCostCoroutine = StartCoroutine(RefreshCostsNextFrame());
    }

    private void RefreshAllBookItemsTempBonus()
    {
        if (propertyItems == null)
            return;
        for (int i = 0; i < propertyItems.Count; i++)
        {
            var item = propertyItems[i];
            if (item == null)
                continue;
            // Passes each item's current level, so book items show pending levels as their
            // temporary bonus.
            RefreshBookItemsTempBonusForType(item.Type, item.GetCurrentLevel());
        }
    }

    private void RefreshBookItemsTempBonusForType(WeaponAffixesType changedType, int level)
    {
        if (bookItems == null)
            return;
        for (int i = 0; i < bookItems.Count; i++)
        {
            var bookItem = bookItems[i];
            if (bookItem == null)
                continue;
            // Damage also follows Attack and CritDamage, receiving the changed stat's level as its
            // temporary bonus.
            if (bookItem.Type == changedType)
            {
                bookItem.SetTempBonusByLevel(level);
                continue;
            }

            // 力量暂存变化时，攻击图标也要刷新。
            if (changedType == WeaponAffixesType.Attack && bookItem.Type == WeaponAffixesType.Damage)
            {
                bookItem.SetTempBonusByLevel(level);
            }

            // 暴击伤害暂存变化时，攻击图标也要刷新。
            if (changedType == WeaponAffixesType.CritDamage && bookItem.Type == WeaponAffixesType.Damage)
            {
                bookItem.SetTempBonusByLevel(level);
            }
        }
    }

    public int GetPendingLevelAddSum()
    {
        int sum = 0;
        if (propertyItems == null)
            return sum;
        for (int i = 0; i < propertyItems.Count; i++)
        {
            var item = propertyItems[i];
            if (item == null)
                continue;
            // Only raises count: an item 3 above its saved level and another 1 below give 3, not
            // 2.
            int pending = item.GetCurrentLevel() - item.GetSavedLevel();
            if (pending > 0)
                sum += pending;
        }

        return sum;
    }

    /// <summary>等级即将变为 newLevel 时（changingItem 传当前为该项数值即可）为避免 SetLevel 前后重复计算。</summary>
    public int GetProjectedPendingLevelAddSum(UIPropertyItem changingItem, int newLevel)
    {
        int sum = 0;
        if (propertyItems == null)
            return sum;
        for (int i = 0; i < propertyItems.Count; i++)
        {
            var item = propertyItems[i];
            if (item == null)
                continue;
            // Matches by reference and uses newLevel for that one item. Raising an item saved at 2
            // from 3 to 4, with another item 1 pending, gives 2 + 1 = 3.
            int level = ReferenceEquals(item, changingItem) ? newLevel : item.GetCurrentLevel();
            int pending = level - item.GetSavedLevel();
            if (pending > 0)
                sum += pending;
        }

        return sum;
    }

    /// <summary>增加前调用：超过满级时弹出提示并拦截本次设置。</summary>
    public bool TryValidatePropertyLevelSet(UIPropertyItem changingItem, int newValue)
    {
        if (changingItem == null)
            return true;
        // Lowering or keeping a level always passes, as does a null item; only raises are checked
        // against the cap.
        if (newValue <= changingItem.GetCurrentLevel())
            return true;
        int projected = GetProjectedPendingLevelAddSum(changingItem, newValue);
        if (TryShowExceedMaxLevelPromptIfNeeded(projected))
            return false;
        return true;
    }

    /// <summary>当前属性总和 + 预加属性总和 &gt; 状态总满级时弹出；返回 true 表示已拦截。</summary>
    public bool TryShowExceedMaxLevelPromptIfNeeded(int projectedPendingSum)
    {
        int max = CharactersAdvManager.GetMaxLevel();
        // Uses >, so reaching the cap exactly is allowed: with current 48 and max 50, 2 projected
        // passes and 3 is blocked.
        if (CharactersAdvManager.GetCurLevel() + projectedPendingSum <= max)
            return false;
        // Returns true and blocks even when the prompt data is missing and nothing is shown.
        if (Singleton<DataSource>.Instance != null && Singleton<DataSource>.Instance.promptsDatabase != null)
        {
            var promptData = Singleton<DataSource>.Instance.promptsDatabase.GetData("当前预加属性点已超过满级");
            if (promptData != null)
                InfoPromptManager.Instance.Show(string.Format(promptData.Content, max), 2f);
        }

        return true;
    }

    private void RefreshTempLevelDisplay()
    {
        if (tempLevel == null)
            return;
        int totalPending = GetPendingLevelAddSum();
        // Shows "+N" only for a positive sum; with nothing pending the text is cleared and hidden.
        if (totalPending > 0)
        {
            tempLevel.text = string.Format("+{0}", totalPending);
            tempLevel.gameObject.SetActive(true);
        }
        else
        {
            tempLevel.text = string.Empty;
            tempLevel.gameObject.SetActive(false);
        }
    }

    //刷新当前总消耗
    private void RefreshCosts()
    {
        // Costs are summed from the book items, not from the property items.
        float total1 = 0f;
        float total2 = 0f;
        if (bookItems != null)
        {
            for (int i = 0; i < bookItems.Count; i++)
            {
                var item = bookItems[i];
                if (item == null)
                    continue;
                total1 += item.GetTotalCost1();
                total2 += item.GetTotalCost2();
            }
        }
        _totalCost1 = total1;
        _totalCost2 = total2;
        if (gold1 != null)
        {
            gold1.SetActive(total1 > 0f);
        }
        if (gold2 != null)
        {
            gold2.SetActive(total2 > 0f);
        }
        if (cost1 != null)
        {
            cost1.text = FormatCostText(total1);
            // Red marks a total above the current balance; with no save data the text stays white.
            bool cost1Insufficient = AppData.saveData != null && total1 > AppData.saveData.SoulDust;
            cost1.color = cost1Insufficient ? Color.red : Color.white;
        }
        if (cost2 != null)
        {
            cost2.text = FormatCostText(total2);
            bool cost2Insufficient = AppData.saveData != null && total2 > AppData.saveData.Crystal;
            cost2.color = cost2Insufficient ? Color.red : Color.white;
        }
    }

    private void RefreshAllBookItems(bool playValueChangeAnimation)
    {
        if (bookItems == null)
            return;

        for (int i = 0; i < bookItems.Count; i++)
        {
            var bookItem = bookItems[i];
            if (bookItem == null)
                continue;
            bookItem.RefreshBookDisplay(playValueChangeAnimation);
        }
    }

    public void OnClickConfirm()
    {
        // Refreshes first so the cached totals match the current pending levels.
        RefreshCosts();
        if (AppData.saveData == null)
        {
            return;
        }
        float curLv = CharactersAdvManager.GetCurLevel();
        int maxLv = CharactersAdvManager.GetMaxLevel();
        // Already at the cap: show the prompt and stop before any cost is checked.
        if (curLv >= maxLv)
        {
            if (Singleton<DataSource>.Instance != null && Singleton<DataSource>.Instance.promptsDatabase != null)
            {
                var promptData = Singleton<DataSource>.Instance.promptsDatabase.GetData("已满级");
                if (promptData != null)
                {
                    InfoPromptManager.Instance.Show(promptData.Content, 2f);
                }
            }
            return;
        }
        int projectedPending = GetPendingLevelAddSum();
        if (TryShowExceedMaxLevelPromptIfNeeded(projectedPending))
            return;
        // Both balances are checked before either is spent, so a crystal shortage stops the
        // confirm before soul dust is deducted. The long cast drops fractions: a total of 12.75
        // checks and spends 12.
        if (!HasEnoughCost(CurrencyType.SoulDust, (long)_totalCost1))
        {
            string msg = GetCostMsg(CurrencyType.SoulDust);
            if (!string.IsNullOrEmpty(msg))
            {
                InfoPromptManager.Instance.Show(msg, 2f);
            }
            return;
        }
        if (!HasEnoughCost(CurrencyType.Crystal, (long)_totalCost2))
        {
            string msg = GetCostMsg(CurrencyType.Crystal);
            if (!string.IsNullOrEmpty(msg))
            {
                InfoPromptManager.Instance.Show(msg, 2f);
            }
            return;
        }
        if (!UseCost(CurrencyType.SoulDust, (long)_totalCost1))
        {
            string msg = GetCostMsg(CurrencyType.SoulDust);
            if (!string.IsNullOrEmpty(msg))
            {
                InfoPromptManager.Instance.Show(msg, 2f);
            }
            return;
        }
        if (!UseCost(CurrencyType.Crystal, (long)_totalCost2))
        {
            string msg = GetCostMsg(CurrencyType.Crystal);
            if (!string.IsNullOrEmpty(msg))
            {
                InfoPromptManager.Instance.Show(msg, 2f);
            }
            return;
        }
        //进位：应用每个item的暂存值到CharactersAdvManager
        if (propertyItems != null)
        {
            // No item reloads until every pending raise has been applied through LevelAdd.
            for (int i = 0; i < propertyItems.Count; i++)
            {
                var item = propertyItems[i];
                if (item == null)
                    continue;
                int pending = item.GetCurrentLevel() - item.GetSavedLevel();
                if (pending > 0)
                {
                    CharactersAdvManager.LevelAdd(item.Type, pending);
                }
            }
            //刷置UI显示
            for (int i = 0; i < propertyItems.Count; i++)
            {
                var item = propertyItems[i];
                if (item == null)
                    continue;
                item.ReloadFromSave();
            }
        }
        RefreshCosts();
        RefreshLevelDisplay();
        RefreshTempLevelDisplay();
        // Storing the new sum keeps the next Update from treating the confirm as a pending change.
        _lastPendingSum = GetPendingLevelAddSum();
        RefreshAllPropertyAddButtonsState();
        RefreshRefundDisplay();
        RefreshAllBookItems(true);
        AppData.SaveData();
        OnPropertyConfirmed?.Invoke();
    }

    private string FormatCostText(float amount)
    {
        // Two decimals appear only for a fractional amount: 12.5 shows as 12.50 and 12 as 12. Abs
        // also covers negative amounts.
        if (Mathf.Abs(amount % 1f) > 0.0001f)
        {
            return amount.ToString("F2");
        }
        return amount.ToString("F0");
    }

    System.Collections.IEnumerator RefreshCostsNextFrame()
    {
        yield return null; // 等一帧，确保 tempLevel 已更新
        RefreshCosts();
        // Clearing the handle marks that no refresh is pending.
        _refreshCostCoroutine = null;
    }

    private bool HasEnoughCost(CurrencyType costType, long amount)
    {
        if (AppData.saveData == null)
            return false;
        if (costType == CurrencyType.SoulDust)
            return AppData.saveData.SoulDust >= amount;
        if (costType == CurrencyType.Crystal)
            return AppData.saveData.Crystal >= amount;
        // Any other currency type counts as affordable; with no save data nothing does.
        return true;
    }

    private string GetCostMsg(CurrencyType costType)
    {
        if (costType == CurrencyType.Crystal)
        {
            return Singleton<DataSource>.Instance.promptsDatabase.GetData("紫水晶不足").Content;
        }
        else if (costType == CurrencyType.SoulDust)
        {
            return Singleton<DataSource>.Instance.promptsDatabase.GetData("魂尘不足").Content;
        }
        // Other currency types have no message, and callers skip a null or empty one.
        return null;
    }

    private bool UseCost(CurrencyType costType, long amount)
    {
        long useAmount = amount;
        // An amount of zero or less succeeds without touching the balance; unknown currency types
        // fail.
        if (useAmount <= 0) return true;
        if (costType == CurrencyType.Crystal)
        {
            return AppData.UsePlayerCrystal(useAmount);
        }
        else if (costType == CurrencyType.SoulDust)
        {
            return AppData.UsePlayerSoulDust(useAmount);
        }
        return false;
    }
    public void ReloadAllPropertyItemsFromSave()
    {
        if (propertyItems != null)
        {
            for (int i = 0; i < propertyItems.Count; i++)
            {
                var item = propertyItems[i];
                if (item == null)
                    continue;
                // Reloading every item drops the pending points; the book refresh that follows
                // skips the value-change animation that confirm plays.
                item.ReloadFromSave();
            }
        }
        RefreshAllBookItems(false);
        RefreshCosts();
        RefreshTempLevelDisplay();
        _lastPendingSum = GetPendingLevelAddSum();
        RefreshAllPropertyAddButtonsState();
        RefreshRefundDisplay();
    }

    /// <summary>刷新属性返还显示；未指定时在场景中查找 PropertyIconScript。</summary>
    private void RefreshRefundDisplay()
    {
        PropertyIconScript script = propertyIconScript != null
            ? propertyIconScript
            : FindObjectOfType<PropertyIconScript>(true);
        if (script != null)
            script.UpdateData();
    }
}
