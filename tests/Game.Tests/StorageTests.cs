/*
 * Checks where items land when they move, both by click on the storage screen and through
 * AppData.AddItemByOrder. The first test seeds one prop in storage before building the village,
 * then follows items through storage, quick bar, bag and back, checking the save's lists after
 * each click. The second test first fills the bag or storage through save data. It then checks
 * that exactly one copy of material 1 lands in the expected list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 7: the storage screen — items move by click between the bag, the quick bar and the storage pages.</summary>
public class StorageTests : GameTest
{
    /// <summary>
    /// Builds a save entry at grid cell (x, y) on the given storage page; the page defaults to 0.
    /// </summary>
    static SaveItemData Saved(BagItemType type, int id, int x, int y, int page = 0) =>
        new SaveItemData { itemType = type, itemId = id, pos = new Vector2Int(x, y), page = page };

    [Fact]
    public void PlayerMovesItemsByClickBetweenBagStoragePagesAndQuickBar()
    {
        // The entry is added before Build, so it is already in the save when the storage grid is
        // created.
        AppData.saveData.StorageItems.Add(Saved(BagItemType.Prop, 29, 0, 0));
        VillageScene.Build(typeof(UIStorage));
        Step();
        VillageScene.Open<UIStorage>();
        StorageBagGrid storage = StorageBagGrid.Instance;

        // A prop clicked in storage goes to the quick bar, not the bag.
        VillageScene.Click(storage.itemDatas[0].Single());
        Assert.Equal(29, AppData.saveData.QuickItems.Single().itemId);
        Assert.Empty(AppData.saveData.StorageItems);

        // The bag's only item, a weapon, goes to storage when clicked.
        VillageScene.Click(PlayerBagGrid.Instance.itemDatas[0].Single());
        Assert.Empty(AppData.saveData.BagItems);
        Assert.Equal(BagItemType.Weapon, AppData.saveData.StorageItems.Single().itemType);

        // On page 1 the weapon, which sits on page 0, is hidden rather than removed from the
        // grid's item list.
        storage.ClickNextPage();
        Assert.Equal(1, storage.currentPage);
        Assert.False(storage.itemDatas[0].Single().gameObject.activeSelf);
        storage.ClickPrevPage();
        VillageScene.Click(storage.itemDatas[0].Single());
        Assert.Single(AppData.saveData.BagItems);
        Assert.Empty(AppData.saveData.StorageItems);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>AppData.AddItemByOrder: the bag first, then storage, then temp storage.</summary>
    [Theory]
    [InlineData(false, false, BagGridType.PlayerBag)]
    [InlineData(true, false, BagGridType.StorageBag)]
    [InlineData(true, true, BagGridType.TempStorageBag)]
    public void ANewItemGoesToTheBagElseToStorageElseToTempStorage(bool bagFull, bool storageFull, BagGridType expected)
    {
        if (bagFull) AppData.saveData.BagOpenSlot.Clear();
        // Fills ten pages of 144 cells each, laid out 12 by 12 with i % 12 and i / 12. For
        // example, i = 25 lands at (1, 2).
        for (int p = 0; storageFull && p < 10; p++)
            for (int i = 0; i < 144; i++) AppData.saveData.StorageItems.Add(Saved(BagItemType.Materail, 0, i % 12, i / 12, p));
        VillageScene.Build();
        Step();

        AppData.AddItemByOrder(DataSource.Instance.materialsDatabase.GetData(1));

        var added = new Dictionary<BagGridType, int>
        {
            [BagGridType.PlayerBag] = AppData.saveData.BagItems.Count(s => s.itemId == 1),
            [BagGridType.StorageBag] = AppData.saveData.StorageItems.Count(s => s.itemId == 1),
            [BagGridType.TempStorageBag] = AppData.saveData.TempStorageItems.Count(s => s.itemId == 1),
        };
        // The expected list must gain exactly one copy, and the sum over all three lists must also
        // be 1, so no copy lands anywhere else.
        Assert.Equal(1, added[expected]);
        Assert.Equal(1, added.Values.Sum());
        Assert.Empty(EngineLoop.Exceptions);
    }
}
