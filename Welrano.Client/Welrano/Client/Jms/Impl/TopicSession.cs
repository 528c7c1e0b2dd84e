/*
 * Specialises Session for topics. Subscribers come from Session.createConsumer with the result
 * cast to TopicSubscriber, and publishers are built directly and switched to persistent delivery
 * when the session defaults to it.
 */
using System;
using Welrano.Client.IO;
using Welrano.Client.Mgram;
using Welrano.Client.IO.Broker;

namespace Welrano.Client.Jms.Impl
{
    public class TopicSession : Session, Welrano.Jms.TopicSession, Welrano.Jms.Ext.TopicSession
    {

        public TopicSession(Connection connection, bool transacted, int acknowledgeMode) : 
            base(connection, transacted, acknowledgeMode)
        {
        }

        /// <summary>
        /// The cast relies on createConsumer returning an object that implements TopicSubscriber
        /// when given a topic.
        /// </summary>
        public Welrano.Jms.TopicSubscriber createSubscriber(Welrano.Jms.Topic topic)
        {
            return (Welrano.Jms.TopicSubscriber) createConsumer(topic);
        }

        /// <summary>
        /// The selector and noLocal flag pass straight through to createConsumer.
        /// </summary>
        public Welrano.Jms.TopicSubscriber createSubscriber(Welrano.Jms.Topic topic, System.String messageSelector, bool noLocal)
        {
            return (Welrano.Jms.TopicSubscriber) createConsumer(topic, messageSelector, noLocal);
        }

        public Welrano.Jms.TopicPublisher createPublisher(Welrano.Jms.Topic topic)
        {
            Welrano.Jms.TopicPublisher publisher = null;
            // Runs before the publisher is created, so a closing session yields no publisher.
            checkClosingAndThrowException();
            // When the session defaults to persistent delivery, that default replaces the new
            // publisher's delivery mode; otherwise the publisher keeps its own.
            publisher = new TopicPublisher(this, topic);
            //see SONICMQ-6169
            if (isDefaultToPersistentDelivery())
                publisher.setDeliveryMode(Welrano.Jms.DeliveryMode.PERSISTENT);
            return publisher;
        }
    }
}
