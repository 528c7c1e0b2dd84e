using System.Collections;

using Welrano.Client.SonicSystem;
using Welrano.Jms;

namespace Welrano.Client.Jms.Impl {
    /**
    * A Client's XAConnection.
    */
    /// <summary>
    /// XAConnection class.
    ///
    ///
    /// the javax.jms.XAConnection interface specifies a standard JMS Client's way of serving and consuming JMS messages
    /// using an XA-aware JMS service.
    ///
    /// One would use XAConnection if due to the transaction manager this connection is participating in it's to be
    /// serialized with other XAConnnection
    /// objects (parent of XAQueueConnection and XATopicConnection).
    ///
    /// </summary>
    public class XAConnection : Connection, Welrano.Jms.Ext.XAConnection {
        /// <summary>
        /// These defaults are used only by the parameterless session factory methods below.
        /// </summary>
        private const bool defaultTransactMode      = true;
        private const int  defaultAcknowledgeMode   = 1;

        /// <summary>
        /// Constructor for the XAConnection class.
        /// </summary>
        /// <param name="brokerURL">
        /// The url of the broker to connect to.
        /// </param>
        /// <param name="connectID">
        /// The channel to connect via.
        /// </param>
        /// <param name="username">
        /// The name of the user.
        /// </param>
        /// <param name="password">
        /// The password to validate the user.
        /// </param>
        /// <param name="factory">
        /// The factory that created the connection.
        /// </param>
        /// <param name="env">
        /// Any environment variables to be set.
        /// </param>
        public XAConnection(string brokerURL, string connectID,
                            string username, string password,
                            Welrano.Jms.ConnectionFactory factory, 
                            System.Collections.Hashtable env)
            : base(brokerURL, connectID,
                   username, password,
                   ((Welrano.Jms.Ext.ConnectionFactory) factory).getClientID(),
                   env) {
        }


    
        /// <summary>
        /// From the javax.jms.XAConnection interface:  Gets the JMS connection associated with this XAConnection
        /// </summary>
        /// <returns>
        /// The Connection object associated with this XAConnection,
        /// in this case the XAConnection itself.
        /// </returns>
        public Welrano.Jms.Connection getConnection() {
            // This object serves as both the XA connection and the plain connection.
            return this;
        }

        
        
        /// <summary>
        /// From the javax.jms.XAConnection interface:
        /// Creates an XASession.
        /// </summary>
        /// <returns></returns>
        public Welrano.Jms.XASession createXASession() {
            // The transaction mode and acknowledge mode come from the constants above.
            return createXASession(defaultTransactMode, defaultAcknowledgeMode);
        }
        
        /// <summary>@exclude.</summary>
        public Welrano.Jms.XASession createXASession(bool transacted, int acknowledgeMode) {
            // Each call builds a new session bound to this connection. Sessions are not cached or
            // shared.
            XASession session = new XASession(this, transacted, acknowledgeMode);
            return session;
        }
    }
}
