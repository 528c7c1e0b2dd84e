/*
 * Adds queue connections to ConnectionFactory. Every constructor only forwards to the base, so the
 * settings table and its seeded defaults are the same. createQueueConnection repeats the base
 * create steps: it binds the login SPI into env, fills unset default credentials with empty
 * strings, and then builds a QueueConnection over the shared table.
 */
using System;
using System.Collections;

namespace Welrano.Jms.Cf.Impl
{
	/// <summary>
	/// A ConnectionFactory that also creates QueueConnections.
	/// </summary>
	public class QueueConnectionFactory : ConnectionFactory, Welrano.Jms.QueueConnectionFactory
	{
		protected internal QueueConnectionFactory(Hashtable env) : base(env)
		{
		}

		public QueueConnectionFactory() : this("localhost")
		{
		}

		public QueueConnectionFactory(String brokerURL) : base(brokerURL)
		{
		}

		public QueueConnectionFactory(String brokerURL, String connectID, String defaultUserName, String defaultPassword) : base(brokerURL, connectID, defaultUserName, defaultPassword)
		{
		}

		public virtual Welrano.Jms.QueueConnection createQueueConnection()
		{
			return createQueueConnection(getDefaultUser() ?? "", getDefaultPassword() ?? "");
		}

		public virtual Welrano.Jms.QueueConnection createQueueConnection(String userName, String password)
		{
			checkSPILoginBind();
			return new Welrano.Client.Jms.Impl.QueueConnection(getBrokerURL(), getConnectID(), userName, password, getClientID(), env);
		}
	}
}
