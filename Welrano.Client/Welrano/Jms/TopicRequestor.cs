/*
 * Publishes a request to a topic and blocks until a reply comes. The constructor creates a
 * temporary topic with a subscriber on it, and each request names that topic as reply-to before it
 * is published.
 */
namespace Welrano.Jms
{
    public class TopicRequestor
    {
        private TopicSession session;
        private Topic topic;
        private TemporaryTopic tempTopic;
        private TopicPublisher publisher;
        private TopicSubscriber subscriber;

        public TopicRequestor(TopicSession session, Topic topic)
        {
            this.session = session;
            this.topic = topic;
            tempTopic = session.createTemporaryTopic();
            publisher = session.createPublisher(topic);
            subscriber = session.createSubscriber(tempTopic);
        }

        public Message request(Message message)
        {
            message.setJMSReplyTo(tempTopic);
            publisher.publish(message);
            // receive has no timeout, so this waits until any message arrives and returns the
            // first one.
            return subscriber.receive();
        }

        public void close()
        {
            session.close();
            tempTopic.delete();
        }
    }
}
