using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Map buildings (job 30) and sending the mine cart to the village (job 37).</summary>
public class BuildingTests : GameTest
{
    /// <summary>A building as its prefab holds it at pos: the range marker (with its progress and finish parts) and the
    /// action prompt as children, blank sprites for its serialized parts; the hero stands at the origin.</summary>
    static T Building<T>(Vector3 pos, bool timed = false) where T : MapBuildingBase
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.position = pos;
        var range = new GameObject("Range", typeof(SpriteRenderer)).transform;
        range.SetParent(go.transform, false);
        foreach (string part in new[] { "Progress", "Finish" }) new GameObject(part, typeof(SpriteRenderer)).transform.SetParent(range, false);
        new GameObject("Icon_F", typeof(SpriteRenderer)).transform.SetParent(go.transform, false);
        T building = go.AddComponent<T>();
        building.isNeedTime = timed;
        building.needTime = 1;
        BagScene.Fill(building);
        go.SetActive(true);
        return building;
    }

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
        BagScene.Battle();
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
    [InlineData(3)]
    [InlineData(6)]
    [InlineData(7)]
    [InlineData(100)]
    public void EachBuildingGivesItsOwnOutcome(int id)
    {
        BagScene.Battle();
        var dialog = BagScene.Screen<ModalDialog>();
        BagScene.Ui<UITask>();
        MapBuildingBase building = id switch
        {
            3 => Building<MapBuilding3>(Vector3.zero),
            6 => Building<MapBuilding6>(Vector3.zero),
            7 => Building<MapBuilding7>(Vector3.zero),
            _ => Building<MapBuildingTeleport100>(Vector3.zero),
        };
        building.gameObject.AddComponent<CircleCollider2D>().isTrigger = true;
        Step();
        PressF();
        Seconds(1);

        switch (id)
        {
            case 3: // altar: one stat bonus for the run, told in the message list
                Assert.Single(ScenePlayerData.altarAttrList);
                Assert.Single(MessageManager.Instance.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text.StartsWith("Altar: "));
                break;
            case 6: // blood pool: a prop dropped for 10 HP
                Assert.Equal(90, PlayerManager.Instance.CharacterStats.CurrentHp);
                Assert.Single(ScenePlayerData.dropItems);
                break;
            case 7: // chest: its drop group falls around it
                Assert.NotEmpty(GameManager.Instance.effectLayer.GetComponentsInChildren<BaseDrop>());
                break;
            case 100: // exit, found on touch: before the goal is met it pauses and asks whether to leave early
                Assert.True(building.isAvailable);
                Assert.Same(dialog.gameObject, UIManager.Instance.GetCurrentUI());
                Assert.Equal(0, Time.timeScale);
                break;
        }
        Assert.Equal(id == 100 ? 0 : 1, building.usageTimes);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AnItemPutInTheMineCartIsSentToTheVillageAndTheCartLeaves()
    {
        BagScene.Battle();
        BagScene.Grid<TempBagGrid>();
        BagScene.Screen<UITempMineCart>(typeof(ChoicesButton));
        BattleScene.Set(UITempMineCart.Instance, "tempMineCartPrefab", BagScene.GridPrefab<TempMineCartBagGrid>(g =>
        {
            g.maxSize = new Vector2Int(5, 5);
            g.isTempLoad = true;
        }).gameObject);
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
