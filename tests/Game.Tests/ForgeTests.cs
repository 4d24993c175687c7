/*
 * Each test builds the village with the forge screen through ForgeScene, puts items in the
 * player's bag, clicks them into a grid, then calls the screen's own forge, smelt or reforge
 * handler. It then runs frames so the animations finish, and checks the bag, the grids, the save
 * data and the ingot count. All state lives in singletons and AppData.saveData, which GameTest
 * resets before each test.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ForgeScene;
using static VillageScene;

/// <summary>Jobs 9-11 on the forge screen: forge a weapon, smelt it into a hilt, reforge its affixes with locks.</summary>
public class ForgeTests : GameTest
{
    /// <summary>
    /// The array is a snapshot of the bag's first page, so a later Except against it yields only
    /// the items added since.
    /// </summary>
    static BagItem[] Bag => PlayerBagGrid.Instance.itemDatas[0].ToArray();

    /// <summary>The forge screen opened on the given tab (0 forge, 1 smelt, 2 reforge), both tabs unlocked.</summary>
    static void OpenForge(int tab = 0)
    {
        Village(new[] { typeof(UIForge) }, Forge);
        // Both unlock flags are set before the screen opens, so the tab clicks below reach the
        // smelt and reforge tabs.
        AppData.saveData.isForgeSmeltUnlock = AppData.saveData.isForgeReforgeUnlock = true;
        Open<UIForge>();
        // One frame lets the opened screen run before a tab is chosen.
        Step();
        var ui = UISingleton<UIForge>.Instance;
        if (tab == 1) ui.OnClickSmelt();
        if (tab == 2) ui.OnClickReforge();
    }

    /// <summary>The player clicks the materials and a hilt from the bag into the forge, clicks Forge and hammers
    /// until the weapon is done, clicking a forge material on the way (it stays while the hammer works); returns the new weapon.</summary>
    static WeaponData ForgeWeapon(params int[] materials)
    {
        // Taking the snapshot first means the Except below picks out exactly the five materials
        // and the hilt.
        BagItem[] before = Bag;
        foreach (int id in materials) PlayerBagGrid.Instance.AddItem(Material(id));
        PlayerBagGrid.Instance.AddItem(WeaponFactory.CreateSwordHilt(-1));
        foreach (var item in Bag.Except(before).ToList()) Click(item);
        var progress = ForgeBagGrid.Instance.GetComponent<ForgeProgress>();
        progress.OnForgeClick();
        // The hit count is seven in all: this one and the six below, with a material clicked out
        // of the forge grid after the first.
        progress.OnForgeHit();
        Click(ForgeBagGrid.Instance.itemDatas[0][0]);
        for (int i = 0; i < 6; i++) progress.OnForgeHit();
        // A second (61 frames) lets the forge finish and place the result in the bag.
        Seconds(1f);
        // Single also checks that the materials and hilt are gone and the weapon is the one new
        // item.
        return (WeaponData)Bag.Except(before).Single().BagItemBase;
    }

    [Fact]
    public void ForgingFiveMaterialsOnAHiltPutsTheNewWeaponInTheBagAndCountsTheForge()
    {
        OpenForge();

        WeaponData weapon = ForgeWeapon(0, 5, 10, 15, 20);

        Assert.Empty(EngineLoop.Exceptions);
        Assert.Empty(ForgeBagGrid.Instance.itemDatas[0]);
        Assert.Empty(AppData.saveData.ForgeItems);
        Assert.Equal(5, weapon.MaterialIds.Count);
        Assert.Equal(1, AppData.saveData.forgeTotalTimes);
        Assert.Contains(AppData.saveData.BagItems, s => s.itemType == BagItemType.Weapon && s.pos != new Vector2Int(3, 2));
        Assert.True(WeaponForgeStats.Instance.gameObject.activeSelf);
        Seconds(3f);
        // Three more seconds let every chain segment's head return to its start.
        Assert.All(UISingleton<UIForge>.Instance.forgeChainSegments, c => Assert.Equal(c.chainStart.position, c.chainHead.position));
    }

    [Fact]
    public void ForgeClickWithoutAllMaterialsOnlyPrompts()
    {
        OpenForge();
        Click(PlayerBagGrid.Instance.AddItem(Material(0)));

        ForgeBagGrid.Instance.GetComponent<ForgeProgress>().OnForgeClick();

        Assert.Equal("请放置剑胚并集齐 5 种锻造素材", Prompt);
        Assert.False(ForgeBagGrid.Instance.isDragDisabled);
        Assert.Single(ForgeBagGrid.Instance.itemDatas[0]);
    }

    /// <summary>
    /// With a threshold of 3, a gauge at 3 lifts the quality to Green and empties to 0. A gauge at
    /// 2 forges White and rises to 3.
    /// </summary>
    [Theory]
    [InlineData(3, QualityType.Green, 0)]
    [InlineData(2, QualityType.White, 3)]
    public void AFullPityGaugeRaisesTheForgedQualityOnceAndEmpties(int pity, QualityType quality, int pityAfter)
    {
        OpenForge();
        TalentManager.talentBonus.isOverlimitUnlocked = true;
        TalentManager.talentBonus.overlimitForgeThreshold = 3;
        AppData.saveData.limitForgeTimes = pity;

        Assert.Equal(quality, ForgeWeapon(0, 5, 10, 15, 20).Quality);
        Assert.Equal(pityAfter, AppData.saveData.limitForgeTimes);
        // The gauge label shows pityAfter/3 in the game's percent format: 0/3 in the first case
        // and 3/3 in the second.
        Assert.Equal(AppData.ToPercentString(pityAfter / 3f), Text(Object.FindObjectOfType<ForgeOverLimit>(), "txtProgress"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// The first materials match weapon 12's recipe and forge it only when its note is known. The
    /// second set matches no recipe, so knowing the note changes nothing.
    /// </summary>
    [Theory]
    [InlineData(new[] { 5, 5, 15, 15, 25 }, true, true, true)]
    [InlineData(new[] { 5, 5, 15, 15, 25 }, false, true, false)]
    [InlineData(new[] { 0, 5, 10, 15, 20 }, true, false, false)]
    public void ARecipeWhoseNoteIsKnownForgesItsWeapon(int[] materials, bool noteKnown, bool matches, bool recipeWeapon)
    {
        OpenForge();
        // The note is recorded by the item id that weapon 12 maps to.
        if (noteKnown) AppData.RecordNoteObtained(AppData.GetItemIdByWeaponId(12));

        Assert.Equal(matches, AppData.TryMatchWeaponRecipe(materials.ToList(), out _, out _));
        Assert.Equal(recipeWeapon, ForgeWeapon(materials).ShapeId == 12);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>An affixless weapon smelted while the keep-an-affix talent always rolls still gives its hilt.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SmeltingAWeaponTurnsItIntoAHiltForSoulIngots(bool affixlessWithCarryOver)
    {
        OpenForge(1);
        AppData.saveData.SoulIngot = 100;
        var weapon = WeaponFactory.CreateWeapon(WeaponFactory.CreateSwordHilt(-1), new() { 0, 5, 10, 15, 20 });
        if (affixlessWithCarryOver)
        {
            weapon.Affixes.Clear();
            // A probability of 1 makes the keep-an-affix roll always succeed, yet the cleared list
            // leaves nothing to keep.
            TalentManager.talentBonus.keepEntryOnSmeltProb = 1;
        }
        Click(PlayerBagGrid.Instance.AddItem(weapon));

        ForgeSmeltBagGrid.Instance.OnClickSmelt();
        Seconds(3f);

        Assert.Empty(EngineLoop.Exceptions);
        var hilt = Assert.IsType<SwordHiltData>(ForgeSmeltBagGrid.Instance.itemDatas[0].Single().BagItemBase);
        Assert.Equal(1, hilt.SmeltTimes);
        // One smelt costs AppData.initSmeltCount ingots from the 100.
        Assert.Equal(100 - AppData.initSmeltCount, AppData.saveData.SoulIngot);
        Assert.Equal(BagItemType.SwordBase, AppData.saveData.ForgeSmeltItems.Single().itemType);
    }

    /// <summary>
    /// 19 ingots fall short, and a hilt already smelted once has no potential left.
    /// </summary>
    [Theory]
    [InlineData(19, 0, "所需魂锭不足")]
    [InlineData(100, 1, "该武器的熔炼潜能已达极限")]
    public void SmeltingIsRefusedWithoutIngotsOrPotential(int ingots, int smeltTimes, string prompt)
    {
        OpenForge(1);
        AppData.saveData.SoulIngot = ingots;
        var hilt = WeaponFactory.CreateSwordHilt(-1);
        hilt.SmeltTimes = smeltTimes;
        Click(PlayerBagGrid.Instance.AddItem(WeaponFactory.CreateWeapon(hilt, new() { 0, 5, 10, 15, 20 })));

        ForgeSmeltBagGrid.Instance.OnClickSmelt();
        Seconds(3f);

        Assert.Equal(prompt, Prompt);
        // A refused smelt takes no ingots and leaves the weapon in its cell.
        Assert.Equal(ingots, AppData.saveData.SoulIngot);
        Assert.IsType<WeaponData>(ForgeSmeltBagGrid.Instance.itemDatas[0].Single().BagItemBase);
    }

    [Fact]
    public void ReforgingKeepsTheLockedAffixAndRerollsForIngots()
    {
        OpenForge(2);
        AppData.saveData.SoulIngot = 100;
        var weapon = WeaponFactory.CreateWeapon(WeaponFactory.CreateSwordHilt(-1), new() { 4, 9, 14, 19, 24 });
        Click(PlayerBagGrid.Instance.AddItem(weapon));
        var rows = ForgeReforgeBagGrid.Instance.GetComponentsInChildren<ForgeReforgeRow>().ToList();
        // The reforge rows list the hilt's affixes first. The first non-hilt row is the weapon's
        // first own affix, so subtracting the hilt's affix count maps a row index to
        // weapon.Affixes: with two hilt affixes, row 2 gives Affixes[0].
        int locked = rows.FindIndex(r => !r.isSwordAffix);
        WeaponAffixes kept = weapon.Affixes[locked - weapon.SwordHilt.Affixes.Count];
        // Every affix from before the reforge is kept, to check that each unlocked one is replaced
        // by a new object.
        var before = weapon.Affixes.Concat(weapon.SwordHilt.Affixes).ToList();

        rows[locked].OnClickFix();
        ForgeReforgeBagGrid.Instance.OnClickReforge();
        Seconds(2.5f);

        Assert.Empty(EngineLoop.Exceptions);
        var reforged = (WeaponData)ForgeReforgeBagGrid.Instance.itemDatas[0].Single().BagItemBase;
        Assert.Same(kept, reforged.Affixes[locked - weapon.SwordHilt.Affixes.Count]);
        Assert.All(reforged.Affixes.Concat(reforged.SwordHilt.Affixes).Where(a => a != kept), a => Assert.DoesNotContain(a, before));
        // The cost is the base reforge price plus one row cost for the single locked row.
        Assert.Equal(100 - AppData.initReforgeCount - AppData.reforgeRowCost, AppData.saveData.SoulIngot);
        // After 2.5 seconds the reforge button is usable again.
        Assert.True(ForgeReforgeBagGrid.Instance.btnForge.GetComponent<UnityEngine.UI.Button>().interactable);
    }
}
