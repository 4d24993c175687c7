/*
 * Checks AppData's save handling against a save file in the test's SaveFolder, the title menu's
 * start button, and the scene change through LoadingScene. AppData.LoadData reads the file only
 * once per session; MenuScene.NewSession resets that, so a following LoadData reads the file
 * again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Jobs 2-4: saving and loading progress, the title menu, and the scene change through the loading scene.</summary>
public class ProgressTests : GameTest
{
    /// <summary>
    /// The file AppData saves to; tests write it directly to set what the next load reads.
    /// </summary>
    string SaveFile => Path.Combine(SaveFolder, "DataSavefile.sav");

    [Fact]
    public void ProgressSavedWhenGoldIsEarnedComesBackInTheNextSession()
    {
        MenuScene.Data();
        AppData.LoadData();
        // A sword hilt weapon with five affixes, placed at (3,2) and rotated 90 degrees in the
        // bag, plus prop 27 on storage page 1; after reload its shape, affix count and price must
        // match.
        WeaponData weapon = WeaponFactory.CreateWeapon(WeaponFactory.CreateSwordHilt(-1), new List<int> { 0, 1, 2, 3, 4 });
        AppData.saveData.BagItems.Add(new SaveItemData(new Vector2Int(3, 2), 90f, 0, weapon));
        AppData.saveData.StorageItems.Add(new SaveItemData(new Vector2Int(1, 1), 0f, 1, DataSource.Instance.propsDatabase.GetData(27)));
        // Earning gold saves the whole progress, bag and storage included, since no other save
        // call comes before the new session.
        AppData.AddPlayerGold(250, false);

        MenuScene.NewSession();
        AppData.LoadData();

        Assert.Equal(250, AppData.saveData.playerGold);
        var bag = AppData.saveData.BagItems.Single();
        var loaded = Assert.IsType<WeaponData>(bag.GetItemData());
        Assert.Equal((weapon.ShapeId, weapon.Affixes.Count, weapon.Price), (loaded.ShapeId, loaded.Affixes.Count, loaded.Price));
        Assert.Equal((new Vector2Int(3, 2), 90f), (bag.pos, bag.rotationAngle));
        var prop = AppData.saveData.StorageItems.Single();
        Assert.Same(DataSource.Instance.propsDatabase.GetData(27), prop.GetItemData());
        Assert.Equal(1, prop.page);
        Assert.Equal(8, AppData.saveData.characterAdvRecords.Count);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ASaveFromAnOlderVersionGetsTheAdvancementRecordsAndLevelRecordsItLacks()
    {
        MenuScene.Data();
        // A save with only two fields; the load must add the eight advancement records at level 0
        // and one level record per map level stage, with the first level and its first difficulty
        // unlocked.
        File.WriteAllText(SaveFile, "{\"playerGold\": 40, \"isGuideFinish1\": true}");

        AppData.LoadData();

        Assert.Equal(40, AppData.saveData.playerGold);
        Assert.True(AppData.saveData.isGuideFinish1);
        Assert.Equal(new[] { WeaponAffixesType.Attack, WeaponAffixesType.Hp, WeaponAffixesType.Defense, WeaponAffixesType.AttackInterval,
            WeaponAffixesType.MoveSpeed, WeaponAffixesType.CastSpeed, WeaponAffixesType.CritChance, WeaponAffixesType.CritDamage },
            AppData.saveData.characterAdvRecords.Select(r => r.affixesType));
        Assert.All(AppData.saveData.characterAdvRecords, r => Assert.Equal(0, r.level));
        var levels = DataSource.Instance.mapLevelStageDatabase.datas;
        Assert.Equal(levels.Count, AppData.saveData.levelRecords.Count);
        Assert.True(AppData.saveData.levelRecords[0].unlocked);
        Assert.True(AppData.saveData.levelRecords[0].difficultyRecords[0].unlocked);
        Assert.Equal(levels[0].StageRewards.Count, AppData.saveData.levelRecords[0].difficultyRecords.Count);
    }

    [Fact]
    public void ASecondLoadInTheSameSessionKeepsTheProgressInMemory()
    {
        MenuScene.Data();
        AppData.LoadData();
        AppData.saveData.playerGold = 99;
        // The file changes after the first load; the second load must not read it, so the 99 in
        // memory survives.
        File.WriteAllText(SaveFile, "{\"playerGold\": 5}");

        AppData.LoadData();

        Assert.Equal(99, AppData.saveData.playerGold);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StartOnTheTitleMenuOpensTheGuideBattleOrTheVillage(bool guideDone)
    {
        AppData.saveData.isGuideFinish1 = guideDone;
        PlayerManager player = MenuScene.Managers();
        UIMain menu = MenuScene.TitleMenu();
        BattleScene.Set(AudioHash.BGM_Village, "audioClip", new AudioClip());
        // Sixty frames let the title menu lock the player's movement before Start is clicked.
        Step(60);
        Assert.True(player.IgnoreMovement);

        menu.OnClickStart();
        Seconds(0.7f);

        Assert.True(AppData.hasShownMain);
        Assert.False(player.IgnoreMovement);
        if (!guideDone)
        {
            Assert.True(ScenePlayerData.isBattleGuiding);
            Assert.Equal(SceneName.GameScene, AppData.nextLoadingScene);
            Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
        }
        else
        {
            Assert.False(menu.gameObject.activeSelf);
            Assert.True(AudioManager.Instance.transform.Find("Music_B").GetComponent<AudioSource>().isPlaying);
        }
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>The battle goes to the village and back through the loading scene; each new scene's scripts find the
    /// data, the hero and the skill manager and run.</summary>
    [Fact]
    public void LeavingTheBattleForTheVillagePassesThroughTheLoadingScene()
    {
        EngineLoop.SceneBuilder = scene =>
        {
            if (scene == "LoadingScene") new GameObject("LoadingManager", typeof(LoadingManager));
            if (scene == "VillageScene") VillageScene.Build();
            if (scene == "GameScene") BattleScene.Build();
        };
        SceneManager.SetActiveSceneName(SceneName.GameScene.ToString());
        BattleScene.Build();
        Step();
        var battleObject = new GameObject("Enemy");
        // Marks the run as in battle so the check below sees the scene change clear the flag; the
        // Enemy object shows that the battle scene's objects are destroyed.
        AppData.isInBattle = true;

        AppData.LoadingScene(SceneName.VillageScene);
        Step();

        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
        Assert.True(battleObject == null);
        Assert.True(AppData.isLoadingScene);
        Assert.False(AppData.isInBattle);
        // Two more frames make VillageScene active, clear the loading flag and remove the
        // LoadingManager; three more let the village's scripts find the data, the hero and the
        // skill manager.
        Step(2);
        Assert.Equal("VillageScene", SceneManager.GetActiveScene().name);
        Assert.False(AppData.isLoadingScene);
        Assert.Null(Object.FindObjectOfType<LoadingManager>());
        Step(3);
        Assert.True(DataSource.Instance && PlayerManager.Instance && SkillManager.Instance);
        Assert.Same(PlayerManager.Instance.transform.parent, DataSource.Instance.transform.parent);
        Assert.NotEmpty(PlayerBagGrid.Instance.itemDatas[0]);

        AppData.LoadingScene(SceneName.GameScene);
        Step(4);
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        Assert.True(DataSource.Instance && PlayerManager.Instance && SkillManager.Instance.curSkill);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
