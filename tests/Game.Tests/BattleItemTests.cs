/*
 * Tests quick-bar items used by number keys, the weapon skill on R with its cooldown label, the
 * stats panel's added-value text, the dimming of a second hilt, and the game-over flow that keeps
 * chosen items and loads the village. Keys go through the Input System's keyboard, and frames
 * advance with Step or Seconds. Each test asserts that the engine loop recorded no exceptions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>Quick items and the skill bar (job 32), the character stats panel (job 34), game over (job 38).</summary>
public class BattleItemTests : GameTest
{
    static PropData Prop(int id) => DataSource.Instance.propsDatabase.GetData(id);

    /// <summary>
    /// Steps once before adding the prop, then sets HP to 20 so a heal shows up as an exact value.
    /// </summary>
    static QuickBagGrid QuickBarWith(int propId)
    {
        CombatScene.Build(armed: false);
        var quick = QuickBagGrid.Instance;
        Step();
        quick.AddItem(Prop(propId));
        PlayerManager.Instance.CharacterStats.CurrentHp = 20;
        return quick;
    }

    /// <summary>
    /// Herb 29 heals from 20 to 35, and herb 30 heals from 20 to 70.
    /// </summary>
    [Theory]
    [InlineData(29, 35)]
    [InlineData(30, 70)]
    public void PressingKey1UsesTheHerbInTheFirstQuickSlotAndHealsTheHero(int propId, float hp)
    {
        QuickBagGrid quick = QuickBarWith(propId);
        // The Key1 hint is shown while the first quick slot holds an item, and it is hidden once
        // the slot is emptied.
        Assert.True(UISkillBar.Instance.transform.Find("Key1").gameObject.activeSelf);

        Keyboard.current.Press(Key.Digit1);
        Step();

        Assert.Equal(hp, PlayerManager.Instance.CharacterStats.CurrentHp);
        Assert.Null(quick.slots[0][Vector2Int.zero].item);
        Assert.Empty(quick.itemDatas[0]);
        Assert.False(UISkillBar.Instance.transform.Find("Key1").gameObject.activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(Key.Digit2, false)]
    [InlineData(Key.Digit1, true)]
    public void AQuickItemKeyDoesNothingForAnEmptySlotOrWhileAScreenIsOpen(Key key, bool screenOpen)
    {
        QuickBagGrid quick = QuickBarWith(29);
        // With a screen open, key 1 is ignored even though its slot is filled. In the other case,
        // key 2 points at an empty second slot.
        if (screenOpen) UIManager.Instance.OpenUI(UICharacter.Instance.gameObject);

        Keyboard.current.Press(key);
        Step();

        // Neither case heals the hero or uses up the item.
        Assert.Equal(20, PlayerManager.Instance.CharacterStats.CurrentHp);
        Assert.Single(quick.itemDatas[0]);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void PressingRCastsTheWeaponSkillWhichRaisesAttackUntilItEndsAndTheSkillBarCountsDownTheCooldown()
    {
        CombatScene.Build(armed: false);
        // The weapon is built from a hilt and the parts list 0 to 4. Its first skill is set to id
        // 1 so that R casts Skill1.
        WeaponData weapon = WeaponFactory.CreateWeapon(WeaponFactory.CreateSwordHilt(-1), new() { 0, 1, 2, 3, 4 });
        weapon.Skills[0].SkillId = 1;
        PlayerBagGrid.Instance.AddItem(weapon);
        Step();
        var stats = PlayerManager.Instance.CharacterStats;
        // The baseline values are read after a frame, once the weapon counts in the stats.
        float attack = stats.GetStatsFinalValue(WeaponAffixesType.Attack), interval = stats.GetStatsFinalValue(WeaponAffixesType.AttackInterval);
        var skill = SkillManager.Instance;

        Keyboard.current.Press(Key.R);
        Step();
        Assert.True(Assert.IsType<Skill1>(skill.curSkill).isSkilling);
        Assert.Equal(1, skill.castTimes);
        // While the skill runs, attack is scaled by 1 + QualityBonus and the attack interval by 1
        // + QualityBonusEx.
        Assert.Equal(attack * (1 + weapon.Skills[0].QualityBonus), stats.GetStatsFinalValue(WeaponAffixesType.Attack), 3);
        Assert.Equal(interval * (1 + weapon.Skills[0].QualityBonusEx), stats.GetStatsFinalValue(WeaponAffixesType.AttackInterval), 3);

        // After six seconds the skill has ended and attack is back at its base. The cooldown is
        // between 19 and 20, and the label reads "19".
        Seconds(6);
        Assert.False(skill.curSkill.isSkilling);
        Assert.Equal(attack, stats.GetStatsFinalValue(WeaponAffixesType.Attack), 3);
        Assert.InRange(skill.currentCooldown, 19, 20);
        Assert.Equal("19", UISkillBar.Instance.transform.Find("txtCoolDown").GetComponent<TMPro.TextMeshProUGUI>().text);
        // The key is released before it is pressed again so the second press is a new one.
        // castTimes stays at 1 because the skill is still cooling down.
        Keyboard.current.Release(Key.R);
        Keyboard.current.Press(Key.R);
        Step();
        Assert.Equal(1, skill.castTimes);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// Finds the single stat row for a type, including inactive rows. Single throws if there are no
    /// rows of that type or more than one.
    /// </summary>
    static CharaterStatsItem Row(WeaponAffixesType type) =>
        CharaterStatsPanel.Instance.content.GetComponentsInChildren<CharaterStatsItem>(true).Single(r => r.type == type);

    [Fact]
    public void PlacingACloverInTheBagShowsItsLuckOnTheStatsPanelAndTakingItOutClearsIt()
    {
        BagScene.Village();
        Step();
        BagItem clover = PlayerBagGrid.Instance.AddItem(Prop(12));
        // The clover adds "+10" to the luck row, and removing it clears the text to empty.
        Assert.Equal("+10", Row(WeaponAffixesType.Luck).txtValueAdd.text);

        PlayerBagGrid.Instance.RemoveItem(clover);
        Assert.Equal("", Row(WeaponAffixesType.Luck).txtValueAdd.text);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ASecondSwordHiltInTheBagIsDimmedAndItsAttackDoesNotCount()
    {
        BagScene.Village();
        Step();
        PlayerBagGrid.Instance.AddItem(WeaponFactory.CreateSwordHilt(5, 1));
        BagItem second = PlayerBagGrid.Instance.AddItem(WeaponFactory.CreateSwordHilt(7, 1));

        // The second hilt is flagged invalid and drawn at alpha 0.3. The attack total and its "+5"
        // text count only the first hilt.
        Assert.True(second.isInvalid);
        Assert.Equal(0.3f, second.GetComponent<Image>().color.a, 3);
        Assert.Equal(15, PlayerManager.Instance.CharacterStats.GetStatsFinalValue(WeaponAffixesType.Attack));
        Assert.Equal("+5", Row(WeaponAffixesType.Attack).txtValueAdd.text);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AfterDeathTheChosenItemsGoHomeWithTheRunsGoldAndTheVillageLoads()
    {
        CombatScene.Build(armed: false);
        var gameOver = UISingleton<UIGameOver>.Instance;
        var bag = PlayerBagGrid.Instance;
        BagItem[] items = new[] { 29, 30, 44, 12 }.Select(id => bag.AddItem(Prop(id))).ToArray();
        // goinNum is set to 40 as the run's gold, to be added to the player's gold on return.
        ScenePlayerData.goinNum = 40;
        long gold = AppData.saveData.playerGold;
        UIManager.Instance.OpenUI(gameOver.gameObject);

        // All four props are clicked on the game-over screen. Only the first three are kept, and
        // the fourth stays in the bag.
        foreach (BagItem item in items) Click(item);
        Assert.Equal(new[] { 29, 30, 44 }, ScenePlayerData.keepItems.Select(i => ((PropData)i).Id));
        Assert.Contains(items[3], bag.itemDatas[0]);
        gameOver.OnClickEnter();
        // The go-back button shows only after the six seconds that follow Enter.
        Seconds(6);
        Assert.True(gameOver.transform.Find("btnGoBack").gameObject.activeSelf);
        gameOver.OnClickToVillage();
        Step(2);

        // Returning to the village adds the run's 40 gold and saves exactly the three kept props
        // into the bag.
        Assert.Equal(gold + 40, AppData.saveData.playerGold);
        Assert.Equal(new[] { 29, 30, 44 }, AppData.saveData.BagItems.Select(i => i.itemId).OrderBy(i => i));
        Assert.Equal(SceneName.VillageScene, AppData.nextLoadingScene);
        // The loading scene is active, with the village queued as the next scene.
        Assert.Equal("LoadingScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// This is the same click as in the bag tests, written with full namespaces because this file
    /// does not import UnityEngine.EventSystems.
    /// </summary>
    static void Click(BagItem item) => UnityEngine.EventSystems.ExecuteEvents.Execute(item.gameObject,
        new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left },
        UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
}
