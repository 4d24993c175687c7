/*
 * Converts player balances among the three soul currencies, keeping half of the input and
 * discarding the rest. Convert and ConvertWithResult follow the same path: validate the amount and
 * the currency pair, compute the truncated output, check the balance read from AppData.saveData,
 * deduct through the AppData use methods and only then credit the target. ConvertWithResult
 * reports which check failed through a ConvertResult, while Convert turns every failure into
 * false. No balance is credited unless the deduction succeeded first.
 */
using System;
using UnityEngine;

/// <summary>
/// 货币转换系统
/// 用于处理搜魂之线、搜魂之锭、搜魂之尘三种货币之间的转换
/// 转换会产生损耗，体现高价值货币转换的成本
/// </summary>
public static class CurrencyConverter
{
    /// <summary>
    /// 转换损耗比例（0.5 = 50%保留，50%损耗）
    /// </summary>
    public const float ConversionLossRate = 0.5f;

    /// <summary>
    /// 获取实际到账数量（扣除50%损耗）
    /// </summary>
    /// <param name="inputAmount">投入数量</param>
    /// <returns>实际获得数量</returns>
    public static long GetOutputAmount(long inputAmount)
    {
        // Non-positive input yields 0. The long is multiplied as a float and the cast truncates
        // toward zero, so 7 gives (long)3.5 = 3, and 1 gives 0, which Convert treats as a failure.
        if (inputAmount <= 0) return 0;
        // 实际获得 = 投入数量 × 转换比例
        return (long)(inputAmount * ConversionLossRate);
    }

    /// <summary>
    /// 获取损耗数量
    /// </summary>
    /// <param name="inputAmount">投入数量</param>
    /// <returns>损耗数量</returns>
    public static long GetLossAmount(long inputAmount)
    {
        if (inputAmount <= 0) return 0;
        // Derived from the truncated output so that output plus loss always equals the input: 7
        // splits into 3 received and 4 lost.
        return inputAmount - GetOutputAmount(inputAmount);
    }

    /// <summary>
    /// 检查两种货币是否可以转换
    /// </summary>
    public static bool IsConvertible(CurrencyType from, CurrencyType to)
    {
        // 只有三种灵魂币之间可以转换
        bool isFromSoul = IsSoulCurrency(from);
        bool isToSoul = IsSoulCurrency(to);
        
        return isFromSoul && isToSoul && from != to;
    }

    /// <summary>
    /// 检查是否可以转换指定数量
    /// </summary>
    public static bool CanConvert(CurrencyType from, CurrencyType to, long amount)
    {
        if (amount <= 0) return false;
        if (!IsConvertible(from, to)) return false;
        
        // Reads 0 when no save data is loaded, so any positive amount then fails the funds check.
        long currentAmount = GetPlayerAmount(from);
        return currentAmount >= amount;
    }

    /// <summary>
    /// 执行货币转换
    /// </summary>
    /// <param name="from">源货币</param>
    /// <param name="to">目标货币</param>
    /// <param name="amount">转换数量</param>
    /// <returns>是否转换成功</returns>
    public static bool Convert(CurrencyType from, CurrencyType to, long amount)
    {
        if (!CanConvert(from, to, amount))
        {
            return false;
        }

        long outputAmount = GetOutputAmount(amount);
        // Checked before deducting so that an input too small to produce anything, such as 1,
        // costs the player nothing.
        if (outputAmount <= 0) return false;

        // 扣除源货币
        if (!TryUsePlayerCurrency(from, amount))
        {
            // The deduction can still refuse after the balance check; returning here leaves the
            // target currency untouched.
            return false;
        }

        // 增加目标货币（实际到账数量）
        AddPlayerCurrency(to, outputAmount);

        return true;
    }

    /// <summary>
    /// 获取转换结果详情（用于显示提示）
    /// </summary>
    public static ConvertResult ConvertWithResult(CurrencyType from, CurrencyType to, long amount)
    {
        var result = new ConvertResult(from, to, amount);

        // Checks run in a fixed order and the first failure wins: amount 1 with an empty balance
        // reports OutputTooSmall, not InsufficientFunds, because the output check comes before the
        // funds check.
        if (amount <= 0)
        {
            result.Error = ConvertError.InvalidAmount;
            return result;
        }

        if (!IsSoulCurrency(from) || !IsSoulCurrency(to))
        {
            result.Error = ConvertError.NotSoulCurrency;
            return result;
        }

        if (from == to)
        {
            result.Error = ConvertError.SameCurrency;
            return result;
        }

        long outputAmount = GetOutputAmount(amount);
        if (outputAmount <= 0)
        {
            result.Error = ConvertError.OutputTooSmall;
            return result;
        }

        if (GetPlayerAmount(from) < amount)
        {
            result.Error = ConvertError.InsufficientFunds;
            return result;
        }

        // 执行转换
        if (!TryUsePlayerCurrency(from, amount))
        {
            // A refused deduction after the balance check passed is also reported as
            // InsufficientFunds.
            result.Error = ConvertError.InsufficientFunds;
            return result;
        }

        AddPlayerCurrency(to, outputAmount);

        result.Success = true;
        result.OutputAmount = outputAmount;
        // Same split as GetLossAmount, computed from the output already known.
        result.LossAmount = amount - outputAmount;
        return result;
    }

    private static bool IsSoulCurrency(CurrencyType type)
    {
        return type == CurrencyType.SoulThread ||
               type == CurrencyType.SoulIngot ||
               type == CurrencyType.SoulDust;
    }

    private static long GetPlayerAmount(CurrencyType type)
    {
        if (AppData.saveData == null) return 0;

        return type switch
        {
            CurrencyType.SoulThread => AppData.saveData.SoulThread,
            CurrencyType.SoulIngot => AppData.saveData.SoulIngot,
            CurrencyType.SoulDust => AppData.saveData.SoulDust,
            _ => 0
        };
    }

    /// <summary>
    /// Returns false for a non-soul type; callers reach it only after the soul-currency checks.
    /// </summary>
    private static bool TryUsePlayerCurrency(CurrencyType type, long amount)
    {
        return type switch
        {
            CurrencyType.SoulThread => AppData.UsePlayerSoulThread(amount, false),
            CurrencyType.SoulIngot => AppData.UsePlayerSoulIngot(amount, false),
            CurrencyType.SoulDust => AppData.UsePlayerSoulDust(amount, false),
            _ => false
        };
    }

    private static void AddPlayerCurrency(CurrencyType type, long amount)
    {
        // Any other currency type is ignored without effect; callers have already limited the
        // target to soul currencies.
        switch (type)
        {
            case CurrencyType.SoulThread:
                AppData.AddPlayerSoulThread(amount, false);
                break;
            case CurrencyType.SoulIngot:
                AppData.AddPlayerSoulIngot(amount, false);
                break;
            case CurrencyType.SoulDust:
                AppData.AddPlayerSoulDust(amount, false);
                break;
        }
    }
}

/// <summary>
/// 转换结果结构
/// </summary>
public struct ConvertResult
{
    public CurrencyType From;
    public CurrencyType To;
    public long InputAmount;
    public long OutputAmount;
    public long LossAmount;
    public bool Success;
    public ConvertError Error;

    /// <summary>
    /// Starts as a failure with Error None and zero output and loss; ConvertWithResult sets
    /// Success, OutputAmount and LossAmount only on the success path, so failed results keep those
    /// zeros.
    /// </summary>
    public ConvertResult(CurrencyType from, CurrencyType to, long inputAmount)
    {
        From = from;
        To = to;
        InputAmount = inputAmount;
        OutputAmount = 0;
        LossAmount = 0;
        Success = false;
        Error = ConvertError.None;
    }
}
