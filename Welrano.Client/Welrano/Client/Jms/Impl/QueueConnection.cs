using System;
using System.Collections;
using Welrano.Client.Jms.IO;
using Welrano.Client.Jms;

namespace Welrano.Client.Jms.Impl
{
	/// <summary> 
	/// This is a QueueConnection implementation
	/// 
	/// </summary>
    [CLSCompliant(false)]
	public class QueueConnection:Connection, Welrano.Jms.Ext.QueueConnection, Welrano.Jms.QueueConnection
	{
		/// <summary>
		/// Create a QueueConnection
		/// </summary>
		/// <param name="brokerURL">URL of the broker</param>
		/// <param name="connectID">private agent name to identify the connection</param>
		/// <param name="username">username for authentication</param>
		/// <param name="password">password for authentication</param>
		public QueueConnection(System.String brokerURL, System.String connectID, System.String username, System.String password)
            : this(brokerURL, connectID, username, password, null, null)
		{
            // base handles rest
		}


		/// <summary>
		/// Create a QueueConnection
		/// </summary>
		/// <param name="brokerURL">URL of the broker</param>
		/// <param name="connectID">private agent name to identify the connection</param>
		/// <param name="username">username for authentication</param>
		/// <param name="password">password for authentication</param>
		/// <param name="clientID">ClientID, already set for this connection</param>
        /// <param name="env">hashtable containing other settings for the connection (e.g. connect.MaxReconnectAttempts)</param>
		public QueueConnection(System.String brokerURL, System.String connectID, System.String username, System.String password, System.String clientID, System.Collections.Hashtable env)
            :base(brokerURL, connectID, username, password, clientID, env)
        {
            // base handles rest
		}

		/// <summary> 
		/// Create a QueueSession
		/// </summary>
		/// 
		/// <param name="transacted">if true, session is transacted</param>
		/// 
		/// <param name="acknowledgeMode"> indicating how message acknowledgment 
		/// for this session will be handled.
		/// </param>
		/// 
		/// <returns> a QueueSession object using above parameters
		/// 
		/// </returns>
		public Welrano.Jms.QueueSession createQueueSession(System.Boolean transacted, System.Int32 acknowledgeMode)
		{
            // This runs before the session is built, so if checkClosed throws, no QueueSession is
            // created for this connection.
            checkClosed();
            // Every call returns a new session bound to this connection, with nothing cached or
            // reused between calls. The transacted and acknowledgeMode values are passed through
            // exactly as given, since this method does not check them.
            return new QueueSession(this, transacted, acknowledgeMode);
		}

	}
}
