public enum ConvertError
{
	/// <summary>
	/// None is 0, so a default-initialised result means no error.
	/// </summary>
	None,
	InvalidAmount,      // 数量无效 (<=0 或 > 拥有数)
	SameCurrency,       // 源和目标相等
	NotSoulCurrency,    // 非灵魂转换路径
	InsufficientFunds,  // 货币不足（扩展用）
	OutputTooSmall      // 产出为 0（换算不足）
}
