/*
 * Checks PrintData's two money formatters on fixed amounts: the spelling in capital characters,
 * including zeros inside the number, and two-decimal text with an optional ￥ sign.
 */
using Xunit;

namespace BXD.Tests
{
	public class PrintDataTests
	{
		[Theory]
		[InlineData("0", "零元整")]
		[InlineData("12.30", "壹拾贰元叁角整")]
		[InlineData("1005", "壹仟零伍元整")]
		[InlineData("1000010", "壹佰万零壹拾元整")]
		[InlineData("100000000", "壹亿元整")]
		[InlineData("10005.01", "壹万零伍元零壹分")]
		public void ConvertToChineseMoney_writes_capitals(string amount, string capitals)
		{
			Assert.Equal(capitals, PrintData.ConvertToChineseMoney(decimal.Parse(amount)));
		}

		[Theory]
		[InlineData("100", false, "100.00")]
		[InlineData("100", true, "￥100.00")]
		[InlineData("1.235", false, "1.24")]
		[InlineData("1.2349", false, "1.23")]
		[InlineData("3.5", true, "￥3.50")]
		public void MoneyFormat_keeps_two_decimals(string amount, bool money, string text)
		{
			Assert.Equal(text, new PrintData().MoneyFormat(decimal.Parse(amount), money));
		}
	}
}
