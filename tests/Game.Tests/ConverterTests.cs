/*
 * Checks that the converter screen's grids still take clicks after a round trip between the
 * storage and bag views. A material is added to the bag, the view is switched to storage and back,
 * and the material is clicked into the converter grid. With storage showing, it is clicked out to
 * the temp bag and back in. A stuck item or a logged engine exception fails the test.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ForgeScene;
using static VillageScene;

/// <summary>The converter screen: switching between bag and temp bag keeps both grids' clicks working.</summary>
public class ConverterTests : GameTest
{
    [Fact]
    public void ClicksStillMoveItemsAfterSwitchingToTheTempBagAndBack()
    {
        Village(new[] { typeof(UIConverter) }, Converter);
        Open<UIConverter>();
        var ui = UISingleton<UIConverter>.Instance;
        var material = PlayerBagGrid.Instance.AddItem(Material(0));

        ui.OnClickStorage();
        ui.OnClickBag();
        Click(material);
        // GetId returns the id as a string, so material 0 shows up as "0".
        Assert.Equal("0", ConverterBagGrid.Instance.itemDatas[0].Single().BagItemBase.GetId());

        ui.OnClickStorage();
        Click(ConverterBagGrid.Instance.itemDatas[0].Single());
        // Single on the flattened temp bag requires the previous click to have moved exactly one
        // item there. This click sends it back to the converter grid.
        Click(TempBagGrid.Instance.itemDatas.SelectMany(p => p).Single());

        Assert.Single(ConverterBagGrid.Instance.itemDatas[0]);
        Assert.Empty(TempBagGrid.Instance.itemDatas.SelectMany(p => p));
        Assert.Empty(EngineLoop.Exceptions);
    }
}
