/*
 * Drives the shop screen through player clicks and checks the gold and the save's item lists after
 * each step. OpenShop sets the gold first, builds the village canvas with UIShop, steps the engine
 * once and then opens the screen through UIManager. Stock reads the first entry of the buy grid's
 * itemDatas, and Gold reads the save. Every test ends by asserting that the engine loop recorded
 * no exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 8: the shop screen — buy, sell, buy back and refresh the stock, all paid in gold.</summary>
public class ShopTests : GameTest
{
    static List<BagItem> Stock => ShopBuyBagGrid.Instance.itemDatas[0];
    static long Gold => AppData.saveData.playerGold;

    static void OpenShop(long gold)
    {
        // The gold is set before Build so the new canvas starts with it, and Step lets the fresh
        // objects run a frame before UIManager opens the screen.
        AppData.saveData.playerGold = gold;
        VillageScene.Build(typeof(UIShop));
        Step();
        VillageScene.Open<UIShop>();
    }

    /// <summary>The sell price talent (503) raises what a sale pays by its rate.</summary>
    [Theory]
    [InlineData(0, 1.0)]
    [InlineData(2, 1.2)]
    public void PlayerBuysSellsBuysBackAndRefreshesTheStock(int sellTalentLevel, double sellFactor)
    {
        OpenShop(1000);
        // Level 0 applies no talent, so the expected factor stays 1.0. With level 2 the sale is
        // expected to pay 1.2 times the base price.
        if (sellTalentLevel > 0) TalentManager.ApplyTalent(503, sellTalentLevel);
        BagItem offer = Stock.First(i => i.BagItemBase is MaterialData);
        BagItemBase data = offer.BagItemBase;
        long price = offer.GetRealPrice();
        // Example: a base price of 10 at factor 1.2 gives 12. Math.Round rounds halves to even by
        // default, so 12.5 would give 12.
        long sale = (long)System.Math.Round(data.Price * sellFactor);

        // A purchase charges GetRealPrice, not the base Price, which is why the expected cost is
        // read from the offer itself.
        VillageScene.Click(offer);
        Assert.Equal(1000 - price, Gold);
        Assert.Contains(AppData.saveData.BagItems, s => s.itemId == ((MaterialData)data).Id && s.itemType == BagItemType.Materail);

        // Clicking the bought item in the player's bag sells it for the sale amount. Afterwards
        // the save's bag holds a single entry again.
        VillageScene.Click(PlayerBagGrid.Instance.itemDatas[0].Single(i => i.BagItemBase == data));
        Assert.Equal(1000 - price + sale, Gold);
        Assert.Single(AppData.saveData.BagItems);

        // The sold item is the only entry of the sell grid. Clicking it buys it back for what the
        // sale paid, so a sale of 12 takes 12 gold and the total returns to 1000 - price.
        VillageScene.Click(ShopSellBagGrid.Instance.itemDatas[0].Single());
        Assert.Equal(1000 - price, Gold);
        Assert.Equal(2, AppData.saveData.BagItems.Count);

        UIShop.Instance.OnClickBuy();
        // The copy keeps references to the old offers, so they can still be checked after the grid
        // refreshes.
        List<BagItem> before = Stock.ToList();
        ShopBuyBagGrid.Instance.OnClickRefresh();
        Step();
        Assert.Equal(1000 - price - AppData.refreshShopCost, Gold);
        Assert.NotEmpty(Stock);
        // Unity's == null is true for destroyed objects, so this checks that the refresh destroyed
        // every previous offer.
        Assert.All(before, i => Assert.True(i == null));
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>A quick-use prop (tried on the quick bar first) is not given free when gold is short.</summary>
    [Theory]
    [InlineData(29)]
    [InlineData(0)]
    public void BuyingWithTooLittleGoldLeavesTheItemInTheShopAndTheGoldAsItWas(int propId)
    {
        // The shop opens with no gold. The gold is then set to one short of the prop's price,
        // which puts the price check exactly at its limit.
        OpenShop(0);
        PropData prop = DataSource.Instance.propsDatabase.GetData(propId);
        AppData.saveData.playerGold = prop.Price - 1;
        // The prop is added to the stock directly, so the test decides which item is offered.
        BagItem offer = ShopBuyBagGrid.Instance.AddItem(prop);

        VillageScene.Click(offer);
        Step();

        // The offer stays in the stock and no gold moves. The bag keeps its single entry, and
        // nothing lands on the quick bar or in storage.
        Assert.Contains(offer, Stock);
        Assert.Equal(prop.Price - 1, Gold);
        Assert.Single(AppData.saveData.BagItems);
        Assert.Empty(AppData.saveData.QuickItems);
        Assert.Empty(AppData.saveData.StorageItems);
        Assert.Empty(EngineLoop.Exceptions);
    }

    [Fact]
    public void APurchaseThatFindsNoRoomInTheBagGoesToStorageAndTheShopShowsStorage()
    {
        // Clearing BagOpenSlot before the build leaves the bag with no open slot, so the purchase
        // must go somewhere else.
        AppData.saveData.BagOpenSlot.Clear();
        OpenShop(1000);
        BagItem offer = Stock.First(i => i.BagItemBase is MaterialData);
        long price = offer.GetRealPrice();

        VillageScene.Click(offer);
        Step();

        // The gold is charged even though the item goes to storage, and the storage grid's object
        // is made active.
        Assert.Equal(1000 - price, Gold);
        Assert.Single(AppData.saveData.StorageItems);
        Assert.True(StorageBagGrid.Instance.gameObject.activeSelf);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
