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
	}
}
