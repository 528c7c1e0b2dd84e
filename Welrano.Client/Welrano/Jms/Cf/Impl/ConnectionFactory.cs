/*
 * Keeps every connection setting in the env Hashtable and hands that table to each connection it
 * creates. Depending on the key, setters store strings, booleans or numbers. The private readers
 * flag and num convert whatever they find, so either form reads back, and an absent key yields the
 * caller's default. The two keys seeded by the constructor are instead unboxed directly. Broker
 * host, protocol and port have no keys of their own; they are parsed out of, and written back
 * into, the broker URL. Each create method resolves the login SPI class into an instance in env
 * before it builds the connection.
 */
using System;
using System.Collections;
using System.Reflection;

using Welrano.Client.Jms.Impl;
using Welrano.Client.SonicSystem;
using Sonic.Security.Pass.Client;
using Constants = Welrano.Jms.Ext.Constants;

namespace Welrano.Jms.Cf.Impl
{
	/// <summary>
	/// Creates Welrano connections. Every setting is kept in <code>env</code> under the key and
	/// with the type that the connection reads (see ConnectionProperties).
	/// </summary>
	public class ConnectionFactory : Welrano.Jms.Ext.ConnectionFactory
	{
		/// <summary>
		/// An absent key means the getter's default applies. Subclasses reach the same table and
		/// pass it to their own connection types.
		/// </summary>
		protected internal Hashtable env;

		protected internal ConnectionFactory(Hashtable env)
		{
			this.env = env;
			// the connection unboxes these two unconditionally
			if (env[ConnectionProperties.FAULT_TOLERANT_RECONNECT_TIMEOUT] == null)
				env[ConnectionProperties.FAULT_TOLERANT_RECONNECT_TIMEOUT] = 60;
			// The buffer size must be seeded as a long (0L, not 0): getClientTransactionBufferSize
			// unboxes with (long), which throws InvalidCastException on a boxed int.
			if (env[ConnectionProperties.CLIENT_TRANSACTION_BUFFER_SIZE] == null)
				env[ConnectionProperties.CLIENT_TRANSACTION_BUFFER_SIZE] = 0L;
		}

		public ConnectionFactory() : this("localhost")
		{
		}

		public ConnectionFactory(String brokerURL) : this(brokerURL, null, null, null)
		{
		}

		/// <summary>
		/// Each argument goes through put, so a null or empty URL, id, user or password leaves its
		/// key absent. getBrokerURL then returns null, while splitBrokerURL still falls back to
		/// localhost.
		/// </summary>
		public ConnectionFactory(String brokerURL, String connectID, String defaultUserName, String defaultPassword) : this(new Hashtable())
		{
			setBrokerURL(brokerURL);
			setConnectID(connectID);
			setDefaultUser(defaultUserName);
			setDefaultPassword(defaultPassword);
		}

		/// <summary>Stores a setting; null or "" removes it.</summary>
		private void put(String key, Object val)
		{
			// Only an empty string counts as empty here. A non-null object of any other type, such
			// as a credentials object, is stored as is.
			if (val == null || "".Equals(val))
				env.Remove(key);
			else
				env[key] = val;
		}

		private String str(String key)
		{
			return (String)env[key];
		}

		private bool flag(String key, bool dflt)
		{
			Object val = env[key];
			// Convert.ToBoolean accepts both the bools some setters store and the "True"/"False"
			// strings that setLoadBalancing, setSequential and setPersistentDelivery store. Any
			// other string throws FormatException.
			return val == null ? dflt : Convert.ToBoolean(val);
		}

		private long num(String key, long dflt)
		{
			Object val = env[key];
			// Convert.ToInt64 accepts boxed ints and longs as well as the digit strings stored by
			// the ping, monitor and prefetch setters. For example, setPrefetchCount(5) stores "5"
			// and getPrefetchCount reads back 5.
			return val == null ? dflt : Convert.ToInt64(val);
		}

		/// <summary>
		/// Loads the login SPI class named by setLoginSPI (from the setLoginSPILibrary assembly if set)
		/// and hands an instance of it to the connections under "login_spi_object".
		/// </summary>
		protected internal void checkSPILoginBind()
		{
			String className = getLoginSPI();
			// Every create method calls this, so a class set or cleared since the last connection
			// takes effect. With no class name, any earlier instance is dropped.
			if (className == null)
			{
				env.Remove(ConnectionProperties.LOGIN_SPI_OBJECT);
				return;
			}
			try
			{
				String library = str(ConnectionProperties.LOGIN_SPI_LIBRARY_NAME);
				// Without a library, Type.GetType needs an assembly-qualified name unless the type
				// lives in the calling assembly or mscorlib. With a library, Assembly.LoadFrom
				// loads the file at that path. Passing true makes a missing type throw rather than
				// return null.
				Type type = library == null ? Type.GetType(className, true) : Assembly.LoadFrom(library).GetType(className, true);
				// Activator needs a public parameterless constructor, and the class must implement
				// ILogin or the cast fails. Both failures land in the catch.
				env[ConnectionProperties.LOGIN_SPI_OBJECT] = (ILogin)Activator.CreateInstance(type);
			}
			catch (Exception e)
			{
				// Every failure, from a bad path to a missing type, surfaces as a JMS exception
				// whose message ends with the class name and which keeps the original cause.
				throw JMSExceptionUtil.createJMSException(prAccessor.getString("LOAD_CLASS_FAILED") + className, e);
			}
		}

		public virtual Welrano.Jms.Connection createConnection()
		{
			// Unset default credentials are passed as empty strings, not null.
			return createConnection(getDefaultUser() ?? "", getDefaultPassword() ?? "");
		}

		public virtual Welrano.Jms.Connection createConnection(String userName, String password)
		{
			checkSPILoginBind();
			// The connection receives env itself, including the SPI instance just stored under
			// LOGIN_SPI_OBJECT.
			return new Welrano.Client.Jms.Impl.Connection(getBrokerURL(), getConnectID(), userName, password, getClientID(), env);
		}

		public virtual String getUrlsOrUrl()
		{
			// A broker list, when set, wins over the single broker URL.
			return getConnectionURLs() ?? getBrokerURL();
		}

		public virtual String getLoginSPI() { return str(ConnectionProperties.LOGIN_SPI_CLASS_NAME); }
		public virtual void setLoginSPI(String className) { put(ConnectionProperties.LOGIN_SPI_CLASS_NAME, className); }
		public virtual void setLoginSPILibrary(String libraryName) { put(ConnectionProperties.LOGIN_SPI_LIBRARY_NAME, libraryName); }

		public virtual bool getSelectorAtBroker() { return flag(ConnectionProperties.SELECTOR_AT_BROKER, false); }
		public virtual void setSelectorAtBroker(bool val) { env[ConnectionProperties.SELECTOR_AT_BROKER] = val; }

		public virtual bool getDurableMessageOrder() { return flag(ConnectionProperties.DURABLE_SUBSCRIBER_MESSAGE_ORDER, false); }
		public virtual void setDurableMessageOrder(bool val) { env[ConnectionProperties.DURABLE_SUBSCRIBER_MESSAGE_ORDER] = val; }

		public virtual long getPingInterval() { return getPingIntervalLong(); }
		public virtual long getPingIntervalLong() { return num(ConnectionProperties.PING_INTERVAL, 0); }
		public virtual void setPingInterval(long interval) { setPingIntervalLong(interval); }
		public virtual void setPingIntervalLong(long interval) { env[ConnectionProperties.PING_INTERVAL] = interval.ToString(); }

		public virtual int getMonitorInterval() { return (int)num(ConnectionProperties.MONITOR_INTERVAL, 0); }
		public virtual void setMonitorInterval(int interval) { env[ConnectionProperties.MONITOR_INTERVAL] = interval.ToString(); }

		public virtual bool getFaultTolerant() { return flag(ConnectionProperties.FAULT_TOLERANT, false); }
		public virtual void setFaultTolerant(bool val) { env[ConnectionProperties.FAULT_TOLERANT] = val; }

		/// <summary>
		/// Unboxes with no default. The constructor guarantees that the key holds an int, and the
		/// setter only ever stores one.
		/// </summary>
		public virtual int getFaultTolerantReconnectTimeout() { return (int)env[ConnectionProperties.FAULT_TOLERANT_RECONNECT_TIMEOUT]; }
		public virtual void setFaultTolerantReconnectTimeout(int seconds) { env[ConnectionProperties.FAULT_TOLERANT_RECONNECT_TIMEOUT] = seconds; }

		public virtual int getInitialConnectTimeout() { return (int)num(ConnectionProperties.INITIAL_CONNECT_TIMEOUT, 30); }
		public virtual void setInitialConnectTimeout(int seconds) { env[ConnectionProperties.INITIAL_CONNECT_TIMEOUT] = seconds; }

		public virtual long getClientTransactionBufferSize() { return (long)env[ConnectionProperties.CLIENT_TRANSACTION_BUFFER_SIZE]; }
		public virtual void setClientTransactionBufferSize(long size) { env[ConnectionProperties.CLIENT_TRANSACTION_BUFFER_SIZE] = size; }

		public virtual int getFlowToDisk() { return (int)num(ConnectionProperties.FLOW_TO_DISK_PROPERTY, Constants.DEFAULT_FLOW_TO_DISK); }
		public virtual void setFlowToDisk(int val) { env[ConnectionProperties.FLOW_TO_DISK_PROPERTY] = val; }

		public virtual bool getLoadBalancing() { return flag(ConnectionProperties.LOAD_BALANCING, false); }
		public virtual bool getLoadBalancingBoolean() { return getLoadBalancing(); }
		public virtual void setLoadBalancing(bool val) { env[ConnectionProperties.LOAD_BALANCING] = val.ToString(); }
		public virtual void setLoadBalancingBoolean(bool val) { setLoadBalancing(val); }

		public virtual String getConnectionURLs() { return str(ConnectionProperties.BROKER_LIST); }
		public virtual void setConnectionURLs(String brokerList) { put(ConnectionProperties.BROKER_LIST, brokerList); }

		/// <summary>Sequential use of the broker list is the connection's not randomizing it.</summary>
		public virtual bool getSequential() { return !flag(ConnectionProperties.RANDOMIZE_BROKERS, false); }
		public virtual bool getSequentialBoolean() { return getSequential(); }
		/// <summary>
		/// The value is inverted on store: setSequential(true) writes "False" under
		/// RANDOMIZE_BROKERS, and an absent key reads back as sequential.
		/// </summary>
		public virtual void setSequential(bool val) { env[ConnectionProperties.RANDOMIZE_BROKERS] = (!val).ToString(); }
		public virtual void setSequentialBoolean(bool val) { setSequential(val); }

		public virtual bool getPersistentDelivery() { return flag(ConnectionProperties.PERSISTENT_DELIVERY, false); }
		public virtual bool getPersistentDeliveryBoolean() { return getPersistentDelivery(); }
		public virtual void setPersistentDelivery(bool val) { env[ConnectionProperties.PERSISTENT_DELIVERY] = val.ToString(); }
		public virtual void setPersistentDeliveryBoolean(bool val) { setPersistentDelivery(val); }

		public virtual int getPrefetchCount() { return (int)num(ConnectionProperties.PRETETCH_COUNT, 3); }
		public virtual int getPrefetchCountInteger() { return getPrefetchCount(); }
		public virtual void setPrefetchCount(int count) { env[ConnectionProperties.PRETETCH_COUNT] = count.ToString(); }
		public virtual void setPrefetchCountInteger(int count) { setPrefetchCount(count); }

		public virtual int getPrefetchThreshold() { return (int)num(ConnectionProperties.PRETETCH_THRESHOLD, 1); }
		public virtual int getPrefetchThresholdInteger() { return getPrefetchThreshold(); }
		public virtual void setPrefetchThreshold(int val) { env[ConnectionProperties.PRETETCH_THRESHOLD] = val.ToString(); }
		public virtual void setPrefetchThresholdInteger(int val) { setPrefetchThreshold(val); }

		public virtual int getDefaultTxnBatchSize() { return (int)num(ConnectionProperties.DEFAULT_TXN_BATCH_SIZE_PROPERTY, ConnectionProperties.DEFAULT_TXN_BATCH_SIZE); }
		public virtual int getDefaultTxnBatchSizeInteger() { return getDefaultTxnBatchSize(); }
		public virtual void setDefaultTxnBatchSize(int size) { env[ConnectionProperties.DEFAULT_TXN_BATCH_SIZE_PROPERTY] = size; }
		public virtual void setDefaultTxnBatchSizeInteger(int val) { setDefaultTxnBatchSize(val); }

		public virtual void setSSLCertificate(int certStoreType, String certStoreName, int certSearchPolicy, Object certStoreInfo)
		{
			// Store type and search policy are always written as ints. The name and info go
			// through put, so null or an empty string clears them.
			env[ConnectionProperties.SSL_CERTIFICATE_STORE_TYPE] = certStoreType;
			put(ConnectionProperties.SSL_CERTIFICATE_STORE_NAME, certStoreName);
			env[ConnectionProperties.SSL_CERTIFICATE_SEARCH_POLICY] = certSearchPolicy;
			put(ConnectionProperties.SSL_CERTIFICATE_STORE_INFO, certStoreInfo);
		}

		public virtual void setSSLCommonName(String commonName) { put(ConnectionProperties.SSL_COMMON_NAME, commonName); }

		public virtual void setHTTPProxyInfo(String proxyHost, int proxyPort, bool proxyTunnel)
		{
			put(ConnectionProperties.HTTP_PROXY_HOST, proxyHost);
			env[ConnectionProperties.HTTP_PROXY_PORT] = proxyPort;
			env[ConnectionProperties.HTTP_PROXY_TUNNEL] = proxyTunnel;
		}

		/// <summary>Keeps the credentials (a HTTPAuthSimpleCredentials) for the server or, with proxyAuth, the proxy.</summary>
		public virtual void setHTTPCredentials(bool proxyAuth, int authScheme, Object credentials)
		{
			// Picks one of four keys; for example, proxyAuth with the NTLM scheme gives
			// HTTP_PROXY_AUTH_NTLM_CREDENTIALS. Every scheme other than NTLM is filed under BASIC,
			// and null credentials remove the key.
			put((proxyAuth ? "HTTP_PROXY_AUTH_" : "HTTP_AUTH_") + (authScheme == Constants.HTTP_AUTH_SCHEME_NTLM ? "NTLM" : "BASIC") + "_CREDENTIALS", credentials);
		}

		public virtual String getBrokerURL() { return str(ConnectionProperties.BROKER_URL); }
		public virtual void setBrokerURL(String url) { put(ConnectionProperties.BROKER_URL, url); }

		/// <summary>Splits the broker URL "[protocol://]host[:port]" into its three parts.</summary>
		private String[] splitBrokerURL()
		{
			String url = getBrokerURL() ?? "localhost";
			int i = url.IndexOf("://");
			String protocol = i < 0 ? "tcp" : url.Substring(0, i);
			String host = i < 0 ? url : url.Substring(i + 3);
			// The port is taken after the last colon of what follows the protocol, so the "://"
			// separator itself is never mistaken for it.
			i = host.LastIndexOf(':');
			return new String[] { protocol, i < 0 ? host : host.Substring(0, i), i < 0 ? "2506" : host.Substring(i + 1) };
		}

		private void setBrokerURL(String protocol, String host, String port)
		{
			setBrokerURL(protocol + "://" + host + ":" + port);
		}

		public virtual String getBrokerHostName() { return splitBrokerURL()[1]; }
		public virtual void setBrokerHostName(String hostname) { String[] u = splitBrokerURL(); setBrokerURL(u[0], hostname, u[2]); }
		public virtual String getBrokerProtocol() { return splitBrokerURL()[0]; }
		public virtual void setBrokerProtocol(String protocol) { String[] u = splitBrokerURL(); setBrokerURL(protocol, u[1], u[2]); }
		/// <summary>
		/// Int32.Parse throws FormatException when the text after the last colon is not a number.
		/// </summary>
		public virtual int getBrokerPort() { return Int32.Parse(splitBrokerURL()[2]); }
		public virtual void setBrokerPort(int port) { String[] u = splitBrokerURL(); setBrokerURL(u[0], u[1], port.ToString()); }

		public virtual String getConnectID() { return str(ConnectionProperties.CONNECT_ID); }
		public virtual void setConnectID(String connectID) { put(ConnectionProperties.CONNECT_ID, connectID); }
		public virtual String getDefaultUser() { return str(ConnectionProperties.USERNAME); }
		public virtual void setDefaultUser(String user) { put(ConnectionProperties.USERNAME, user); }
		public virtual String getDefaultPassword() { return str(ConnectionProperties.PASSWORD); }
		public virtual void setDefaultPassword(String password) { put(ConnectionProperties.PASSWORD, password); }
		public virtual String getClientID() { return str(ConnectionProperties.CLIENT_ID); }
		public virtual void setClientID(String clientID) { put(ConnectionProperties.CLIENT_ID, clientID); }
	}
}
