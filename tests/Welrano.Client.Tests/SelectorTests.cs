using Welrano.Client.Jms.Impl.Parser;
using Xunit;

namespace Welrano.Client.Tests
{
	public class SelectorTests
	{
		[Fact]
		public void selectorsMatchAndRejectMessagesAndReportSyntaxErrors()
		{
			Welrano.Client.Jms.Impl.TextMessage m = new Welrano.Client.Jms.Impl.TextMessage("hello");
			m.setStringProperty("color", "red");
			m.setIntProperty("size", 12);
			m.setJMSType("order");
			ISelectorFactory factory = new SelectorFactory();

			Assert.True(factory.createMessageSelector("(color = 'red' OR size < 3) AND color LIKE 'r%' AND color IN ('blue', 'red')"
				+ " AND size BETWEEN 10 AND 0x14 AND shape IS NULL AND NOT size <> 12 AND JMSType = 'order'").match(m));
			Assert.False(factory.createMessageSelector("color NOT IN ('blue', 'red') OR size >= 13 OR color LIKE 'b%'"
				+ " OR size NOT BETWEEN 10 AND 20 OR color IS NULL").match(m));
			Assert.Throws<Welrano.Jms.InvalidSelectorException>(() => factory.createMessageSelector("color = = 'red'"));
		}

		[Theory]
		[InlineData("color IN ('a', 'red', 'b')", true)]
		[InlineData("size + 1 = 13 AND size * 2 > 20", true)]
		[InlineData("w BETWEEN 2.0 AND 3.0 AND w NOT BETWEEN 2 AND 2.4", true)]
		[InlineData("size > 11 AND w < 3 AND w > 2", true)]
		[InlineData("size = 12.0 AND w = 2.5", true)]
		[InlineData("color LIKE 'e%' OR color LIKE '_e'", false)]
		public void numbersCompareAcrossTypesAndPatternsMatchWholeValues(string selector, bool expected)
		{
			Welrano.Client.Jms.Impl.TextMessage m = new Welrano.Client.Jms.Impl.TextMessage("hello");
			m.setStringProperty("color", "red");
			m.setIntProperty("size", 12);
			m.setDoubleProperty("w", 2.5);
			Assert.Equal(expected, new SelectorFactory().createMessageSelector(selector).match(m));
		}
	}
}
