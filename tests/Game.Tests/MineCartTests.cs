/*
 * Builds the village with the mine cart screen, fills the cart with props and clicks items between
 * the cart, the player bag and the storage grid, then checks the grids and the saved item lists.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ForgeScene;
using static VillageScene;

/// <summary>Job 18: the village mine cart's screen moves items by click between the cart, the bag and storage.</summary>
public class MineCartTests : GameTest
{
    static void OpenCart(params int[] propsInCart)
    {
        Village(new[] { typeof(UIMineCart) }, MineCart);
        foreach (int id in propsInCart) MineCartBagGrid.Instance.AddItem(Prop(id));
        Open<UIMineCart>();
    }

    /// <summary>
    /// Counts items with the given id over every page of a grid; ids are compared as strings, so a
    /// prop added as 29 is counted as "29".
    /// </summary>
    static int Count(BaseBagGrid grid, string id) => grid.itemDatas.Sum(p => p.Count(i => i.BagItemBase.GetId() == id));

    [Fact]
    public void ClicksMoveItemsFromTheCartToTheBagAndFromTheBagToTheCartAndStorage()
    {
        OpenCart(29, 44);

        Click(MineCartBagGrid.Instance.itemDatas[0].First(i => i.BagItemBase.GetId() == "29"));
        Assert.Equal(1, Count(PlayerBagGrid.Instance, "29"));
        Click(PlayerBagGrid.Instance.itemDatas[0].First(i => i.BagItemBase.GetId() == "29"));
        // Switching to storage first makes the next click send cart item 44 to storage rather than
        // to the bag.
        UISingleton<UIMineCart>.Instance.OnClickStorage();
        Click(MineCartBagGrid.Instance.itemDatas[0].First(i => i.BagItemBase.GetId() == "44"));

        Assert.Equal(0, Count(PlayerBagGrid.Instance, "29"));
        Assert.Equal(1, Count(MineCartBagGrid.Instance, "29"));
        Assert.Equal(1, Count(StorageBagGrid.Instance, "44"));
        Assert.Equal(new[] { 29 }, AppData.saveData.MineCartItems.Select(s => s.itemId));
        Assert.Equal(new[] { 44 }, AppData.saveData.StorageItems.Select(s => s.itemId));
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void ACartItemClickedWithTheBagFullGoesToStorageAndShowsIt()
    {
        OpenCart(44);
        // AddItem returns false once no room is left, so the loop stops with the bag full.
        while (PlayerBagGrid.Instance.AddItem(Prop(29))) { }

        Click(MineCartBagGrid.Instance.itemDatas[0].Single());

        Assert.Empty(MineCartBagGrid.Instance.itemDatas[0]);
        Assert.Equal(1, Count(StorageBagGrid.Instance, "44"));
        Assert.True(UISingleton<UIMineCart>.Instance.isShowStorage);
        Assert.True(StorageBagGrid.Instance.gameObject.activeSelf);
        Assert.False(PlayerBagGrid.Instance.gameObject.activeSelf);
    }
}
