/*
 * Runs the character stats side panel. The panel slides in and out, and it fills its rows of stat
 * items with a base value and a bonus value taken from the player's stats, buffs, chosen upgrades
 * and chosen magics. It also animates its width between a collapsed state and an expanded state.
 * Show places the panel and always refreshes the basic stats. It refreshes the buff, magic,
 * weapon, drop and upgrade sections only while the character or storage screen is the current UI.
 * Hide moves the panel off-screen and collapses it. While the panel is collapsed, a looping hint
 * tween nudges the right edge of the background, and every path that expands or leaves the panel
 * stops that tween first.
 */
using DG.Tweening;
using System;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Other scripts reach this panel through UISingleton&lt;CharaterStatsPanel&gt;.Instance, as the
/// upgrade item does when it opens its description popup.
/// </summary>
public class CharaterStatsPanel : UISingleton<CharaterStatsPanel>
{
    /// <summary>
    /// UpdateStats collects every CharaterStatsItem under content and under secondContent, inactive
    /// ones included, and computes each row from the item's type.
    /// </summary>
    public Transform content;
    public Transform secondContent;
    
    /// <summary>
    /// CharaterUpgradeItem opens this popup on hover and hides it again, after checking that it is
    /// not null.
    /// </summary>
    public PannelUpgradeDesc pannelUpgradeDesc;
    public PannelUpgradeMagic pannelUpgradeMagic;

    public CharaterStatsArrow btnLeft;
    public CharaterStatsArrow btnRight;
    [SerializeField]
    private List<CharaterMagicItem> charaterMagicItems = new List<CharaterMagicItem>();
    /// <summary>
    /// Holds the instances that UpdateUpgrade created. They are owned here and destroyed before
    /// each rebuild.
    /// </summary>
    private List<CharaterUpgradeItem> charaterUpgrades = new List<CharaterUpgradeItem>();

    [SerializeField]
    private List<CharaterStatsItem> buffStatsItems = new List<CharaterStatsItem>();
    [SerializeField]
    private List<CharaterStatsItem> magicStatsItems = new List<CharaterStatsItem>();
    [SerializeField]
    private List<CharaterStatsItem> weaponStatsItems = new List<CharaterStatsItem>();
    [SerializeField]
    private List<CharaterStatsItem> dropStatsItems = new List<CharaterStatsItem>();

    [SerializeField]
    private Transform buffsPannel;
    [SerializeField]
    private Transform weaponPannel;
    [SerializeField]
    private Transform magicPannel;
    [SerializeField]
    private Transform upgradePannel;
    /// <summary>
    /// The prefab needs a CharaterUpgradeItem component, because UpdateUpgrade reads that component
    /// from each instance.
    /// </summary>
    [SerializeField]
    private GameObject upgradeItemPrefab;


    protected override void Awake()
    {
        base.Awake(); // ⭐ 必须调用

        // 绑定左右按钮点击事件
        btnLeft.onClickHandle = OnBtnLeftClick;
        btnRight.onClickHandle = OnBtnRightClcik;
        // Expand and Collapse use this cached RectTransform. Start calls Hide, which calls
        // Collapse, so the cache has to be set here in Awake.
        rectTransform = gameObject.GetComponent<RectTransform>();

        // GetComponentsInChildren with true also returns inactive children, so hidden rows still
        // receive values.
        magicStatsItems = magicPannel.GetComponentsInChildren<CharaterStatsItem>(true).ToList();
        weaponStatsItems = weaponPannel.GetComponentsInChildren<CharaterStatsItem>(true).ToList();

        // When bg is not assigned, the child named "Bg" is used. The as-cast gives null if that
        // child has no RectTransform, and in that case the hint methods return early.
        if (!bg)
        {
            var findBg = transform.Find("Bg");
            if (findBg)
            {
                bg = findBg as RectTransform;
            }
        }
    }

    [SerializeField]
    private GameObject shadow;

    [SerializeField]
    private RectTransform bg;

    RectTransform rectTransform;

    /// <summary>
    /// Holds the looping hint sequence so that StopBgExpandHint can kill it before a new one
    /// starts.
    /// </summary>
    Tween bgExpandHintTween;

    /// <summary>
    /// Each enable resets the buttons to the collapsed layout: the collapse arrow is hidden and the
    /// expand arrow is shown.
    /// </summary>
    private void OnEnable()
    {
        btnLeft.SetInteractable(false);
        btnLeft.gameObject.SetActive(false);

        btnRight.SetInteractable(true);
        btnRight.gameObject.SetActive(true);

        // 有折叠/展开按钮时，给面板底边加个低频提示动效
        if (btnRight && btnRight.gameObject.activeSelf)
        {
            StartBgExpandHint();
        }
    }

    private void OnDisable()
    {
        StopBgExpandHint();
    }

    /// <summary>
    /// Returns true only when UIManager's current UI is the gameObject of UICharacter or of
    /// UIStorage. Each instance is checked for existence before its gameObject is read.
    /// </summary>
    private bool IsCanShowEx()
    {
        if (UISingleton<UICharacter>.Instance && UISingleton<UIManager>.Instance.GetCurrentUI() == UISingleton<UICharacter>.Instance.gameObject)
        {
            return true;
        }

        if (UISingleton<UIStorage>.Instance && UISingleton<UIManager>.Instance.GetCurrentUI() == UISingleton<UIStorage>.Instance.gameObject)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The panel is activated first, so the tweens and the stat refresh run on an active object.
    /// </summary>
    public void Show(Vector2 pos, bool withAnimation = false)
    {
        // 激活UI
        gameObject.SetActive(true);

        // 获取RectTransform
        RectTransform rectTransform = GetComponent<RectTransform>();
        // A slide still under way, such as an animated hide that would deactivate the panel, stops here.
        rectTransform.DOKill();

        // The slide takes 0.3s. SetUpdate(true) runs it on unscaled time, so it still plays while
        // Time.timeScale is 0.
        if (withAnimation)
        {
            // 带动画的显示
            rectTransform.DOAnchorPos(pos, 0.3f)
                .SetEase(Ease.OutQuad).SetUpdate(true);
        }
        else
        {
            // 直接设置位置
            rectTransform.anchoredPosition = pos;
        }

        // The basic stats are refreshed on every Show. The sections below are refreshed only in
        // the extended context.
        UpdateStats();
        if (IsCanShowEx())
        {
            UpdateBuffStats();
            UpdateMagicStats();
            UpdateWeaponStats();
            UpdateDropStats();
            UpdateMagics();
            UpdateUpgrade();
            // The arrows' parent is shown only in the extended context, so the panel cannot be
            // expanded from other screens.
            btnLeft.transform.parent.gameObject.SetActive(true);

            // Starts the hint again, because the extended context brings the expand arrow back.
            StartBgExpandHint();
        }
        else
        {
            btnLeft.transform.parent.gameObject.SetActive(false);
            StopBgExpandHint();
        }
    }

    /// <summary>
    /// Hide moves the panel to x = -600. The animated path deactivates the panel when its tween
    /// completes, and a later Show's DOKill cancels that completion. Both paths call
    /// Collapse(false) right away, so the next Show opens collapsed.
    /// </summary>
    public void Hide(bool withAnimation = false)
    {
        // 获取RectTransform
        RectTransform rectTransform = GetComponent<RectTransform>();

        // 定义屏幕左侧的隐藏位置
        Vector2 hiddenPos = new Vector2(-600, 0f);

        if (withAnimation)
        {
            // 带动画的隐藏
            rectTransform.DOAnchorPos(hiddenPos, 0.3f)
                .SetUpdate(true).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
        }
        else
        {
            // 直接设置位置
            rectTransform.anchoredPosition = hiddenPos;
            gameObject.SetActive(false);
        }
        // A duration of 0 snaps the width to 121 with no visible animation, and the buttons go
        // back to the collapsed layout.
        Collapse(false);
    }

    /// <summary>
    /// 已选魔法
    /// </summary>
    public void UpdateMagics()
    {
        // Magic choices are gathered in the order they appear in
        // ScenePlayerData.upgradeChoiceDatas, and that order decides which slot gets which magic.
        List<MagicData> magicChoices = new List<MagicData>();

        foreach (UpgradeChoiceDataInfo upgradeChoiceDataInfo in ScenePlayerData.upgradeChoiceDatas)
        {
            if (upgradeChoiceDataInfo.upgradeChoiceData.IsMagic)
            {
                magicChoices.Add(upgradeChoiceDataInfo.upgradeChoiceData as MagicData);
            }
        }

        // For example, a base of 3 spells plus a talent bonus of 1 gives 4: slots 0 to 3 are
        // unlocked and any later slots are locked.
        int maxCount = ScenePlayerData.maxSpellCount + TalentManager.talentBonus.maxSpellCountBonus;

        for (int i = 0; i < charaterMagicItems.Count; i++)
        {
            CharaterMagicItem item = charaterMagicItems[i];

            if (i < maxCount)
            {
                item.SetLock(false);
            }
            else
            {
                item.SetLock(true);
            }

            // Slots at or past the number of chosen magics get no SetMagicData call here.
            if (i < magicChoices.Count)
            {
                item.SetMagicData(magicChoices[i]);
            }
        }
    }
    /// <summary>
    /// 已选天赋
    /// </summary>
    public void UpdateUpgrade()
    {
        // Non-magic choices are grouped by Id, and the groups keep the order in which each Id
        // first appears. The dictionary and upgradeChoices share the same list instances, so every
        // later add lands in the right group. For example, Ids A, B, A give the groups [A, A] and
        // [B], which become two items showing counts 2 and 1.
        var upgradeChoices = new List<List<UpgradeChoiceDataInfo>>();

        Dictionary<int,List<UpgradeChoiceDataInfo>> upgradeChoiceDatas = new Dictionary<int, List<UpgradeChoiceDataInfo>>();

        foreach (var upgradeChoiceData in ScenePlayerData.upgradeChoiceDatas)
        {
            if(upgradeChoiceData.upgradeChoiceData.IsMagic == false)
            {
                int id = upgradeChoiceData.upgradeChoiceData.Id;
                if (!upgradeChoiceDatas.ContainsKey(id))
                {
                    List<UpgradeChoiceDataInfo> list = new List<UpgradeChoiceDataInfo>();
                    upgradeChoiceDatas[id] = list;
                    upgradeChoices.Add(list);
                }
                upgradeChoiceDatas[id].Add(upgradeChoiceData);
            }
        }

        // The old items are destroyed and the list is cleared before the rebuild. Destroy takes
        // effect at the end of the frame.
        foreach (var upgradeChoiceDataInfo in charaterUpgrades)
        {
            Destroy(upgradeChoiceDataInfo.gameObject);
        }
        charaterUpgrades.Clear();

        foreach (var item in upgradeChoices)
        {
            // Each instance is parented under upgradePannel and activated explicitly, and then
            // given its group.
            var go = Instantiate(upgradeItemPrefab, upgradePannel);
            go.SetActive(true);
            go.GetComponent<CharaterUpgradeItem>().SetData(item);
            charaterUpgrades.Add(go.GetComponent<CharaterUpgradeItem>());
        }

    }

    // 显示Buff属性
    public void UpdateBuffStats()
    {
        // For each buff, the base comes from the buff database and the bonus is the final value
        // minus the base. For example, a chance of 0.1 with a final chance of 0.15 passes 0.05 to
        // ToPercentString.
        var data = Singleton<DataSource>.Instance.buffsDatabase.GetData(BuffType.Fire);
        float value = data.Chance;
        float valueAdd = BuffManager.GetBuffFinalChance(data) - value;
        buffStatsItems[0].txtValue.text = AppData.ToPercentString(value);
        buffStatsItems[0].txtValueAdd.text = AppData.ToPercentString(valueAdd, true);
        value = data.EffectValue;
        valueAdd = BuffManager.GetBuffFinalEffect(data) - value;
        // The fire effect base is shown as a raw number, while its bonus is shown as a percent.
        buffStatsItems[1].txtValue.text = value.ToString();
        buffStatsItems[1].txtValueAdd.text = AppData.ToPercentString(valueAdd, true);

        data = Singleton<DataSource>.Instance.buffsDatabase.GetData(BuffType.Ice);
        value = data.Chance;
        valueAdd = BuffManager.GetBuffFinalChance(data) - value;
        buffStatsItems[2].txtValue.text = AppData.ToPercentString(value);
        buffStatsItems[2].txtValueAdd.text = AppData.ToPercentString(valueAdd, true);
        value = data.EffectValue;
        valueAdd = BuffManager.GetBuffFinalEffect(data) - value;
        buffStatsItems[3].txtValue.text = AppData.ToPercentString(value);
        buffStatsItems[3].txtValueAdd.text = AppData.ToPercentString(valueAdd, true);

        data = Singleton<DataSource>.Instance.buffsDatabase.GetData(BuffType.Electric);
        value = data.Chance;
        valueAdd = BuffManager.GetBuffFinalChance(data) - value;
        buffStatsItems[4].txtValue.text = AppData.ToPercentString(value);
        buffStatsItems[4].txtValueAdd.text = AppData.ToPercentString(valueAdd, true);
        value = data.EffectValue;
        valueAdd = BuffManager.GetBuffFinalEffect(data) - value;
        buffStatsItems[5].txtValue.text = value.ToString();
        // The electric effect bonus is formatted as an integer, unlike the other buff bonuses.
        buffStatsItems[5].txtValueAdd.text = AppData.ToIntString(valueAdd, true);


        data = Singleton<DataSource>.Instance.buffsDatabase.GetData(BuffType.Poison);
        value = data.Chance;
        valueAdd = BuffManager.GetBuffFinalChance(data) - value;
        buffStatsItems[6].txtValue.text = AppData.ToPercentString(value);
        buffStatsItems[6].txtValueAdd.text = AppData.ToPercentString(valueAdd, true);
        value = data.EffectValue;
        valueAdd = BuffManager.GetBuffFinalEffect(data) - value;
        buffStatsItems[7].txtValue.text = AppData.ToPercentString(value);
        buffStatsItems[7].txtValueAdd.text = AppData.ToPercentString(valueAdd, true);


        // Titles come from the affix database using each item's own type, separately from the
        // index-based values written above.
        for (int i = 0; i < buffStatsItems.Count; i++)
        {
            var item = buffStatsItems[i];
            var itemData = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(item.type);
            item.txtTitle.text = itemData.Name;
        }
    }

    /// <summary>
    /// Each choice whose Id equals a drop category adds its ExtraValue1 to that category's total.
    /// </summary>
    public void UpdateDropStats()
    {
        float dropFood = 0;
        float dropBox = 0;
        float dropSoul = 0;

        foreach (var upgradeChoiceData in ScenePlayerData.upgradeChoiceDatas)
        {
            if (upgradeChoiceData.Id == (int)UpgradeCategory.FoodDrop)
            {
                dropFood += upgradeChoiceData.ExtraValue1;
            }
            else if (upgradeChoiceData.Id == (int)UpgradeCategory.SoulWeaponDrop)
            {
                dropBox += upgradeChoiceData.ExtraValue1;
            }
        }

        dropStatsItems[0].txtValueAdd.text = AppData.ToPercentString(dropFood, true, "0%");
        dropStatsItems[1].txtValueAdd.text = AppData.ToPercentString(dropBox, true, "0%");
        dropStatsItems[2].txtValueAdd.text = AppData.ToPercentString(dropSoul, true, "0%");

        // The row titles are looked up by each item's type, the same way as in the other sections.
        for (int i = 0; i < dropStatsItems.Count; i++)
        {
            var item = dropStatsItems[i];
            var itemData = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(item.type);
            item.txtTitle.text = itemData.Name;
        }
    }

    /// <summary>
    /// Each matching choice adds its ExtraValue1 to one total. For example, two WeaponDamageUp
    /// choices of 0.1 each give 0.2 for row 0.
    /// </summary>
    public void UpdateWeaponStats()
    {
        float weaponDamage = 0;
        float weaponAttackNum = 0;
        float weaponMulAttack = 0;
        float weaponFinalSpeed = 0;
        float weaponFinalMaxSpeed = 0;

        foreach (var upgradeChoiceData in ScenePlayerData.upgradeChoiceDatas)
        {
            if (upgradeChoiceData.Id == (int)UpgradeCategory.WeaponAttackSpeedUp)
            {
                weaponAttackNum += upgradeChoiceData.ExtraValue1;
            }
            else if (upgradeChoiceData.Id == (int)UpgradeCategory.WeaponDamageUp)
            {
                weaponDamage += upgradeChoiceData.ExtraValue1;
            }
            else if (upgradeChoiceData.Id == (int)UpgradeCategory.WeaponMulAttackUp)
            {
                weaponMulAttack += upgradeChoiceData.ExtraValue1;
            }
            else if (upgradeChoiceData.Id == (int)UpgradeCategory.WeaponMoveSpeedUp)
            {
                weaponFinalSpeed += upgradeChoiceData.ExtraValue1;
            }
        }

        weaponStatsItems[0].txtValueAdd.text = AppData.ToPercentString(weaponDamage, true, "0");
        // Row 1 is formatted as an integer. The other weapon rows are formatted as percents.
        weaponStatsItems[1].txtValueAdd.text = AppData.ToIntString(weaponAttackNum, true, "0");
        weaponStatsItems[2].txtValueAdd.text = AppData.ToPercentString(weaponMulAttack, true, "0");
        weaponStatsItems[3].txtValueAdd.text = AppData.ToPercentString(weaponFinalSpeed, true, "0");
        weaponStatsItems[4].txtValueAdd.text = AppData.ToPercentString(weaponFinalMaxSpeed, true, "0");

        for (int i = 0; i < weaponStatsItems.Count; i++)
        {
            var item = weaponStatsItems[i];
            var itemData = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(item.type);
            item.txtTitle.text = itemData.Name;
        }
    }

    /// <summary>
    /// The bonuses come from BaseMagic's static helpers, called with a null argument, and are
    /// written to rows 0 to 4 by position.
    /// </summary>
    public void UpdateMagicStats()
    {
        //魔法属性
        float magicDamageAdd = 0;
        float magicNumAdd = 0;
        float magicMulAttackAdd = 0;
        float magicAttackRangeAdd = 0;
        float magicSpeedAdd = 0;

        magicDamageAdd = BaseMagic.DamageAdd(null);
        magicNumAdd = BaseMagic.AttackNumAdd(null);
        magicMulAttackAdd = 0;
        magicAttackRangeAdd = BaseMagic.AttackRangeAdd(null);
        magicSpeedAdd = BaseMagic.MulAttackAdd(null);

        magicStatsItems[0].txtValueAdd.text = AppData.ToPercentString(magicDamageAdd, true, "0%");
        magicStatsItems[1].txtValueAdd.text = AppData.ToIntString(magicNumAdd, true, "0");
        magicStatsItems[2].txtValueAdd.text = AppData.ToPercentString(magicMulAttackAdd, true, "0%");
        magicStatsItems[3].txtValueAdd.text = AppData.ToPercentString(magicAttackRangeAdd, true, "0%");
        magicStatsItems[4].txtValueAdd.text = AppData.ToPercentString(magicSpeedAdd, true, "0%");

        for (int i = 0; i < magicStatsItems.Count; i++)
        {
            var item = magicStatsItems[i];
            var itemData = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(item.type);
            item.txtTitle.text = itemData.Name;
        }
    }

    // 显示角色属性的方法
    public void UpdateStats()
    {
        // MaxHpChanged is raised before the stats are read. After that, each row gets its title
        // from the affix database and its values from the player's CharacterStats.
        EventBus.MaxHpChanged();
        // 从PlayerManager获取角色属性
        CharacterStats stats = Singleton<PlayerManager>.Instance.CharacterStats;

        // 找到所有属性项
        var statsItems1 = content.GetComponentsInChildren<CharaterStatsItem>(true);
        var statsItems2 = secondContent.GetComponentsInChildren<CharaterStatsItem>(true);


        // The rows from content come first, followed by the rows from secondContent.
        CharaterStatsItem[] statsItems = statsItems1.Concat(statsItems2).ToArray();
        // 遍历每个属性项
        foreach (var item in statsItems)
        {
            var itemData = Singleton<DataSource>.Instance.weaponAffixesDatabase.GetData(item.type);
            item.txtTitle.text = itemData.Name;
            // 获取原始值
            float baseValue = 0;
            float addValue = 0;

            // 特殊处理Hp属性（它在characterData中）
            if (item.type == WeaponAffixesType.Hp)
            {
                // Hp在characterData中，不是ModifiedStats
                baseValue = (int)stats.characterData.Hp;
                // The HP base is characterData.Hp truncated to an integer. The final value is
                // scaled by 1 + PlayerHpReduceBonus, and the bonus is the final value minus the
                // base. For example, a base of 100, a final of 120 and a bonus of -0.25 give 90,
                // so the row shows -10 in red.
                addValue = stats.GetStatsFinalValue(item.type, baseValue) * (1 + MapLevelStageConfig.PlayerHpReduceBonus);
                addValue -= baseValue;
                item.txtValue.text = baseValue.ToString();

                item.txtValueAdd.text = AppData.ToIntString(addValue, true);
                // A bonus of zero counts as non-negative, so it is shown in green.
                if (addValue >= 0)
                {
                    item.txtValueAdd.color = new Color(0, 1, 0, 1);
                }
                else
                {
                    item.txtValueAdd.color = new Color(1, 0, 0, 1);
                }

            }
            else
            {
                // 使用反射获取属性值
                var baseObj = AppData.GetValueByName(stats, item.type.ToString());
                if (baseObj != null)
                {
                    // The value is found by reflection, using the enum name as the member name on
                    // stats. If the lookup returns null, the base stays 0.
                    baseValue = Convert.ToSingle(baseObj);
                }

                // 获取修改后的值
                addValue = stats.GetStatsFinalValue(item.type) - baseValue;

                // 根据类型格式化显示
                if (itemData.BonusType == AffixesBonusType.percent)
                {
                    //示例：120%
                    item.txtValue.text = AppData.ToPercentString(baseValue, false, "0%");
                    //示例：+20%
                    if (Mathf.Abs(addValue) >= 0.01f)
                    {
                        item.txtValueAdd.text = AppData.ToPercentString(addValue, true);

                        if (addValue >= 0)
                        {
                            item.txtValueAdd.color = new Color(0, 1, 0, 1);
                        }
                        else
                        {
                            item.txtValueAdd.color = new Color(1, 0, 0, 1);
                        }
                    }
                    else
                    {
                        // The text is cleared so that an earlier bonus does not stay on screen.
                        // The colour is left unchanged.
                        item.txtValueAdd.text = "";
                    }
                }
                else if (itemData.BonusType == AffixesBonusType.flat)
                {
                    //示例：2
                    item.txtValue.text = AppData.ToIntString(baseValue, false, "0");
                    if (Mathf.Abs(addValue) > 0.01f)
                    {
                        //示例：+1
                        item.txtValueAdd.text = AppData.ToIntString(addValue, true);

                        if (addValue >= 0)
                        {
                            item.txtValueAdd.color = new Color(0, 1, 0, 1);
                        }
                        else
                        {
                            item.txtValueAdd.color = new Color(1, 0, 0, 1);
                        }

                    }
                    else
                    {
                        item.txtValueAdd.text = "";
                    }
                }
            }
        }
    }

    void Start()
    {
        // On Start the panel is hidden without animation: it is moved to x = -600, deactivated and
        // collapsed.
        Hide();
    }

    void Update()
    {

    }

    /// <summary>
    /// Expand stops the hint and widens the panel to 550 over 0.3s on unscaled time. It then swaps
    /// the arrows, so only the collapse arrow is shown, and turns on the shadow.
    /// </summary>
    void Expand()
    {
        StopBgExpandHint();
        rectTransform
            .DOSizeDelta(new Vector2(550, rectTransform.sizeDelta.y), 0.3f)
            .SetEase(Ease.OutCubic).SetUpdate(true);

        btnLeft.SetInteractable(true);
        btnRight.SetInteractable(false);
        shadow.SetActive(true);

        btnLeft.gameObject.SetActive(true);
        btnRight.gameObject.SetActive(false);
    }
    void Collapse(bool isAni = true)
    {
        // The panel narrows to a width of 121. Passing isAni = false makes the duration 0.
        rectTransform.DOSizeDelta(new Vector2(121, rectTransform.sizeDelta.y), isAni ? 0.3f : 0)
            .SetEase(Ease.InCubic).SetUpdate(true);

        btnLeft.SetInteractable(false);
        btnRight.SetInteractable(true);
        shadow.SetActive(false);

        btnLeft.gameObject.SetActive(false);
        btnRight.gameObject.SetActive(true);

        // The hint starts again because the panel is collapsed once more.
        StartBgExpandHint();
    }

    /// <summary>
    /// 循环的“展开”提示：
    /// 5秒不动 → 右边缘挪到 5 → 挪回 2 → 挪到 7 → 回到初始位置。
    /// </summary>
    private void StartBgExpandHint()
    {
        // Without a bg there is nothing to animate.
        if (!bg)
        {
            return;
        }

        // The running hint is stopped first, so only one looping sequence exists at a time.
        StopBgExpandHint();
        float bgY = bg.offsetMax.y;

        // Bg 是锚在左侧的扩展面板，挪动右边缘 = 挪动 offsetMax.x。
        bg.offsetMax = new Vector2(0f, bgY);

        // SetLink ties the sequence's lifetime to bg's gameObject, and SetUpdate(true) keeps it
        // running while the game is paused.
        var seq = DOTween.Sequence().SetUpdate(true).SetLink(bg.gameObject);
        // One cycle waits 5s, moves the edge to 5 (0.14s), then to 2 (0.10s), then to 7 (0.12s),
        // then back to 0 (0.22s). That is 5.58s per cycle, and SetLoops(-1, Restart) repeats it
        // forever.
        seq.AppendInterval(5f);
        seq.Append(TweenBgOffsetMaxX(5f, 0.14f, Ease.OutQuad));
        seq.Append(TweenBgOffsetMaxX(2f, 0.10f, Ease.InOutSine));
        seq.Append(TweenBgOffsetMaxX(7f, 0.12f, Ease.OutQuad));
        seq.Append(TweenBgOffsetMaxX(0f, 0.22f, Ease.InOutSine));

        seq.SetLoops(-1, LoopType.Restart);
        bgExpandHintTween = seq;
    }

    Tween TweenBgOffsetMaxX(float toX, float duration, Ease ease)
    {
        // The y value is captured when the step is built, so every frame of this step writes that
        // captured y back.
        var bgY = bg.offsetMax.y;
        // The getter reads the live x value, so each step starts from wherever the previous step
        // left the edge. SetTarget(bg) tags the step with bg as its target.
        return DOTween.To(
                () => bg.offsetMax.x,
                x => bg.offsetMax = new Vector2(x, bgY),
                toX,
                duration)
            .SetEase(ease)
            .SetUpdate(true)
            .SetTarget(bg);
    }

    void StopBgExpandHint()
    {
        // Kill(false) stops the sequence without jumping it to its end state. IsActive() returns
        // false for a tween that has already been killed.
        if (bgExpandHintTween != null && bgExpandHintTween.IsActive())
        {
            bgExpandHintTween.Kill(false);
            bgExpandHintTween = null;
        }

        if (!bg)
        {
            return;
        }

        // Any tweens aimed at bg are killed, and then the right edge is reset to 0 and the scale
        // to 1, so an interrupted hint never leaves the edge shifted.
        bg.DOKill(false);
        DOTween.Kill(bg, false);
        bg.offsetMax = new Vector2(0f, bg.offsetMax.y);
        bg.localScale = Vector3.one;
    }
    /// <summary>
    /// These handlers are bound to the arrows in Awake: the left arrow collapses the panel with
    /// animation and the right arrow expands it.
    /// </summary>
    public void OnBtnLeftClick()
    {
        Collapse();
    }
    public void OnBtnRightClcik()
    {
        Expand();
    }
}
