using System;
using System.Collections;

using Welrano.Jms;

namespace Welrano.Jms.Cf.Impl
{
	using Welrano.Client.Jms.Impl;
	using Welrano.Jms.Ext;

	/// <summary>
	/// The <code>XAQueueConnectionFactory</code> interface extends the
	/// <code>QueueConnectionFactory</code> interface to provide
	/// <code>XAQueueConnection</code> objects.
	/// </summary>
	public class XAQueueConnectionFactory : QueueConnectionFactory, Welrano.Jms.Ext.XAQueueConnectionFactory
	{
		/// <summary>
		/// Get the user name used for authentication
		/// </summary>
		public virtual String getUserName()
		{
			return getDefaultUser();
		}

		/// <summary>
		/// Sets the user name used for authentication
		/// </summary>
		public virtual void setUserName(String username)
		{
			// The user name is the factory's default user, which createXAConnection and
			// createXAQueueConnection use when called with no arguments.
			setDefaultUser(username);
		}

		/// <summary>
		/// Get the user password used for authentication
		/// </summary>
		public virtual String getPassword()
		{
			return getDefaultPassword();
		}

		/// <summary>
		/// Set the user password used for authentication
		/// </summary>
		public virtual void setPassword(String password)
		{
			setDefaultPassword(password);
		}

		protected internal XAQueueConnectionFactory(Hashtable env) : base(env)
		{
		}

		/// <summary>
		/// With no broker URL given, the factory points at "localhost".
		/// </summary>
		public XAQueueConnectionFactory() : this("localhost")
		{
		}

		public XAQueueConnectionFactory(String brokerURL) : base(brokerURL)
		{
		}

		public XAQueueConnectionFactory(String brokerURL, String connectID, String defaultUserName, String defaultPassword) : base(brokerURL, connectID, defaultUserName, defaultPassword)
		{
		}

		/// <summary>
		/// Create a XAConnection
		/// </summary>
		public virtual Welrano.Jms.XAConnection createXAConnection()
		{
			// A null default user or password is passed on as an empty string, so the two-argument
			// overload never gets null from here.
			return createXAConnection((getDefaultUser() == null ? "" : getDefaultUser()), (getDefaultPassword() == null ? "" : getDefaultPassword()));
		}

		public virtual Welrano.Jms.XAConnection createXAConnection(String userName, String password)
		{
			// XA connections are refused while load balancing is on; this check comes before
			// checkSPILoginBind, so that call is skipped when this throws.
			if (getLoadBalancing())
			{
				throw JMSExceptionUtil.createJMSException("load-balancing should not be turned on for XA client.", null);
			}

			checkSPILoginBind();

			// Each connection is given this factory and its env table.
			return new Welrano.Client.Jms.Impl.XAConnection(getBrokerURL(), getConnectID(), userName, password, this, env);
		}

		/// <summary>
		/// Create XAQueueConnection with default userName and password
		/// </summary>
		public virtual Welrano.Jms.XAQueueConnection createXAQueueConnection()
		{
			return createXAQueueConnection((getDefaultUser() == null ? "" : getDefaultUser()), (getDefaultPassword() == null ? "" : getDefaultPassword()));
		}

		/// <summary>
		/// Create XAQueueConnection with userName and password
		/// </summary>
		public virtual Welrano.Jms.XAQueueConnection createXAQueueConnection(String userName, String password)
		{
			if (getLoadBalancing())
			{
				throw JMSExceptionUtil.createJMSException("load-balancing should not be turned on for XA client.", null);
			}

			checkSPILoginBind();

			return new Welrano.Client.Jms.Impl.XAQueueConnection(getBrokerURL(), getConnectID(), userName, password, this, env);
		}

	}
}
