/*
 * Holds a topic's name and its optional routing node. Names supplied by callers are validated,
 * with "::" separating a routing node from the topic part, while internal names and
 * temporary-topic names are stored without checks. getTopicName and toString both return the
 * stored name unchanged, including any routing prefix.
 */
using System;
using Welrano.Client.IO;
namespace Welrano.Client.Jms.Impl
{
    public class Topic:Welrano.Jms.Topic, Welrano.Jms.Destination
    {
        public virtual System.String getTopicName()
        {
            return subjectString;
        }

        virtual public System.String toString()
        {
            return subjectString;
        }

        private System.String subjectString = null;
        /// <summary>
        /// Protected so subclasses can set it; null means the topic has no routing node.
        /// </summary>
        protected System.String m_routingNodeName = null;

        /// <summary>
        /// Leaves the name null.
        /// </summary>
        public Topic()
        {}

        /// <summary>
        /// Treats the name as caller-supplied, so it goes through validation.
        /// </summary>
        public Topic(System.String topicName):this(topicName, false)
        {}

        public Topic(System.String topicName, bool isInternalName)
        {
            if (!isInternalName && !DestUtil.isTemporaryTopic(DestUtil.getDestinationName(topicName)))
            {
                // The last "::" decides the split: "nodeA::orders" gives pos 5 and validates
                // "orders" as the topic part, while the routing part comes from
                // DestUtil.getRoutingName.
                int pos = topicName.LastIndexOf("::");
                if (pos == - 1)
                {
                    DestUtil.validateTopicName(topicName);
                    m_routingNodeName = null;
                }
                else
                {
                    m_routingNodeName = DestUtil.getRoutingName(topicName);
                    DestUtil.validateRoutingName(m_routingNodeName);
                    DestUtil.validateTopicName(topicName.Substring(pos + 2));
                    // A group prefix cannot be combined with a routing node, so such a name throws
                    // InvalidDestinationException.
                    if (DestUtil.hasGroupPrefix(topicName, 0))
                    {
                        throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("TOPIC_INVALID_GROUP_ROUTING_COMBINATION"));
                    }
                }
            }
            subjectString = topicName;
        }

        internal System.String getRoutingNodeName()
        {
            return m_routingNodeName;
        }
    }
}
