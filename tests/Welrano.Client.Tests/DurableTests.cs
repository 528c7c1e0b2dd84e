/*
 * Starts ReliableChat, SharedSubscriptions and Chat processes against a broker process to check
 * three things: durable subscriptions, reconnecting after the broker restarts, and a shared
 * subscription splitting messages. The tests judge only printed output. They wait for text with
 * RunningProgram.waitFor, or for a condition with waitUntil, which polls for up to 30 seconds. The
 * first test also publishes through the JMS API as bob while no alice process is running.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using Welrano.Jms;
using Xunit;

namespace Welrano.Client.Tests
{
	public class DurableTests
	{
		/// <summary>
		/// ReliableChat prints this prompt once it is connected; nothing is written before both
		/// processes show it.
		/// </summary>
		private const string READY = "Press Enter to publish each message.";

		/// <summary>Two users of ReliableChat each have a durable subscription of their own and print each
		/// other's lines; persistent messages published while ReliableChat is away wait in its durable
		/// subscription, and it prints them when it comes back.</summary>
		[Fact]
		public void reliableChatGetsWhatWasPublishedWhileItWasAway()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				using (RunningProgram alice = new RunningProgram("Samples/ReliableChat/ReliableChat.csproj", "-u", "alice", "-b", "localhost:" + port))
				using (RunningProgram bob = new RunningProgram("Samples/ReliableChat/ReliableChat.csproj", "-u", "bob", "-b", "localhost:" + port))
				{
					alice.waitFor(READY);
					bob.waitFor(READY);
					alice.writeLine("first");
					bob.writeLine("second");
					alice.waitFor("[ MESSAGE RECEIVED ] bob: second");
					bob.waitFor("[ MESSAGE RECEIVED ] alice: first");
					// Closing input stops both processes, but alice's durable subscription stays
					// at the broker for the second half.
					alice.closeInput();
					bob.closeInput();
				}
				// Publishes as bob to the topic ReliableChat uses, while alice is away. The text
				// carries its own "bob: " prefix, so alice prints it like a chat line from bob.
				Connection connection = new Welrano.Jms.Cf.Impl.ConnectionFactory("localhost:" + port).createConnection("bob", "password");
				Session session = connection.createSession(false, SessionMode.AUTO_ACKNOWLEDGE);
				MessageProducer producer = session.createProducer(session.createTopic("jms.samples.durablechat"));
				// Persistent delivery, priority 4 and time to live 0 are passed explicitly;
				// persistence lets the message wait for the absent durable subscriber.
				producer.send(session.createTextMessage("bob: while away"), DeliveryMode.PERSISTENT, 4, 0);
				producer.send(session.createTextMessage("bob: still away"), DeliveryMode.PERSISTENT, 4, 0);
				connection.close();
				using (RunningProgram alice = new RunningProgram("Samples/ReliableChat/ReliableChat.csproj", "-u", "alice", "-b", "localhost:" + port, "-ft", "true"))
				{
					// Waiting for the later message and then finding the earlier one already
					// printed relies on the two arriving in send order.
					alice.waitFor("[ MESSAGE RECEIVED ] bob: still away");
					Assert.Contains("[ MESSAGE RECEIVED ] bob: while away", alice.getOutput());
					// The line alice published in the first run must not be replayed; only what
					// was sent while she was away comes back.
					Assert.DoesNotContain("alice: first", alice.getOutput());
					alice.closeInput();
				}
			}
		}

		/// <summary>The broker goes away and comes back: it refuses to resume the fault tolerant connection
		/// (it keeps no state for it), and ReliableChat's reconnect loop connects again.</summary>
		[Fact]
		public void reliableChatConnectsAgainToABrokerThatCameBack()
		{
			// This is not in a using block because the broker is killed partway through and
			// replaced by a new process on the same port.
			RunningProgram broker = RunningProgram.startBroker(out int port);
			using (RunningProgram alice = new RunningProgram("Samples/ReliableChat/ReliableChat.csproj", "-u", "alice", "-b", "localhost:" + port, "-ft", "true"))
			{
				try
				{
					alice.waitFor(READY);
				}
				finally
				{
					// The finally block kills the broker even if READY never appears, so the
					// process is not left running.
					broker.Dispose();
				}
				// The broker restarts on the same port with the arguments startBroker uses, but
				// without waiting for "listening"; alice's reconnect loop has to find it.
				using (broker = new RunningProgram("stubs/Broker/Broker.csproj", port.ToString(), "-ssl", "0", "-http", "0"))
				{
					// alice prints this when the new broker refuses to resume her old fault
					// tolerant connection.
					alice.waitFor("NOT Resumable");
					// A second "Connection started" shows a new connection was made. waitUntil
					// returns silently on timeout, so a missing reconnect fails at the waitFor
					// below.
					waitUntil(() => Regex.Matches(alice.getOutput(), "Connection started").Count == 2);
					alice.writeLine("back again");
					// alice receiving her own line shows the new connection both publishes and
					// subscribes.
					alice.waitFor("[ MESSAGE RECEIVED ] alice: back again");
					alice.closeInput();
				}
			}
		}

		/// <summary>Two SharedSubscriptions processes in one group split what Chat publishes to
		/// jms.samples.chat; Chat, a plain subscriber, gets every message.</summary>
		[Fact]
		public void sharedSubscriptionsSplitTheMessages()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			using (RunningProgram first = new RunningProgram("Samples/SharedSubscriptions/SharedSubscriptions.csproj", "-b", "localhost:" + port))
			using (RunningProgram second = new RunningProgram("Samples/SharedSubscriptions/SharedSubscriptions.csproj", "-b", "localhost:" + port))
			using (RunningProgram chat = new RunningProgram("Samples/Chat/Chat.csproj", "-u", "alice", "-b", "localhost:" + port, "-t", "jms.samples.chat", "-s", "jms.samples.chat"))
			{
				first.waitFor("To exit");
				second.waitFor("To exit");
				chat.waitFor("Press Enter with no text to exit.");
				for (int i = 0; i < 6; i++)
					chat.writeLine("line " + i);
				// Chat is a plain subscriber, so printing its last line means all six lines have
				// gone through the broker.
				chat.waitFor("line 5");
				for (int i = 0; i < 6; i++)
				{
					// Ending the pattern with a newline makes it match only a whole printed line.
					string line = "[Received message] line " + i + "\n";
					waitUntil(() => first.getOutput().Contains(line) || second.getOutput().Contains(line));
					// Exactly one process must have printed each line; comparing the two booleans
					// fails when both or neither did.
					Assert.NotEqual(first.getOutput().Contains(line), second.getOutput().Contains(line));
				}
				// Six lines must split evenly, three to each member of the group.
				Assert.Equal(3, Regex.Matches(first.getOutput(), "Received message").Count);
				Assert.Equal(3, Regex.Matches(second.getOutput(), "Received message").Count);
				first.writeLine("exit");
				second.writeLine("exit");
				chat.closeInput();
			}
		}

		/// <summary>
		/// Polls every 50 ms for up to 30 seconds and returns without failing; the caller's next
		/// step reports a timeout.
		/// </summary>
		private static void waitUntil(Func<bool> condition)
		{
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!condition() && DateTime.Now < end)
				Thread.Sleep(50);
		}
	}
}
