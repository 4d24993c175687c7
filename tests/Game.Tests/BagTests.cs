/*
 * Tests that drive the bag grids through Unity's event system and the Input System, then check
 * grid contents, item cells and save data. Helpers build either the village with the player bag
 * and a second grid, or the combat scene with the temp bag's zones and the character screen. Drag
 * and Click fire pointer handlers straight at an item's GameObject, so no raycast picks the
 * target. Each input is followed by Step so the grids can react. Every test ends by asserting that
 * EngineLoop.Exceptions is empty, so an exception recorded during any frame fails it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The on-screen bag item, timed and star-linked props (job 33), the character screen and temp bag (job 36).</summary>
public class BagTests : GameTest
{
    /// <summary>
    /// Returns a material's data by database id. The tests hand it to AddItem, which places the
    /// item and returns the BagItem made for it.
    /// </summary>
    static MaterialData Material(int id) => DataSource.Instance.materialsDatabase.GetData(id);

    /// <summary>
    /// Fires only a begin and an end drag event, with no drag events in between. The end event
    /// carries the drop point that each test's assertions check against.
    /// </summary>
    static void Drag(BagItem item, Vector3 to)
    {
        // The drag begins at the item's own transform position, as if the pointer had been pressed
        // on it.
        ExecuteEvents.Execute(item.gameObject, new PointerEventData(EventSystem.current) { position = item.transform.position }, ExecuteEvents.beginDragHandler);
        ExecuteEvents.Execute(item.gameObject, new PointerEventData(EventSystem.current) { position = to }, ExecuteEvents.endDragHandler);
    }

    /// <summary>The village with the bag on the left and grid T on the right, both shown.</summary>
    static T BagAnd<T>() where T : BaseBagGrid
    {
        // Advances one frame between creating the grid and showing it. The two grids are shown at
        // x -150 and +150 so their cells do not overlap.
        BagScene.Village();
        var other = BagScene.Grid<T>();
        Step();
        PlayerBagGrid.Instance.Show(new Vector2(-150, 0));
        other.Show(new Vector2(150, 0));
        return other;
    }

    [Fact]
    public void DraggingAnItemFromTheBagToStorageMovesItAndSavesBothGrids()
    {
        var storage = BagAnd<StorageBagGrid>();
        var bag = PlayerBagGrid.Instance;
        BagItem item = bag.AddItem(Material(3));
        // Adding an item writes it to the save at once, so there is one save entry before any
        // drag.
        Assert.Single(AppData.saveData.BagItems);

        // slots[0] is page 0's cells keyed by grid coordinate. The drop uses the world position of
        // storage cell (2,1).
        Drag(item, storage.slots[0][new Vector2Int(2, 1)].transform.position);
        Step();

        Assert.Empty(bag.itemDatas[0]);
        Assert.Same(item, storage.itemDatas[0].Single());
        // positionInBag now holds the item's cell in the storage grid.
        Assert.Equal(new Vector2Int(2, 1), item.positionInBag);
        // Both grids save after the move: the item leaves BagItems and appears in StorageItems at
        // (2,1).
        Assert.Empty(AppData.saveData.BagItems);
        Assert.Equal(new Vector2Int(2, 1), AppData.saveData.StorageItems.Single().pos);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void DroppingAnItemOnAnOccupiedStorageCellSwapsItWithTheItemThere()
    {
        var storage = BagAnd<StorageBagGrid>();
        BagItem bone = PlayerBagGrid.Instance.AddItem(Material(3));
        BagItem skin = storage.AddItem(Material(22));
        // The positions are read before the drag because the swap is checked by each item ending
        // up in the other item's old cell.
        Vector2Int bonePos = bone.positionInBag, skinPos = skin.positionInBag;

        // Dropping on the stored item's own position targets the cell it occupies.
        Drag(bone, skin.transform.position);
        Step();

        Assert.Same(bone, storage.slots[0][skinPos].item);
        Assert.Same(skin, PlayerBagGrid.Instance.slots[0][bonePos].item);
        // The save data follows the swap: the bag keeps only id 22 and storage keeps only id 3.
        Assert.Equal(22, AppData.saveData.BagItems.Single().itemId);
        Assert.Equal(3, AppData.saveData.StorageItems.Single().itemId);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ARightClickWhileDraggingTurnsTheItemAndTheBagSavesItTurned()
    {
        BagAnd<StorageBagGrid>();
        BagItem whetstone = PlayerBagGrid.Instance.AddItem(DataSource.Instance.propsDatabase.GetData(0));
        Vector3 target = PlayerBagGrid.Instance.slots[0][new Vector2Int(4, 4)].transform.position;

        ExecuteEvents.Execute(whetstone.gameObject, new PointerEventData(EventSystem.current) { position = whetstone.transform.position }, ExecuteEvents.beginDragHandler);
        // The right button is pressed while the drag is held. Step(10) runs ten frames so the
        // press is seen before the drop.
        Mouse.current.rightButton.Press();
        Step(10);
        ExecuteEvents.Execute(whetstone.gameObject, new PointerEventData(EventSystem.current) { position = target }, ExecuteEvents.endDragHandler);
        Step();

        Assert.Equal(90, whetstone.GetRationAngle());
        // The occupied cells are measured relative to the first one. After a 90-degree turn, the
        // second cell is one row below, at (0,-1).
        Assert.Equal(new[] { Vector2Int.zero, new Vector2Int(0, -1) }, whetstone.occupiedSlots.Select(c => c.pos - whetstone.occupiedSlots[0].pos));
        Assert.Equal(90, AppData.saveData.BagItems.Single().rotationAngle);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ARewindPropWhoseStarTouchesAnItemCopiesItWhenItsTimerRunsOut()
    {
        CombatScene.Build(armed: false);
        var bag = PlayerBagGrid.Instance;
        BagItem rewind = bag.AddItem(DataSource.Instance.propsDatabase.GetData(14));
        BagItem bone = bag.AddItem(Material(3));
        // The bone is placed one cell to the right of the rewind prop, on the cell its star
        // covers. That is why the star is enabled in the next assertions.
        Assert.Equal(rewind.positionInBag + new Vector2Int(1, 0), bone.positionInBag);
        Assert.True(rewind.isActive);
        Assert.True(rewind.occupiedSlots.Single(s => s.type == ItemSlotInfoType.Star).itemStar.isEnable);
        Assert.NotNull(rewind.itemTimerLabel);

        // Thirty seconds lets the prop's timer run out.
        Seconds(30);

        // Unity's bool conversion of a destroyed object is false, so this checks that the prop
        // itself was consumed.
        Assert.False(rewind);
        // The copy is counted by shared BagItemBase. Two bag items referencing the bone's data
        // means one copy was made.
        Assert.Equal(2, bag.itemDatas[0].Count(i => i.BagItemBase == bone.BagItemBase));
        Assert.Empty(PlayerManager.Instance.ItemTimerManager.itemTimers);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void AWhetstonesStarLightsAndAddsItsAttackWhileAnItemSitsOnItAndDimsWhenTheItemIsDraggedAway()
    {
        var storage = BagAnd<StorageBagGrid>();
        BagItem whetstone = PlayerBagGrid.Instance.AddItem(DataSource.Instance.propsDatabase.GetData(0));
        ItemStar star = whetstone.occupiedSlots.Single(c => c.type == ItemSlotInfoType.Star).itemStar;
        var stats = PlayerManager.Instance.CharacterStats;
        Assert.False(star.isEnable);
        // Compared to three decimals. With nothing on the star, attack stays at its base of 12.
        Assert.Equal(12, stats.GetStatsFinalValue(WeaponAffixesType.Attack), 3);

        BagItem bone = PlayerBagGrid.Instance.AddItem(Material(3));
        Assert.Equal(whetstone.positionInBag + new Vector2Int(1, 0), bone.positionInBag);
        Assert.True(star.isEnable);
        // An item on the star adds 20%, so 12 becomes 14.4.
        Assert.Equal(12 * 1.2f, stats.GetStatsFinalValue(WeaponAffixesType.Attack), 3);

        // There is no Step after this drag. The star and the attack must update inside the drop
        // handling itself.
        Drag(bone, storage.slots[0][Vector2Int.zero].transform.position);
        Assert.False(star.isEnable);
        Assert.Equal(12, stats.GetStatsFinalValue(WeaponAffixesType.Attack), 3);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>The battle scene with the temp bag's drop and delete zones placed below it, and the HUD's bag button
    /// pressed with the prop in the bag.</summary>
    static BagItem CharacterScreenWith(int propId)
    {
        CombatScene.Build(armed: false);
        // FindObjectOfType(true) also finds inactive zones. Each zone is moved under the bag and
        // sized so a drop at its position lands on it.
        Place(Object.FindObjectOfType<TempBagDrop>(true), -50);
        Place(Object.FindObjectOfType<TempBagDelete>(true), 50);
        BagItem item = PlayerBagGrid.Instance.AddItem(DataSource.Instance.propsDatabase.GetData(propId));
        // The HUD button opens the character screen, which the first test checks is the current
        // UI.
        Object.FindObjectOfType<BtnBag>().OnClick();
        return item;
    }

    static void Place(Component zone, float x)
    {
        ((RectTransform)zone.transform).anchoredPosition = new Vector2(x, -140);
        ((RectTransform)zone.transform).sizeDelta = new Vector2(40, 40);
    }

    /// <summary>
    /// A left-button click with no position set, sent straight to the item's handlers.
    /// </summary>
    static void Click(BagItem item) =>
        ExecuteEvents.Execute(item.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);

    [Fact]
    public void OnTheCharacterScreenClicksMoveAHerbFromBagToTempBagToQuickBarAndEPagesTheTempBag()
    {
        BagItem herb = CharacterScreenWith(29);
        Assert.Same(UICharacter.Instance.gameObject, UIManager.Instance.GetCurrentUI());

        // On the character screen, clicking a bag item sends it to the temp bag.
        Click(herb);
        Step();
        BagItem inTemp = TempBagGrid.Instance.itemDatas[0].Single();
        // The item is compared by BagItemBase because the temp bag shows it with a new BagItem.
        Assert.DoesNotContain(PlayerBagGrid.Instance.itemDatas[0], i => i.BagItemBase == inTemp.BagItemBase);
        Click(inTemp);
        Step();
        Assert.Empty(TempBagGrid.Instance.itemDatas[0]);
        // A second click moves it on to the quick bar's first cell. The cast to PropData reads id
        // 29 back.
        Assert.Equal(29, ((PropData)QuickBagGrid.Instance.slots[0][Vector2Int.zero].item.BagItemBase).Id);

        // One E press moves the temp bag from its first page to page 1.
        Keyboard.current.Press(Key.E);
        Step();
        Assert.Equal(1, TempBagGrid.Instance.currentPage);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void OnTheCharacterScreenABoneDraggedOntoAnOpenCellFarFromTheBagsCentreLandsThereAndOntoALockedCellGoesBack()
    {
        CharacterScreenWith(0);
        BagItem bone = PlayerBagGrid.Instance.AddItem(Material(3));

        // Both cells are accepted in turn, and each drop moves the bone there.
        foreach (var cell in new[] { new Vector2Int(5, 3), new Vector2Int(2, 5) })
        {
            Drag(bone, PlayerBagGrid.Instance.slots[0][cell].transform.position);
            Step();
            Assert.Equal(cell, bone.positionInBag);
        }
        // The drop on cell (10,10) is refused. The bone returns to its last cell (2,5), stays in
        // the player bag and nothing is dropped on the ground.
        Drag(bone, PlayerBagGrid.Instance.slots[0][new Vector2Int(10, 10)].transform.position);
        Step();

        Assert.Equal(new Vector2Int(2, 5), bone.positionInBag);
        Assert.Same(PlayerBagGrid.Instance, bone.curBagGrid);
        Assert.Empty(ScenePlayerData.dropItems);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ATempBagItemDraggedOntoTheDropZoneLandsOnTheGroundAndOntoTheDeleteZoneIsGone(bool delete)
    {
        BagItem herb = CharacterScreenWith(29);
        Click(herb);
        Step();
        BagItem inTemp = TempBagGrid.Instance.itemDatas[0].Single();

        // One test body covers both zones, chosen by the theory's parameter.
        Component zone = delete ? Object.FindObjectOfType<TempBagDelete>() : Object.FindObjectOfType<TempBagDrop>();
        Drag(inTemp, zone.transform.position);
        Step();

        // In both cases the temp bag's item object is destroyed.
        Assert.False(inTemp);
        Assert.Empty(TempBagGrid.Instance.itemDatas[0]);
        // The `d &&` check skips destroyed drops. One drop holding the herb's data is expected for
        // the drop zone and none for the delete zone.
        Assert.Equal(delete ? 0 : 1, ScenePlayerData.dropItems.Count(d => d && d.GetDropItemData() == herb.BagItemBase));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void TempStorageGivesItsItemsToTheBagButTakesNoneBack()
    {
        BagScene.Village();
        // The item is written into the save before the grid is created, so the grid loads it from
        // there.
        AppData.saveData.TempStorageItems.Add(new SaveItemData(Vector2Int.zero, 0, 0, Material(3)));
        BagScene.Grid<TempStorageBagGrid>();
        Step();
        var temp = TempStorageBagGrid.Instance;
        PlayerBagGrid.Instance.Show(new Vector2(-150, 0));
        temp.Show(new Vector2(150, 0));
        BagItem bone = temp.itemDatas[0].Single();
        Vector3 cell = PlayerBagGrid.Instance.slots[0][new Vector2Int(2, 2)].transform.position;

        Drag(bone, cell);
        Step();
        // Taking the item out clears TempStorageItems, and the bag saves it at cell (2,2).
        Assert.Empty(AppData.saveData.TempStorageItems);
        Assert.Equal(new Vector2Int(2, 2), AppData.saveData.BagItems.Single().pos);

        // Dragging the item back to temp storage is refused. It stays in bag cell (2,2) and temp
        // storage stays empty in both the grid and the save.
        Drag(bone, temp.slots[0][Vector2Int.zero].transform.position);
        Step();
        Assert.Same(bone, PlayerBagGrid.Instance.slots[0][new Vector2Int(2, 2)].item);
        Assert.Empty(temp.itemDatas[0]);
        Assert.Empty(AppData.saveData.TempStorageItems);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
