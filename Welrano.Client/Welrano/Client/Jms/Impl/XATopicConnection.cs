using System.Collections;

using Welrano.Client.SonicSystem;
using Welrano.Jms;

namespace Welrano.Client.Jms.Impl {
    /// <summary>
    /// XAConnection class.
    ///
    ///
    /// the javax.jms.XAConnection interface specifies a standard JMS Client's way of serving and consuming JMS messages
    /// using an XA-aware JMS service.
    ///
    /// This class works like a XAConnection class, except for it is using Topic-based JMS API.
    ///
    /// </summary>
    public class XATopicConnection : TopicConnection, Welrano.Jms.Ext.XATopicConnection {
        /// <summary>
        /// These defaults are used only by the parameterless session methods in this class.
        /// </summary>
        private const bool defaultTransactMode = true;
        private const int defaultAcknowledgeMode = 1;

        /// <summary>
        /// The factory must be a Welrano.Jms.Ext.ConnectionFactory, or the cast throws before the
        /// base constructor runs. The client ID is read from that factory.
        /// </summary>
        public XATopicConnection(string brokerURL, string connectID, string username, string password, Welrano.Jms.ConnectionFactory factory, System.Collections.Hashtable env)
       : base(brokerURL, connectID, username, password, ((Welrano.Jms.Ext.ConnectionFactory)factory).getClientID(), env){
        }
        /// <summary>
        /// From the javax.jms.XATopicConnection interface:
        /// Creates an XATopicSession.
        /// </summary>
        /// <returns>
        /// An XATopicSession object.
        /// </returns>
        public Welrano.Jms.XATopicSession createXATopicSession() {
            // The transaction mode and acknowledge mode come from the constants above.
            Welrano.Jms.XATopicSession returnJMSObject = createXATopicSession(defaultTransactMode, defaultAcknowledgeMode);
            return returnJMSObject;
        }

        /// <summary>
        /// Overridden method of javax.jms.XATopicConnection for better
        /// type checking in code calling this XA equivalent of
        /// javax.jms.TopicConnection.
        /// </summary>
        /// <returns>
        /// Returns the TopicConnection of this object,
        /// </returns>
        public Welrano.Jms.TopicConnection getTopicConnection() {
            // This object serves as the topic connection itself.
            return this;
        }

        /// <summary>
        /// From the javax.jms.XAConnection interface:  Gets the JMS connection associated with this XAConnection 
        /// </summary>
        /// <returns></returns>
        public Welrano.Jms.Connection getConnection() {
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
            // This overload is internal, so outside callers get only the default modes.
            XASession session = new XASession(this, transacted, acknowledgeMode);
            return session;
        }         

        /// <summary>@exclude.</summary>
        internal Welrano.Jms.XATopicSession createXATopicSession(bool transacted, int acknowledgeMode) {
            // Each call builds a new topic session bound to this connection.
            XATopicSession session = new XATopicSession(this, transacted, acknowledgeMode);
            return session;
        }
    }
}
