/*
 * Checks that talents upgrade, reset and obey the enable limit, using a talent screen assembled by
 * hand. OpenTalents seeds 200 soul dust and 1000 gold and builds the village with UITalent. It
 * gives the board a scroll content and four empty money sprites, and creates one icon per id with
 * three level pips under LevelBox. Only then are the remaining fields filled and the screen
 * opened. Select clicks an icon through the screen and waits 0.7 seconds before the test calls the
 * board's upgrade or enable methods.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Job 16: the talent tree — a talent lit and upgraded for soul dust takes effect in the talent bonus.</summary>
public class TalentTests : GameTest
{
    /// <summary>The talent screen with one icon per talent id (its level pips under LevelBox); returns the icons.</summary>
    static TalentItemScript[] OpenTalents(TalentType type, params int[] ids)
    {
        AppData.saveData.SoulDust = 200;
        AppData.saveData.playerGold = 1000;
        VillageScene.Build(typeof(UITalent));
        UITalent screen = Object.FindObjectOfType<UITalent>(true);
        // Fill only fills fields of the game's own components, not those inside an engine
        // component such as this scroll rect, so the content is set here.
        screen.boardScript.rect.content = BattleScene.UI(screen.boardScript.rect.transform, "Content").GetComponent<RectTransform>();
        screen.boardScript.money = new Sprite[4];
        screen.talentSp = ids.Select(id =>
        {
            var icon = BattleScene.UI(screen.transform, "Talent" + id).AddComponent<TalentItemScript>();
            icon.talentId = id;
            icon.type = type;
            icon.unlockIds = new int[0];
            // Three empty entries, one per level pip created below.
            icon.active = new Image[3];
            Transform pips = BattleScene.UI(icon.transform, "LevelBox").transform;
            for (int level = 1; level <= 3; level++) BattleScene.UI(pips, "Level" + level);
            // Filled after the pips exist, so Fill only supplies the fields still left empty.
            return VillageScene.Fill(icon);
        }).ToArray();
        Step();
        VillageScene.Open<UITalent>();
        return screen.talentSp;
    }

    static void Select(TalentItemScript icon)
    {
        UITalent.Instance.TalentClick(icon);
        Seconds(0.7f);
    }

    [Fact]
    public void PlayerLightsAndUpgradesATalentForSoulDustAndResetsItForGold()
    {
        TalentItemScript tailor = OpenTalents(TalentType.Normal, 400)[0];
        TalentBoardScript board = UITalent.Instance.boardScript;

        Select(tailor);
        // Two upgrades take the dust from 200 to 140, 60 in all, and level 2 gives a 0.2 shard
        // chance.
        board.UpGradeTalent();
        board.UpGradeTalent();
        Assert.Equal(2, AppData.saveData.TalentItems[400].level);
        Assert.Equal(140, AppData.saveData.SoulDust);
        Assert.Equal(0.2f, TalentManager.talentBonus.tailorReturnShardChance);

        // Reset clears every talent, refunds the 60 dust, takes 500 of the 1000 gold and returns
        // the bonus to 0.
        UITalent.Instance.ResetTalent();
        Assert.Empty(AppData.saveData.TalentItems);
        Assert.Equal(200, AppData.saveData.SoulDust);
        Assert.Equal(500, AppData.saveData.playerGold);
        Assert.Equal(0f, TalentManager.talentBonus.tailorReturnShardChance);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void OnlyTwoSpellExclusionTalentsCanBeEnabledAtOnce()
    {
        // The icons come in the order 205, 207, 206, so the third enable, 206, is the one expected
        // to be refused.
        TalentItemScript[] icons = OpenTalents(TalentType.Enable, 205, 207, 206);
        TalentBoardScript board = UITalent.Instance.boardScript;

        // Each talent is upgraded once before it is enabled.
        foreach (TalentItemScript icon in icons)
        {
            Select(icon);
            board.UpGradeTalent();
            board.ActiveTalent();
        }

        Assert.True(AppData.saveData.TalentItems[205].isEnabled);
        Assert.True(AppData.saveData.TalentItems[207].isEnabled);
        Assert.False(AppData.saveData.TalentItems[206].isEnabled);
        Assert.True(TalentManager.talentBonus.excludeIceSpells);
        Assert.True(TalentManager.talentBonus.excludePoisonSpells);
        Assert.False(TalentManager.talentBonus.excludeLightningSpells);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
