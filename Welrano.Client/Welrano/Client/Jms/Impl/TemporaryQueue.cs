/*
 * Creates, names, registers and deletes connection-scoped temporary queues. A name is built from
 * the I/O channel's uid and app id plus a random int from a shared RNGCryptoServiceProvider,
 * optionally followed by a caller's unique id. setupTempQueue then checks that the connection
 * holds no temporary queue of that name, records the routing node for global queues, and registers
 * the queue with the connection. delete unregisters the queue and drops the connection reference,
 * and generateUniqueName keeps drawing random names until isNameUnique finds one that is free.
 */
using System;
using Welrano.Client.IO;

namespace Welrano.Client.Jms.Impl
{
    public class TemporaryQueue:Queue, Welrano.Jms.Queue, Welrano.Jms.TemporaryQueue, Welrano.Jms.Destination
    {
        /// <summary>
        /// A global queue is addressed as routingNode::queueName, e.g. "nodeA::q1"; a non-global
        /// queue uses the bare queue name.
        /// </summary>
        override public String getFullName()
        {
            if (isGlobal())
            {
                return m_routingNodeName + "::" + m_queueName;
            }
            return m_queueName;
        }

        public bool isGlobal()
        {
            return m_isGlobal;
        }
        /// <summary>
        /// Set in setupTempQueue and nulled by a successful delete, which makes later delete calls
        /// no-ops.
        /// </summary>
        private Connection m_connection;
        private bool m_isGlobal;

        private static System.Security.Cryptography.RNGCryptoServiceProvider m_randomServiceProvider = null;
        static TemporaryQueue()
        {
            //Note .Net (v1.0) by default apparently does not have a "true" random number generator
            //in the class System.Security.Cryptography. In this situation we need to extend the
            //RandomNumberGenerator (abstract) class and override the method getNextBytes() to provide
            //our own random number generator. The current solution is to use the 
            //System.Security.Cryptography.RNGCryptoServiceProvider which does provide a "To the
            //extent possible, cryptographically strong random values." See:
            // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpref/html/frlrfSystemSecurityCryptographyRNGCryptoServiceProviderClassTopic.asp
            //And also see SONICMQ-2294
            //Basically this is only a problem in our rare "no security" mode (Stand alone)
            m_randomServiceProvider = new System.Security.Cryptography.RNGCryptoServiceProvider();
        }

        /// <summary>
        /// BitConverter turns the four random bytes into a signed int, so the value can be negative
        /// and the name can then contain a minus sign.
        /// </summary>
        private static int nextRandomInt()
        {
            byte[] rndBytes = new byte[4];
            m_randomServiceProvider.GetBytes(rndBytes);
            int rndInt = BitConverter.ToInt32(rndBytes, 0);
            //GUID not used due to max length of queue name.
            return rndInt;
        }

        /// <summary>
        /// The name is built in the base-constructor call, before uniqueId is validated; the -1 max
        /// size is passed through to addTemporaryQueue.
        /// </summary>
        public TemporaryQueue(Session qSession, bool isGlobal, System.String uniqueId):base(createTemporaryQueueName(qSession, uniqueId), true)
        {
            if (uniqueId != null)
            {
                DestUtil.validateQueueName(uniqueId);
            }
            setupTempQueue(null, qSession, - 1, isGlobal);
        }

        public TemporaryQueue(Session qSession, System.String uniqueId, int maxSize, bool isGlobal):base(createTemporaryQueueName(qSession, uniqueId), true)
        {
            if (uniqueId != null)
            {
                DestUtil.validateQueueName(uniqueId);
            }
            setupTempQueue(null, qSession, maxSize, isGlobal);
        }

        private static System.String createTemporaryQueueName(Session qSession, System.String uniqueId)
        {

            // Layout: $ISYS.USERS.TemporaryQueues.<uid>.<appId>.*.*.<random><uniqueId>; a random
            // value of 123 with uniqueId "abc" gives a last segment of "123abc".
            return "$ISYS.USERS.TemporaryQueues." + qSession.m_connection.m_ioChannel.getUid() + "." + qSession.m_connection.m_ioChannel.getAppId() + "." + "*" + "." + "*" + "." + (uniqueId != null?nextRandomInt() + uniqueId:"" + nextRandomInt());
        }

        /// <summary>
        /// Constructors that take an explicit name skip the unique-id validation and pass the name
        /// to the base unchanged.
        /// </summary>
        public TemporaryQueue(System.String name, Session qSession, bool isGlobal):base(name, true)
        {
            setupTempQueue(name, qSession, - 1, isGlobal);
        }

        public TemporaryQueue(System.String name, Session qSession, int maxSize, bool isGlobal):base(name, true)
        {
            setupTempQueue(name, qSession, maxSize, isGlobal);
        }

        /// <summary>
        /// qName is replaced by getQueueName() whenever that call succeeds; the passed value (null
        /// for the uniqueId constructors) is kept only if it throws JMSException. The uniqueness
        /// check runs before registration, so a clash throws QUEUE_NAME_ALREADY_EXISTS without
        /// adding anything to the connection.
        /// </summary>
        private void  setupTempQueue(System.String qName, Session qSession, int maxSize, bool isGlobal)
        {
            m_connection = qSession.m_connection;
            m_isGlobal = isGlobal;
            try
            {
                qName = getQueueName();
            }
            catch (Welrano.Jms.JMSException)
            {
            }
            
            System.Boolean unique = isNameUnique(qName, m_connection);
            if (!unique)
            {
                throw JMSExceptionUtil.createJMSException("QUEUE_NAME_ALREADY_EXISTS", null);
            }
            if (m_isGlobal)
            {
                // Only global queues need the routing node, which getFullName prepends to the
                // name.
                Welrano.Client.IO.Broker.IOBrokerConnection brokerConn = (Welrano.Client.IO.Broker.IOBrokerConnection) qSession.m_connection.m_ioChannel.m_brokerConnection;
                m_routingNodeName = brokerConn.getRoutingNodeName();
            }
            m_connection.addTemporaryQueue(qName, this, maxSize);
        }

        /// <summary>
        /// Unregisters the queue from its connection. A JMSException is swallowed on a
        /// fault-tolerant connection and rethrown otherwise, and the connection reference is
        /// cleared only when no exception propagates.
        /// </summary>
        public virtual void  delete()
        {
            try
            {
                if (m_connection != null)
                {
                    m_connection.removeTemporaryQueue(getQueueName());
                }
            }
            catch (Welrano.Jms.JMSException e)
            {
                if (!m_connection.isFaultTolerant())
                    throw e;
            }
            m_connection = null;
        }

        /// <summary>
        /// Extension to Jms's TemporaryQueue interface.
        /// Delete this temp queue. Any undelivered messages are lost.
        /// </summary>
        public void deleteTempQueue()
        {
            delete();
        }

        /// <summary>
        /// Keeps drawing random suffixes until the connection has no temporary queue of that name;
        /// the loop has no retry limit.
        /// </summary>
        internal static System.String generateUniqueName(QueueSession qSession, System.String uniqueId)
        {
            System.Boolean unique = false;
            System.String tempQueueName = null;
            System.String uriisys = "$ISYS.USERS.TemporaryQueues." + qSession.m_jconnection.m_ioChannel.getUid() + "." + qSession.m_jconnection.m_ioChannel.getAppId() + "." + "*" + "." + "*";
            while (unique == false)
            {
                if (uniqueId == null)
                {
                    tempQueueName = uriisys + "." + nextRandomInt();
                }
                else
                {
                    tempQueueName = uriisys + "." + nextRandomInt() + uniqueId;
                }
                unique = isNameUnique(tempQueueName, qSession.m_jconnection);
            }
            return tempQueueName;
        }

        /// <summary>
        /// A name counts as unique when getTemporaryQueue returns null for it on this connection.
        /// </summary>
        internal static System.Boolean isNameUnique(System.String name, Connection connection)
        {
            System.Object temporaryDestinationObject = null;
            temporaryDestinationObject = connection.getTemporaryQueue(name);
            if (temporaryDestinationObject != null)
            {
                return false;
            }
            
            return true;
        }
    }
}
