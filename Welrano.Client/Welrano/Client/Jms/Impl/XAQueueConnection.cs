using System.Collections;

using Welrano.Client.SonicSystem;
using Welrano.Jms;

namespace Welrano.Client.Jms.Impl
{
    /// <summary>
    /// XAConnection class.
    ///
    ///
    /// the javax.jms.XAConnection interface specifies a standard JMS Client's way of serving and consuming JMS messages
    /// using an XA-aware JMS service.
    ///
    /// This class works like a XAConnection class, except for it is using Queue-based JMS API.
    ///
    /// </summary>
    public class XAQueueConnection : QueueConnection, Welrano.Jms.Ext.XAQueueConnection {
        /// <summary>
        /// These defaults are used only by the parameterless session methods in this class.
        /// </summary>
        private const bool defaultTransactMode = true;
        private const int defaultAcknowledgeMode = 1;

        /// <summary>
        /// Constructor for XAQueueConnection class.
        /// </summary>
        /// <param name="brokerURL">
        /// The URL of the broker to connect to.
        /// </param>
        /// <param name="connectID">
        /// The channelname to connect to.
        /// </param>
        /// <param name="username">
        /// The name of the user.
        /// </param>
        /// <param name="password">
        /// The password to validate the user.
        /// </param>
        /// <param name="factory">
        /// The factory that created this instance.
        /// </param>
        /// <param name="env">
        /// Any environment parameters to be set at this
        /// level.
        /// </param>
        public XAQueueConnection(string brokerURL, string connectID, string username, string password, Welrano.Jms.ConnectionFactory factory, System.Collections.Hashtable env)
            : base(brokerURL, connectID, username, password, ((Welrano.Jms.Ext.ConnectionFactory) factory).getClientID(), env) {
        }

        /// <summary>
        /// From the javax.jms.XAQueueConnection interface:
        /// Creates an XAQueueSession.
        /// </summary>
        /// <returns>
        /// An XASession object.
        /// </returns>
        public Welrano.Jms.XAQueueSession createXAQueueSession()
        {
            // The transaction mode and acknowledge mode come from the constants above.
            Welrano.Jms.XAQueueSession returnJMSObject = createXAQueueSession(defaultTransactMode, defaultAcknowledgeMode);
            return returnJMSObject;
        }

        /// <summary>
        /// Overridden method of javax.jms.XAQueueConnection for better
        /// type checking in code calling this XA equivalent of
        /// javax.jms.QueueConnection.
        /// </summary>
        /// <returns>
        /// Returns the QueueConnection of this object,
        /// </returns>
        public Welrano.Jms.QueueConnection getQueueConnection()
        {
            // This object serves as the queue connection itself, so no separate connection exists.
            return this;
        }

        /// <summary>
        /// From the javax.jms.XAQueueConnection interface:  Gets the JMS connection
        /// associated with this XAConnection 
        /// </summary>
        /// <returns>
        /// The Connection object associated with this XAConnection,
        /// in this case the XAConnection itself.
        /// </returns>
        public Welrano.Jms.Connection getConnection()
        {
            // This returns the same instance as getQueueConnection.
            return this;
        }
        
        
        /// <summary>
        /// From the javax.jms.XAConnection interface:
        /// Creates an XASession.
        /// </summary>
        /// <returns></returns>
        public Welrano.Jms.XASession createXASession() {
            return createXASession(defaultTransactMode, defaultAcknowledgeMode);
        }
        
        /// <summary>@exclude.</summary>
        internal Welrano.Jms.XASession createXASession(bool transacted, int acknowledgeMode) {
            // Unlike XAConnection, this overload is internal. Outside the assembly, only the
            // default-mode overload can be called.
            XASession session = new XASession(this, transacted, acknowledgeMode);
            return session;
        }         

        /// <summary>@exclude.</summary>
        internal Welrano.Jms.XAQueueSession createXAQueueSession(bool transacted, int acknowledgeMode) {
            // Each call builds a new queue session bound to this connection.
            XAQueueSession session = new XAQueueSession(this, transacted, acknowledgeMode);
            return session;
        }
    }
}
