/*
 * Builds a combat scene with a hero per test and checks keyboard movement and dash, damage, death
 * and revive, and the level-up flow through UIUpgradeChoices and UIManager's screen stack. Several
 * steps count on the pause: game over and the upgrade screen set Time.timeScale to 0, and picking
 * a card restores 1.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Jobs 24 (movement, dash, taking damage, death) and 29 (experience, level-up, upgrade pick).</summary>
public class PlayerTests : GameTest
{
    readonly PlayerManager hero;
    public PlayerTests() { hero = CombatScene.Build(); }

    [Fact]
    public void DWalksTheHeroRightASpaceDashesFurtherAndAWalksLeft()
    {
        Keyboard.current.Press(Key.D);
        Seconds(0.5f);
        float walked = hero.transform.position.x;
        // Half a second of D must leave the hero between x 0.5 and 3.
        Assert.InRange(walked, 0.5f, 3f);
        Keyboard.current.Press(Key.Space);
        // The dash makes the hero invincible within two frames, the flag clears within a quarter
        // second, and the dash adds over 1.5 units on top of the walk.
        Step(2);
        Assert.True(hero.Invincible);
        Seconds(0.25f);
        Assert.False(hero.Invincible);
        Assert.True(hero.transform.position.x - walked > 1.5f);
        Keyboard.current.Release(Key.D);
        Keyboard.current.Press(Key.A);
        Step(10);
        Assert.Equal(-1, hero.CharacterDirecton);
        Assert.Equal(-1f, hero.Character.transform.localScale.x);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void EnemyTouchHurtsHeroAndALethalHitOpensGameOver()
    {
        // Enemy type 1 at 0.2 units is close enough to hurt the hero within three frames.
        CombatScene.Enemy(1, new Vector2(0.2f, 0));
        Step(3);
        Assert.True(hero.CharacterStats.CurrentHp < hero.CharacterStats.Hp);

        hero.TakeDamage(new DamageResult(1000, false));
        Assert.False(hero.IsAlive);
        Assert.Equal(0f, Time.timeScale);
        Seconds(1.6f);
        Assert.Same(UISingleton<UIGameOver>.Instance.gameObject, UISingleton<UIManager>.Instance.GetCurrentUI());
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    public void AReviveLeftBringsTheHeroBackInsteadOfGameOver(int revives, bool revived)
    {
        // Sets reviveCount on the character data by JSON overwrite; with 1 the lethal hit ends in
        // a revive at full hp and invincible, with 0 the hero stays dead at 0 hp with the
        // game-over screen shown.
        JsonUtility.FromJsonOverwrite("{\"reviveCount\":" + revives + "}", hero.CharacterStats.characterData);
        hero.TakeDamage(new DamageResult(1000, false));
        Seconds(1.6f);
        Assert.Equal(revived, hero.IsAlive);
        Assert.Equal(revived, hero.Invincible);
        Assert.Equal(revived ? hero.CharacterStats.Hp : 0f, hero.CharacterStats.CurrentHp);
        Assert.Equal(!revived, UISingleton<UIGameOver>.Instance.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AFreeDodgeOrAbsorbingTakesTheHitInsteadOfHp(bool dodge)
    {
        if (dodge) hero.DodgeCountEx = 1;
        else hero.IsAbsorbingDamage = true;
        hero.TakeDamage(new DamageResult(30, false));
        Assert.Equal(hero.CharacterStats.Hp, hero.CharacterStats.CurrentHp);
        Assert.Equal(0, hero.DodgeCountEx);
        Assert.Equal(dodge ? 0f : 30f, hero.AbsorbedDamage);
        // The second hit passes true as its third argument; it must hurt only after a dodge, since
        // the single dodge is spent while absorbing keeps taking hits.
        hero.TakeDamage(new DamageResult(30, false), null, true);
        Assert.Equal(dodge, hero.CharacterStats.CurrentHp < hero.CharacterStats.Hp);
    }

    [Fact]
    public void LevelUpOpensUpgradeChoicesAndClickingACardAppliesIt()
    {
        hero.AddExp(5);
        Assert.Equal(2, ScenePlayerData.level);
        Step();
        var screen = UISingleton<UIUpgradeChoices>.Instance;
        Assert.Same(screen.gameObject, UISingleton<UIManager>.Instance.GetCurrentUI());
        Assert.Equal(0f, Time.timeScale);
        Step();

        var card = screen.GetComponentInChildren<UpgradeChoicesItem>();
        ExecuteEvents.Execute(card.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Assert.Contains(card.GetUpgradeData(), ScenePlayerData.upgradeChoiceDatas);
        Assert.False(screen.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(0)]   // no reroll talent: the button is locked and a press says so
    [InlineData(1)]   // one reroll: a press deals the cards again and uses it up
    public void TheRerollButtonOfTheUpgradeChoicesWorksOnlyWithATalentsRerolls(int rerolls)
    {
        // After the press the button is locked in both cases, and the used count equals the
        // talent's reroll count.
        TalentManager.talentBonus.resetSpellNum = rerolls;
        hero.AddExp(5);
        Step(2);
        var reroll = UISingleton<UIUpgradeChoices>.Instance.GetComponentsInChildren<UpgradeChoicesButton>()
            .Single(b => b.FunctionType == TempFunctionType3.Reset);
        Assert.Equal(rerolls == 0, reroll.IsLocked);

        ExecuteEvents.Execute(reroll.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Step();

        Assert.Equal(rerolls, UpgradeChoicesManager.GetResetUsedCount());
        Assert.True(reroll.IsLocked);
        Assert.Equal(rerolls == 0 ? "天赋未解锁" : "", ((TMPro.TMP_Text)T4Scene.Field(InfoPromptManager.Instance, "messageText")).text);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ExpForTwoLevelsCarriesOverAndOpensTwoPicksInTurn()
    {
        // Five exp take level 1 to 2 and seven take 2 to 3, so 14 exp end at level 3 with 2
        // carried over.
        hero.AddExp(5 + 7 + 2);
        Assert.Equal(3, ScenePlayerData.level);
        Assert.Equal(2f, ScenePlayerData.currentTotalExp);
        var ui = UISingleton<UIManager>.Instance;
        Step();
        // The first close still leaves UIUpgradeChoices on top for the second level's pick; the
        // second close leaves no screen.
        ui.CloseAllUI();
        Step();
        Assert.Same(UISingleton<UIUpgradeChoices>.Instance.gameObject, ui.GetCurrentUI());
        ui.CloseAllUI();
        Step();
        Assert.Null(ui.GetCurrentUI());
    }
}
