/*
 * Each test starts its own broker through RunningProgram.startBroker and connects to "localhost:"
 * plus the returned port. The first test browses a queue, filters it with a selector, browses a
 * queue that fills after the first look, and then loses the broker while an enumeration is open.
 * The second checks client-acknowledge redelivery after recover and after closing a session. The
 * third shows that sends in an XA branch stay hidden through prepare, and that a rolled-back
 * branch never delivers.
 */
using IEnumerator = System.Collections.IEnumerator;
using System.Collections.Generic;
using Welrano.Client.Xa;
using Welrano.Jms;
using Welrano.Jms.Xa;
using Xunit;

namespace Welrano.Client.Tests
{
	public class BrowserAckXaTests
	{
		[Fact]
		public void aBrowserSeesTheQueuedMessagesAndLeavesThemThere()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				QueueConnection connection = new Welrano.Jms.Cf.Impl.QueueConnectionFactory("localhost:" + port).createQueueConnection("browser", "password");
				QueueSession session = connection.createQueueSession(false, SessionMode.AUTO_ACKNOWLEDGE);
				Queue queue = session.createQueue("BrowseQ");
				QueueSender sender = session.createSender(queue);
				foreach (string text in new[] { "one", "two" })
				{
					TextMessage message = session.createTextMessage(text);
					message.setStringProperty("w", text);
					sender.send(message);
				}
				// Both messages are sent before start, so the browser below finds them already
				// queued.
				connection.start();
				QueueBrowser browser = session.createBrowser(queue);
				List<string> texts = new List<string>();
				IEnumerator e = browser.getEnumeration();
				while (e.MoveNext())
					texts.Add(((TextMessage) e.Current).getText());
				browser.close();
				Assert.Equal(new[] { "one", "two" }, texts);
				// Property w holds each message's own text (set above), so this selector keeps
				// only "two".
				QueueBrowser selecting = session.createBrowser(queue, "w <> 'one'");
				texts.Clear();
				e = selecting.getEnumeration();
				while (e.MoveNext())
					texts.Add(((TextMessage) e.Current).getText());
				selecting.close();
				Assert.Equal(new[] { "two" }, texts);
				Queue lateQueue = session.createQueue("LateQ");
				QueueBrowser late = session.createBrowser(lateQueue);
				// The empty first look does not stick: the later getEnumeration call sees the
				// message sent after it.
				Assert.False(late.getEnumeration().MoveNext());
				session.createSender(lateQueue).send(session.createTextMessage("late"));
				e = late.getEnumeration();
				Assert.True(e.MoveNext());
				Assert.Equal("late", ((TextMessage) e.Current).getText());
				late.close();
				// The selector ends in a dangling AND, so the error comes from createBrowser
				// itself, before any enumeration.
				Assert.Throws<InvalidSelectorException>(() => session.createBrowser(queue, "w = 'a' AND"));
				QueueReceiver receiver = session.createReceiver(queue);
				// Receiving "one" and then "two" shows that both browsers left the messages on the
				// queue.
				Assert.Equal("one", ((TextMessage) receiver.receive(10000)).getText());
				Assert.Equal("two", ((TextMessage) receiver.receive(10000)).getText());
				receiver.close();
				foreach (string text in new[] { "three", "four" })
					sender.send(session.createTextMessage(text));
				// This enumeration is left open on purpose, so that MoveNext can be tried after
				// the broker is gone.
				e = session.createBrowser(queue).getEnumeration();
				Assert.True(e.MoveNext());
				Assert.Equal("three", ((TextMessage) e.Current).getText());
				BrokerLost lost = new BrokerLost();
				connection.setExceptionListener(lost);
				broker.Dispose();
				// The test waits up to 30 s for the connection to report the lost broker before it
				// checks the open enumeration.
				Assert.True(lost.seen.WaitOne(30000));
				Assert.Throws<JMSException>(() => e.MoveNext());
				connection.close();
			}
		}

		/// <summary>
		/// Sets an event when the connection reports an exception, so the test can block until the
		/// broker loss is seen.
		/// </summary>
		private sealed class BrokerLost : ExceptionListener
		{
			internal readonly System.Threading.ManualResetEvent seen = new System.Threading.ManualResetEvent(false);

			public void onException(JMSException exception)
			{
				seen.Set();
			}
		}

		[Fact]
		public void clientAcknowledgeRedeliversWhatWasNotAcknowledged()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				Connection connection = new Welrano.Jms.Cf.Impl.ConnectionFactory("localhost:" + port).createConnection("acker", "password");
				Session session = connection.createSession(false, SessionMode.CLIENT_ACKNOWLEDGE);
				Queue queue = session.createQueue("AckQ");
				MessageProducer producer = session.createProducer(queue);
				foreach (string text in new[] { "one", "two", "three" })
					producer.send(session.createTextMessage(text));
				MessageConsumer consumer = session.createConsumer(queue);
				connection.start();
				Assert.Equal("one", ((TextMessage) consumer.receive(10000)).getText());
				// Nothing has been acknowledged yet, so recover makes "one" come back marked as
				// redelivered.
				session.recover();
				Message message = consumer.receive(10000);
				Assert.Equal("one", ((TextMessage) message).getText());
				Assert.True(message.getJMSRedelivered());
				Assert.Equal("two", ((TextMessage) consumer.receive(10000)).getText());
				// The test treats this as covering "two" as well: only "three" reaches the next
				// session below.
				message.acknowledge();
				// "three" has not been delivered before, so it carries no redelivered flag.
				Assert.False(consumer.receive(10000).getJMSRedelivered());
				consumer.close();
				session.close();
				// The old session closed with "three" unacknowledged, so the new session gets it
				// again, marked redelivered.
				session = connection.createSession(false, SessionMode.CLIENT_ACKNOWLEDGE);
				consumer = session.createConsumer(queue);
				message = consumer.receive(10000);
				Assert.Equal("three", ((TextMessage) message).getText());
				Assert.True(message.getJMSRedelivered());
				message.acknowledge();
				// Once "three" is acknowledged the queue is empty, and a 1 s wait returns null.
				Assert.Null(consumer.receive(1000));
				connection.close();
			}
		}

		[Fact]
		public void anXaBranchSendsOnlyWhenCommittedAndAPreparedBranchIsRecovered()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				string url = "localhost:" + port;
				XAQueueConnection xaConnection = new Welrano.Jms.Cf.Impl.XAQueueConnectionFactory(url).createXAQueueConnection("xa", "password");
				XAQueueSession xaSession = xaConnection.createXAQueueSession();
				XAResource resource = xaSession.getXAResource();
				QueueSession session = xaSession.getQueueSession();
				QueueSender sender = session.createSender(session.createQueue("XaQ"));
				// Two branches share the same second argument, "b1", and differ only in the first.
				Xid rolledBack = new XidImpl("rolled-back", "b1"), committed = new XidImpl("committed", "b1");
				resource.start(rolledBack, Welrano.Client.Jms.Impl.XAResource.TMNOFLAGS);
				sender.send(session.createTextMessage("lost"));
				resource.end(rolledBack, Welrano.Client.Jms.Impl.XAResource.TMSUCCESS);
				// The "lost" send belongs to this branch, and rolling the branch back discards it.
				resource.rollback(rolledBack);
				resource.start(committed, Welrano.Client.Jms.Impl.XAResource.TMNOFLAGS);
				sender.send(session.createTextMessage("kept"));
				resource.end(committed, Welrano.Client.Jms.Impl.XAResource.TMSUCCESS);
				// A prepared branch is not yet committed, so its message stays hidden from the
				// reader below.
				Assert.Equal(Welrano.Client.Jms.Impl.XAResource.XA_OK, resource.prepare(committed));

				QueueConnection connection = new Welrano.Jms.Cf.Impl.QueueConnectionFactory(url).createQueueConnection("reader", "password");
				QueueSession readerSession = connection.createQueueSession(false, SessionMode.AUTO_ACKNOWLEDGE);
				QueueReceiver receiver = readerSession.createReceiver(readerSession.createQueue("XaQ"));
				connection.start();
				Assert.Null(receiver.receive(1000));
				// The recovery scan lists only the prepared branch; the rolled-back one is absent.
				Assert.Equal(new Xid[] { committed }, resource.recover(Welrano.Client.Jms.Impl.XAResource.TMSTARTRSCAN));
				// The false argument asks for a normal commit of the branch that was already
				// prepared, not a one-phase commit.
				resource.commit(committed, false);
				Assert.Equal("kept", ((TextMessage) receiver.receive(10000)).getText());
				// Only "kept" arrives; "lost" never does.
				Assert.Null(receiver.receive(1000));
				connection.close();
				xaConnection.close();
			}
		}
	}
}
