using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Map buildings (job 30) and sending the mine cart to the village (job 37).</summary>
public class BuildingTests : GameTest
{
    /// <summary>A building as its prefab holds it (BattleScene.Building) at pos, its use timed or not; the hero stands at
    /// the origin.</summary>
    static T Building<T>(Vector3 pos, bool timed = false) where T : MapBuildingBase => (T)Building(typeof(T), pos, timed);

    static MapBuildingBase Building(System.Type type, Vector3 pos, bool timed = false)
    {
        var go = new GameObject(type.Name);
        go.SetActive(false);
        go.transform.position = pos;
        MapBuildingBase building = BattleScene.Building(go, type);
        building.isNeedTime = timed;
        building.needTime = 1;
        go.SetActive(true);
        return building;
    }

    /// <summary>The building class of a buildings row: MapBuilding{id}, the exit MapBuildingTeleport100.</summary>
    static System.Type Type(int id) => typeof(MapBuildingBase).Assembly.GetType(id == 100 ? "MapBuildingTeleport100" : "MapBuilding" + id);

    static void PressF()
    {
        Keyboard.current.Press(Key.F);
        Step();
        Keyboard.current.Release(Key.F);
        Step();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ASpringHealsTheHeroOnceWhenHeStandsInItsRangeAndPressesFOrWaitsItsTime(bool timed)
    {
        CombatScene.Build(armed: false);
        var spring = Building<MapBuilding2>(new Vector3(3, 0, 0), timed);
        var hero = PlayerManager.Instance.CharacterStats;
        hero.CurrentHp = 20;
        Step();
        PressF();
        Seconds(1.5f);
        Assert.Equal(20, hero.CurrentHp);

        PlayerManager.Instance.transform.position = new Vector3(3, 0, 0);
        if (timed) Seconds(1.5f);
        else PressF();
        Assert.Equal(70, hero.CurrentHp);
        Assert.False(spring.isAvailable);

        hero.CurrentHp = 20;
        PressF();
        Seconds(1.5f);
        Assert.Equal(20, hero.CurrentHp);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(3)]
    [InlineData(5)]
    [InlineData(6)]
    [InlineData(7)]
    [InlineData(10)]
    [InlineData(11)]
    [InlineData(12)]
    [InlineData(15)]
    [InlineData(100)]
    public void EachBuildingGivesItsOwnOutcome(int id)
    {
        CombatScene.Build(armed: false);
        GameManager gm = UISingleton<GameManager>.Instance;
        MapBuildingBase building = Building(Type(id), Vector3.zero);
        var drops = new System.Collections.Generic.List<GameObject>();
        switch (id)
        {
            case 5: // the converter's screen and grid
                BagScene.Fill(BattleScene.Grid<ConverterBagGrid>(BagScene.Blank("ConverterBagGrid", gm.mainCanvas, false))).gameObject.SetActive(true);
                GameObject screen = BattleScene.UI(gm.mainCanvas, "UIConverter");
                screen.SetActive(false);
                BagScene.Fill(screen.AddComponent<UIConverter>(), typeof(ChoicesButton));
                break;
            case 10: // a spike under the trap
                new GameObject("Spike", typeof(Animator), typeof(SpikeScript)).transform.SetParent(building.transform, false);
                break;
            case 12: // the boss's drops (a grave's here) kept in the chest with a crystal, and the exit it opens where the boss was summoned
                drops = DropGroupManager.GetAllDropItems(building.transform, DropSourceType.Grave);
                ((MapBuilding12)building).SetDropObjs(drops);
                ScenePlayerData.curBossPoint = new Vector3(5, 0, 0);
                break;
            case 15: // the gift level's progress bar and the forge's result screen
                gm.uiGiftProgress.gameObject.SetActive(true);
                T4Scene.Panel<WeaponGiftForgeStats>(gm.mainCanvas, active: false);
                break;
        }
        Step();
        PressF();
        Seconds(id == 10 ? 2.5f : 1);

        switch (id)
        {
            case 1: // grave: its drops fall around it
            case 7: // chest: its drop group falls around it
            case 11: // boss chest: the super chest's drop group
                Assert.NotEmpty(gm.effectLayer.GetComponentsInChildren<BaseDrop>());
                Assert.Equal(id == 1 ? 1 : 0, AppData.saveData.gravesOpenedTotal);
                Assert.Equal(id == 11 ? 1 : 0, AppData.saveData.chestsOpenedTotal);
                break;
            case 3: // altar: one stat bonus for the run, told in the message list
                Assert.Single(ScenePlayerData.altarAttrList);
                Assert.Single(MessageManager.Instance.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text.StartsWith("Altar: "));
                break;
            case 5: // converter: opens its screen, which knows the building; a use counts only once something is converted
                Assert.Same(UISingleton<UIConverter>.Instance.gameObject, UIManager.Instance.GetCurrentUI());
                Assert.Same(building, ConverterBagGrid.Instance.mapBuilding5);
                break;
            case 6: // blood pool: a prop dropped for 10 HP
                Assert.Equal(90, PlayerManager.Instance.CharacterStats.CurrentHp);
                Assert.Single(ScenePlayerData.dropItems);
                break;
            case 10: // spikes: they strike every 1.5 s, 10 damage to the hero standing on them as the window opens, once
                     // (not again from the trigger that the opening collider raises with each of the hero's two colliders)
                Assert.Equal(90, PlayerManager.Instance.CharacterStats.CurrentHp);
                break;
            case 12: // boss chest: the kept drops come out and the exit opens where the boss was summoned
                Assert.All(drops, d => Assert.True(d.activeSelf));
                var exit = gm.effectLayer.GetComponentInChildren<MapBuildingTeleport100>();
                Assert.True(exit.isAvailable && exit.skipEarlyLeaveConfirm);
                Assert.Equal(new Vector3(5, 0, 0), exit.transform.position);
                break;
            case 15: // gift forge: leaving early offers the weaker hilt, taken into the bag
                var forge = UISingleton<WeaponGiftForgeStats>.Instance;
                Assert.Same(forge.gameObject, UIManager.Instance.GetCurrentUI());
                forge.OnClickTake();
                Assert.IsType<SwordHiltData>(PlayerBagGrid.Instance.itemDatas.SelectMany(p => p).Single().BagItemBase);
                Assert.Null(UIManager.Instance.GetCurrentUI());
                break;
            case 100: // exit, found on touch: before the goal is met it pauses and asks whether to leave early
                Assert.True(building.isAvailable);
                Assert.Same(UISingleton<ModalDialog>.Instance.gameObject, UIManager.Instance.GetCurrentUI());
                Assert.Equal(0, Time.timeScale);
                break;
        }
        Assert.Equal(id is 5 or 100 ? 0 : 1, building.usageTimes);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(4)]
    [InlineData(9)]
    [InlineData(13)]
    [InlineData(14)]
    public void ABattleBuildingActsOnTheFightOnceTheHeroWaitsInIt(int id)
    {
        CombatScene.Build(armed: false);
        GameManager gm = UISingleton<GameManager>.Instance;
        UISingleton<EffectPool>.Instance.pools.First(p => p.EffectTag == EffectType.Arrow_Fire).Prefab.AddComponent<BallistaArrowCollision>();
        EnemyManager enemy = id == 9 ? CombatScene.Enemy(1, new Vector2(2, 0)) : null;
        if (enemy) enemy.EnemyStats.Hp = 1000; // it stays in reach through the ballista's 10 s
        ScenePlayerData.curBossPoint = new Vector3(9, 9, 0);
        MapBuildingBase building = Building(Type(id), Vector3.zero, timed: true);
        Seconds(4);

        switch (id)
        {
            case 4: // magnet house: an upgrade pick
                Assert.Same(UISingleton<UIUpgradeChoices>.Instance.gameObject, UIManager.Instance.GetCurrentUI());
                break;
            case 9: // ballista: shoots the enemy in reach; its one use is not counted again when it closes after its 10 s
                Assert.True(enemy.EnemyStats.Hp < 1000);
                Seconds(10);
                break;
            default: // boss altars: the boss comes out where the altar stood, inside a ring of fire, and the altar goes
                Assert.Contains(ScenePlayerData.enemies, e => e.Id == (id == 13 ? 1000 : 1001) && e.IsAlive);
                Assert.InRange(ScenePlayerData.curBossPoint.y, -0.3f, 0); // at the altar (the second boss a little below it)
                Assert.Contains(gm.enemyLayer.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Range_Fire"));
                Assert.False(building.gameObject.activeSelf);
                Assert.False(CameraManager.instance.IsStopFollow || PlayerManager.Instance.IgnoreMovement);
                break;
        }
        Assert.Equal(1, building.usageTimes);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AnItemPutInTheMineCartIsSentToTheVillageAndTheCartLeaves()
    {
        CombatScene.Build(armed: false);
        var cart = Building<MapBuilding0>(Vector3.zero);
        Step();
        BagItem bone = PlayerBagGrid.Instance.AddItem(DataSource.Instance.materialsDatabase.GetData(3));
        PressF();
        TempMineCartBagGrid cartGrid = UITempMineCart.Instance.curMineCarGrid;
        Assert.Same(UITempMineCart.Instance.gameObject, UIManager.Instance.GetCurrentUI());

        UnityEngine.EventSystems.ExecuteEvents.Execute(bone.gameObject, new UnityEngine.EventSystems.PointerEventData(null)
            { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Step();
        Assert.Single(cartGrid.itemDatas[0]);
        Assert.True(cartGrid.btnGo.activeSelf);
        cartGrid.OnClickGo();
        Seconds(1.5f);

        Assert.Equal(3, ScenePlayerData.mineCarSaveItems.Single().itemId);
        Assert.Equal(1, ScenePlayerData.mineCarTransportTimes);
        Assert.Null(UIManager.Instance.GetCurrentUI());
        Assert.False(cart);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
