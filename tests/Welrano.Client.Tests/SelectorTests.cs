using System.Collections.Generic;
using System.Reflection;
using Welrano.Client.Jms.Impl.Parser;
using Xunit;

namespace Welrano.Client.Tests
{
	public class SelectorTests
	{
		/// <summary>A message whose properties and headers come from a table.</summary>
		public class TableMessage : DispatchProxy
		{
			internal Dictionary<string, object> values = new Dictionary<string, object>();

			protected override object Invoke(MethodInfo method, object[] args)
			{
				values.TryGetValue(method.Name == "getObjectProperty" ? (string) args[0] : method.Name, out object v);
				return v;
			}
		}

		[Fact]
		public void selectorsMatchAndRejectMessagesAndReportSyntaxErrors()
		{
			Welrano.Jms.Message m = DispatchProxy.Create<Welrano.Jms.Message, TableMessage>();
			Dictionary<string, object> values = ((TableMessage) (object) m).values;
			values["color"] = "red";
			values["size"] = 12;
			values["getJMSType"] = "order";
			ISelectorFactory factory = new SelectorFactory();

			Assert.True(factory.createMessageSelector("(color = 'red' OR size < 3) AND color LIKE 'r%' AND color IN ('blue', 'red')"
				+ " AND size BETWEEN 10 AND 0x14 AND shape IS NULL AND NOT size <> 12 AND JMSType = 'order'").match(m));
			Assert.False(factory.createMessageSelector("color NOT IN ('blue', 'red') OR size >= 13 OR color LIKE 'b%'"
				+ " OR size NOT BETWEEN 10 AND 20 OR color IS NULL").match(m));
			Assert.Throws<Welrano.Jms.InvalidSelectorException>(() => factory.createMessageSelector("color = = 'red'"));
		}
	}
}
