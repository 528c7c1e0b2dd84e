/*
 * Opens a client connection to a message broker over a network port and runs the connect handshake
 * before the connection carries normal traffic. create parses the broker URL into a link class,
 * host and port and builds the port; connect then installs a nested handler that stores each
 * incoming handshake mgram, together with a state code, in fields of this connection.
 * connectHandshake advances through those states by calling itself, blocking on the dispatcher
 * until the field it waits for is filled. Authentication goes either through a DES challenge
 * exchange or a transformed-password exchange; both yield a 48-byte master secret that keys
 * message protection when the success mgram's security context enables QoP. Nested types hold
 * failover status, connect data decoded from the success mgram, and the connect parameters
 * serialized into the hello.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using Welrano.Client.Evs;
using Welrano.Client.Evs.Cs;
using Welrano.Client.Evs.Cs.Nwlink;
using Welrano.Client.IO.Evs;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;
using Welrano.Client.Util;
using Welrano.Client.Security.Cs;
using Welrano.Client.Security.Pass.Client;
using Welrano.Client.SonicSystem;

namespace Welrano.Client.IO.Broker
{
    public class IOBrokerConnection:IOConnection, IIOBrokerConnection
	{
		/// <summary>
		/// The MQCONN_STATE_* codes live in m_state, which is written both by connectHandshake and
		/// by the handshake handler while dispatch runs. Only some of them have a case in
		/// connectHandshake; the others just record what arrived and, if passed back in, reach the
		/// default case.
		/// </summary>
		private const int MQCONN_STATE_NOT_CONNECTED = 0;
		private const int MQCONN_STATE_VERSION_MGRAM_PENDING = 1;
		private const int MQCONN_STATE_VERSION_MGRAM_RECEIVED = 2;
		private const int MQCONN_STATE_PENDING_HELLO_SEND = 3;
		private const int MQCONN_STATE_PING_RECEIVED_DURING_CONNECT = 4;
		private const int MQCONN_STATE_PENDING_CLIENT_HELLO_RESPONSE = 5;
		private const int MQCONN_STATE_FS_NOTIFICATION_RECEIVED = 6;
		private const int MQCONN_STATE_ERROR_DURING_CONNECT = 7;
		private const int MQCONN_STATE_RECEIVED_CONNECT_MSG = 8;
		private const int MQCONN_STATE_LOAD_BALANCING_RESPONSE_HANDLE = 9;
		private const int MQCONN_STATE_DONE_PROCESSING_FS_NOTIFICATION = 10;
		private const int MQCONN_STATE_EXPECTING_RESPONSE_TO_CLIENT_ID = 11;
		private const int MQCONN_STATE_CONNECTED = 12;
		private const int MQCONN_STATE_WAITING_FOR_SUCCESS_SUBTYPE = 13;
		private const int MQCONN_STATE_LB_REDIRECTED_RECEIVED = 14;
		private const int MQCONN_STATE_UNEXPECTED_MGRAM_RECEIVED = 15;
		private const int MQCONN_STATE_DISCONNECTED = 16;
		private const int MQCONN_STATE_BROKER_SENT_CHALLENGE_1 = 17;
		private const int MQCONN_STATE_BROKER_REQUESTED_PASSWORD = 18;
		private const int MQCONN_STATE_PENDING_PASSWORD_RESPONSE = 19;
		private const int MQCONN_STATE_PENDING_CHALLENGE_2_RESPONSE = 20;
		private const int MQCONN_STATE_RECEIVED_CHALLENGE_2_RESPONSE = 21;
		
		/// <summary>
		/// USERS_PREFIX evaluates to "$ISYS.USERS" and ADMIN_PREFIX to "$ISYS.admin"; ADMIN_PREFIX
		/// starts the subject of the routing-node-name request sent after connecting.
		/// </summary>
		public static readonly string USERS_PREFIX = ISYS + "." + USERS;
		public static readonly string ADMIN_PREFIX = ISYS + ".admin";
		/// <summary>
		/// Appended to the application id by the constructor when not recovering.
		/// </summary>
		public const string BROKERCONNECTION_APPID_SUFFIX = "$CONNECTION$";
		public const string ISYS = "$ISYS";
		public const string SYS = "$SYS";
		public const string QSYS = "$QSYS";
		public const string USERS = "USERS";
		// Protocol subtypes -------------------------------------------------------
		
		protected internal const int CLIENT_HELLO_SUBTYPE = 0x01;
		
		/// <summary>
		/// Each subtype is the first byte of a connect mgram body; the builders below write it at
		/// index 0 and the handshake handler routes incoming connect mgrams by comparing that byte.
		/// </summary>
		protected internal const byte CLIENT_ID_SUBTYPE = 3;
		
		protected internal const byte CHALLENGE_1_SUBTYPE = 4;
		
		protected internal const byte CHALLENGE_2_SUBTYPE = 5;
		
		protected internal const byte RESPONSE_SUBTYPE = 6;
		
		protected internal const byte SUCCESS_SUBTYPE = 7;
		
		protected internal const byte SEC_DISABLED_SUBTYPE = 8;
		
		/// <summary>
		///  Carries the redirect info of the broker chosen by load balancing
		/// </summary>
		protected internal const byte BROKER_REDIRECTED_SUBTYPE = 9;
		
		/// <summary>
		/// The handler routes incoming bodies starting with 10 or 12; 11 and 13 are only written by
		/// processPasswordRequestMgram as the client's answer.
		/// </summary>
		protected internal const byte REQUEST_PASSWORD_SUBTYPE = 10;
		protected internal const byte PASSWORD_PAYLOAD_SUBTYPE = 11;
		protected internal const byte RESPONSE_XPASSWORD_SUBTYPE = 12;
		protected internal const byte PASSWORD_PAYLOAD_ERROR_SUBTYPE = 13;
		
		// Connection Properties
		private string m_host;
		/// <summary>
		/// Stays 0 when the broker URL carried no port.
		/// </summary>
		private int m_portNum;
		/// <summary>
		/// Set only at the end of a successful handshake in connect, so getBrokerURL returns null
		/// before that.
		/// </summary>
		private string m_connectedUrl;
		private string m_brokerUrl;
		/// <summary>
		/// Created in the constructor; every wait loop in the handshake, post-connect and
		/// disconnect code pumps this dispatcher with dispatch(-1) or a timeout.
		/// </summary>
		private IEvsDispatcher m_connectionDispatcher;
		private IMgramConverter m_converter;
		private int m_channel;
		private string m_routingNodeName;
		/// <summary>
		/// Holds one of the MQCONN_STATE_* codes; wait loops compare against it after every
		/// dispatch call, so any handler that sets it can end a wait.
		/// </summary>
		private int m_state;
		/// <summary>
		/// Taken from the broker's version mgram; decides whether a failover notification is
		/// awaited (25 or more) and whether broker parameters follow in the success mgram (27 or
		/// more).
		/// </summary>
		private byte m_brokerSessionVersion;
		/// <summary>
		/// Session version this client announces in its client hello.
		/// </summary>
		private byte m_clientSessionVersion = 27;
		private bool m_isFaultToleranceEnabled;
		private bool m_recovery;
		private bool m_failoverNotificationReceived;
		private bool m_routingNodeNameReplyReceived;
		private bool m_disconnectReplyReceived;
		private bool m_enableLoadBalancing;
		private bool m_lbRedirectReceived;
		private string m_appId;
		private string m_username;
		private string m_password;
		/// <summary>
		/// Each IMgram slot below is filled by the handshake handler when that kind of mgram
		/// arrives; a null means it has not arrived yet.
		/// </summary>
		private IMgram m_versionMgram = null;
		private IMgram m_clientHelloResponseMgram = null;
		private IMgram m_pingMgram = null;
		private IMgram m_fsNotificationMgram = null;
		private IMgram m_connectMgramSecDisabled = null;
		private IMgram m_errorMgram = null;
		private IMgram m_connectMgramSuccess = null;
		private IMgram m_challenge1Mgram = null;
		private IMgram m_passwordRequestMgram = null;
		private IMgram m_passwordResponseMgram = null;
		private IMgram m_challenge2ResponseMgram = null;
		private IMgram m_brokerRedirectedMgram = null;
		private IMgram m_unexpectedMgram = null;
		/// <summary>
		/// Set once the post-success ping has been answered, so the wait for a ping after the
		/// success mgram runs only once per connection object.
		/// </summary>
		private bool m_processedPing = false;
		/// <summary>
		/// Key size read from the start of the success mgram body and passed to generateSessionKey.
		/// </summary>
		private int m_keyBits;
		private byte[] m_clientAddr;
		private string m_clientAddrSubject;
		/// <summary>
		/// Decoded only when the broker session version is 27 or more; otherwise it stays null.
		/// </summary>
		private MQBrokerConnectParams m_brokerParameters;
		private IOBrokerConnectionHandshakeMgramHandler handshakeMgramHandler = null;
		private MQConnectData m_mqConnectData = null;
		private System.Collections.Hashtable m_properties = null;
		/// <summary>
		/// Counter behind genPubTrackingNum; the first tracking number handed out is 1.
		/// </summary>
		private int m_nextPubTracking = 1;
		/// <summary>
		/// Created only when a failover status notification is processed; the reconnect URL getters
		/// dereference it.
		/// </summary>
		private ConnectionFailoverStatus m_connectionFailoverStatus;
		private ClientConnectParms m_cparms;
		private ClientData m_cdata;
		/// <summary>
		/// Sixteen random bytes made in buildChallenge2Mgram; processChallenge2ResponseMgram hashes
		/// them again to check the broker's answer, so challenge 2 must be built before its
		/// response is verified.
		/// </summary>
		private byte[] m_activeNonce;
		private Welrano.Client.Security.Pass.Client.Credentials m_credentials;
		/// <summary>
		/// After the constructor this holds the SHA digest of the credentials' transformed password
		/// followed by a copy of it, e.g. 16 bytes in become 36 bytes here.
		/// </summary>
		private byte[] m_transformedPassword;
		private bool m_authenticationSPIEnabled;
		/// <summary>
		/// Forty-eight bytes taken from either the challenge-2 response or the password response;
		/// with m_cipherSuite it is consumed by performOnConnectSuccessOperations.
		/// </summary>
		private byte[] m_masterSecret;
		private CipherSuite m_cipherSuite;
		
		/// <summary>
		/// Constructor
		/// </summary>
		private IOBrokerConnection(System.Collections.Hashtable properties, IEvsNetworkPort port, bool isThreaded, Welrano.Client.IO.Evs.IOConnection.Parameters parameters, string brokerUrl, string host, int portNum) : base(port, isThreaded, parameters)
		{
			// Construction only gathers settings and builds the handler and dispatcher; the
			// network exchange starts in connect.
			m_state = MQCONN_STATE_NOT_CONNECTED;
			System.String userName = null;
			System.String password = null;
			// If no appId is specified, then create one
			System.String appID = null;
			// IS_RECOVERING is read here and again further down; it must be known before the app
			// id is formed.
			if (properties.ContainsKey(IIOBrokerConnectionProperties.IS_RECOVERING))
			{
				m_recovery = (bool) properties[IIOBrokerConnectionProperties.IS_RECOVERING];
			}
			// A fresh connection gets the suffix: an APPID of "orders" becomes
			// "orders$CONNECTION$", and a missing APPID becomes just "$CONNECTION$". A recovering
			// connection uses the APPID property unchanged, which may be null.
			if (!m_recovery)
			{
				appID = (String) properties[IIOBrokerConnectionProperties.APPID];
				if (appID == null)
				{
					m_appId = BROKERCONNECTION_APPID_SUFFIX;
				}
				else
				{
					m_appId = appID + BROKERCONNECTION_APPID_SUFFIX;
				}
			}
			else
			{
				m_appId = (String) properties[IIOBrokerConnectionProperties.APPID];
			}
			// Missing keys give null, since the Hashtable indexer returns null for an absent key.
			userName = (System.String) properties[IIOBrokerConnectionProperties.USERNAME];
			password = (System.String) properties[IIOBrokerConnectionProperties.PASSWORD];
			
			m_username = userName;
			m_password = password;
			//
			m_brokerUrl = brokerUrl;
			
			m_portNum = portNum;
			
			m_host = host;
			
			// Fault tolerance and load balancing stay false unless the properties set them; both
			// flags choose the extended client hello.
			if (properties.ContainsKey(IIOBrokerConnectionProperties.FT_ENABLED))
			{
				m_isFaultToleranceEnabled = (bool) properties[IIOBrokerConnectionProperties.FT_ENABLED];
			}
			if (properties.ContainsKey(IIOBrokerConnectionProperties.LB_ENABLED))
			{
				m_enableLoadBalancing = (bool) properties[IIOBrokerConnectionProperties.LB_ENABLED];
			}
			if (properties.ContainsKey(IIOBrokerConnectionProperties.IS_RECOVERING))
			{
				m_recovery = (bool) properties[IIOBrokerConnectionProperties.IS_RECOVERING];
			}
			// Any of these three may be null; a non-null CLIENT_PARMS adds flag 16 and its
			// serialized form to the extended hello, and CLIENT_DATA is read only when load
			// balancing is on.
			m_cparms = (ClientConnectParms) properties[IIOBrokerConnectionProperties.CLIENT_PARMS];
			m_cdata = (ClientData) properties[IIOBrokerConnectionProperties.CLIENT_DATA];
			m_credentials = (Credentials) properties[IIOBrokerConnectionProperties.CLIENT_CREDS];
			
			// hack - This array is being modified - to avoid unexpected side effects,
			// must copy this array, so that subsequent operations in this method don't modify
			// this array
			if (m_credentials != null && m_credentials.getTransformedPassword() != null)
			{
				m_transformedPassword = new byte[m_credentials.getTransformedPassword().Length];
				Array.Copy(m_credentials.getTransformedPassword(), 0, m_transformedPassword, 0, m_transformedPassword.Length);
			}
			
			// Rebuilds the password as a 20-byte SHA digest followed by the copied bytes; with a
			// 16-byte transformed password the result is 36 bytes, 0–19 the digest and 20–35 the
			// copy. processPasswordResponseMgram takes its DES key from the first 8 bytes, so the
			// key comes from the digest part.
			if (m_transformedPassword != null)
			{
				byte[] copy = new byte[m_transformedPassword.Length];
				Array.Copy(m_transformedPassword, 0, copy, 0, m_transformedPassword.Length);
				//transformed password = sha1 hash (20 bytes) + copy
				byte[] tmp2 =
					new byte[20 + m_transformedPassword.Length];
				// The copy of 20 bytes below expects the "SHA" digest to be at least 20 bytes
				// long.
				MessageDigestFactory factory = MessageDigestFactory.getMessageDigestFactory();
				IMessageDigest sha = factory.createMessageDigest("SHA");
				byte[] hash = sha.digest(m_transformedPassword);
				Array.Copy(hash, 0, tmp2, 0, 20);
				Array.Copy(
					copy,
					0,
					tmp2,
					20,
					copy.Length);
				m_transformedPassword = tmp2;
			}
			
			// Defaults to false; it decides, together with m_transformedPassword, whether a
			// password request is answered with a payload or an error body.
			if (properties.ContainsKey(IIOBrokerConnectionProperties.CLIENT_AUTH_SPI_ENABLED))
			{
				m_authenticationSPIEnabled =
					(bool) properties[IIOBrokerConnectionProperties.CLIENT_AUTH_SPI_ENABLED];
			}
			
			// The handler keeps a reference to this connection and writes its private fields
			// directly; connect passes it to base.read before sending anything.
			handshakeMgramHandler = new IOBrokerConnectionHandshakeMgramHandler(this);
			m_properties = properties;
			m_connectionDispatcher = EvsDispatcher.create("brokerdispatcher", false, null);
		}
		
        /// <summary>
        /// Builds the network port described by BROKER_URL and NETWORK_LINK_PROPERTIES and wraps it
        /// in a new connection; connect must be called afterwards to run the handshake.
        /// </summary>
        public static IIOConnection create(Hashtable properties)
        {
            // create a network link
            IEvsNetworkPort port = null;
            String linkClassName;
            String hostName;
            int portNum = 0;

            String brokerUrl = (String)properties[IIOBrokerConnectionProperties.BROKER_URL];
            linkClassName = parseBrokerURL(brokerUrl, out hostName, out portNum);

            // Now create port and link
            Hashtable portProps = new Hashtable();
            // A supplied link property table is modified in place, so the caller's table ends up
            // holding the three entries set below.
            Hashtable linkProps = (Hashtable)properties[IIOBrokerConnectionProperties.NETWORK_LINK_PROPERTIES];
            if (linkProps == null)
                linkProps = new Hashtable();

            // Local port "0" is written as a string, like the remote port and address below.
            linkProps[EvsNetworkLinkProperties.PROPNAME_LOCAL_IP_PORT] = "0";
            // a URL without a port leaves the link's default port
            if (portNum > 0)
                linkProps[EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_PORT] = portNum.ToString();
            // An empty or null broker URL leaves the remote address null here.
            linkProps[EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_ADDR] = hostName;

            portProps[EvsNetworkPort.PROPNAME_LINK_CLASS] = linkClassName;
            portProps[EvsNetworkPort.PROPNAME_LINK_PROPS] = linkProps;
            // Any failure while creating the port is reported as EIOIOException whose message ends
            // with the broker URL.
            try
            {
                port = EvsNetworkPort.create(
                    IEvsNetworkPortConstants.PORT_TYPE_ACTIVE,
                    portProps,
                    true);
            }
            catch (Exception e)
            {
                throw new EIOIOException(e.Message + ": " + brokerUrl);
            }

            // The connection is created threaded and with null base parameters.
            return new IOBrokerConnection(properties, port, true, null, brokerUrl, hostName, portNum);
        }
		
		
		/// <summary>
		/// This method does complex handshaking on connection
		/// setups
		/// </summary>
		public override void connect() 
		{
			
			// The handler must be installed right after the base connect so the version reply and
			// everything after it reach the handshake handler rather than being dispatched
			// elsewhere.
			try
			{
				base.connect();
				base.read(m_connectionDispatcher, handshakeMgramHandler);
			}
			catch (Welrano.Client.IO.EIOException connectException)
			{
				// Low-level connect or read errors are rethrown as EIOIOException carrying only
				// the message.
				throw new EIOIOException(connectException.Message);
			}
			try
			{
				connectHandshake(MQCONN_STATE_NOT_CONNECTED);
			}
			catch (EEvsIOException connectException)
			{
				// EEvsIOException from the handshake is rewrapped without detaching the handler or
				// closing; every other exception takes the cleanup path below.
				throw new EIOIOException(connectException.Message);
			}
			catch (System.Exception e)
			{
				try
				{
					// Cleanup detaches the handler and closes the link; any error here is ignored
					// so the caller sees the handshake exception, which is rethrown as the same
					// object.
					base.read(m_connectionDispatcher, null);
					base.close();
				}
				catch (System.Exception e2)
				{
				}
				throw e;
			}
			// A recovering connection skips the routing-node-name request, so m_routingNodeName
			// stays null for it.
			if (!m_recovery)
			{
				performPostConnectProcessing();
			}
			m_connectedUrl = m_brokerUrl;
			// After the handshake the handler is detached and the dispatcher is pumped until the
			// inbound stream closes, so connect returns only then. EIOException is rewrapped; any
			// other exception here ends the loop silently.
			try
			{
				base.read(m_connectionDispatcher, null);
				while (isInboundStreamOpen())
				{
					m_connectionDispatcher.dispatch(- 1);
				}
			}
			catch (Welrano.Client.IO.EIOException dispatchException)
			{
				throw new EIOIOException(dispatchException.Message);
			}
			catch (System.Exception e)
			{
			}
		}
		
		
		/// <summary>
		/// Returns true when the first body byte equals subtype; an ArgumentOutOfRangeException
		/// raised while reading the body makes it return false. The handler uses it for the
		/// load-balancing redirect subtype.
		/// </summary>
		internal static bool compareSubtype(IMgram m, int subtype)
		{
            try
            {
                return (m.getRawBody()[0] == subtype);
            }
            catch (System.ArgumentOutOfRangeException e)
            {
                return false;
            }
		}
		
        private static String parseBrokerURL(String brokerURLName, out String hostName, out int portNum)
        {
            #region extract hostname/port number
            String retHostName = brokerURLName;
            int retPortNum = 0;
            String linkClassName = "tcp";

            // A null or empty URL is not an error: host null, port 0 and link class "tcp" are
            // returned.
            if (retHostName == null || retHostName.Equals(""))
            {
                hostName = null;
                portNum = 0;
                return linkClassName;
            }

            if ((retHostName.Length >= 6) &&
                (retHostName.Substring(0, 6).ToUpper().Equals("tcp://".ToUpper())))
            {
                retHostName = retHostName.Substring(6);
            }
            else if ((retHostName.Length >= 7) &&
                (retHostName.Substring(0, 7).ToUpper().Equals("http://".ToUpper())))
            {
                linkClassName = "http";
                retHostName = retHostName.Substring(7);
            }
            else if ((retHostName.Length >= 8) &&
                (retHostName.Substring(0, 8).ToUpper().Equals("https://".ToUpper())))
            {
                linkClassName = "https";
                retHostName = retHostName.Substring(8);
            }
            else if ((retHostName.Length >= 6) &&
                (retHostName.Substring(0, 6).ToUpper().Equals("ssl://".ToUpper())))
            {
                linkClassName = "ssl";
                retHostName = retHostName.Substring(6);
            }

            int colon_pos = retHostName.IndexOf(':');
            if (colon_pos > 0)
            {
                String portNumber = retHostName.Substring(colon_pos + 1);
                try
                {
                    retPortNum = System.Int32.Parse(portNumber);
                }
                catch (System.FormatException e)
                {
                    hostName = null;
                    portNum = 0;
                    throw new EIOException("Bad URL format : " + brokerURLName);
                }
                retHostName = retHostName.Substring(0, colon_pos);
            }
            else if (colon_pos == 0)
            {
                hostName = null;
                portNum = 0;
                throw new EIOException("Bad URL format : " + brokerURLName);
            }

            hostName = retHostName;
            portNum = retPortNum;

            return linkClassName;

            #endregion
        }
		/// <summary>
		/// These getters read m_mqConnectData, which is assigned only when a success mgram is
		/// decoded; before the handshake succeeds, or if decoding returned null, they throw
		/// NullReferenceException.
		/// </summary>
		public long getSocketId()
		{
			return m_mqConnectData.getSocketId();
		}
		
		
		public string getUid()
		{
			return m_mqConnectData.getSecurityContext().getUid();
		}
		
		
		/// <summary>
		/// May differ from the value built in the constructor, because decodeSuccessMgram replaces
		/// it with the app id in the broker's security context.
		/// </summary>
		public string getAppId()
		{
			return m_appId;
		}
		
		
		public byte[] getClientAddr()
		{
			return m_mqConnectData.getSecurityContext().getDirectedAddr();
		}
		
		
		public string getClientAddrSubject()
		{
			return m_mqConnectData.getSecurityContext().getDirectedAddrString();
		}
		
		
		public bool isLoadBalancingEnabled()
		{
			return m_enableLoadBalancing;
		}

        public long getParentId()
        {
            return m_mqConnectData.getSecurityContext().getClientId();
        }
		
		public int getChannel()
		{
			return m_channel;
		}
		
		
		public ClientSecurityContext getSecurityContext()
		{
			return m_mqConnectData.getSecurityContext();
		}

        /// <summary>
        /// Replaces the context held in the connect data; with no connect data yet it throws a
        /// plain System.Exception.
        /// </summary>
        public void setClientSecurityContext(ClientSecurityContext ctx)
        {
            if (m_mqConnectData != null)
                m_mqConnectData.setClientSecurityContext(ctx);
            else
                throw new System.Exception("MQ Connect Data is null");
        }
		
		public string getBrokerURL()
		{
			return m_connectedUrl;
		}
		
		
        /// <summary>
        /// Both reconnect URL lists come from the failover notification, which is only awaited for
        /// broker session version 25 or more.
        /// </summary>
        public String[] getBrokerReconnectURLs()
        {
            return m_connectionFailoverStatus.getLocalURLs();
        }

        public String[] getStandbyBrokerReconnectURLs()
        {
            return m_connectionFailoverStatus.getStandbyURLs();
        }
		
		/// <returns> the name of the routing node that is the broker end point of this broker connection.
		/// For a non-routing broker, this is the name of the broker.  For a routing broker, this is the name of the parent routing node.
		/// </returns>
		public string getRoutingNodeName()
		{
			return m_routingNodeName;
		}
		
		
		public bool isSecure()
		{
			// The encryption bit is taken from the client security context received
			// with the connect success mgram.
			return m_mqConnectData.getSecurityContext().getSecurityEnabled();
		}
		
		/// <summary>
		/// Selects the converter for the version accepted in processVersionMgram.
		/// </summary>
		private void  initializeConverter(byte version)
		{
			m_converter = MgramFactory.getMgramConverter(version);
		}
		
		
		/// <summary>
		/// Checks the broker's version mgram and creates a matching converter; any rejection throws
		/// EIOException whose message is the version number.
		/// </summary>
		private void  processVersionMgram(IMgram m)
		{
			byte brokerVersion = m.getVersion();
			
			// Earlier brokers report session version 25 together with mgram version 26.
			if ((brokerVersion == 26) &&
                (m.getSessionVersion() == 25) )
			{
				brokerVersion = 25;
			}
			
            // Only a mgram version of 26 with a session version other than 25 gets past here; for
            // example 26/26 passes and 26/25 or 24/24 throw.
            if (brokerVersion != 26)
			{
                throw new Welrano.Client.IO.EIOException(System.Convert.ToString(brokerVersion));
			}
			if (brokerVersion >= 24)
			{
				try
				{
					initializeConverter(brokerVersion);
				}
				catch (EUnsupportedMgramException umvffe)
				{
					throw new Welrano.Client.IO.EIOException(System.Convert.ToString(brokerVersion));
				}
			}
			else
			{
                throw new Welrano.Client.IO.EIOException(System.Convert.ToString(brokerVersion));
			}
		}
		
		/// <summary>
		/// A ping request is answered at once with a reply built from it; a ping reply only prints
		/// a console line.
		/// </summary>
		internal void  processPingMgram(IMgram mgram)
		{
			if (mgram.isRequest())
			{
				IMgram pingReply = MgramFactory.getMgramFactory().buildPingReply(mgram);
				sendAndFlush(pingReply);
			}
			else if (mgram.isReply())
			{
                System.Console.Out.WriteLine("Cannot Happen, since we don't have the ping thread started");
			}
		}

		/// <summary>
		/// Writing and flushing together makes the handshake mgram leave before the caller blocks
		/// in dispatch waiting for the answer; EIOException is rewrapped as EIOIOException.
		/// </summary>
		private void sendAndFlush(IMgram mgram)
		{
			try
			{
				base.write(mgram, null);
				base.flush(null);
			}
			catch (Welrano.Client.IO.EIOException sfException)
			{
				throw new EIOIOException(sfException.Message);
			}
		}
		
		/// <summary>
		/// Two-byte body: subtype then session version, e.g. {1, 27} for this client.
		/// </summary>
		private IMgram buildClientHelloMgram(byte sessionVer)
		{
			byte[] body = new byte[2];
			
			//the subtype
			body[0] = IOBrokerConnection.CLIENT_HELLO_SUBTYPE;
			body[1] = sessionVer;
			
			return MgramFactory.getMgramFactory().buildConnectMgram(body, 0);
		}
		
		/// <summary>
		/// Body is subtype, session version, a short of flag bits, then optional client data and
		/// connect parameters. Flags: 1 load balancing, 2 fault tolerance, 4 resumed, 8 client data
		/// present (only with load balancing), 16 connect parameters present. Example: load
		/// balancing with client data and fault tolerance, no parameters, gives flags 1|2|8 = 11
		/// followed by the UTF client data.
		/// </summary>
		private IMgram buildExtendedClientHelloMgram(byte sessionVer, bool faultTolerant, bool loadBalancing, bool resumed, System.String clientData, ClientConnectParms connectParms)
		{
			MemoryStream os = new MemoryStream();
			StreamUtil.writeByte(CLIENT_HELLO_SUBTYPE, os);
			StreamUtil.writeByte(sessionVer, os);
			
			short connFlags = 0;
			
			if (loadBalancing)
			{
				connFlags |= 1;
			}
			if (faultTolerant)
			{
				connFlags |= 2;
			}
			if (resumed)
			{
				connFlags |= 4;
			}
			if (connectParms != null)
			{
				connFlags |= 16;
			}
			// Client data is sent, and flag 8 set, only when load balancing is on and data exists,
			// so the flag always matches the appended field.
			if (loadBalancing && clientData != null)
			{
				connFlags |= 8;
			}
			StreamUtil.writeShort(connFlags, os);
			
			if (loadBalancing && clientData != null)
			{
				StreamUtil.writeUTF(clientData, os);
			}
			
			if (connectParms != null)
			{
				connectParms.serialize(os);
			}
			
			byte[] body = os.ToArray();
			
			return MgramFactory.getMgramFactory().buildConnectMgram(body, 0);
		}
		
		
		private IMgram buildVersionMgram()
		{
			IMgram m = MgramFactory.getMgramFactory().buildVersionMgram(0);
			return m;
		}
		
		/// <summary>
		/// Body is the client-id subtype (0x03, the same value as CLIENT_ID_SUBTYPE), then the UTF
		/// forms of user name and app id. BinaryWriter.Write(byte[]) adds no length of its own, so
		/// the field boundaries come from what stringToUTF produces.
		/// </summary>
		private IMgram buildClientIdMgram()
		{
			MemoryStream baos = new MemoryStream();
			BinaryWriter os = new BinaryWriter(baos);
			os.Write((byte) 0x03);
			byte[] name = StringUtil.stringToUTF(m_username);
			byte[] appid = StringUtil.stringToUTF(m_appId);
			os.Write(name);
			os.Write(appid);
			return MgramFactory.getMgramFactory().buildConnectMgram(baos.ToArray(), 0);
		}
		
		/// <summary>
		/// Each case performs one step, stores the next state in m_state and calls itself with it,
		/// so each step adds a stack frame. Waiting cases pump the dispatcher, whose handler fills
		/// the mgram fields and state synchronously. Arrival of an error mgram redirects to the
		/// error case, which always throws.
		/// </summary>
		private void  connectHandshake(int state)
		{
			bool connected = false;
			switch (state)
			{
				// send the clients version
				
				case MQCONN_STATE_NOT_CONNECTED:
					// The version mgram goes out first, before any converter exists; the broker's
					// version reply decides which converter is used.
					IMgram versionMgram = buildVersionMgram();
					sendAndFlush(versionMgram);
					m_state = MQCONN_STATE_VERSION_MGRAM_PENDING;
					connectHandshake(m_state);
					return ;
				
				
				// wait for version response
				
				case MQCONN_STATE_VERSION_MGRAM_PENDING: 
					// Waits until the handler stores a version mgram or records an error; a
					// dispatch failure becomes EIOIOException rather than blocking forever.
					while (m_versionMgram == null && m_state != MQCONN_STATE_ERROR_DURING_CONNECT)
					{
						try
						{
							// we need to handle exceptions, otherwise this would just block forever
							m_connectionDispatcher.dispatch(-1);
						}
						catch (System.Exception t)
						{
							throw new EIOIOException(t.Message);
						}
					}
					// An error mgram may arrive instead of the version reply; the error case turns
					// it into an exception.
					if (m_state == MQCONN_STATE_ERROR_DURING_CONNECT)
					{
						connectHandshake(m_state);
						return ;
					}
					// The broker session version is stored before the version is validated, and is
					// later compared against 25 and 27.
					byte brokerSessionVersion = m_versionMgram.getSessionVersion();
					m_brokerSessionVersion = brokerSessionVersion;
					m_state = MQCONN_STATE_VERSION_MGRAM_RECEIVED;
					connectHandshake(m_state);
					return ;
				
				
				// process the version mgram received
				
				case MQCONN_STATE_VERSION_MGRAM_RECEIVED: 
					try
					{
						this.processVersionMgram(m_versionMgram);
						m_state = MQCONN_STATE_PENDING_HELLO_SEND;
					}
					catch (Welrano.Client.IO.EIOException es)
					{
						// On a rejected version the state is reset to not connected before the
						// exception leaves.
						m_state = MQCONN_STATE_NOT_CONNECTED;
						throw new EIOIOException(es.Message);
					}
					connectHandshake(m_state);
					return ;
				
				
				// send the required client hello
				
				case MQCONN_STATE_PENDING_HELLO_SEND: 
					// build the CLIENT_HELLO message
					IMgram clientHelloMgram = null;
					// The plain two-byte hello is sent only when load balancing, fault tolerance
					// and recovery are all off; client preferences are added only with load
					// balancing and non-null client data.
					System.String clientData = null;
					bool enableLoadBalancing = m_enableLoadBalancing;
					bool enableFaultTolerance = m_isFaultToleranceEnabled;
					bool recovering = m_recovery;
					
					if( enableLoadBalancing || enableFaultTolerance || recovering )
					{
						if (enableLoadBalancing)
						{
							if (m_cdata != null)
							{
								clientData = m_cdata.getClientPreferences();
							}
						}
						clientHelloMgram = buildExtendedClientHelloMgram(m_clientSessionVersion, enableFaultTolerance, enableLoadBalancing, recovering, clientData, m_cparms);
					}
					else
					{
						clientHelloMgram = buildClientHelloMgram(m_clientSessionVersion);
					}

					sendAndFlush(clientHelloMgram);
					m_state = MQCONN_STATE_PENDING_CLIENT_HELLO_RESPONSE;
					connectHandshake(m_state);
					return ;
				
				
				// wait for client hello response
				
				case MQCONN_STATE_PENDING_CLIENT_HELLO_RESPONSE: 
					// if this is a pre MQ 2.0 connection, there will be no fail over mgram
					bool expectFailoverStatusNotificationMgram = (m_brokerSessionVersion >= 25);
					
					if (expectFailoverStatusNotificationMgram)
					{
						
						while (!m_failoverNotificationReceived)
						{
							try
							{
								// we need to handle exceptions, otherwise this would just block forever
								m_connectionDispatcher.dispatch(- 1);
							}
							catch (System.Exception t)
							{
								throw new EIOIOException(t.Message);
							}
							
							// A ping arriving during this wait is answered and cleared so the loop
							// keeps waiting; an error state ends the loop instead.
							if (m_pingMgram != null)
							{
								processPingMgram(m_pingMgram);
								m_pingMgram = null;
							}
							else if (m_state == MQCONN_STATE_ERROR_DURING_CONNECT)
							{
								break;
							}
						}
						
						// Leaving the loop without a notification means an error arrived; the
						// error case throws.
						if (!m_failoverNotificationReceived)
						{
							// an error arrived instead of the failover status notification
							connectHandshake(m_state);
							return ;
						}
						
						IFailoverStatusNotificationHandle fsnmh = null;
						
						fsnmh = m_fsNotificationMgram.getFailoverStatusNotificationHandle();
						
						// Only ACTIVE, ACTIVE_SYNC and STANDALONE (2, 3 and 1) let the connect
						// continue; any other state, e.g. STANDBY (6), throws
						// EBrokerFailoverRedirected with the first standby URL. The status object
						// records the host name from the URL, not the full URL.
						int localstate = fsnmh.getState();
						m_connectionFailoverStatus = new ConnectionFailoverStatus(localstate, m_host, fsnmh.getLocalURLs(), fsnmh.getStandbyURLs());
						
						fsnmh.getLocalURLs();
						if (localstate != (int) FailoverStatus.ACTIVE && localstate != (int) FailoverStatus.ACTIVE_SYNC && localstate != (int) FailoverStatus.STANDALONE)
						{
							System.String[] urls = fsnmh.getStandbyURLs();
							throw new EBrokerFailoverRedirected(urls[0]);
						}
						m_state = MQCONN_STATE_DONE_PROCESSING_FS_NOTIFICATION;
					}
					
					// With load balancing the next step is the redirect wait, overriding the state
					// set just above.
					if (m_enableLoadBalancing)
					{
						m_state = MQCONN_STATE_LOAD_BALANCING_RESPONSE_HANDLE;
					}
					
					connectHandshake(m_state);
					return ;
				
				
				// Wait for LB REDIRECT
				
				case MQCONN_STATE_LOAD_BALANCING_RESPONSE_HANDLE: 
					
					// Waits only for the redirect subtype, which the handler recognizes only while
					// load balancing is on.
					while (!m_lbRedirectReceived)
					{
						m_connectionDispatcher.dispatch(- 1);
					}
					
					
					// A redirect body holding only the subtype decodes to null and the handshake
					// goes on to the client id; any redirect text throws EBrokerRedirected after
					// the state is reset to not connected.
					System.String redirectInfo = decodeBrokerRedirectedMgram(m_clientHelloResponseMgram);
					m_state = MQCONN_STATE_NOT_CONNECTED; // Reset State
					
					if (redirectInfo != null)
					{
						throw new EBrokerRedirected(redirectInfo);
					}
					
					m_state = MQCONN_STATE_DONE_PROCESSING_FS_NOTIFICATION;
					connectHandshake(m_state);
					return ;
				
				
				// send the client id
				
				case MQCONN_STATE_DONE_PROCESSING_FS_NOTIFICATION: 
					// A failure while building the client id is only printed, and the result is
					// then passed to sendAndFlush.
					IMgram clientIdMgram = null;
					
					try
					{
						clientIdMgram = buildClientIdMgram();
					}
					catch (System.Exception e)
					{
						System.Console.WriteLine(e.StackTrace);
					}
					
					sendAndFlush(clientIdMgram);
					m_state = MQCONN_STATE_EXPECTING_RESPONSE_TO_CLIENT_ID;
					connectHandshake(m_state);
					return ;
				
				
				// wait for response, skip off this state if we got one with out saying we did
				
				case MQCONN_STATE_EXPECTING_RESPONSE_TO_CLIENT_ID: 
					// now lets see what we get next
					while (m_state == MQCONN_STATE_EXPECTING_RESPONSE_TO_CLIENT_ID)
					{
						try
						{
							// we need to handle exceptions, otherwise this would just block forever
							m_connectionDispatcher.dispatch(- 1);
							if (m_state == MQCONN_STATE_ERROR_DURING_CONNECT)
							{
								break;
							}
						}
						catch (System.Exception t)
						{
							if (m_state != MQCONN_STATE_ERROR_DURING_CONNECT)
							{
								throw new EIOIOException(t.Message);
							}
						}
					}
					
					// we will get one of several possible responses:
					// security disabled, a challenge, a password request or a normal connect.
					if (m_state == MQCONN_STATE_RECEIVED_CONNECT_MSG)
					{
						if (m_connectMgramSecDisabled != null)
						{
							try
							{
								byte subtype = m_connectMgramSecDisabled.getRawBody()[0];
								m_connectMgramSecDisabled = null;
							}
							catch (System.IndexOutOfRangeException ai)
							{
							}
						}
					}
					else if (m_state == MQCONN_STATE_BROKER_SENT_CHALLENGE_1)
					{
						if (m_challenge1Mgram != null)
						{
							processChallenge1Mgram(m_challenge1Mgram);
							m_state = MQCONN_STATE_PENDING_CHALLENGE_2_RESPONSE;
							while (m_state == MQCONN_STATE_PENDING_CHALLENGE_2_RESPONSE)
							{
								try
								{
									// we need to handle exceptions, otherwise this would just block forever
									m_connectionDispatcher.dispatch(- 1);
									if (m_state == MQCONN_STATE_ERROR_DURING_CONNECT)
									{
										break;
									}
								}
								catch (System.Exception t)
								{
									if (m_state != MQCONN_STATE_ERROR_DURING_CONNECT)
									{
										throw new EIOIOException(t.Message);
									}
								}
							}
							if (m_challenge2ResponseMgram != null)
							{
								processChallenge2ResponseMgram(m_challenge2ResponseMgram);
							}
						}
					}
					else if (m_state == MQCONN_STATE_BROKER_REQUESTED_PASSWORD)
					{
						IMgram passwordPayloadMgram = processPasswordRequestMgram(m_passwordRequestMgram);
						sendAndFlush(passwordPayloadMgram);
						m_state = MQCONN_STATE_PENDING_PASSWORD_RESPONSE;
						while (m_state == MQCONN_STATE_PENDING_PASSWORD_RESPONSE)
						{
							try
							{
								// we need to handle exceptions, otherwise this would just block forever
								m_connectionDispatcher.dispatch(- 1);
								if (m_state == MQCONN_STATE_ERROR_DURING_CONNECT)
								{
									break;
								}
							}
							catch (System.Exception t)
							{
								if (m_state != MQCONN_STATE_ERROR_DURING_CONNECT)
								{
									throw new EIOIOException(t.Message);
								}
							}
						}
						if (m_passwordResponseMgram != null)
						{
							processPasswordResponseMgram(m_passwordResponseMgram);
						}
					}
					
					// Every path, including the one with security disabled, waits here for the
					// success mgram or an error.
					while (m_connectMgramSuccess == null && m_state != MQCONN_STATE_ERROR_DURING_CONNECT)
					{
						try
						{
							m_connectionDispatcher.dispatch(- 1);
						}
						catch (System.Exception t)
						{
							if (m_state != MQCONN_STATE_ERROR_DURING_CONNECT)
							{
								throw new EIOIOException(t.Message);
							}
						}
					}
					
					if (m_connectMgramSuccess != null)
					{
						try
						{
							// A decoded success fills the connect data and copies the client
							// address and its subject, which the routing-node request uses as its
							// reply address. Decoding exceptions are only printed.
							bool success = (m_connectMgramSuccess.getRawBody()[0] == (byte) IOBrokerConnection.SUCCESS_SUBTYPE);
							if (success)
							{
								m_mqConnectData = decodeSuccessMgram(m_connectMgramSuccess, m_brokerSessionVersion);
								m_clientAddr = m_mqConnectData.getSecurityContext().getDirectedAddr();
								m_clientAddrSubject = m_mqConnectData.getSecurityContext().getDirectedAddrString();
								connected = true;
							}
							else
							{
								throw new Welrano.Client.Mgram.EUnexpectedMgramException(m_unexpectedMgram);
							}
						}
						catch (System.Exception e)
						{
							System.Console.WriteLine(e.StackTrace);
						}
						// Runs whenever a success mgram was stored and reads the security context
						// of the decoded connect data.
						performOnConnectSuccessOperations(); // if security was enabled. this will reinit the cipher
					}
					
					// An unknown mgram type seen during the handshake is raised here, after
					// success processing.
					if (m_state == MQCONN_STATE_UNEXPECTED_MGRAM_RECEIVED)
					{
						throw new EUnexpectedMgramException(m_unexpectedMgram);
					}
					//Only if we havent processed ping already..
					if (!m_processedPing)
					{
						// After success the handshake blocks until the broker sends a ping or an
						// error, and answers the ping before returning.
						while (m_pingMgram == null && m_state != MQCONN_STATE_ERROR_DURING_CONNECT)
						{
							m_connectionDispatcher.dispatch(- 1);
						}
						if (m_pingMgram != null)
						{
							processPingMgram(m_pingMgram);
							m_processedPing = true;
							m_pingMgram = null;
						}
					}
					
					// When no success was decoded the current state is fed back in: an error state
					// throws, and a state without a case reaches the default, which returns
					// without an exception.
					if (!connected)
					{
						// if we didnt actually connect, try it again
						connectHandshake(m_state);
					}
					return ;
				
				
				// the broker rejected the connection
				
				case MQCONN_STATE_ERROR_DURING_CONNECT:
					// Maps the broker's error code to an exception: -5, -22 and -27 give
					// ENetworkFailure, -15 and -16 a version mismatch carrying errInfo, -17 and
					// -40 already-connected errors for the user, -18 and -35 connection limits,
					// -25 and -26 inauthentic client or broker, -23 a refused connect. Code -39
					// gives EConnectionNotResumable, with a state-discarded cause only when
					// errInfo is 126. Any other code, e.g. -99 with info 4, gives "Low Level
					// Connect Error : -99/4".
					IErrorHandle errorHandle = m_errorMgram.getErrorHandle();
					int errCode = errorHandle.getErrCode();
					int errInfo = errorHandle.getErrInfo();
					switch (errCode)
					{
						case -5:
							throw new ENetworkFailure(153, "Rejected");
						case -15:
							throw new EBrokerVersionMismatch("Version Mismatch", errInfo, 26);
						case -16:
							throw new EBrokerVersionMismatch("Proto Version Mismatch", errInfo, 27);
						case -17:
							throw new EUserAlreadyConnected(m_username);
						case -40:
							throw new EUserAlreadyConnectedPendingReconnect(m_username);
						case -39:
						{
							EConnectionNotResumable notResumable = null;
							if (errInfo == 126)
							{
								notResumable = new EConnectionNotResumable("NOT Resumable", new EBrokerStateDiscarded());
							}
							else
							{
								notResumable = new EConnectionNotResumable();
							}
							throw notResumable;
						}
						case -18:
							throw new EConnectionLimitExceeded("The broker cannot accept any more connections.");
						case -35:
							throw new EConnectionLimitExceeded("MAX IP ADDRESS LIMIT EXCEEDED");
						case -22:
							throw new ENetworkFailure(154, "Connect Exception");
						case -25:
							throw new EInauthenticClient();
						case -26:
							throw new EInauthenticBroker();
						case -23:
							throw new EConnectFailure(179, "Inter Broker Connect Refused");
						case -27:
							throw new ENetworkFailure(104, "Client Connections Disabled");
						default:
							throw new ENetworkFailure(152, "Low Level Connect Error : " + errCode + "/" + errInfo);
					}
				
				
				// A state without its own case prints it and returns, ending the handshake without
				// an exception.
				default: 
					System.Console.Out.WriteLine("UNKNOWN STATE => " + state);
					return ;
				
			}
		}
		
		/// <summary>
		/// Builds the answer to a password request. With authentication SPI off and no transformed
		/// password the body is the error subtype plus the UTF message "User id does not exist";
		/// otherwise it is the payload subtype, a 4-byte length and the transformed password. Write
		/// failures are swallowed, so the mgram holds whatever reached the stream.
		/// </summary>
		private IMgram processPasswordRequestMgram(IMgram mgram)
		{
			MemoryStream baos = new MemoryStream();
			BinaryWriter os = new BinaryWriter(baos);
			System.String utfErrorMsg = "";
			if (!m_authenticationSPIEnabled && m_transformedPassword == null)
			{
				if (!m_authenticationSPIEnabled)
				{
					utfErrorMsg = "User id does not exist";
				}
				else
				{
					utfErrorMsg = "Bad Password";
				}
				try
				{
					os.Write((byte) IOBrokerConnection.PASSWORD_PAYLOAD_ERROR_SUBTYPE);
					byte[] errorMsgBytes = StringUtil.stringToUTF(utfErrorMsg);
					os.Write(errorMsgBytes);
				}
				catch (System.Exception e)
				{
					// Do nothing, ignore this mgram
				}
			}
			else
			{
				try
				{
					os.Write((byte) IOBrokerConnection.PASSWORD_PAYLOAD_SUBTYPE);
					byte[] intbytes = new byte[4];
					int passwordLength = m_transformedPassword.Length;
					// The length goes out most significant byte first via unsigned shifts; a
					// 36-byte password gives 0, 0, 0, 36.
					intbytes[0] = ((byte) ((System.Int32) (UtilSupport.URShift(passwordLength, 24)) & 0xFF));
					intbytes[1] = ((byte) ((System.Int32) (UtilSupport.URShift(passwordLength, 16)) & 0xFF));
					intbytes[2] = ((byte) ((System.Int32) (UtilSupport.URShift(passwordLength, 8)) & 0xFF));
					intbytes[3] = ((byte) (passwordLength & 0xFF));
					os.Write(intbytes);
					os.Write(m_transformedPassword);
				}
				catch (System.Exception e)
				{
					// Do nothing, ignore this mgram
				}
			}
			IMgram retMgram = MgramFactory.getMgramFactory().buildConnectMgram(baos.ToArray(), 0);
			return retMgram;
		}
		
		/// <summary> If security is enabled, the cryptographic material generated during the
		/// broker challenge workflow is consumed here to initialize the cipher used by
		/// this connection.
		/// </summary>
		private void  performOnConnectSuccessOperations()
		{
			// Keys are derived only when the success mgram's security context enables QoP; this
			// relies on m_cipherSuite and m_masterSecret having been set by the challenge-2 or
			// password response processing.
			bool qopEnabled = m_mqConnectData.getSecurityContext().getQopSecurityEnabled();
			if (qopEnabled)
			{
				// Session key (sized by m_keyBits) and digest key both come from the 48-byte
				// master secret; they are stored in the security context and passed to
				// setupSecurityContext, which sets up protection for this connection.
				IMessageProtection messageProtection = m_cipherSuite.createNewMessageProtection();
				byte[] sessionKey = messageProtection.generateSessionKey(m_masterSecret, m_keyBits);
				byte[] digestKey = messageProtection.generateDigestKey(m_masterSecret);
				
				m_mqConnectData.getSecurityContext().setSessionKey(sessionKey);
				m_mqConnectData.getSecurityContext().setDigestKey(digestKey);
				setupSecurityContext(m_cipherSuite, sessionKey, digestKey);
			}
		}
		
		/// <summary>
		/// Decrypts challenge 1 and answers it with challenge 2. The DES key is bytes 6 through 13
		/// of the SHA digest of the password; the body after the subtype byte, which must be a
		/// multiple of 8 bytes since no padding is used, decrypts to the broker's nonce.
		/// </summary>
		private void  processChallenge1Mgram(IMgram mgram)
		{
			byte[] rawBody = mgram.getRawBody();
			MessageDigestFactory factory = MessageDigestFactory.getMessageDigestFactory();
			IMessageDigest sha = factory.createMessageDigest("SHA");
			byte[] authenticationKey = null;
			authenticationKey = sha.digest(m_password);
			// The password digest is truncated to 8 bytes to form the DES key.
			byte[] adjustedAuthenticationKey = new byte[8];
			Array.Copy(authenticationKey, 6, adjustedAuthenticationKey, 0, 8);
			
			byte[] passiveNonce = null;
			ICipher cipher = Welrano.Client.Security.Cs.Cipher.getInstance("DES");
			cipher.setPaddingMode(System.Security.Cryptography.PaddingMode.None);
			cipher.setCipherMode(System.Security.Cryptography.CipherMode.ECB);
			cipher.init(Welrano.Client.Security.Cs.Cipher.DECRYPT_MODE, adjustedAuthenticationKey);
			passiveNonce = cipher.doFinal(rawBody, 1, rawBody.Length - 1);
			
			// Challenge 2 is encrypted with the same 8-byte key, and sending it also stores the
			// client nonce needed to check the response.
			IMgram challenge2ResponseMgram =
				buildChallenge2Mgram(passiveNonce, adjustedAuthenticationKey);
			sendAndFlush(challenge2ResponseMgram);
		}
		
		/// <summary>
		/// Writes five fixed bytes into the first five positions; the caller supplies a 5-byte
		/// array, and these bytes are hashed into challenge 2.
		/// </summary>
		private void  serializeCert(byte[] certBytes)
		{
			certBytes[0] = 0xAC;
			certBytes[1] = 0xED;
			certBytes[2] = 0;
			certBytes[3] = 0x05;
			certBytes[4] = 0x70;
		}
		
		/// <summary>
		/// Bytes needed to reach the next multiple of 8: 20 gives 4, 16 gives 0, 36 gives 4.
		/// </summary>
		private int computePad(int dataSize)
		{
			// assumes 64-bit block size
			int pad = 0;
			int mod = dataSize % 8;
			if (mod > 0)
			{
				pad = 8 - mod;
			}
			return pad;
		}
		
		/// <summary>
		/// Plaintext is the 16-byte client nonce, then the 20-byte SHA of broker nonce, client
		/// nonce and the fixed five bytes, then 4 zero bytes: 40 bytes in all. The output is 1 + 40
		/// + 8 = 49 bytes; DES fills bytes 1–40 and the last 8 stay zero.
		/// </summary>
		private IMgram buildChallenge2Mgram(byte[] passiveNonce, byte[] key)
		{
			m_activeNonce = new byte[16];
			// The client nonce comes from the platform's cryptographic random generator and is
			// kept for verifying the broker's answer.
			System.Security.Cryptography.RNGCryptoServiceProvider nonceGen = new System.Security.Cryptography.RNGCryptoServiceProvider();
			nonceGen.GetBytes(m_activeNonce);
			int pad = computePad(20);
			//PAD TWENTY BYTE HASH WITH EXTRA BYTES to work with ENCIPHERMENT BLOCK
			int plainTxtLength = 20 + pad;
			byte[] dataBytes = new byte[16 + plainTxtLength];
			Array.Copy(m_activeNonce, 0, dataBytes, 0, 16); //no pad for first 16 bytes
			
			//certificate
			byte[] certByte = new byte[5];
			serializeCert(certByte);
			
			//hash
			MessageDigestFactory factory = MessageDigestFactory.getMessageDigestFactory();
			IMessageDigest sha = factory.createMessageDigest("SHA");
			sha.update(passiveNonce);
			sha.update(m_activeNonce);
			sha.update(certByte);
			byte[] hash = sha.digest();
			
			Array.Copy(hash, 0, dataBytes, 16, hash.Length); //hash consumes empty pad bytes
			
			byte[] challenge2b = new byte[dataBytes.Length + 1 + 8];
			challenge2b[0] = CHALLENGE_2_SUBTYPE;
			DESEncrypt(dataBytes, 0, challenge2b, 1, dataBytes.Length, key);
			
			return MgramFactory.getMgramFactory().buildConnectMgram(challenge2b, 0);
		}
		
		/// <summary>
		/// DES in ECB mode without padding, with a new cipher for each call; the length must be a
		/// multiple of 8.
		/// </summary>
		private void  DESEncrypt(byte[] src, int srcOffset, byte[] dest, int destOffset, int length,byte[] key)
		{
			ICipher cipher = Welrano.Client.Security.Cs.Cipher.getInstance("DES");
			cipher.setPaddingMode(System.Security.Cryptography.PaddingMode.None);
			cipher.setCipherMode(System.Security.Cryptography.CipherMode.ECB);
			cipher.init(Welrano.Client.Security.Cs.Cipher.ENCRYPT_MODE, key);
			cipher.doFinal(src, srcOffset, length, dest, destOffset);
		}
		
		/// <summary>
		/// Decrypting counterpart of DESEncrypt with the same mode, padding and block-length rule.
		/// </summary>
		private void  DESDecrypt(byte[] src, int srcOffset, byte[] dest, int destOffset, int length, byte[] key)
		{
			ICipher cipher = Welrano.Client.Security.Cs.Cipher.getInstance("DES");
			cipher.setPaddingMode(System.Security.Cryptography.PaddingMode.None);
			cipher.setCipherMode(System.Security.Cryptography.CipherMode.ECB);
			cipher.init(Welrano.Client.Security.Cs.Cipher.DECRYPT_MODE, key);
			cipher.doFinal(src, srcOffset, length, dest, destOffset);
		}
		
		
		// used in place of a real hash when the user name is AUTHENTICATED
		private byte[] getHash(int length)
		{
			// Fills 0, 1, 2, … up to length - 1; getHash(20) yields bytes 0 through 19.
			byte[] hash = new byte[length];
			for (int i = 0; i < length; i++)
			{
				hash[i] = (byte) i;
			}
			return hash;
		}

		/// <summary>
		/// True when length bytes match starting at the two offsets; zero length gives true, and
		/// any exception, such as reading past either array, counts as a mismatch.
		/// </summary>
		private bool arrayCompare(byte[] a1, int off1, byte[] a2, int off2, int length)
		{
			try
			{
				for (int i = 0; i < length; i++)
				{
					if (a1[i + off1] != a2[i + off2])
						return false;
				}
				return true;
			}
			catch (System.Exception e)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Verifies the broker's reply to the password payload. Body after the subtype must be a
		/// multiple of 8: 48 bytes of master secret, then the 20-byte SHA of master secret and the
		/// transformed password zero-padded to 8 (36 bytes padded to 40), then padding, e.g. 72
		/// bytes. The DES key is the first 8 bytes of m_transformedPassword.
		/// </summary>
		private void  processPasswordResponseMgram(IMgram mgram)
		{
			// The transformed password is prefixed with its SHA-1 hash (20 bytes).
			byte[] source = m_transformedPassword;
			byte[] source_padded =
				new byte[source.Length + computePad(source.Length)];
			Array.Copy(source, 0, source_padded, 0, source.Length);
			// the DES key is the first 8 bytes of the transformed password
			byte[] paddedKey = new byte[8];
			Array.Copy(source, 0, paddedKey, 0, 8);
			
			//using des and ecb(electronic code book) cipher mode.
			
			byte[] incomingMsg = null;
			byte[] incomingHash = null;
			
			// Exceptions raised while decrypting or hashing are swallowed here; the hash
			// comparison below decides whether the broker is accepted.
			try
			{
				incomingMsg = new byte[mgram.getBodyLength() - 1];
				if (incomingMsg.Length%8 != 0)
				{
					// 48 bytes masterSecret and 20 bytes hash, padded to the block size
					throw new EMgramFormatError("Invalid response");
				}
				DESDecrypt(mgram.getRawBody(), 1, incomingMsg, 0, incomingMsg.Length, paddedKey);
				
				m_masterSecret = new byte[48];
				Array.Copy(incomingMsg, 0, m_masterSecret, 0, 48);
				incomingHash = new byte[20];
				
				MessageDigestFactory factory = MessageDigestFactory.getMessageDigestFactory();
				IMessageDigest sha = factory.createMessageDigest("SHA");
				sha.update(m_masterSecret);
				sha.update(source_padded);
				incomingHash = sha.digest();
			}
			catch (System.Exception e)
			{
			}
			
			// A mismatch between the computed hash and bytes 48–67 of the decrypted body throws
			// EInauthenticBroker.
			if (!arrayCompare(incomingHash, 0, incomingMsg, 48, incomingHash.Length))
			{
				throw new EInauthenticBroker();
			}
			
			CipherSuiteInfo cipherSuite = null;
			try
			{
				// Bytes after offset 72 (68 plus 4 padding) are copied out, but cipherSuite is not
				// assigned on any path, so m_cipherSuite is always built from
				// DefaultCipherSuiteProperties below.
				if (incomingMsg.Length > 68 + computePad(20))
				{
					int start = 68 + computePad(20);
					int cipherLen = incomingMsg.Length - start;
					byte[] cipherBytes = new byte[cipherLen];
					int destOffset = 0;
					System.Array.Copy(incomingMsg, start, cipherBytes, destOffset, cipherLen);
				}
			}
			catch (System.Exception e)
			{
				//CipherName not received, do nothing
			}
			if (cipherSuite == null)
			{
				m_cipherSuite =
				CipherSuiteFactory.createCipherSuite(DefaultCipherSuiteProperties.PROVIDER, DefaultCipherSuiteProperties.VERSION, DefaultCipherSuiteProperties.TRANSFORMATION, DefaultCipherSuiteProperties.KEY_SIZE, DefaultCipherSuiteProperties.PROVIDER, DefaultCipherSuiteProperties.VERSION, DefaultCipherSuiteProperties.DIGEST);
			}
		}
		
		/// <summary>
		/// Verifies the broker's answer to challenge 2 with the same key as challenge 1 (digest
		/// bytes 6 to 13). The first 48 decrypted bytes become the master secret; bytes 48–67 must
		/// equal the SHA of the client nonce and master secret, or for the user name
		/// "AUTHENTICATED" the fixed sequence 0–19.
		/// </summary>
		private void  processChallenge2ResponseMgram(IMgram challenge2ResponseMgram)
		{
			byte[] incomingMsg = null;
			incomingMsg = new byte[challenge2ResponseMgram.getBodyLength() - 1];
			if (incomingMsg.Length%8 != 0)
			{
				// 48 bytes masterSecret and 20 bytes hash, padded to the block size
				throw new EMgramFormatError("Invalid response to challenge2");
			}
			
			MessageDigestFactory factory = MessageDigestFactory.getMessageDigestFactory();
			IMessageDigest sha = factory.createMessageDigest("SHA");
			
			byte[] authenticationKey = null;
			authenticationKey = sha.digest(m_password);
			byte[] paddedKey = new byte[8];
			Array.Copy(authenticationKey, 6, paddedKey, 0, 8);
			
			//using des and ecb(electronic code book) cipher mode.
			byte[] rawBody = challenge2ResponseMgram.getRawBody();
			
			try
			{
				DESDecrypt(rawBody, 1, incomingMsg, 0, incomingMsg.Length, paddedKey);
			}
			catch (System.Exception e)
			{
				// A decryption failure becomes a plain System.Exception with a fixed message.
				throw new System.Exception("Error while decrypting challenge2 response");
			}
			m_masterSecret = new byte[48];
			Array.Copy(incomingMsg, 0, m_masterSecret, 0, 48);
			
			//for computing hash
			// incoming hash is 20 bytes hash; locate the beginning of hash;
			sha = null;
			sha = factory.createMessageDigest("SHA");
			byte[] incomingHash = null;
			if (m_username.Equals("AUTHENTICATED"))
			{
				incomingHash = getHash(20);
			}
			else
			{
				sha.update(m_activeNonce);
				sha.update(m_masterSecret);
				incomingHash = sha.digest();
			}
			if (!arrayCompare(incomingHash, 0, incomingMsg, 48, incomingHash.Length))
			{
				throw new EInauthenticBroker();
			}
			
			// As in the password path, bytes past offset 72 are copied out but the default cipher
			// suite is the one set.
			CipherSuiteInfo cipherSuite = null;
			try
			{
				if (incomingMsg.Length > 68 + computePad(20))
				{
					int start = 68 + computePad(20);
					int cipherLen = incomingMsg.Length - start;
					byte[] cipherBytes = new byte[cipherLen];
					int destOffset = 0;
					System.Array.Copy(incomingMsg, start, cipherBytes, destOffset, cipherLen);
				}
			}
			catch (System.Exception e)
			{
				//CipherName not received, do nothing
			}
			if (cipherSuite == null)
			{
			m_cipherSuite =
				CipherSuiteFactory.createCipherSuite(DefaultCipherSuiteProperties.PROVIDER, DefaultCipherSuiteProperties.VERSION, DefaultCipherSuiteProperties.TRANSFORMATION, DefaultCipherSuiteProperties.KEY_SIZE, DefaultCipherSuiteProperties.PROVIDER, DefaultCipherSuiteProperties.VERSION, DefaultCipherSuiteProperties.DIGEST);
			}
		}
		
		// Requests the routing node name from the broker
		private void  performPostConnectProcessing()
		{
			{
				// Subject example for user "user1" and app id "orders$CONNECTION$":
				// "$ISYS.admin.user1.orders$CONNECTION$.getRoutingNodeName".
				System.String subject = ADMIN_PREFIX + "." + m_username + "." + m_appId + ".getRoutingNodeName";
				IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
				
				mgram.setSubject(subject);
				// The same tracking number serves as request id and guaranteed id; the reply goes
				// to the client address taken from the success mgram.
				long amId = genPubTrackingNum();
				mgram.setRequest(amId, m_clientAddr, m_clientAddrSubject);
				
				mgram.setReplyPriority(MgramConstants.HIGH_PRIORITY);
				mgram.setRouteLimit(7);
				mgram.setDestinationAddress(SubjectUtil.IntToByte(SubjectUtil.computeMatchVector(subject)));
				mgram.setDestinationAddressFormat(3);
				mgram.setGuarenteed(amId);
				// With QoP enabled the request is protected with this connection's sender
				// protection and marked with the query security attribute.
				if (m_mqConnectData.getSecurityContext().getQopSecurityEnabled())
				{
					mgram.setMgramSecure(getSenderMessageProtection());
					byte securityAttrib = Welrano.Client.Mgram.SecurityLogic.getQueryAttribs();
					mgram.setSecurityAttribute(securityAttrib);
				}
				try
				{
					sendAndFlush(mgram);
					// Waits until the handler gets a connect reply whose payload flag byte is 1
					// and stores the routing node name; this relies on connect still having the
					// handshake handler installed. Any failure becomes EIOIOException.
					while (!m_routingNodeNameReplyReceived)
					{
						m_connectionDispatcher.dispatch(- 1);
					}
				}
				catch (System.Exception sfException)
				{
					throw new EIOIOException(sfException.Message);
				}
			}
		}
		
		// Generates the tracking number before sending a mgram
		internal virtual long genPubTrackingNum()
		{
				// Returns the counter and then increments it: 1 on the first call, 2 on the next.
				// The mask is the long variable cast to int, which is -1 in an unchecked context,
				// so the counter value passes through unchanged.
				long sixtyfourbits = 4294967295L;
				int result;
				result = m_nextPubTracking++;
				return result&(int)sixtyfourbits;
		}
		
		public virtual void  disconnect(int timeout)
		{
			IMgram mgram = null;
			// Sends a disconnect request for m_channel at disconnect priority, then reinstalls the
			// handshake handler so the disconnect reply (type 7) sets m_disconnectReplyReceived.
			mgram = MgramFactory.getMgramFactory().buildDisconnectRequest(m_channel, true);
			mgram.setPriority(MgramConstants.DISCONNECT_PRIORITY);
			sendAndFlush(mgram);
			
			base.read(m_connectionDispatcher, handshakeMgramHandler);
			// The timeout bounds each dispatch call, not the whole wait; the loop repeats until
			// the reply arrives and sets the disconnected state on every pass.
			while (!m_disconnectReplyReceived)
			{
				m_connectionDispatcher.dispatch(timeout);
				m_state = MQCONN_STATE_DISCONNECTED;
			}
			// Detaches the handler and drains the dispatcher until the inbound stream closes.
			base.read(m_connectionDispatcher, null);
			while (isInboundStreamOpen())
			{
				m_connectionDispatcher.dispatch(- 1);
			}
		}
		
		
		
		private System.String decodeBrokerRedirectedMgram(IMgram m)
		{
			// A body holding only the subtype byte carries no redirect and yields null; otherwise
			// the UTF text after the subtype is returned, and a read failure becomes
			// EMgramFormatError.
			if (m.getBodyLength() <= 1)
			{
				return null;
			}
			try
			{
				MemoryStream inputStream = null ;
				inputStream = new MemoryStream(m.getRawBody(), 1, m.getBodyLength() - 1);
				System.String redirectInfo = StreamUtil.readUTF(inputStream);
				return redirectInfo;
			}
			catch (System.Exception ioe)
			{
				throw new Welrano.Client.Mgram.EMgramFormatError("Unable to decode broker redirected mgram");
			}
		}
		
		/// <summary>
		/// Reads after the subtype byte: an int of key bits, the connect data (broker name,
		/// collective name, socket id, security context read with version -1), and broker
		/// parameters when the broker session version is 27 or more. On failure it prints a line
		/// and returns whatever rval holds, null if the connect data was not read.
		/// </summary>
		private MQConnectData decodeSuccessMgram(IMgram mgram, int m_brokerSessionVer)
		{
			MQConnectData rval = null;
			try
			{
				MemoryStream input = new MemoryStream(mgram.getRawBody(), 1, mgram.getBodyLength() - 1);
				BinaryReader reader = new BinaryReader(input);
				m_keyBits = StreamUtil.readInt(reader.BaseStream);
				rval = MQConnectData.create(reader, -1);
				// Grabbing appId From the Connect response
				if(!m_appId.Equals(rval.getSecurityContext().getAppid()))
				{
					m_appId = rval.getSecurityContext().getAppid();
				}
				
				// newer brokers append their connect parameters to the success mgram
				if (m_brokerSessionVer >= 27)
				{
					m_brokerParameters = MQBrokerConnectParams.unserialize(reader.BaseStream);
				}
				
				return rval;
			}
			catch (System.Exception e)
			{
				System.Console.Out.WriteLine("Decoding Failure of Connect Success mgram");
			}
			return rval;
		}

		#region Nested types
		/// <summary>
		/// Runs inside dispatch while the handshake, post-connect request or disconnect is waiting;
		/// it only stores mgrams and flags in the connection, and connectHandshake acts on them
		/// after dispatch returns.
		/// </summary>
		internal class IOBrokerConnectionHandshakeMgramHandler : IIOConnectionMgramHandler
		{
			private IOBrokerConnection m_brokerConnection;

			public IOBrokerConnectionHandshakeMgramHandler(IOBrokerConnection brokerConnection)
			{
				m_brokerConnection = brokerConnection;
			}


			public virtual void handleMgram(EIOIOException status, IMgram mgram)
			{
				// A read error during the handshake becomes an ApplicationException thrown out of
				// dispatch.
				if (status != null)
				{
					throw new System.ApplicationException("Broker handshake failure : " + status.Message);
				}
				// Mgram type codes: 4 version, 0 ping, 21 failover notification, -1 error, 1
				// connect, 2 connect reply, 3 ack, 7 disconnect reply; any other type is recorded
				// as unexpected.
				switch (mgram.getType())
				{
					case 4: // version
						m_brokerConnection.m_state = MQCONN_STATE_VERSION_MGRAM_RECEIVED;
						m_brokerConnection.m_versionMgram = mgram;
						return ;
					
					case 0: // ping
						// A ping overwrites m_state with the ping state; the hello-response wait
						// answers it and keeps going.
						m_brokerConnection.m_state = MQCONN_STATE_PING_RECEIVED_DURING_CONNECT;
						m_brokerConnection.m_pingMgram = mgram;
						return ;
					
					case 21: // failover status notification
						m_brokerConnection.m_state = MQCONN_STATE_FS_NOTIFICATION_RECEIVED;
						m_brokerConnection.m_fsNotificationMgram = mgram;
						m_brokerConnection.m_failoverNotificationReceived = true;
						return ;
					
					case -1: // error
						m_brokerConnection.m_state = MQCONN_STATE_ERROR_DURING_CONNECT;
						m_brokerConnection.m_errorMgram = mgram;
						return ;
					
					case 1: // connect
						// Connect mgrams are routed by their first body byte; each recognized
						// subtype fills its own slot and sets the state that ends the matching
						// wait in connectHandshake.
						if (mgram.getRawBody()[0] == IOBrokerConnection.SEC_DISABLED_SUBTYPE)
						{
							m_brokerConnection.m_state = MQCONN_STATE_RECEIVED_CONNECT_MSG;
							m_brokerConnection.m_connectMgramSecDisabled = mgram;
							return ;
						}
						else if (mgram.getRawBody()[0] == IOBrokerConnection.SUCCESS_SUBTYPE)
						{
							m_brokerConnection.m_state = MQCONN_STATE_WAITING_FOR_SUCCESS_SUBTYPE;
							m_brokerConnection.m_connectMgramSuccess = mgram;
							return ;
						}
						else if (mgram.getRawBody()[0] == IOBrokerConnection.CHALLENGE_1_SUBTYPE)
						{
							m_brokerConnection.m_state = MQCONN_STATE_BROKER_SENT_CHALLENGE_1;
							m_brokerConnection.m_challenge1Mgram = mgram;
							return ;
						}
						else if (mgram.getRawBody()[0] == IOBrokerConnection.REQUEST_PASSWORD_SUBTYPE)
						{
							m_brokerConnection.m_state = MQCONN_STATE_BROKER_REQUESTED_PASSWORD;
							m_brokerConnection.m_passwordRequestMgram = mgram;
							return ;
						}
						else if (mgram.getRawBody()[0] == IOBrokerConnection.RESPONSE_XPASSWORD_SUBTYPE)
						{
							// The broker's reply to the password payload reuses the
							// requested-password state, which ends the pending-password wait.
							m_brokerConnection.m_state = MQCONN_STATE_BROKER_REQUESTED_PASSWORD;
							m_brokerConnection.m_passwordResponseMgram = mgram;
							return ;
						}
						else if (mgram.getRawBody()[0] == IOBrokerConnection.RESPONSE_SUBTYPE)
						{
							m_brokerConnection.m_state = MQCONN_STATE_RECEIVED_CHALLENGE_2_RESPONSE;
							m_brokerConnection.m_challenge2ResponseMgram = mgram;
							return ;
						}
						// The redirect subtype is looked for only with load balancing on; any
						// other unmatched subtype falls through without changing state.
						if (m_brokerConnection.m_enableLoadBalancing)
						{
							
							bool gotBrokerRedirectedSubtype = IOBrokerConnection.compareSubtype(mgram, IOBrokerConnection.BROKER_REDIRECTED_SUBTYPE);
							if (gotBrokerRedirectedSubtype)
							{
								m_brokerConnection.m_state = MQCONN_STATE_LB_REDIRECTED_RECEIVED;
								m_brokerConnection.m_lbRedirectReceived = true;
								// this is saved so we can extract the REDIRECT portion
								// later
								m_brokerConnection.m_clientHelloResponseMgram = mgram;
								return ;
							}
						}
						break;
					
					// Payload of a routing-node reply: a flag byte (1 means a name follows), an
					// int length, then that many bytes each taken as one char code, so only values
					// 0–255 come through. The name is stored and the reply flag set only when the
					// flag byte is 1.
					case 2: // connect reply
						if (mgram.isReply())
						{
							try
							{
								long lLowOrder = 0xffffffffL; // Long for Lower Order 32 bits
								
								long replyTracking = mgram.getReplyTracking();
								
								ISonicDataInput sIS = mgram.getPayloadInputStreamHandle();
								byte isNull = sIS.ReadByte();
								bool hasReply = (isNull == 0x01 ? true : false);
								if (hasReply)
								{
									int strLength = sIS.ReadInt32();
									char[] routingNodeNameChars = new char[strLength];
									for (int i = 0; i < strLength; i++)
									{
										routingNodeNameChars[i] = (char) sIS.ReadByte();
									}
									m_brokerConnection.m_routingNodeName = new System.String(routingNodeNameChars);
									m_brokerConnection.m_routingNodeNameReplyReceived = true;
								}
							}
							catch (System.Exception e)
							{
								System.Console.WriteLine(e.StackTrace);
							}
						}
						break;
					
					// The tracking number of an ack is read but changes no state.
					case 3: // ack
						try
						{
							IAckHandle ah = mgram.getAckHandle();
							long mgramTrackingNum = ah.getTrackingNumber();
						}
						catch (System.Exception e)
						{
							System.Console.WriteLine(e.StackTrace);
						}
						break;
										
					// Only sets the flag that ends the wait in disconnect.
					case 7: // disconnect reply
						m_brokerConnection.m_disconnectReplyReceived = true;
						return ;
					
					// Unknown types are printed and recorded; connectHandshake throws
					// EUnexpectedMgramException for them after the success step.
					default: 
						System.Console.WriteLine("### Unknown Mgram Type Received =>" + mgram.getType());
						m_brokerConnection.m_state = MQCONN_STATE_UNEXPECTED_MGRAM_RECEIVED;
						m_brokerConnection.m_unexpectedMgram = mgram;
						break;
					
				}
			}
		}
		// Constants identifying the local failover status
		internal enum FailoverStatus
		{
			/// <summary>
			/// Values compared with the state in the failover notification; the handshake accepts
			/// only STANDALONE, ACTIVE and ACTIVE_SYNC.
			/// </summary>
			UNKNOWN = 0x0000,
			STANDALONE = 0x0001,
			ACTIVE = 0x0002,
			ACTIVE_SYNC = 0x0003,
			WAITING = 0x0004,
			STANDBY_SYNC = 0x0005,
			STANDBY = 0x0006,
			FAILOVER_STATUS_COUNT = 0x0007
		}
		/// <summary>
		/// Holds the failover state and URL lists from the notification; getState and getLocalState
		/// return the same field, and getLocalURL returns the host name it was built with.
		/// </summary>
		internal class ConnectionFailoverStatus
		{
			private int m_localState;
			private System.String m_connectedURL = null;
			private System.String[] m_localURLs = null;
			private System.String[] m_standbyURLs = null;
			
			internal ConnectionFailoverStatus()
			{
			}
			
			internal ConnectionFailoverStatus(int localState, System.String connectedURL, System.String[] localURLs, System.String[] standbyURLs)
			{
				m_localState = localState;
				m_connectedURL = connectedURL;
				m_localURLs = localURLs;
				m_standbyURLs = standbyURLs;
			}
			
			public void  setLocalURLs(System.String[] localURLs)
			{
				m_localURLs = localURLs;
			}
			
			public System.String[] getLocalURLs()
			{
				return m_localURLs;
			}
			
			public void  setStandbyURLs(System.String[] standbyURLs)
			{
				m_standbyURLs = standbyURLs;
			}
			
			public System.String[] getStandbyURLs()
			{
				return m_standbyURLs;
			}
			
			public int getState()
			{
				return m_localState;
			}
			
			public void  setState(int state)
			{
				m_localState = state;
			}
			
			public int getLocalState()
			{
				return m_localState;
			}
			
			public System.String getLocalURL()
			{
				return m_connectedURL;
			}
		}
		
		/// <summary>
		/// Connect data decoded from the success mgram: broker name, collective name, socket id and
		/// client security context.
		/// </summary>
		internal sealed class MQConnectData
		{
			public ClientSecurityContext getSecurityContext()
			{
				return m_csc;
			}
			
			public System.String getBrokerName()
			{
				return m_brokerName;
			}
			
			public System.String getCollectiveName()
			{
				return m_collectiveName;
			}
			
			public long getSocketId()
			{
				return m_socketId;
			}

            protected internal MQConnectData()
            {
            }
			
			public MQConnectData(ClientSecurityContext csc, System.String brokerName, System.String collectiveName, long socketId)
			{
				m_csc = csc;
				
				m_brokerName = brokerName;
				m_collectiveName = collectiveName;
				
				m_socketId = socketId;
			}
			
			/// <summary>
			/// Writes the same order that readFromStream reads: broker name, collective name,
			/// socket id, then the security context.
			/// </summary>
			public void  writeToStream(BinaryWriter stream, System.Int16 version)
			{
				byte[] brokernameUTF = StringUtil.stringToUTF(m_brokerName);
				stream.Write(brokernameUTF);
				
				byte[] collectiveNameUTF = Welrano.Client.Util.StringUtil.stringToUTF(m_collectiveName);
				stream.Write(collectiveNameUTF);
				
				stream.Write(m_socketId);
				
				m_csc.writeToStream(stream, version);
			}
			
			public void  readFromStream(BinaryReader stream, System.Int16 version)
			{
				System.IO.Stream s = stream.BaseStream;
				m_brokerName = StreamUtil.readUTF(s);

				m_collectiveName = StreamUtil.readUTF(s);

				m_socketId = StreamUtil.readLong(s);
				m_csc = ClientSecurityContext.create(stream, version);
			}

			/// <summary>
			/// decodeSuccessMgram calls this with version -1, which is passed on to
			/// ClientSecurityContext.create.
			/// </summary>
			public static MQConnectData create(BinaryReader stream, System.Int16 version)
			{
				MQConnectData rval = new MQConnectData();
				rval.readFromStream(stream, version);
				return rval;
			}
			
			public void setClientSecurityContext(ClientSecurityContext ctx)
			{
				m_csc = ctx;
			}
			private ClientSecurityContext m_csc;
			private System.String m_brokerName;
			
			private System.String m_collectiveName;
			
			private long m_socketId;
		}
		// To hold broker params that are now part of the SuccessMgram (From 7.0 onwards)
		internal sealed class MQBrokerConnectParams
		{
			private const byte CURRENT_VERSION = 0;
			
			public long getBrokerTransactionBufferSize()
			{
				return m_brokerTransactionBufferSize;
			}
			
			public void  setBrokerTransactionBufferSize(long val)
			{
				m_brokerTransactionBufferSize = val;
			}
			
			public bool getFaultTolerantBroker()
			{
				return m_faultTolerantBroker;
			}
			
			public void  setFaultTolerantBroker(bool val)
			{
				m_faultTolerantBroker = val;
			}
			
			public MQBrokerConnectParams()
			{
			}
			
			public MQBrokerConnectParams(long brokerTransactionBufferSize, bool faultTolerantBroker)
			{
				m_brokerTransactionBufferSize = brokerTransactionBufferSize;
				m_faultTolerantBroker = faultTolerantBroker;
			}
			
			/// <summary>
			/// Layout is a version short that is read and discarded, a long buffer size and a
			/// boolean flag: 2 + 8 + 1 = 11 bytes, the value length() returns.
			/// </summary>
			public static MQBrokerConnectParams unserialize(System.IO.Stream input)
			{
				MQBrokerConnectParams rval = new MQBrokerConnectParams();
				StreamUtil.readShort(input);
				rval.m_brokerTransactionBufferSize = StreamUtil.readLong(input);
				rval.m_faultTolerantBroker = StreamUtil.readBoolean(input);
				return rval;
			}
			
			public int length()
			{
				return 11;
			}
			
			public override System.String ToString()
			{
				System.Text.StringBuilder buf = new System.Text.StringBuilder();
				buf.Append("TXBufferSize=" + m_brokerTransactionBufferSize + "FT=" + m_faultTolerantBroker);
				return buf.ToString();
			}
			
			private long m_brokerTransactionBufferSize;
			private bool m_faultTolerantBroker;
		}
		/// <summary>
		/// Client connect parameters that, when given, are appended to the extended hello and
		/// announced with flag 16.
		/// </summary>
		public class ClientConnectParms
		{
			
			public ClientConnectParms()
			{
			}
			
			public ClientConnectParms(long clientTransactionBufferSize, long faultTolerantReconnectTimeout, long resumeSocketId, long clientResumeSeqNr)
			{
				m_clientTransactionBufferSize = clientTransactionBufferSize;
				m_faultTolerantReconnectTimeout = faultTolerantReconnectTimeout;
				m_resumeSocketId = resumeSocketId;
				m_clientResumeSeqNr = clientResumeSeqNr;
			}
			
			public long getClientTransactionBufferSize()
			{
				return m_clientTransactionBufferSize;
			}
			
			public long getFaultTolerantReconnectTimeout()
			{
				return m_faultTolerantReconnectTimeout;
			}
			
			public long getResumeSocketId()
			{
				return m_resumeSocketId;
			}
			
			public long getClientResumeSeqNr()
			{
				return m_clientResumeSeqNr;
			}
			
			public void  setClientTransactionBufferSize(long clientTransactionBufferSize)
			{
				m_clientTransactionBufferSize = clientTransactionBufferSize;
			}
			
			public void  setFaultTolerantReconnectTimeout(long faultTolerantReconnectTimeout)
			{
				m_faultTolerantReconnectTimeout = faultTolerantReconnectTimeout;
			}
			
			public void  setInitialConnectTimeout(long initialConnectTimeout)
			{
				m_initialConnectTimeout = initialConnectTimeout;
			}
			
			public void  setResumeSocketId(long resumeSocketId)
			{
				m_resumeSocketId = resumeSocketId;
			}
			
			public void  setClientResumeSeqNr(long clientResumeSeqNr)
			{
				m_clientResumeSeqNr = clientResumeSeqNr;
			}
			
			/// <summary>
			/// Reads the same layout as serialize writes: a version short that is discarded, then
			/// four longs.
			/// </summary>
			public static ClientConnectParms unserialize(ISonicDataInput datainput)
			{
				ClientConnectParms parms = new ClientConnectParms();
				datainput.ReadInt16();
				parms.m_clientTransactionBufferSize = datainput.ReadInt64();
				parms.m_faultTolerantReconnectTimeout = datainput.ReadInt64();
				parms.m_resumeSocketId = datainput.ReadInt64();
				parms.m_clientResumeSeqNr = datainput.ReadInt64();
				return parms;
			}
			
			/// <summary>
			/// Writes a version short of 0 and four longs: 2 + 4 × 8 = 34 bytes, matching length().
			/// The initial connect timeout is not part of this form.
			/// </summary>
			public void  serialize(Stream os)
			{
				StreamUtil.writeShort(CURRENT_VERSION, os);
				StreamUtil.writeLong(m_clientTransactionBufferSize, os);
				StreamUtil.writeLong(m_faultTolerantReconnectTimeout, os);
				StreamUtil.writeLong(m_resumeSocketId, os);
				StreamUtil.writeLong(m_clientResumeSeqNr, os);
			}
			
			/// <summary>
			/// Stream-based twin of the ISonicDataInput overload with the same field order.
			/// </summary>
			public static ClientConnectParms unserialize(System.IO.Stream inStream)
			{
				ClientConnectParms parms = new ClientConnectParms();
				
				StreamUtil.readShort(inStream);
				parms.m_clientTransactionBufferSize = StreamUtil.readLong(inStream);
				parms.m_faultTolerantReconnectTimeout = StreamUtil.readLong(inStream);
				parms.m_resumeSocketId = StreamUtil.readLong(inStream);
				parms.m_clientResumeSeqNr = StreamUtil.readLong(inStream);
				return parms;
			}
			
			public int length()
			{
				return 34;
			}
			
			private long m_clientTransactionBufferSize;
			private long m_faultTolerantReconnectTimeout;
			private long m_initialConnectTimeout;
			private long m_resumeSocketId;
			private long m_clientResumeSeqNr;
			private static byte CURRENT_VERSION = 0;
		}
		/// <summary>
		/// Client data supplied through CLIENT_DATA; only the preferences string is used by the
		/// handshake, and only when load balancing is on.
		/// </summary>
		public class ClientData
		{
			public System.String getClientPreferences()
			{
				return m_clientPreferences;
			}
			
			public System.String getClientID()
			{
				return m_clientID;
			}
			
			public System.String getClientHost()
			{
				return m_clientHost;
			}
			
			public void  setClientPreferences(System.String c)
			{
				m_clientPreferences = c;
			}
			
			public void  setClientID(System.String c)
			{
				m_clientID = c;
			}
			
			public void  setClientHost(System.String h)
			{
				m_clientHost = h;
			}
			private System.String m_clientPreferences;
			private System.String m_clientID;
			private System.String m_clientHost;
			private int m_clientPort;
		}
		#endregion
	}
}
