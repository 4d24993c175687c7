/*
 * Drives the village's synth and tailor benches built by ForgeScene. Props are added to the player
 * bag and clicked onto the open bench, then the bench's go handler runs. Results are read from the
 * bench grid's first page, the save data and the info prompt. Successful crafts and sewing are
 * checked for moved items and an empty exception log. Refused ones are checked for the prompt text
 * and the inputs left in place.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ForgeScene;
using static VillageScene;

/// <summary>Jobs 12-13: craft a prop from a recipe; tailor two bag shards into a bag cell and open a locked cell with it.</summary>
public class CraftTests : GameTest
{
    /// <summary>Props clicked from the bag onto the open screen's bench.</summary>
    static void ClickFromBag(int prop, int count)
    {
        // Each prop is clicked as soon as it is added, so the click carries it onto whichever
        // bench screen is open. A count of 0 adds nothing.
        for (int i = 0; i < count; i++) Click(PlayerBagGrid.Instance.AddItem(Prop(prop)));
    }

    static void OpenSynth()
    {
        // The recipe book screen is built alongside the synth screen, so OnClickBlueprint has a
        // screen to open.
        Village(new[] { typeof(UISynth), typeof(UISynthBlueprint) }, Synth);
        Open<UISynth>();
    }

    /// <summary>
    /// Ids on the grid's first page in list order. An empty page gives an empty array.
    /// </summary>
    static string[] Ids(BaseBagGrid grid) => grid.itemDatas[0].Select(i => i.BagItemBase.GetId()).ToArray();

    [Fact]
    public void TwoHerbsCraftIntoABigHerbThatClicksBackIntoTheBag()
    {
        OpenSynth();
        ClickFromBag(29, 2);

        SynthBagGrid.Instance.OnClickGo();

        // The two inputs are replaced by a single item with id 30, which is also recorded in the
        // save's SynthItems.
        Assert.Equal(new[] { "30" }, Ids(SynthBagGrid.Instance));
        Assert.Equal(30, AppData.saveData.SynthItems.Single().itemId);
        // Clicking the result moves it off the bench and into the player bag.
        Click(SynthBagGrid.Instance.itemDatas[0][0]);
        Assert.Empty(SynthBagGrid.Instance.itemDatas[0]);
        Assert.Contains("30", Ids(PlayerBagGrid.Instance));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(3)]
    public void HerbsThatMatchNoRecipeStayAndThePlayerIsTold(int herbs)
    {
        OpenSynth();
        ClickFromBag(29, herbs);

        SynthBagGrid.Instance.OnClickGo();

        // Both one and three copies are refused. Every input stays on the bench, so with herbs = 3
        // the ids read "29" three times.
        Assert.Equal("不能合成", Prompt);
        Assert.Equal(Enumerable.Repeat("29", herbs), Ids(SynthBagGrid.Instance));
    }

    [Fact]
    public void TheRecipeBookListsEachCraftableProp()
    {
        OpenSynth();

        SynthBagGrid.Instance.OnClickBlueprint();
        // The rows are counted two frames after the book is opened.
        Step(2);

        var rows = Object.FindObjectsOfType<UISynthBlueprintRow>();
        // The book shows one row per entry of GetCraftItems.
        Assert.Equal(Singleton<DataSource>.Instance.propsDatabase.GetCraftItems().Count, rows.Length);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TwoShardsSewABagCellThatOpensALockedBagCell()
    {
        Village(new[] { typeof(UITailor) }, Tailor);
        Open<UITailor>();
        ClickFromBag(27, 2);

        TailorBagGrid.Instance.OnClickGo();
        // Seconds(0.6f) runs ceil(0.6 × 60) + 1 = 37 frames before the bench is read.
        Seconds(0.6f);
        Assert.Equal(new[] { "1000" }, Ids(TailorBagGrid.Instance));
        // Cell (0,0) of the bag's first page starts locked in the fresh save that GameTest sets
        // up.
        var locked = PlayerBagGrid.Instance.slots[0][Vector2Int.zero];
        Assert.False(locked.isOpen);
        // Clicking the mask spends the sewn cell. One frame later the cell is open and listed in
        // BagOpenSlot, and both the bench output and the save's TailorItems are empty.
        locked.OnOpenMaskClick();
        Step();

        Assert.True(locked.isOpen);
        Assert.Contains(Vector2Int.zero, AppData.saveData.BagOpenSlot);
        Assert.Empty(TailorBagGrid.Instance.itemDatas[0]);
        Assert.Empty(AppData.saveData.TailorItems);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(1, false, "需消耗 2 个背包碎片以合成 1 个格子")]
    [InlineData(2, true, "请先扩展你的背包")]
    public void TheBenchRefusesToSewWithOneShardOrAnUnusedCell(int shards, bool unusedCell, string prompt)
    {
        Village(new[] { typeof(UITailor) }, Tailor);
        // In the unused-cell case, an item with id 1000 sits in the output cell at (2,0) before
        // the screen opens. This makes two shards get the second prompt rather than the first.
        if (unusedCell) TailorBagGrid.Instance.AddItem(Prop(1000), new Vector2Int(2, 0));
        Open<UITailor>();
        ClickFromBag(27, shards);

        TailorBagGrid.Instance.OnClickGo();
        Seconds(0.6f);

        Assert.Equal(prompt, Prompt);
        // On a refusal, every shard clicked onto the bench is still there.
        Assert.Equal(shards, Ids(TailorBagGrid.Instance).Count(id => id == "27"));
    }
}
