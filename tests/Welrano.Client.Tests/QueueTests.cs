/*
 * Checks queue messaging four ways. Two MapTalk processes exchange lines over crossed queues, and
 * QueueRoundTrip prints its timing summary. Requestor gets a reply that the test sends by hand to
 * its reply-to. Direct JMS use shows receiveNoWait on an empty queue and redelivery of a message
 * whose consumer closed without acknowledging. Each test starts its own broker process on a free
 * port.
 */
using Welrano.Jms;
using Xunit;

namespace Welrano.Client.Tests
{
	public class QueueTests
	{
		[Fact]
		public void twoMapTalksExchangeLinesThroughQueues()
		{
			// alice's -qs queue is bob's -qr queue and the other way round, so each reads what the
			// other sends.
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			using (RunningProgram alice = new RunningProgram("Samples/MapTalk/MapTalk.csproj", "-u", "alice", "-qs", "SampleQ1", "-qr", "SampleQ2", "-b", "localhost:" + port))
			using (RunningProgram bob = new RunningProgram("Samples/MapTalk/MapTalk.csproj", "-u", "bob", "-qs", "SampleQ2", "-qr", "SampleQ1", "-b", "localhost:" + port))
			{
				alice.waitFor("Press Enter to send each message.");
				bob.waitFor("Press Enter to send each message.");
				alice.writeLine("hello bob");
				bob.waitFor("alice: hello bob");
				bob.writeLine("hi alice");
				alice.waitFor("bob: hi alice");
				alice.closeInput();
				bob.closeInput();
			}
		}

		[Fact]
		public void queueRoundTripTimesItsRoundTrips()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			using (RunningProgram roundTrip = new RunningProgram("Samples/QueueRoundTrip/QueueRoundTrip.csproj", "-n", "20", "-b", "localhost:" + port))
			{
				roundTrip.waitFor("Average Time per message:");
				// The expected summary names the same 20 that is passed after -n.
				Assert.Contains("Time for 20 sends and receives:", roundTrip.getOutput());
				roundTrip.closeInput();
			}
		}

		[Fact]
		public void requestorPrintsTheReplySentToItsReplyTo()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			using (RunningProgram requestor = new RunningProgram("Samples/Requestor/Requestor.csproj", "-b", "localhost:" + port))
			{
				// This connection acts as the replier: it takes the request from SampleQ1 and
				// answers it.
				QueueConnection connection = new Welrano.Jms.Cf.Impl.QueueConnectionFactory("localhost:" + port).createQueueConnection("replier", "password");
				QueueSession session = connection.createQueueSession(false, SessionMode.AUTO_ACKNOWLEDGE);
				QueueReceiver receiver = session.createReceiver(session.createQueue("SampleQ1"));
				// A sender with no destination lets each send name its own, so the reply goes to
				// whatever reply-to the request carries.
				QueueSender sender = session.createSender(null);
				// The connection is started before the requestor sends, so the receive below can
				// get the request.
				connection.start();
				requestor.waitFor("Wait for reply.");
				requestor.writeLine("Hello");
				TextMessage request = (TextMessage) receiver.receive(30000);
				TextMessage reply = session.createTextMessage();
				// Upper-casing the text makes the reply distinct from the request the requestor
				// sent.
				reply.setText(request.getText().ToUpper());
				sender.send(request.getJMSReplyTo(), reply);
				requestor.waitFor("[Reply] SAMPLEREQUESTOR: HELLO");
				requestor.closeInput();
				connection.close();
			}
		}

		[Fact]
		public void receiveNoWaitSeesAnEmptyQueueAndAClosedReceiversMessageGoesBack()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				Welrano.Jms.Cf.Impl.ConnectionFactory factory = new Welrano.Jms.Cf.Impl.ConnectionFactory("localhost:" + port);
				Connection first = factory.createConnection("first", "password");
				// In CLIENT_ACKNOWLEDGE mode nothing is acknowledged until acknowledge() is
				// called, so the first receive leaves the message pending.
				Session session = first.createSession(false, SessionMode.CLIENT_ACKNOWLEDGE);
				Queue queue = session.createQueue("TestQ");
				MessageConsumer consumer = session.createConsumer(queue);
				first.start();
				// receiveNoWait returns null at once on the still-empty queue.
				Assert.Null(consumer.receiveNoWait());
				session.createProducer(queue).send(session.createTextMessage("one"));
				// The first delivery is not flagged as redelivered.
				Assert.False(consumer.receive(10000).getJMSRedelivered());
				// Closing without acknowledging puts the message back on the queue for the next
				// consumer.
				first.close();
				Connection second = factory.createConnection("second", "password");
				session = second.createSession(false, SessionMode.CLIENT_ACKNOWLEDGE);
				consumer = session.createConsumer(queue);
				second.start();
				Message message = consumer.receive(10000);
				Assert.Equal("one", ((TextMessage) message).getText());
				// The same message, delivered to a new connection, is flagged as redelivered.
				Assert.True(message.getJMSRedelivered());
				message.acknowledge();
				consumer.close();
				// Once acknowledged the message is gone, so a fresh consumer's receiveNoWait finds
				// nothing.
				Assert.Null(session.createConsumer(queue).receiveNoWait());
				second.close();
			}
		}
	}
}
