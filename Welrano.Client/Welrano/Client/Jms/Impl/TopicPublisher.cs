/*
 * Adapts MessageProducer to the topic-publisher interface. Each publish overload forwards to the
 * matching send overload, and getTopic casts the producer's destination back to a topic.
 */
namespace Welrano.Client.Jms.Impl
{
    public class TopicPublisher : MessageProducer, Welrano.Jms.TopicPublisher
    {
        public TopicPublisher(Session session, Welrano.Jms.Topic topic):
            base(session, (Welrano.Jms.Destination) topic)
        {
        }

        /// <summary>
        /// Returns the destination given at construction, cast back to a topic.
        /// </summary>
        public virtual Welrano.Jms.Topic getTopic()
        {
            return (Welrano.Jms.Topic) getDestination();
        }

        public virtual void publish(Welrano.Jms.Message message)
        {
            base.send(message);
        }

        /// <summary>
        /// deliveryMode, priority and timeToLive apply to this call only and go straight to send.
        /// </summary>
        public virtual void  publish(Welrano.Jms.Message message, int deliveryMode, int priority, long timeToLive)
        {
            base.send(message, deliveryMode, priority, timeToLive);
        }

        /// <summary>
        /// The overloads that take a topic publish to that topic instead of the one bound at
        /// construction.
        /// </summary>
        public virtual void publish(Welrano.Jms.Topic topic, Welrano.Jms.Message message)
        {
            base.send(topic, message);
        }

        public virtual void publish(Welrano.Jms.Topic topic, Welrano.Jms.Message message, int deliveryMode, int priority, long timeToLive)
        {
            base.send(topic, message, deliveryMode, priority, timeToLive);
        }
    }
}
