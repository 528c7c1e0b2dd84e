using System;
using Welrano.Client.IO;
using Welrano.Client.Mgram;
using Welrano.Client.Jms;
namespace Welrano.Client.Jms.Impl
{
    /// <summary>
    /// A temporary topic registered on its Connection when constructed. Unlike TemporaryQueue, it
    /// always records the routing node name and checks no name uniqueness.
    /// </summary>
    public class TemporaryTopic : Welrano.Client.Jms.Impl.Topic, Welrano.Jms.TemporaryTopic, Welrano.Jms.Topic, Welrano.Jms.Destination
    {
        private Connection m_connection;
        private static System.String JMS_TEMPORARY_TOPIC_APPID_SUFFIX = "TemporaryTopics";

        internal bool isDeleted()
        {
            return m_deleted;
        }
        static TemporaryTopic()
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
        /// Static field initializers run before the static constructor body, so this null does not
        /// overwrite the provider set above.
        /// </summary>
        private static System.Security.Cryptography.RNGCryptoServiceProvider m_randomServiceProvider = null;

        private static int nextRandomInt()
        {
            byte[] rndBytes = new byte[4];
            m_randomServiceProvider.GetBytes(rndBytes);
            int rndInt = BitConverter.ToInt32(rndBytes, 0);
            //GUID not used due to max length of queue name.
            return rndInt;
        }

        public TemporaryTopic(Session session):base(createTemporaryTopicName(session), true)
        {
            m_connection = session.m_connection;
            m_connection.addTemporaryTopic(getTopicName(), this);
            Welrano.Client.IO.Broker.IOBrokerConnection brokerConn = (Welrano.Client.IO.Broker.IOBrokerConnection) m_connection.m_ioChannel.m_brokerConnection;
            m_routingNodeName = brokerConn.getRoutingNodeName();
        }

        private static System.String createTemporaryTopicName(Session session)
        {
            // Parts are joined without dots. Example: uid "u1", appId "a1" and random 42 give
            // "$ISYS.USERS.TemporaryTopicsu1a142".
            return "$ISYS.USERS." + JMS_TEMPORARY_TOPIC_APPID_SUFFIX + session.m_connection.m_ioChannel.getUid() + session.m_connection.m_ioChannel.getAppId() + nextRandomInt();
        }

        private bool m_deleted = false;

        public void  delete()
        {
            // m_deleted is set even when the connection was already cleared, so repeated calls
            // only set it again. If removal throws, the topic stays undeleted and keeps its
            // connection.
            if (m_connection != null)
            {
                m_connection.removeTemporaryTopic(getTopicName());
            }
            m_connection = null;
            m_deleted = true;
        }

        /// <summary>
        /// Extesion to the jms TemporaryTopic which deletes the temp topic.
        /// </summary>
        public void deleteTempTopic()
        {
            delete();
        }

        /// <summary>
        /// True when the connection holds no temporary topic under this name.
        /// </summary>
        internal static System.Boolean isNameUnique(System.String name, Connection connection)
        {
            System.Object temporaryDestinationObject = null;
            temporaryDestinationObject = connection.getTemporaryTopic(name);
            if (temporaryDestinationObject != null)
            {
                return false;
            }
            
            return true;
        }
    }
}
