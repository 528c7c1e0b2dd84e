/*
 * Holds the text keys that name connection settings, so code reads and writes a setting through
 * one shared constant instead of a repeated literal. Every member is a public constant, and all
 * but one are strings whose value is the key text itself. The single int is a default number, kept
 * beside the key for the setting it belongs to. The casing of the key text differs by group (camel
 * case, Pascal case, lower snake case, upper case), so copy the value exactly rather than deriving
 * it from the identifier.
 */
namespace Welrano.Client.Jms.Impl
{
	public class ConnectionProperties
	{
		public const string BROKER_URL = "brokerURL";
		/// <summary>
		/// Key text differs from the identifier: USERNAME is "defaultUserName" and PASSWORD is
		/// "defaultPassword".
		/// </summary>
		public const string USERNAME = "defaultUserName";
		public const string PASSWORD = "defaultPassword";
		public const string CONNECT_ID = "connectID";
		public const string CLIENT_ID = "clientID";
		public const string BROKER_LIST = "brokerList";
		public const string RANDOMIZE_BROKERS = "randomizeBrokers";
		public const string BROKER_RANDOM_FACTORS = "brokerRandomFactors";
		public const string LOAD_BALANCING = "loadBalancing";
		public const string CLIENT_DATA = "clientData"; 
		public const string PERSISTENT_DELIVERY = "persistentDelivery";
		public const string MONITOR_INTERVAL = "monitorInterval";
		/// <summary>
		/// These three login keys use lower snake case text, unlike the camel case keys above.
		/// </summary>
		public const string LOGIN_SPI_CLASS_NAME = "login_spi_classname";
		public const string LOGIN_SPI_OBJECT = "login_spi_object";
		public const string LOGIN_SPI_LIBRARY_NAME = "login_spi_libraryname";
		/// <summary>
		/// The local store and reconnect keys start with an upper-case letter.
		/// </summary>
		public const string ENABLE_LOCAL_STORE = "EnableLocalStore";
		public const string LOCAL_STORE_DIRECTORY = "LocalStoreDirectory";
		public const string LOCAL_STORE_SIZE = "LocalStoreSize";
		public const string RECONNECT_TIMEOUT = "ReconnectTimeout";
		public const string RECONNECT_INTERVAL = "ReconnectInterval";
		public const string LOCAL_STORE_LISTENER_FACTORY_CLASS =
								"LocalStoreListenerFactoryClass";
		public const string SELECTOR_AT_BROKER = "selectorAtBroker";
		public const string PING_INTERVAL = "pingInterval";
        /// <summary>
        /// The identifiers are spelled PRETETCH while their key text is "prefetch…"; refer to them
        /// by the identifier as written.
        /// </summary>
        public const string PRETETCH_COUNT = "prefetchCount";
        public const string PRETETCH_THRESHOLD = "prefetchThreshold";
		public const string FAULT_TOLERANT =
									"faultTolerant";
		public const string FAULT_TOLERANT_RECONNECT_TIMEOUT =
									"faultTolerantReconnectTimeout";
		public const string INITIAL_CONNECT_TIMEOUT =
									"initialConnectTimeout";
        public const string CLIENT_TRANSACTION_BUFFER_SIZE =
		                            "clientTransactionBufferSize";
        /*
         * A durable subscriber connection property to specify the message
         * ordering from broker to the client when the message is available
         * retroactively.
         *
         */
        public const string DURABLE_SUBSCRIBER_MESSAGE_ORDER =
        		            "durableSubscriberMessageOrder";

        public const string DEFAULT_TXN_BATCH_SIZE_PROPERTY = "defaultTxnBatchSize";
        /// <summary>
        /// The only non-string member; it is linked to the key on the line above only by its name,
        /// not by any code here.
        /// </summary>
        public const int DEFAULT_TXN_BATCH_SIZE = 51200;

        /*
        * A flag to indicate that the broker should not flow to disk
        * for a particular queue destination.  This is a SonicMQ
        * only feature and is not a part of JMS specification.
        */
        public const string FLOW_TO_DISK_PROPERTY = "FLOW_TO_DISK";

		// parameters for SSL
		public const string SSL_COMMON_NAME = "SSL_COMMON_NAME";
		/// <summary>
		/// Each SSL key's text repeats its identifier exactly.
		/// </summary>
		public const string SSL_CERTIFICATE_STORE_TYPE = "SSL_CERTIFICATE_STORE_TYPE";
		public const string SSL_CERTIFICATE_STORE_NAME = "SSL_CERTIFICATE_STORE_NAME";
		public const string SSL_CERTIFICATE_SEARCH_POLICY = "SSL_CERTIFICATE_SEARCH_POLICY";
		public const string SSL_CERTIFICATE_STORE_INFO = "SSL_CERTIFICATE_STORE_INFO";

		// parameters for proxy
		public const string HTTP_PROXY_HOST = "HTTP_PROXY_HOST";
		public const string HTTP_PROXY_PORT = "HTTP_PROXY_PORT";
		public const string HTTP_PROXY_TUNNEL = "HTTP_PROXY_TUNNEL";

		// parameters for server authentication
		public const string HTTP_AUTH_BASIC_CREDENTIALS = "HTTP_AUTH_BASIC_CREDENTIALS";
		public const string HTTP_AUTH_NTLM_CREDENTIALS = "HTTP_AUTH_NTLM_CREDENTIALS";

		// parameters for proxy authentication
		public const string HTTP_PROXY_AUTH_BASIC_CREDENTIALS = "HTTP_PROXY_AUTH_BASIC_CREDENTIALS";
		public const string HTTP_PROXY_AUTH_NTLM_CREDENTIALS = "HTTP_PROXY_AUTH_NTLM_CREDENTIALS";

	}
}
