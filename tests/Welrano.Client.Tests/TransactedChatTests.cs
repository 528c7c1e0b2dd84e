using Welrano.Jms;
using Xunit;

namespace Welrano.Client.Tests
{
	public class TransactedChatTests
	{
		private const string READY = "Press CTRL+C to exit.";

		/// <summary>Lines before OVER reach the other side only with it; lines before OOPS! never do.
		/// A batch longer than the transaction batch size (51200 bytes) makes the client send it early
		/// in the broker's transaction, which commit and abort requests then settle.</summary>
		[Theory]
		[InlineData("")]
		[InlineData("big ")]
		public void linesArriveAtOverAndNotAfterOops(string prefix)
		{
			// In the "big" case the first line carries 60000 x's, more than the 51200-byte batch
			// size, so the client sends the batch early, before commit or abort.
			string filler = prefix.Length > 0 ? new string('x', 60000) : "";
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			using (RunningProgram alice = new RunningProgram("Samples/TransactedChat/TransactedChat.csproj", "-u", "alice", "-b", "localhost:" + port))
			using (RunningProgram bob = new RunningProgram("Samples/TransactedChat/TransactedChat.csproj", "-u", "bob", "-b", "localhost:" + port))
			{
				alice.waitFor(READY);
				bob.waitFor(READY);
				alice.writeLine(prefix + "held one" + filler);
				alice.writeLine(prefix + "held two");
				// Bob's OVER commits only bob's own line; alice's held lines stay uncommitted, so
				// bob must not see them yet.
				bob.writeLine("ping OVER");
				alice.waitFor("bob: ping OVER");
				bob.waitFor("bob: ping OVER");
				Assert.DoesNotContain("held", bob.getOutput());
				alice.writeLine("now OVER");
				bob.waitFor("alice: now OVER");
				// Alice's OVER commits both held lines together.
				Assert.Contains("alice: " + prefix + "held two", bob.getOutput());
				bob.writeLine(prefix + "cancelled one" + filler);
				bob.writeLine(prefix + "cancelled two");
				// OOPS! rolls back bob's two cancelled lines; alice must never see them, even
				// after bob's next OVER.
				bob.writeLine("OOPS!");
				bob.waitFor("Cancelling messages...DONE!");
				bob.writeLine("after OVER");
				alice.waitFor("bob: after OVER");
				Assert.DoesNotContain("cancelled", alice.getOutput());
				alice.closeInput();
				bob.closeInput();
			}
		}

		/// <summary>A message received in a transacted session comes again after rollback, marked
		/// redelivered, and is gone after commit.</summary>
		[Fact]
		public void rollbackRedeliversWhatTheSessionReceived()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				Connection connection = new Welrano.Jms.Cf.Impl.ConnectionFactory("localhost:" + port).createConnection("carol", "password");
				Session transacted = connection.createSession(true, SessionMode.AUTO_ACKNOWLEDGE);
				Session plain = connection.createSession(false, SessionMode.AUTO_ACKNOWLEDGE);
				Topic topic = plain.createTopic("jms.samples.chat");
				MessageConsumer consumer = transacted.createConsumer(topic);
				connection.start();
				plain.createProducer(topic).send(plain.createTextMessage("one"));
				Message first = consumer.receive(30000);
				Assert.False(first.getJMSRedelivered());
				// Rollback returns the received message, which comes again marked redelivered.
				transacted.rollback();
				Message again = consumer.receive(30000);
				Assert.Equal("one", ((TextMessage) again).getText());
				Assert.True(again.getJMSRedelivered());
				transacted.commit();
				// After commit nothing is redelivered within 500 ms.
				Assert.Null(consumer.receive(500));
				connection.close();
			}
		}
	}
}
