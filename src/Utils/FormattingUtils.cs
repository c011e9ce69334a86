namespace Utils
{
	public static class FormattingUtils
	{
		/// <summary>
		/// A gain with "+" and a loss with "-", grouped like money: 1500 gives "+1,500".
		/// </summary>
		public static string FormatBalanceChange(this int change)
		{
			return StringUtils.MoneyDelta(change);
		}

		public static string FormatMoneyAmount(int amount)
		{
			return amount.Money();
		}
	}
}
