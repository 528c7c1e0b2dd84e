using System;
using Welrano.Client.Jms.Impl;

namespace Welrano.Client.Jms.Impl 
{
    /// <summary> 
    /// <p>A <CODE>Queue</CODE> object specifies a message address that a JMS provider is to
    /// use to determine the destination a message. A client uses a Queue
    /// object to address the messages a producer is to send and to specify
    /// the messages a consumer consumes.</p>
    /// 
    /// <p>In the case of a Queue, the JMS provider identifies the queue using its name.</p>
    /// 
    /// @see         Welrano.Jms.Session#createQueue
    /// @see         Welrano.Jms.Topic
    /// 
    /// </summary>
    /// 

    public class Queue : Welrano.Jms.Queue, Welrano.Jms.Destination 
    {        
               
        new public virtual String getQueueName() 
        { 
            return m_queueName; 
        }
        
        
        public virtual String toString() 
        { 
            return m_queueName; 
        }


        protected String m_queueName = null;
        protected String m_routingNodeName = null;

        /// <summary>
        /// Leaves the name null, so every getter then returns null.
        /// </summary>
        public Queue () 
        {

        }
        public Queue (String queueName) 
            : this (queueName, false)
        {
        }

        public Queue (String queueName, Boolean isInternalName) 
        {
            // Internal names and temporary queues skip all validation and leave the routing node
            // name null.
            if (!isInternalName && !DestUtil.isTemporaryQueue(DestUtil.getDestinationName(queueName))) 
            {
                // The last "::" splits the name, so "a::b::q" gives routing name "a::b" and queue
                // name "q".
                int index = queueName.LastIndexOf("::");
                if (index == -1) 
                {
                    DestUtil.validateQueueName(queueName);
                    m_routingNodeName = null;
                } 
                else 
                {
                    m_routingNodeName = queueName.Substring(0, index);
                    DestUtil.validateRoutingName(m_routingNodeName);
                    DestUtil.validateQueueName(queueName.Substring(index + 2));
                }
            }
            // The name is stored whole, routing prefix included, so getQueueName, getFullName and
            // toString all return it as given.
            m_queueName = queueName;
        }

        public virtual String getFullName() 
        {
            return m_queueName;
        }

        private String getRoutingNodeName() 
        {
            return m_routingNodeName;
        }

        
    }
}
