/*
 * Checks the selector language in two ways. First, selectors are parsed and matched directly
 * against a text message. Then they are set on topic and queue consumers of a broker process, with
 * filtering done either at the broker or in the client. The client-side case also checks through
 * reflection that closing the connection stops its ack thread.
 */
using System.Reflection;
using System.Threading;
using Welrano.Client.Jms.Impl.Parser;
using Welrano.Jms;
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

			// Every clause holds for color red, size 12 and type order. 0x14 is 20, so size falls
			// in 10 to 20, and shape IS NULL is true because shape was never set.
			Assert.True(factory.createMessageSelector("(color = 'red' OR size < 3) AND color LIKE 'r%' AND color IN ('blue', 'red')"
				+ " AND size BETWEEN 10 AND 0x14 AND shape IS NULL AND NOT size <> 12 AND JMSType = 'order'").match(m));
			// Every alternative is false for this message, so the whole OR is false.
			Assert.False(factory.createMessageSelector("color NOT IN ('blue', 'red') OR size >= 13 OR color LIKE 'b%'"
				+ " OR size NOT BETWEEN 10 AND 20 OR color IS NULL").match(m));
			// A syntax error throws when the selector is created, before any match.
			Assert.Throws<Welrano.Jms.InvalidSelectorException>(() => factory.createMessageSelector("color = = 'red'"));
		}

		[Theory]
		[InlineData("color IN ('a', 'red', 'b')", true)]
		[InlineData("size + 1 = 13 AND size * 2 > 20", true)]
		[InlineData("w BETWEEN 2.0 AND 3.0 AND w NOT BETWEEN 2 AND 2.4", true)]
		[InlineData("size > 11 AND w < 3 AND w > 2", true)]
		[InlineData("size = 12.0 AND w = 2.5", true)]
		[InlineData("color LIKE 'e%' OR color LIKE '_e'", false)]
		[InlineData("missing < 3 OR missing <= 3 OR color LIKE 'r.d'", false)]
		[InlineData("-size < 0 AND -w < 0", true)]
		public void numbersCompareAcrossTypesAndPatternsMatchWholeValues(string selector, bool expected)
		{
			Welrano.Client.Jms.Impl.TextMessage m = new Welrano.Client.Jms.Impl.TextMessage("hello");
			m.setStringProperty("color", "red");
			m.setIntProperty("size", 12);
			m.setDoubleProperty("w", 2.5);
			Assert.Equal(expected, new SelectorFactory().createMessageSelector(selector).match(m));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void consumersGetOnlyTheMessagesTheirSelectorsMatch(bool atBroker)
		{
			// atBroker chooses whether the broker applies the selectors or the client filters
			// after delivery.
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				Welrano.Jms.Cf.Impl.ConnectionFactory factory = new Welrano.Jms.Cf.Impl.ConnectionFactory("localhost:" + port);
				factory.setSelectorAtBroker(atBroker);
				Connection connection = factory.createConnection("alice", "password");
				Session session = connection.createSession(false, SessionMode.AUTO_ACKNOWLEDGE);
				Topic topic = session.createTopic("Colors");
				Queue queue = session.createQueue("ColorQ");
				MessageConsumer subscriber = session.createConsumer(topic, "color IN ('green', 'red') AND size > 10");
				MessageConsumer receiver = session.createConsumer(queue, "color = 'red'");
				connection.start();
				// Blue is sent before red, on both destinations.
				foreach (string color in new[] { "blue", "red" })
				{
					Message message = session.createTextMessage(color);
					message.setStringProperty("color", color);
					message.setIntProperty("size", 12);
					session.createProducer(topic).send(message);
					session.createProducer(queue).send(message);
				}
				Assert.Equal("red", ((TextMessage) subscriber.receive(10000)).getText());
				Assert.Equal("red", ((TextMessage) receiver.receive(10000)).getText());
				// Blue never reaches the subscriber, even within 500 ms.
				Assert.Null(subscriber.receive(500));
				// The receiver's selector rejected blue, but blue stays on the queue, so a
				// consumer with no selector still gets it.
				Assert.Equal("blue", ((TextMessage) session.createConsumer(queue).receive(10000)).getText());
				// a client-side selector starts the connection's ack thread; close ends it
				object ackProcessor = connection.GetType().GetField("m_connectionAckProcessor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connection);
				Thread ackThread = (Thread) ackProcessor.GetType().GetField("m_Thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ackProcessor);
				connection.close();
				// With atBroker true the Join is skipped. Otherwise the ack thread must end within
				// 10 s of close.
				Assert.True(atBroker || ackThread.Join(10000));
			}
		}
	}
}
