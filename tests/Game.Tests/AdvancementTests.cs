using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>Job 15: character advancement — levels staged on the panel, confirmed for soul dust, reset for gold.</summary>
public class AdvancementTests : GameTest
{
    /// <summary>The advancement panel with the Attack row and its book entry; returns the row.</summary>
    static UIPropertyItem OpenAdvancement()
    {
        VillageScene.Build(typeof(UIProperty));
        UIProperty panel = Object.FindObjectOfType<UIProperty>(true);
        var row = VillageScene.Fill(BattleScene.UI(panel.transform, "Attack").AddComponent<UIPropertyItem>());
        var book = VillageScene.Fill(BattleScene.UI(panel.transform, "AttackBook").AddComponent<UIPropertyBookItem>());
        BattleScene.Set(row, "type", WeaponAffixesType.Attack);
        BattleScene.Set(book, "type", WeaponAffixesType.Attack);
        BattleScene.Set(panel, "propertyItems", new List<UIPropertyItem> { row });
        BattleScene.Set(panel, "bookItems", new List<UIPropertyBookItem> { book });
        Step();
        VillageScene.Open<UIProperty>();
        return row;
    }

    static int AttackLevel => CharactersAdvManager.GetSaveData(WeaponAffixesType.Attack).level;

    [Fact]
    public void PlayerConfirmsTwoAttackLevelsForSoulDustAndResetsThemForGold()
    {
        AppData.saveData.SoulDust = 100;
        AppData.saveData.playerGold = 1000;
        UIPropertyItem row = OpenAdvancement();

        row.AddLevel();
        row.AddLevel();
        Step();
        UIProperty.Instance.OnClickConfirm();
        Assert.Equal(2, AttackLevel);
        Assert.Equal(80, AppData.saveData.SoulDust);

        Object.FindObjectOfType<PropertyIconScript>(true).OnClickReset();
        Assert.Equal(0, AttackLevel);
        Assert.Equal(100, AppData.saveData.SoulDust);
        Assert.Equal(500, AppData.saveData.playerGold);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>A save written before advancement existed has no records; loading adds them, and staged levels are
    /// paid for only when the soul dust covers them.</summary>
    [Theory]
    [InlineData(100, 2, 80)]
    [InlineData(19, 0, 19)]
    public void ConfirmingFromAnOlderSaveTakesTheLevelsOnlyWhenTheSoulDustCoversThem(long dust, int level, long dustLeft)
    {
        string saveKey = (string)typeof(AppData).GetField("saveKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        File.WriteAllText(Path.Combine(SaveFolder, saveKey), "{\"SoulDust\": " + dust + "}");
        UIPropertyItem row = OpenAdvancement();

        row.AddLevel();
        row.AddLevel();
        Step();
        UIProperty.Instance.OnClickConfirm();

        Assert.Equal(8, AppData.saveData.characterAdvRecords.Count);
        Assert.Equal(level, AttackLevel);
        Assert.Equal(dustLeft, AppData.saveData.SoulDust);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
