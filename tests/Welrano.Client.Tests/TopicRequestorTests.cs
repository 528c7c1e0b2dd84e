/*
 * Starts a broker and has one connection answer text requests on the Requests topic by publishing
 * the upper-cased text to each request's reply-to topic. A TopicRequestor on a second connection
 * is then checked to get that answer. The replier's listener is set and its connection started
 * before any request is sent.
 */
using System.Threading.Tasks;
using Welrano.Jms;
using Xunit;

namespace Welrano.Client.Tests
{
	public class TopicRequestorTests
	{
		[Fact]
		public void topicRequestorGetsTheReplyPublishedToItsTemporaryTopic()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				TopicConnectionFactory factory = new Welrano.Jms.Cf.Impl.TopicConnectionFactory("localhost:" + port);
				TopicConnection replier = factory.createTopicConnection("replier", "password");
				TopicSession replierSession = replier.createTopicSession(false, SessionMode.AUTO_ACKNOWLEDGE);
				// With no fixed destination, each publish names its topic.
				TopicPublisher replyPublisher = replierSession.createPublisher(null);
				replierSession.createSubscriber(replierSession.createTopic("Requests")).setMessageListener(new Replier(replierSession, replyPublisher));
				replier.start();

				TopicConnection connection = factory.createTopicConnection("requestor", "password");
				TopicSession session = connection.createTopicSession(false, SessionMode.AUTO_ACKNOWLEDGE);
				connection.start();
				TopicRequestor requestor = new TopicRequestor(session, session.createTopic("Requests"));
				// request blocks until the reply arrives, so it runs on another thread and Wait
				// caps the wait at 30 seconds.
				Task<Message> request = Task.Run(() => requestor.request(session.createTextMessage("hello")));
				Assert.True(request.Wait(30000));
				Assert.Equal("HELLO", ((TextMessage) request.Result).getText());
				requestor.close();
				connection.close();
				replier.close();
			}
		}

		private sealed class Replier : MessageListener
		{
			private readonly TopicSession m_session;
			private readonly TopicPublisher m_publisher;

			internal Replier(TopicSession session, TopicPublisher publisher)
			{
				m_session = session;
				m_publisher = publisher;
			}

			public void onMessage(Message message)
			{
				TextMessage reply = m_session.createTextMessage(((TextMessage) message).getText().ToUpper());
				// The cast expects the requestor to have set a topic as reply-to.
				m_publisher.publish((Topic) message.getJMSReplyTo(), reply);
			}
		}
	}
}
