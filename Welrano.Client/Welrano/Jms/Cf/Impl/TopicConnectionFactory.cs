/*
 * Adds topic connections to ConnectionFactory. Every constructor only forwards to the base, so the
 * settings table and its seeded defaults are the same. createTopicConnection repeats the base
 * create steps: it binds the login SPI into env, fills unset default credentials with empty
 * strings, and then builds a TopicConnection over the shared table.
 */
using System;
using System.Collections;

namespace Welrano.Jms.Cf.Impl
{
	/// <summary>
	/// A ConnectionFactory that also creates TopicConnections.
	/// </summary>
	public class TopicConnectionFactory : ConnectionFactory, Welrano.Jms.TopicConnectionFactory
	{
		protected internal TopicConnectionFactory(Hashtable env) : base(env)
		{
		}

		public TopicConnectionFactory() : this("localhost")
		{
		}

		public TopicConnectionFactory(String brokerURL) : base(brokerURL)
		{
		}

		public TopicConnectionFactory(String brokerURL, String connectID, String defaultUserName, String defaultPassword) : base(brokerURL, connectID, defaultUserName, defaultPassword)
		{
		}

		public virtual Welrano.Jms.TopicConnection createTopicConnection()
		{
			return createTopicConnection(getDefaultUser() ?? "", getDefaultPassword() ?? "");
		}

		public virtual Welrano.Jms.TopicConnection createTopicConnection(String userName, String password)
		{
			checkSPILoginBind();
			return new Welrano.Client.Jms.Impl.TopicConnection(getBrokerURL(), getConnectID(), userName, password, getClientID(), env);
		}
	}
}
