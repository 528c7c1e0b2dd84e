using System;
using System.Collections;

using Welrano.Jms;

namespace Welrano.Jms.Cf.Impl
{
	using Welrano.Client.Jms.Impl;
	using Welrano.Jms.Ext;


	/// <summary>
	/// The <code>XATopicConnectionFactory</code> interface extends the
	/// <code>TopicConnectionFactory</code> interface to provide
	/// <code>XATopicConnection</code> objects.
	/// </summary>
	public class XATopicConnectionFactory : TopicConnectionFactory, Welrano.Jms.Ext.XATopicConnectionFactory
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
			// Same value as the default user read by the no-argument create methods.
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

		/// <summary>
		/// Only subclasses or this assembly can build the factory straight from an environment
		/// table.
		/// </summary>
		protected internal XATopicConnectionFactory(Hashtable env) : base(env)
		{
		}

		/// <summary>
		/// Defaults the broker URL to "localhost".
		/// </summary>
		public XATopicConnectionFactory() : this("localhost")
		{
		}

		public XATopicConnectionFactory(String brokerURL) : base(brokerURL)
		{
		}

		public XATopicConnectionFactory(String brokerURL, String connectID, String defaultUserName, String defaultPassword) : base(brokerURL, connectID, defaultUserName, defaultPassword)
		{
		}

		/// <summary>
		/// Create XATopicConnection with default userName and password.
		/// </summary>
		public virtual Welrano.Jms.XATopicConnection createXATopicConnection()
		{
			// Null defaults become empty strings before reaching the two-argument overload.
			return createXATopicConnection((getDefaultUser() == null ? "" : getDefaultUser()), (getDefaultPassword() == null ? "" : getDefaultPassword()));
		}

		/// <summary>
		/// Create XATopicConnection with Username and password.
		/// </summary>
		public virtual Welrano.Jms.XATopicConnection createXATopicConnection(String userName, String password)
		{
			// Load balancing must be off for XA clients; this throws before checkSPILoginBind
			// runs.
			if (getLoadBalancing())
			{
				throw JMSExceptionUtil.createJMSException("load-balancing should not be turned on for XA client.", null);
			}

			checkSPILoginBind();

			return new Welrano.Client.Jms.Impl.XATopicConnection(getBrokerURL(), getConnectID(), userName, password, this, env);
		}

		/// <summary>
		/// Create a XAConnection
		/// </summary>
		public virtual Welrano.Jms.XAConnection createXAConnection()
		{
			// Builds a plain XAConnection rather than an XATopicConnection; nulls still become
			// empty strings.
			return createXAConnection((getDefaultUser() == null ? "" : getDefaultUser()), (getDefaultPassword() == null ? "" : getDefaultPassword()));
		}

		/// <summary>
		/// Create a XAConnection
		/// </summary>
		public virtual Welrano.Jms.XAConnection createXAConnection(String userName, String password)
		{
			// Same load-balancing check and login-bind order as createXATopicConnection.
			if (getLoadBalancing())
			{
				throw JMSExceptionUtil.createJMSException("load-balancing should not be turned on for XA client.", null);
			}

			checkSPILoginBind();

			return new Welrano.Client.Jms.Impl.XAConnection(getBrokerURL(), getConnectID(), userName, password, this, env);
		}
	}
}
