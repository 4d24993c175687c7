/*
 * Exercises CurrencyConverter two ways. Through the convert screen, a conversion moves half the
 * spent amount into the target currency. Through direct ConvertWithResult calls, each rejected
 * conversion reports its ConvertError and leaves SoulDust, playerGold and SoulIngot unchanged.
 */
using UnityEngine;
using Xunit;

/// <summary>Job 14: converting one soul currency into another at half its amount.</summary>
public class CurrencyConvertTests : GameTest
{
    [Fact]
    public void PlayerConvertsSoulThreadIntoSoulIngotAndHalfOfItArrives()
    {
        AppData.saveData.SoulThread = 10;
        VillageScene.Build(typeof(UICurrencyConvert));
        Step();
        UICurrencyConvert convert = VillageScene.Open<UICurrencyConvert>();

        convert.SetFromCurrency(0);
        convert.SetToCurrency(1);
        // Twelve clicks exceed the balance of 10. The asserts show exactly 10 was spent and 10 / 2
        // = 5 arrived.
        for (int i = 0; i < 12; i++) convert.OnClickIncrease();
        convert.OnClickConvert();

        Assert.Equal(0, AppData.saveData.SoulThread);
        Assert.Equal(5, AppData.saveData.SoulIngot);
        Assert.Empty(EngineLoop.Exceptions);
    }

    /// <summary>
    /// Each row starts from 6 SoulDust and 6 gold. In order: 7 is more than the balance, half of 1
    /// is under one, the source and target match, and gold is not a soul currency.
    /// </summary>
    [Theory]
    [InlineData(CurrencyType.SoulDust, CurrencyType.SoulIngot, 7, ConvertError.InsufficientFunds)]
    [InlineData(CurrencyType.SoulDust, CurrencyType.SoulIngot, 1, ConvertError.OutputTooSmall)]
    [InlineData(CurrencyType.SoulDust, CurrencyType.SoulDust, 4, ConvertError.SameCurrency)]
    [InlineData(CurrencyType.Gold, CurrencyType.SoulIngot, 4, ConvertError.NotSoulCurrency)]
    public void AConversionThatCannotBeMadeLeavesTheBalancesAlone(CurrencyType from, CurrencyType to, long amount, ConvertError error)
    {
        // Giving both source balances the same known value lets every row check that nothing
        // moved.
        AppData.saveData.SoulDust = 6;
        AppData.saveData.playerGold = 6;

        ConvertResult result = CurrencyConverter.ConvertWithResult(from, to, amount);

        Assert.False(result.Success);
        Assert.Equal(error, result.Error);
        Assert.Equal(6, AppData.saveData.SoulDust);
        Assert.Equal(6, AppData.saveData.playerGold);
        Assert.Equal(0, AppData.saveData.SoulIngot);
    }
}
