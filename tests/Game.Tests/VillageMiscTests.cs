/*
 * Covers the album, NPC tasks, the wishlist, the tutorial and the first-battle guide, each on
 * panels built by hand rather than from a scene asset. Most tests call T4Scene.Boot for databases
 * and audio and create their panel inactive. They then set the lists and prefabs Fill leaves empty
 * and activate the panel, so its startup runs on complete wiring. The task tests share the list
 * from TaskList and drive GuideTaskManager directly, checking curTasks and finishedTaskIds in the
 * save. The guide test builds the full battle scene instead.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Jobs 17 (album), 19 (NPC tasks), 20 (guide and tutorial), 21 (wishlist).</summary>
public class VillageMiscTests : GameTest
{
    /// <summary>The task list of the village HUD, with its card and row prefabs.</summary>
    static UIGuideTask TaskList()
    {
        var row = T4Scene.UIPrefab<UIGuideTaskRow>();
        var card = T4Scene.UIPrefab<UIGuideTaskItem>();
        // One row prefab serves for both the card's target rows and its reward rows.
        card.targetRowPrefab = card.rewardRowPrefab = row.gameObject;
        // The list is created inactive so its card prefab can be set before activation runs its
        // startup.
        var list = T4Scene.Panel<UIGuideTask>(null, active: false);
        list.itemPrefab = card.gameObject;
        list.gameObject.SetActive(true);
        return list;
    }

    static UIAlbumTabBar Tab(Transform album)
    {
        var tab = T4Scene.Panel<UIAlbumTabBar>(album);
        // Fill leaves lists empty, so each tab gets two blank sprites and two blank colours for
        // the code to index into.
        T4Scene.Entries(tab, "bgSprites", 2);
        T4Scene.Entries(tab, "titleColors", 2);
        return tab;
    }

    static T Info<T>(UIAlbum album, string field) where T : Component
    {
        var info = T4Scene.Panel<T>(album.transform);
        // Each info panel gets a child named SV with a ScrollRect and is stored in the album field
        // of the given name.
        BattleScene.UI(info.transform, "SV", typeof(UnityEngine.UI.ScrollRect));
        BattleScene.Set(album, field, info);
        return info;
    }

    [Fact]
    public void OpeningTheAlbumShowsTheFirstMaterialAndTheItemsTabShowsAClickedItemsEffect()
    {
        T4Scene.Boot();
        var album = T4Scene.Panel<UIAlbum>(null, active: false);
        // Four tabs are made; index 2 is the items tab clicked below.
        var tabs = Enumerable.Range(0, 4).Select(_ => Tab(album.transform)).ToList();
        BattleScene.Set(album, "tabItems", tabs);
        BattleScene.Set(album, "gridItemPrefab", T4Scene.UIPrefab<UIAlbumGridItem>().gameObject);
        var material = Info<UIAlbumMaterialInfo>(album, "materialInfo");
        Info<UIAlbumWeaponInfo>(album, "weaponInfo");
        var prop = Info<UIAlbumPropInfo>(album, "propInfo");
        Info<UIAlbumBuildingInfo>(album, "buildingInfo");

        // Activating the album runs its startup, which is expected to show the first material of
        // the database.
        album.gameObject.SetActive(true);
        MaterialData first = DataSource.Instance.materialsDatabase.GetDatas()[0];
        Assert.Equal(first.Name, T4Scene.Text(album, "txtName"));
        Assert.Equal(first.Desc, T4Scene.Text(material, "txtDesc"));
        Assert.NotEmpty(T4Scene.Text(material, "txtAttr"));

        T4Scene.Click(tabs[2]);
        // The grid item is picked by its locName.
        T4Scene.Click(album.GridItems.Single(i => i.locName == "Herb"));
        Step();

        Assert.Equal(2, album.CurSelectTabIndex);
        Assert.True(prop.gameObject.activeSelf && !material.gameObject.activeSelf);
        // After the switch the grid holds one entry per prop in the props database.
        Assert.Equal(DataSource.Instance.propsDatabase.GetDatas().Count, album.GridItems.Count);
        Assert.Equal("Herb", T4Scene.Text(album, "txtName"));
        Assert.Equal("Restores 15 HP", T4Scene.Text(prop, "txtAttr"));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AKillTaskFilledOnTheListCanBeSubmittedAndLeavesTheList()
    {
        T4Scene.Boot();
        var list = TaskList();
        Step();

        GuideTaskManager.AcceptTask(1);
        // Task 1 is expected to need five kills, so five updates fill it exactly.
        for (int i = 0; i < 5; i++) GuideTaskManager.UpdateProgress(GuideTaskType.KillMonster, 0);
        var card = list.taskItems.Single().GetComponent<UIGuideTaskItem>();
        var target = card.targetParent.GetComponentInChildren<UIGuideTaskRow>();
        // The target row shows the progress as 5/5 and turns green once it is met.
        Assert.Equal("— Defeat 5 ghouls 5/5", target.txtInfo.text);
        Assert.Equal(Color.green, target.txtInfo.color);
        Assert.True(card.checkTick.activeSelf && AppData.saveData.curTasks[0].isFinish);

        // Submitting moves the id into finishedTaskIds and removes both the save entry and the
        // card from the list.
        GuideTaskManager.SubmitTask(1);
        Step();

        Assert.Equal(new List<int> { 1 }, AppData.saveData.finishedTaskIds);
        Assert.Empty(AppData.saveData.curTasks);
        Assert.Empty(list.taskItems);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(GuideTaskType.KillMonster, 9, 5, true)]   // any kill counts, capped at the target's 5
    [InlineData(GuideTaskType.Forge, 1, 0, false)]        // another task type does not count
    public void KillProgressIsCappedAndOtherDeedsDoNotCount(GuideTaskType deed, int times, int progress, bool finished)
    {
        T4Scene.Boot();
        TaskList();
        GuideTaskManager.AcceptTask(1);
        // Task 1 is accepted twice, yet Single below requires that curTasks holds only one entry.
        GuideTaskManager.AcceptTask(1);

        // The second argument here is 3, unlike the 0 used above. In the kill case, nine updates
        // still stop at the target of 5.
        for (int i = 0; i < times; i++) GuideTaskManager.UpdateProgress(deed, 3);

        TaskStatus task = AppData.saveData.curTasks.Single();
        Assert.Equal(progress, task.curProgress[0]);
        Assert.Equal(finished, task.isFinish);
    }

    [Fact]
    public void TheWishlistOptionOpensTheStorePageAndCreditsTheWishlistTask()
    {
        T4Scene.Boot();
        TaskList();
        var log = new List<string>();
        // Log messages are collected because the wishlist call's attempt to open a page shows up
        // only in the log.
        Application.LogCallback record = (m, s, t) => log.Add(m);
        Application.logMessageReceived += record;
        var button = BattleScene.UI(null, "Wishlist", typeof(SteamAddToWhishlist));
        GuideTaskManager.AcceptTask(4);

        SteamAddToWhishlist.AddToWishlistStatic();   // the wishlist option of the NPC's dialogue (GuideManager.AddWishlist)
        // The handler is removed right after the call so later messages do not reach the list.
        Application.logMessageReceived -= record;

        Assert.False(button.activeSelf);   // a full (not demo) build hides the button
        Assert.Contains("Application.OpenURL: steam://store/0", log);
        Assert.True(AppData.saveData.curTasks.Single().isFinish);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>E turns the tutorial's pages up to the last; the crafting page (tab 3) lists each recipe, Q hides it.</summary>
    [Fact]
    public void TheTutorialsEKeyTurnsToTheNextPageAndStopsAtTheLast()
    {
        T4Scene.Boot();
        var tutorial = T4Scene.Panel<UITutorial>(null, active: false);
        var tabs = Enumerable.Range(0, 4).Select(_ => Tab(tutorial.transform)).ToList();
        BattleScene.Set(tutorial, "tabItems", tabs);
        // One inactive page text is made per tab, and the tutorial shows the page of the selected
        // tab.
        var pages = tabs.Select(t => BattleScene.Object(tutorial.transform, "Page", false, typeof(TextMeshProUGUI))).ToList();
        BattleScene.Set(tutorial, "txtContents", pages);
        BattleScene.Set(tutorial, "itemPrefab", BattleScene.Prefab("Recipe", typeof(RectTransform), typeof(TextMeshProUGUI)));
        var recipes = (Transform)T4Scene.Field(tutorial, "synthContent");
        // The recipe list starts hidden so the test can see the crafting page show it.
        recipes.gameObject.SetActive(false);
        tutorial.gameObject.SetActive(true);
        Step();

        // Four presses of E starting from tab 0: three move to tab 3 and the fourth must stay
        // there. Releasing between presses with a step makes each one a new press.
        for (int i = 0; i < 4; i++)
        {
            Keyboard.current.Press(Key.E);
            Step();
            Keyboard.current.Release(Key.E);
            Step();
        }
        Assert.True(tabs[3].IsSelect && !tabs[0].IsSelect);
        Assert.True(pages[3].activeSelf && !pages[2].activeSelf);
        Assert.True(recipes.gameObject.activeSelf);
        // One recipe row per craft item in the props database.
        Assert.Equal(DataSource.Instance.propsDatabase.GetCraftItems().Count, recipes.childCount);

        // Q is pressed and never released; one step is enough for the recipe list to hide.
        Keyboard.current.Press(Key.Q);
        Step();
        Assert.False(recipes.gameObject.activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TheFirstBattleOpensWithTheGuideAndTheEndOfItsDialogueStartsTheLevel()
    {
        BattleScene.Build();   // a new save: the first guide is not done
        GameManager game = UISingleton<GameManager>.Instance;
        var ui = UISingleton<UIManager>.Instance;

        Seconds(4);   // the first-battle cover shows 2 s and fades 1 s; 0.6 s later the guide's block "Chat1" runs

        // While the guide runs, keys are disabled, the camera stops following and the guide mask
        // shows. The first mine cart stays hidden and the level has not started.
        Assert.True(ui.disableKeydown && CameraManager.instance.IsStopFollow && game.GuideMask.gameObject.activeSelf);
        Assert.False(((Transform)T4Scene.Field(game.uIBattleProgress, "mineCart1")).gameObject.activeSelf);
        Assert.False((bool)T4Scene.Field(game.mapLevelManager, "isStartLevel"));

        UISingleton<GuideManager>.Instance.FinishBlock(1);   // the block's last command (Fungus blocks are not here)
        Step();

        // Finishing block 1 marks the first guide done, starts the level, shows the key prompt and
        // returns key and camera control.
        Assert.True(AppData.saveData.isGuideFinish1 && (bool)T4Scene.Field(game.mapLevelManager, "isStartLevel"));
        Assert.True(game.uiKeyPrompt.gameObject.activeSelf);
        Assert.False(ui.disableKeydown || CameraManager.instance.IsStopFollow);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
