/*
 * Implements a client connection to a message broker. The constructor turns a property table into
 * connection and network-link settings, then connects to one broker, or hands the broker list to
 * FTConnectOrchestrator when fault tolerance is on. performPostConnectOperations then binds the
 * default channel, installs the state and application handlers and fetches a broker-assigned
 * connection ID; getNextMessageID combines that ID with a local counter capped at 65535. Sessions,
 * transaction IDs and temporary queues and topics sit in tables that close walks to shut sessions
 * down and delete temporary destinations before destroying the channel. Channel state changes come
 * back through ConnectionChannelStateChangeHandler, and a change to state 2 reports to the
 * exception listener and closes the connection.
 */
using System;
using System.Collections;

using Welrano.Client;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;
using Welrano.Client.Security.Pass.Client;
using Sonic.Security.Pass.Client;
using Welrano.Client.Evs.Cs.Nwlink;
using Welrano.Client.Jms.IO;
using Welrano.Client.SonicSystem;
using Welrano.Client.IO;
using Welrano.Client.IO.Broker;
using Welrano.Client.Util;

using Welrano.Jms;
using Welrano.Jms.Ext;
using Welrano.Client.Evs.Cs.Nwlink.Http.Auth;
using System.Security;
using System.IO;

namespace Welrano.Client.Jms.Impl
{
    public class Connection : Welrano.Jms.Ext.Connection, Welrano.Jms.Connection
    {
        #region Private Fields
        
        /// <summary>
        /// Default channel of m_jioConnection, set only in performPostConnectOperations; until then
        /// it is null, and every broker request in this class goes through it.
        /// </summary>
        internal JIOChannel m_ioChannel = null;
        
        /// <summary>
        /// Starts at 3, and notifyConnectionStateChange ignores changes while the value is 3;
        /// performPostConnectOperations sets it to 0 once the connection ID is known, and close
        /// moves it back to 3.
        /// </summary>
        private int m_connectionState = 3;
        private ConnectionStateChangeListener m_connectionStateChangeListener = null;
        private ExceptionListener m_exceptionListener = null;
        
        public JIOConnection m_jioConnection = null;
        
        private String m_userName = null;
        private String m_connectID = null;
        private String m_clientID = null;
        private long m_pingInterval = 0;
        private long m_brokerID = 0;
        private long m_connID = 0;
        /// <summary>
        /// Temporary queue name to TemporaryQueue, filled only after the broker accepts the queue;
        /// set to null by close.
        /// </summary>
        private Hashtable m_tempQueueTable = null;
        /// <summary>
        /// Registered sessions; callers that walk this list iterate a clone so the enumerator
        /// survives changes made while sessions start, stop or close.
        /// </summary>
        private ArrayList m_jmsSessionsList = null;
        private Hashtable m_tempTopicTable = null;
        /// <summary>
        /// Transaction ID to owning session, kept by the int-keyed AddSession and RemoveSession
        /// overloads.
        /// </summary>
        private Hashtable m_txnIDSessionMap = null;
        private bool m_selectorAtBroker = false;
        private int m_flowToDisk = 0; 
        
        private bool m_started = false;
        private bool m_stopped = false;
        private int m_prefetchCount = -1;
        private int m_prefetchThreshold = -1;
        private bool m_isFaultTolerant = false;
        private bool m_defaultDurableMessageOrder = false;
        private bool m_isLoadBalancingEnabled = false;
        /// <summary>
        /// Kept in the seconds given by the caller; the constructor converts it to milliseconds
        /// only when building ClientConnectParms.
        /// </summary>
        private long m_failoverReconnectTimeout;      
        /// <summary>
        /// Used only when no property table is supplied; with one, the constructor overwrites it
        /// with the parsed value, or 0 if the key is absent.
        /// </summary>
        private long m_initialConnectTimeout = 30000L;
        private String m_brokerURL = null;
        private bool m_defaultToPersistentDelivery = false;
        private bool m_isSecure = false;
        internal bool m_closed = false;
        internal bool m_initiatedClose = false;
        internal bool m_closing = false;
        /// <summary>
        /// Default transaction batch size, replaced by the defaultTxnBatchSize property when one is
        /// given.
        /// </summary>
        private int m_defaultTxnBatchSize = 51200;
        private String m_storeDir = null;        
        private bool m_persistenceEnabled = false;
        /// <summary>
        /// One-element array used both as the lock object and as the flag that records whether
        /// channel delivery is running, so start and stop can test and flip it under the same
        /// monitor.
        /// </summary>
        private bool[] m_deliveryStarted = new bool[1]; // only one use it as snync obj

        /// <summary>
        /// Created at the end of the constructor; startAckProcessorThread and
        /// stopAckProcessorThread rely on it being non-null.
        /// </summary>
        internal ConnectionSessionsAckProcessor m_connectionAckProcessor = null;
        internal ConnectionSessionsAckProcessorQueue m_ackProcessorQueue = null;
        internal bool m_startedAckProcessorThread = false;

        public static String JMS_CONNECTION_APPID_SUFFIX = "$CONNECTION$";
        private FTConnectOrchestrator m_ftConnectOrchestrator = null; 

        private JIOFTStateManager m_faultTolerantStateManager = null;

        /// <summary>
        /// Guards m_lastLocalID so concurrent getNextMessageID calls never hand out the same local
        /// part twice.
        /// </summary>
        private Object m_lastLocalIdObject = new Object();
        private long m_lastLocalID = 0;

        /// <summary>
        /// Largest local counter value (65535) before a new connection ID is requested, which keeps
        /// the local part within 16 bits.
        /// </summary>
        private int MAX_LOCALID = ushort.MaxValue;
        
        #endregion Private Fields
        
        #region	Private Methods
        /// <summary>
        /// Creates the four tracking tables and zeroes the broker-assigned IDs; the constructor
        /// calls it before anything else so later steps can add to the tables.
        /// </summary>
        private void initialize() 
	    {
		    m_tempTopicTable = new Hashtable();
		    m_jmsSessionsList = new ArrayList();
            m_tempQueueTable = new Hashtable();	
	        m_txnIDSessionMap = new Hashtable();
            m_brokerID = 0; 
		    m_connID = 0;
	    }
        
        internal bool isSelectorAtBroker()
	    {
		    return m_selectorAtBroker;
	    }        

        internal bool isStarted()
	    {
		    return m_started;	
	    }

        public bool isPersistenceEnabled()
	    {
		    return m_persistenceEnabled;	
	    }

        public int getFlowToDisk()
        {
            return m_flowToDisk;
        }

        /// <summary>
        /// Casts the default channel's broker connection to IOBrokerConnection, so it needs a live
        /// m_jioConnection.
        /// </summary>
        public String getRoutingNodeName()
	    {
            return ((IOBrokerConnection)(m_jioConnection.getDefaultChannel().m_brokerConnection))
                    .getRoutingNodeName();
	    }

        public Boolean isDefaultToPersistentDelivery()
        {
            return m_defaultToPersistentDelivery;
        }

        /// <summary>
        /// Called at the top of most public operations so that work on a closed connection fails
        /// with the IllegalStateException built by getJMSObjectClosedException.
        /// </summary>
        protected void checkClosed()
	    {
		    if( isClosed() )
		    {
			    throw getJMSObjectClosedException();
		    }
	    }

        /// <summary>
        /// Records that the ack processor was started before starting it; the processor object
        /// exists only once the constructor has finished.
        /// </summary>
        internal void startAckProcessorThread()
        {
            m_startedAckProcessorThread = true;
            m_connectionAckProcessor.startAckProcessor();
        }

        internal void stopAckProcessorThread()
        {
            m_connectionAckProcessor.stopAckProcessor(); 
        }

        /// <summary>
        /// Increments the local counter under m_lastLocalIdObject and joins it with the connection
        /// ID shifted left by 16 bits. For example, connection ID 5 and counter 3 give 3 | (5
        /// &lt;&lt; 16) = 327683.
        /// </summary>
        internal long getNextMessageID()
	    {
            lock (m_lastLocalIdObject)
            {
                // When the counter passes 65535, a fresh connection ID is fetched from the broker;
                // that request also resets the counter to 0, so IDs stay unique under the new
                // connection ID.
                if(++m_lastLocalID > MAX_LOCALID)
                {
                    requestNewConnectionID();
                }
                return ((m_lastLocalID & 0x00FFFFFFFF) | ((m_connID & 0x00FFFFFFFF) << 16));
            }            
	    }

        /// <summary>
        /// Error code -22 is attached as a string; checkClosed and checkClosing both throw the
        /// result.
        /// </summary>
        internal JMSException getJMSObjectClosedException()
	    {
		    String errorCode = System.Convert.ToString( -22 );
            return new IllegalStateException(SonicSystem.prAccessor.getString("CONNECTION_CLOSED"), errorCode);
	    }
        
        /// <summary>
        /// Asks the broker for a new broker ID and connection ID over the default channel with a
        /// synchronous admin request. It needs m_ioChannel set, which is why
        /// performPostConnectOperations assigns the channel before calling it.
        /// </summary>
        private void requestNewConnectionID()
        {
		    IMgram mgram = null;
		    IOBrokerConnection brokerConnection = null;		

		    mgram = MgramFactory.getMgramFactory().createMgram( true );
		    brokerConnection = (IOBrokerConnection)m_jioConnection.getDefaultChannel().m_brokerConnection;

		    // The admin subject is built from the broker connection's uid and application ID, and
		    // the destination address is the subject's match vector converted to bytes.
		    mgram.setSubject( IOBrokerConnection.ADMIN_PREFIX + "." + brokerConnection.getUid() + "." + brokerConnection.getAppId() + ".getConnectionID");
		    int[] computeMatchVector = null;
            if (computeMatchVector == null)
            {
                computeMatchVector = SubjectUtil.computeMatchVector(mgram.getSubject());
            }
            mgram.setDestinationAddress(SubjectUtil.IntToByte(computeMatchVector));
		    mgram.setDestinationAddressFormat( 3 );
		    mgram.setPriority( MgramConstants.HIGH_PRIORITY );
            mgram.setReplyPriority((int)MgramConstants.HIGH_PRIORITY);
            mgram.setRouteLimit(7);		
		    // The security setup is applied to the mgram before the request is created from it.
		    m_ioChannel.checkAndSetupSecurity( mgram );
		    try
		    {
			    JIOChannelRequest request = m_ioChannel.createRequest( mgram, true, true );
                JIOChannelReply reply = m_ioChannel.sendRequest(request);
                IMgram replyMgram = reply.getMgram();
                
                if (replyMgram != null)
                {
                    // The reply payload carries two longs in this order: broker ID, then
                    // connection ID.
                    ISonicDataInput inputStream = replyMgram.getPayloadInputStreamHandle();
                    m_brokerID = inputStream.ReadInt64(); 
				    m_connID = inputStream.ReadInt64();
                    // Restarting the local counter here is what lets getNextMessageID continue
                    // after a rollover.
                    m_lastLocalID = 0; // reset 32bits local id
                }
                else
                {
                    // A missing reply is turned into an exception and, like any other failure in
                    // the request, wrapped into a JMSException by the catch below.
                    throw new Exception("Request new connection ID failed");
                }
		    }
		    catch(Exception x)
		    {
			    throw JMSExceptionUtil.createJMSException( x );
			}
		}	
	    public long getBrokerID()
	    {
		    return m_brokerID;
	    }

        internal long getConnectionID()
	    {
		    return m_connID;
	    }
        #endregion	Private Methods

        #region Constructors
        /// <summary>
        /// Builds the connection in three phases: parse the environment into connection and
        /// network-link properties, connect (plain, redirected or fault tolerant), then run
        /// performPostConnectOperations and create the ack processor objects. Any broker or IO
        /// failure during connect is translated into a JMSException or JMSSecurityException.
        /// </summary>
        public Connection(String brokerURL, String connectID, String username, String password, String clientID, Hashtable environment)
	    {
            Hashtable properties = null;
            
    		if(environment != null)
	    	{
	    		// The environment is cloned so later changes by the caller to its own table do not
	    		// affect the parsing below; Hashtable.Clone is shallow, so the values themselves
	    		// are shared.
	    		properties = (Hashtable) environment.Clone();
	    	}
		    initialize();
            m_userName = username;
            if (clientID != null)
            {
                m_clientID = clientID;
            }

            ILogin loginAgent = null;
            if (properties != null)
            {
                // An ILogin object under login_spi_object supplies the login SPI for the
                // credentials and switches CLIENT_AUTH_SPI_ENABLED to true.
                if (properties.ContainsKey("login_spi_object"))
                {
                    loginAgent = (ILogin)properties["login_spi_object"];
                }
            }

            String username2 = username;
            // Dots in the user name are replaced with '$' before the Credentials object is built;
            // m_userName keeps the name as given.
            username2 = username2.Replace('.', '$'); 
            Credentials Creds = new Credentials(username2, password, loginAgent != null ? loginAgent.getLoginSPI() : null);
		
            Hashtable connectionProperties = new Hashtable();
            connectionProperties.Add(IIOBrokerConnectionProperties.APPID, connectID);
            connectionProperties.Add(IIOBrokerConnectionProperties.USERNAME, Creds.getName());
	        connectionProperties.Add(IIOBrokerConnectionProperties.PASSWORD, password);
		    connectionProperties.Add(IIOBrokerConnectionProperties.CLIENT_CREDS, Creds);
            if (loginAgent != null)
            {
                connectionProperties.Add(IIOBrokerConnectionProperties.CLIENT_AUTH_SPI_ENABLED, true);
            }
            else
            {
                connectionProperties.Add(IIOBrokerConnectionProperties.CLIENT_AUTH_SPI_ENABLED, false);
            }
            
            try
            {
			    // Without an environment only brokerURL is used, with a single direct connect and
			    // no fault tolerance or load balancing.
			    if( properties == null )
			    {
                    connectionProperties.Add(IIOBrokerConnectionProperties.BROKER_URL, brokerURL);
				    m_jioConnection = JIOConnection.create(connectionProperties);
                    m_jioConnection.connect(false);
			    }
			    else
			    {
                    Object selAtBroker = properties["selectorAtBroker"];
                    if (selAtBroker != null)
                    {
					    m_selectorAtBroker = System.Convert.ToBoolean(selAtBroker);
				    }

                    m_storeDir = (String)properties["LocalStoreDirectory"];

    				// Determine the initial broker
                    String initialBrokerURL = (String)properties["brokerURL"];
				    // The brokerURL property overrides the constructor argument and becomes the
				    // single broker when no brokerList is given.
				    if( initialBrokerURL == null )
				    {
					    initialBrokerURL = brokerURL;
				    }

                    Object fault = properties["faultTolerant"];
				    m_isFaultTolerant = fault != null ? System.Convert.ToBoolean(fault) : false; 
                    connectionProperties.Add(IIOBrokerConnectionProperties.FT_ENABLED, m_isFaultTolerant);

                    // Unboxing cast: the key must be present and hold a boxed int, otherwise this
                    // line throws.
                    int faultReconnectTimeout = (int)properties["faultTolerantReconnectTimeout"];
				    m_failoverReconnectTimeout = faultReconnectTimeout;
                    
                    Object initialConnTimeout = properties["initialConnectTimeout"];
                    int _initConnTimeout = 0;
                    // Seconds are converted to milliseconds and a negative value means
                    // Int32.MaxValue; for example "45" becomes 45000, and an absent key leaves 0.
                    if (initialConnTimeout != null)
				    {
                        _initConnTimeout = System.Convert.ToInt32(initialConnTimeout);
					    if(_initConnTimeout < 0)
					    {
                            _initConnTimeout = Int32.MaxValue;
					    }
					    else
					    {
                            _initConnTimeout *= 1000;
					    }
				    }
				    m_initialConnectTimeout = _initConnTimeout;
                    
                    // Unboxing cast: clientTransactionBufferSize must be present and stored as a
                    // boxed long.
                    long clientTransBufferSize = (long)properties["clientTransactionBufferSize"];
                    
                    String lb = (String)properties["loadBalancing"];
				    bool isLbEnabled = (lb != null) ? System.Convert.ToBoolean(lb) : false;
				    m_isLoadBalancingEnabled = isLbEnabled;
                    connectionProperties.Add(IIOBrokerConnectionProperties.LB_ENABLED, isLbEnabled); 

                    String persistentDelivery = (String)properties["persistentDelivery"];
				    m_defaultToPersistentDelivery = (persistentDelivery != null) ? System.Convert.ToBoolean(persistentDelivery) : false;

				    // Unboxing cast: when present, durableSubscriberMessageOrder must be a boxed
				    // bool.
				    if( properties.ContainsKey("durableSubscriberMessageOrder") )
					    m_defaultDurableMessageOrder = (bool)properties["durableSubscriberMessageOrder"];

                    String monitorInterval = (String)properties["monitorInterval"];
				    if( monitorInterval != null )
				    {
					    Convert.ToInt32(monitorInterval);
				    }

                    String brokerList = (String)properties["brokerList"];
                    String[] brokers = parseBrokerList(brokerList, initialBrokerURL);

                    String randomizeBrokers = (String)properties["randomizeBrokers"];
				    bool brokerRandomize = (randomizeBrokers != null) ? System.Convert.ToBoolean(randomizeBrokers) : false;
                
                    String brokerRandomFactors = (String)properties["brokerRandomFactors"];
                    int[] brokerFactors = null;
				    // Supplying weight factors turns randomized broker selection on even if
				    // randomizeBrokers is false or absent.
				    if( brokerRandomFactors != null )
				    {
                        brokerFactors = parseFactorList(brokerRandomFactors);
					    brokerRandomize = true;
				    }

                    Object txnBatchSize = properties["defaultTxnBatchSize"];
                    if (txnBatchSize != null)
				    {
                        m_defaultTxnBatchSize = System.Convert.ToInt32(txnBatchSize);
				    }

                    Object flowToDisk = properties["FLOW_TO_DISK"];
                    if(flowToDisk != null)
                    {
                        m_flowToDisk = System.Convert.ToInt32(flowToDisk);
                    }

                    // Local store persistence is off unless EnableLocalStore is present and
                    // converts to true.
                    Object enableLS = properties["EnableLocalStore"];
                    if(enableLS == null)
                        m_persistenceEnabled = false;
                    else
                        m_persistenceEnabled = System.Convert.ToBoolean(enableLS);

                    Welrano.Client.IO.Broker.IOBrokerConnection.ClientData clientData = null;
                    String clientPref = (String)properties["clientData"];
                    // Client data is sent only when clientData preferences are given; the host
                    // name falls back to "localhost" if the DNS lookup throws.
                    if (clientPref != null)
                    {
                        clientData = new Welrano.Client.IO.Broker.IOBrokerConnection.ClientData();
                        clientData.setClientPreferences(clientPref);
                        clientData.setClientID(m_clientID);
                        String clientHost = null;
                        try
                        {
                            clientHost = System.Net.Dns.GetHostName();
                        }
                        catch (Exception)
                        {
                            clientHost = "localhost";
                        }
                        clientData.setClientHost(clientHost);
                        connectionProperties.Add(IIOBrokerConnectionProperties.CLIENT_DATA, clientData);
                    }

                    IOBrokerConnection.ClientConnectParms conParams = null;
		            // The reconnect timeout is multiplied by 1000 here, so 60 seconds becomes
		            // 60000 milliseconds; the last two arguments are passed as -1.
		            conParams = new IOBrokerConnection.ClientConnectParms( clientTransBufferSize, (long)(faultReconnectTimeout * 1000), -1L, -1L );
		            connectionProperties.Add(IIOBrokerConnectionProperties.CLIENT_PARMS, conParams);
                    
                    Hashtable networkLinkProperties = new Hashtable();
                    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_SSL_PEER_COMMON_NAME] = properties["SSL_COMMON_NAME"];
                    // ssl certificate store type
                    if (properties["SSL_CERTIFICATE_STORE_TYPE"] != null)
                    {
                        // Store type 0 selects a certificate file and 1 a PFX file; any other
                        // value throws, and the key must hold a boxed int.
                        switch ((int)properties["SSL_CERTIFICATE_STORE_TYPE"])
                        {
                            case 0:
                                networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_STORE_TYPE] = EvsNetworkLinkProperties.PROPVAL_SSL_CERTIFICATE_STORE_TYPE_FILE;
                                break;
                            case 1:
                                networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_STORE_TYPE] = EvsNetworkLinkProperties.PROPVAL_SSL_CERTIFICATE_STORE_TYPE_PFXFILE;
                                break;
                            default:
                                throw new SystemException("Internal error : Invalid SSL cert store type");
                        }
                        
                        // ssl certificate store name
                        String certStoreName = (String)properties["SSL_CERTIFICATE_STORE_NAME"];
                        // A certificate store name is required whenever a store type is given.
                        if (certStoreName == null)
                        {
                            throw new SystemException("Internal error : Invalid SSL cert store name");
                        }
                        networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_STORE_NAME] = certStoreName;
                        // ssl certificate search policy
                        switch ((int)properties["SSL_CERTIFICATE_SEARCH_POLICY"])
                        {
                            case 0:
                                networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_SEARCH_POLICY] =
                                    EvsNetworkLinkProperties.PROPVAL_SSL_CERTIFICATE_SEARCH_FIRST;
                                break;
                            default:
                                throw new SystemException("Internal error : Invalid SSL cert search policy");
                        }                                                
                        // cert for store type
                        Object sslCertStoreInfo = properties["SSL_CERTIFICATE_STORE_INFO"];
                        // The store info object is cast according to the store type chosen above:
                        // type 0 supplies a private-key file name and password, type 1 a PFX
                        // password.
                        switch ((int)properties["SSL_CERTIFICATE_STORE_TYPE"])
                        {
                            case 0: 
                                {
                                    Welrano.Jms.Ext.SSLCertStoreTypeFileInfo sslCertStoreTypeFileInfo =
                                        (Welrano.Jms.Ext.SSLCertStoreTypeFileInfo)sslCertStoreInfo;
                                    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_PVKFILE_NAME] =
                                        sslCertStoreTypeFileInfo.getPvkFileName();
                                    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_PVKFILE_PASSWORD] =
                                        sslCertStoreTypeFileInfo.getPvkFilePassword();
                                    break;
                                }
                            case 1:
                                {
                                    Welrano.Jms.Ext.SSLCertStoreTypePFXFileInfo sslCertStoreTypeFileInfo =
                                        (Welrano.Jms.Ext.SSLCertStoreTypePFXFileInfo)sslCertStoreInfo;
                                    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_STORE_PFXFILE_PASSWORD] =
                                        sslCertStoreTypeFileInfo.getPfxFilePassword();
                                    break;
                                }
                        }                        
				    }
                    // http proxy
				    if( properties["HTTP_PROXY_HOST"] != null)
				    {
					    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_IP_ADDR] =
                            properties["HTTP_PROXY_HOST"];
                        networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_IP_PORT] =
                            ((int)properties["HTTP_PROXY_PORT"]).ToString();
					    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_TUNNEL] =
                            ((bool)properties["HTTP_PROXY_TUNNEL"]).ToString();
				    }                    
				    // http authentication
				    if( properties["HTTP_AUTH_BASIC_CREDENTIALS"] != null)
				    {
					    Welrano.Jms.Ext.HTTPAuthSimpleCredentials simpleCredentials =
							    (Welrano.Jms.Ext.HTTPAuthSimpleCredentials)properties["HTTP_AUTH_BASIC_CREDENTIALS"];
					    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_HTTP_AUTH_BASIC_CREDENTIALS] =
                            EvsHTTPSimpleCredentials.create(simpleCredentials.getUserName(),
                                                            simpleCredentials.getPassword(), null);
				    }
				    if( properties["HTTP_AUTH_NTLM_CREDENTIALS"] != null)
				    {
					    Welrano.Jms.Ext.HTTPAuthSimpleCredentials simpleCredentials =
							    (Welrano.Jms.Ext.HTTPAuthSimpleCredentials)properties["HTTP_AUTH_NTLM_CREDENTIALS"];
					    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_HTTP_AUTH_NTLM_CREDENTIALS] =
                            EvsHTTPSimpleCredentials.create(simpleCredentials.getUserName(),
                                                            simpleCredentials.getPassword(), null);
			        }
                    if( properties["HTTP_PROXY_AUTH_BASIC_CREDENTIALS"] != null)
				    {
					    Welrano.Jms.Ext.HTTPAuthSimpleCredentials simpleCredentials =
							    (Welrano.Jms.Ext.HTTPAuthSimpleCredentials)properties["HTTP_PROXY_AUTH_BASIC_CREDENTIALS"];
					    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_AUTH_BASIC_CREDENTIALS] =
                            EvsHTTPSimpleCredentials.create(simpleCredentials.getUserName(),
                                                            simpleCredentials.getPassword(), null);
				    }
				    if( properties["HTTP_PROXY_AUTH_NTLM_CREDENTIALS"] != null)
				    {
					    Welrano.Jms.Ext.HTTPAuthSimpleCredentials simpleCredentials =
							    (Welrano.Jms.Ext.HTTPAuthSimpleCredentials)properties["HTTP_PROXY_AUTH_NTLM_CREDENTIALS"];
					    networkLinkProperties[EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_AUTH_NTLM_CREDENTIALS] =
                            EvsHTTPSimpleCredentials.create(simpleCredentials.getUserName(),
                                                            simpleCredentials.getPassword(), null);
				    }

                    connectionProperties.Add(IIOBrokerConnectionProperties.NETWORK_LINK_PROPERTIES, networkLinkProperties);

                    
                    // With fault tolerance on, connecting is left to FTConnectOrchestrator, which
                    // gets this connection, the broker list and the weighting settings; otherwise
                    // computeRandomAndConnect tries the brokers in turn.
                    if( m_isFaultTolerant )
				    {
                        m_ftConnectOrchestrator = new FTConnectOrchestrator(this, brokers, connectionProperties, brokerFactors, brokerRandomize);
                        m_ftConnectOrchestrator.connect(false);
                        m_jioConnection.setFaultTolerant(m_ftConnectOrchestrator);
                    }
				    else
				    {
					    computeRandomAndConnect(brokerFactors, brokers, brokerRandomize, connectionProperties);
                    }
                }
            }
            catch (Welrano.Jms.JMSException jmsEx)
            {
                throw jmsEx;
            }
            catch (EBrokerRedirected ebr)
            {
                // A redirect is followed once: the broker URL is replaced with the one from the
                // exception and a new JIOConnection is created; failures of this second connect
                // propagate unwrapped.
                String newBrokerUrl = ebr.NewBrokerURL;
                // m_ioChannel is only assigned in performPostConnectOperations, so at this point
                // cleanUpConnection finds it null and destroys nothing.
                cleanUpConnection();
                m_jioConnection = null;
                connectionProperties.Remove(IIOBrokerConnectionProperties.BROKER_URL);
                connectionProperties.Add(IIOBrokerConnectionProperties.BROKER_URL, newBrokerUrl);
                m_jioConnection = JIOConnection.create(connectionProperties);
                m_jioConnection.connect(false);
            }
            catch (EInvalidSubjectSyntax e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (ENetworkFailure e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (EBrokerVersionMismatch e)
            {
                throw JMSExceptionUtil.createJMSException(e);
            }
            catch (EBrokerVersionMismatchNoSSL e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (EParameterIsNull e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (EConnectionLimitExceeded e)
            {
                // A connection-limit failure keeps the broker message and carries error code -26.
                throw JMSExceptionUtil.createJMSException(e.Message, System.Convert.ToString(-26), e);
            }
            catch (ECredentialInUse e)
            {
                // Credential, user and security-policy failures become JMSSecurityException; the
                // others become plain JMSException.
                throw JMSExceptionUtil.createJMSSecurityException(e); 
            }
            catch (EUnknownBrokerHost e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (EAlreadyConnected e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (EUserAlreadyConnected e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (EAnonymousConnectionDisallowed e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (EInvalidApplicationId e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (EInvalidUserId e)
            {
                throw JMSExceptionUtil.createJMSSecurityException(SonicSystem.prAccessor.getString("CONN_INVALID_USER"), e);
            }
            catch (EPasswordExpired e)
            {
                throw JMSExceptionUtil.createJMSSecurityException(e); 
            }
            catch (EUnusableConnection e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            catch (ESecurityPolicyViolation e)
            {
                throw JMSExceptionUtil.createJMSSecurityException(e);
            }
            catch (ESecurityGeneralException e)
            {
                throw JMSExceptionUtil.createJMSSecurityException(e);
            }
            catch (EGeneralException e)
            {
                throw JMSExceptionUtil.createJMSException(e);
            }
            catch (IOException e)
            {
                throw JMSExceptionUtil.createJMSException(e); 
            }
            // Runs after any successful connect, including the redirect path, and receives the
            // original environment rather than the clone.
            performPostConnectOperations(environment);

            // The ack processor queue and processor are created only after the connection is fully
            // set up.
            m_ackProcessorQueue = new ConnectionSessionsAckProcessorQueue();
            m_connectionAckProcessor = new ConnectionSessionsAckProcessor(m_ackProcessorQueue);
	    }

        /// <summary>
        /// Tries brokers in a rotated order starting at ptr. For brokers A, B, C with ptr 1 the
        /// order is B, C, A. A network or IO failure on a broker other than the last moves to the
        /// next one, other exceptions propagate at once, and a failure on the last broker in the
        /// order is thrown to the caller.
        /// </summary>
        private void computeRandomAndConnect(int[] factors, String[] brokers, bool enableRandomize,Hashtable connectionProperties)
        {
		    int len = brokers.Length;
		    int ptr = 0;
            // A weighted or time-based starting point is chosen only for more than one broker with
            // randomization enabled; otherwise the first broker is tried first.
            if (len > 1)
            {
                if (enableRandomize)
                {
                    ptr = computeWeightedRandom(factors, len);
                }
            }

		    bool isLastBroker = false;
            for (int indx = 0; indx < len; indx++)
            {
                int factoredIndx = 0;
                if (indx == len - 1)
                {
                    isLastBroker = true;
				}
                factoredIndx = (indx + ptr) % len;
                connectionProperties.Remove(IIOBrokerConnectionProperties.BROKER_URL);
			    connectionProperties.Add(IIOBrokerConnectionProperties.BROKER_URL, brokers[factoredIndx]);
			    if (! isLastBroker)
			    {
				    try
				    {
					    m_jioConnection = JIOConnection.create(connectionProperties);
                        m_jioConnection.connect(false);
				    }
				    catch (ENetworkFailure)
				    {
				        m_jioConnection = null;
					    continue;
				    }
				    catch (EIOIOException)
				    {
				        m_jioConnection = null;
					    continue;
				    }
				    // A non-last broker that connects ends the loop here, so the connect below
				    // runs only for the last broker in the rotated order.
				    break;
			    }
                m_jioConnection = JIOConnection.create(connectionProperties);
                m_jioConnection.connect(false);
            }
        }
        /// <summary>
        /// Applies the timer and prefetch settings from the environment, binds the default channel,
        /// installs the handlers and then obtains a connection ID. A null environment is treated as
        /// empty.
        /// </summary>
        private void performPostConnectOperations(Hashtable environment)
	    {
		    long monInterval = 0;
		    String monitorInterval = null;
		    String pingInterval = null;
		    String prefetchCount = null;
		    String prefetchThreshold = null;

		    if (environment == null)
		    {
			    environment = new Hashtable();
		    }
            
		    // Contains is used here, while the other keys are tested by reading a null value; each
		    // value present must be a numeric string.
		    if(environment.Contains( "monitorInterval" ) )
		    {
			    monitorInterval = (String)environment["monitorInterval"];
			    monInterval = System.Convert.ToInt64(monitorInterval);
			    m_jioConnection.setMonitorInterval(monInterval);
		    }
		    pingInterval = (String)environment["pingInterval"];
		    if( pingInterval != null )
		    {
			    long pingInt = System.Convert.ToInt64(pingInterval);
			    m_jioConnection.setPingInterval(pingInt);
		    }
		    prefetchCount = (String)environment[ "prefetchCount" ];
		    if(prefetchCount != null)
		    {
			    int val = System.Convert.ToInt32(prefetchCount);
			    setPrefetchCount( val ); 
		    }
		    prefetchThreshold = (String)environment[ "prefetchThreshold" ];
		    if(prefetchThreshold != null)
		    {
			    int val = System.Convert.ToInt32(prefetchThreshold);
			    setPrefetchThreshold( val );
		    }
            // The channel must be stored before requestNewConnectionID, which sends its request
            // through m_ioChannel.
            m_ioChannel = m_jioConnection.getDefaultChannel();
            m_brokerURL = m_ioChannel.m_brokerConnection.getBrokerURL();
		    m_ioChannel.setStateChangeListener( new ConnectionChannelStateChangeHandler( this ) );
		    m_ioChannel.setApplicationResolver( new ConnectionApplicationResolver( this ) );
            requestNewConnectionID();
            // The state leaves 3 only after the connection ID is known, so channel state changes
            // reported before this point are ignored by notifyConnectionStateChange.
            m_connectionState = 0;
	    }

        /// <summary>
        /// Returns a broker index for computeRandomAndConnect. Without factors it is (milliseconds
        /// since 1970 / 100) mod len, so it changes every 100 ms. With factors, the list is padded
        /// with 1s or cut to len and a value in 1..total picks the index by cumulative sum. For
        /// example factors [3, 1] with len 3 give [3, 1, 1] and a total of 5: values 1 to 3 pick
        /// index 0, 4 picks 1 and 5 picks 2.
        /// </summary>
        internal int computeWeightedRandom(int[] factorList, int len)
	    {
		    if (factorList == null)
		    {      
                long m_currentTiks = (DateTime.Now.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond; // In Milliseconds
                long ms;
                int num;
				ms = m_currentTiks;

                num = (int)((ms / 100) % len);
				return num;
		    }
		    // Brokers beyond the given factor list get weight 1, and factors beyond len are
		    // ignored.
		    int [] realFactorList = new int [len];
		    int k = 0;
		    for (k = 0; k < len; k++)
		    {
			    realFactorList [k] = 1;
		    }
		    int factorListLen = factorList.Length;
		    if (factorListLen > len)
		    {
			    factorListLen = len;
		    }
		    k = 0;
		    for (k = 0; k < factorListLen; k++)
		    {
			    realFactorList [k] = factorList [k];
		    }
		
		    int totalFactor = 0;
		
		    k = 0;
		    for (k = 0; k < len; k++)
		    {
			    totalFactor += realFactorList [k];
		    }

            long m_tiks = (DateTime.Now.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;

            // Adding 1 moves the value into the range 1..totalFactor, matching the running sums
            // compared below.
            int value = (int)((m_tiks / 100) % totalFactor) + 1;
		    totalFactor = 0;
		    k = 0;
		    for (k = 0; k < len; k++)
		    {
			    totalFactor += realFactorList [k];
			    if (totalFactor >= value)
			    {
				    break;
			    }
		    }
		
		    int ptr = k;
		    return ptr;
	    }

        /// <summary>
        /// Splits the factor string with StringTokenizer's default delimiters; each token that is
        /// not a number, or is below 1, becomes 1, so every weight is at least 1. A null string
        /// gives an empty array.
        /// </summary>
        private int [] parseFactorList (String factorList)
	    {
		    if (factorList != null)
		    {
			    StringTokenizer tokenizer = new StringTokenizer (factorList);
			    int num = tokenizer.CountTokens ();
			    int [] factor = new int [num];
			    for (int indx = 0; indx < num; indx++)
			    {
				    try
				    {
                        factor[indx] = Convert.ToInt32(tokenizer.NextToken());
					    if (factor[indx] < 1)
					    {
						    factor [indx] = 1;
					    }
				    }
				    catch (Exception)
				    {
					    factor [indx] = 1;
				    }
			    }

			    return factor;
		    }
		    else
		    {
			    return new int[0];
		    }
	    }

        /// <summary>
        /// Splits a comma-separated broker list; with no list the default URL becomes the only
        /// entry. A non-null list without tokens leaves the result null.
        /// </summary>
        protected String[] parseBrokerList(String brokerList, String defaultBrokerURL)
	    {
		    String[] brokers = null;
		    int brokerCount = 0;
		    if(brokerList != null)
		    {
			    StringTokenizer tokenizer = new StringTokenizer( brokerList, ",");
			    brokerCount = tokenizer.CountTokens();
			    if(brokerCount > 0)
			    {
				    brokers = new String[brokerCount];
				    for(int index = 0; index < brokerCount; index++)
				    {
					    brokers[index] = tokenizer.NextToken();
				    }
			    }
		    }
		    else
		    {
			    brokers = new String[ 1 ];
                brokers[0] = defaultBrokerURL;
		    }
		    return brokers;
	    }
        
        /// <summary>
        /// Destroys the default channel only when one has been bound.
        /// </summary>
        private void cleanUpConnection()
	    {
		    if (m_ioChannel != null)
		    {
			    m_jioConnection.destroyChannel(m_ioChannel);
		    }
	    }
        #endregion Constructors
        
        #region Metadata methods

        /// <summary>
        /// Each call returns a new ConnectionMetaData after the closed check.
        /// </summary>
        public virtual Welrano.Jms.ConnectionMetaData getMetaData()
        {
		    checkClosed();
            return new ConnectionMetaData();
        }

        /// <summary>
        /// Closes under the connection lock: stops delivery, closes every session, stops the ack
        /// processor, deletes temporary queues and topics, destroys the channel and reports state
        /// 3. The first session or stop error is kept and rethrown at the end.
        /// </summary>
        public virtual void close()
	    {
		    lock( this )
		    {
			    // Set even when the connection is already closed, before the early return.
			    m_initiatedClose = true;

			    JMSException jmsEx = null;
			    if( m_closed )
			    {
				    return;
			    }
		
			    try
			    {	
				    // Errors from stop are kept as a wrapped JMSException instead of aborting the
				    // close.
				    stop();
			    }
			    catch(JMSException ex)
			    {
				    jmsEx = JMSExceptionUtil.createJMSException( ex );
			    }
			    if (m_jmsSessionsList != null)
			    {
				    // Iterates a copy so sessions can be closed without the enumerator failing if
				    // m_jmsSessionsList changes.
				    ArrayList tempList = (ArrayList) m_jmsSessionsList.Clone();
				    foreach (Session session in tempList)			
				    {
					    try
					    {
						    session.close();
					    }
					    catch( JMSException e )
					    {
						    // Only the first failure is kept, so a later session error never
						    // replaces an earlier one.
						    if ( jmsEx == null )
						    {
							    jmsEx = e;
						    }
					    }
				    }
			    }
			    stopAckProcessorThread();
			    checkAndRemoveTemporaryQueues();
			    checkAndRemoveTemporaryTopics();
			    try
			    {
				    m_jioConnection.destroyChannel(m_ioChannel);
			    }
			    catch ( ENotConnected )
			    {
			    }
			    catch( ENetworkFailure x)
			    {
				    throw JMSExceptionUtil.createJMSException(x); 
			    }
			    catch( ESecurityPolicyViolation x)
			    {
				    throw JMSExceptionUtil.createJMSException(x); 
			    }
			    catch (EGeneralException x)
			    {
				    throw JMSExceptionUtil.createJMSException(x);
			    }

			    // Runs before m_closed is set, so a listener still sees the connection as open.
			    notifyConnectionStateChange(3, null);
		
			    m_closed = true;
		
			    if ( jmsEx != null )
			    {
				    Exception linkedException = jmsEx.getLinkedException();
				    Exception lex = null;
				    // The root cause is looked up one or two links deep: one level below the kept
				    // exception, or two when that link is itself a JMSException.
				    if( linkedException is JMSException )
				    {
					    lex = ((JMSException)linkedException).getLinkedException();
				    }
				    else
				    {
					    lex = linkedException;
				    }
				    if ( lex != null )
				    {
					    // broker disconnection can cause these exceptions; they will be expected
					    if( lex is EGeneralException || lex is ENotConnected )
					    {
						    // do not allow close to throw an exception
						    return;
					    }
				    }
				    throw jmsEx;
			    }
		    }
	    }

        /// <summary>
        /// Deletes every temporary queue, ignoring individual failures, and then drops the table by
        /// setting it to null, so later add and remove calls see no table. Iteration runs over a
        /// clone while the original is locked and cleared.
        /// </summary>
        private void checkAndRemoveTemporaryQueues()
	    {
		    Hashtable tempQueueTable = null;
            if( m_tempQueueTable != null && m_tempQueueTable.Count > 0 )
		    {
                tempQueueTable = (Hashtable)m_tempQueueTable.Clone();
			    lock( m_tempQueueTable )
			    {
				    IEnumerator keyValMap = tempQueueTable.GetEnumerator();
				    TemporaryQueue tempQueue = null;
				    try
				    {
                        while (keyValMap.MoveNext())
					    {
                            DictionaryEntry keyNValuePair = (DictionaryEntry)keyValMap.Current;
                            tempQueue = (TemporaryQueue)keyNValuePair.Value;
						    try
						    {
							    tempQueue.delete();
						    }
						    catch (Exception)
						    {}
						    tempQueue = null;
					    }
                        m_tempQueueTable.Clear();
					    tempQueueTable.Clear();
				    }
				    catch (Exception ex)
				    {
					    System.Console.WriteLine( "Connection: RemoveTempraryQueues: " + ex.Message );
				    }
			    }
		    }
		    m_tempQueueTable = null;
		    tempQueueTable = null;
	    }

        /// <summary>
        /// Same procedure as checkAndRemoveTemporaryQueues, applied to the temporary topic table.
        /// </summary>
        private void checkAndRemoveTemporaryTopics()
	    {		
		    Hashtable tempTopicTable = null;
		    if(m_tempTopicTable != null && m_tempTopicTable.Count > 0)
		    {
                tempTopicTable = (Hashtable)m_tempTopicTable.Clone();
			    lock( m_tempTopicTable )
			    {
				    IEnumerator keyValMap = tempTopicTable.GetEnumerator();
				    TemporaryTopic tempTopic = null;
				    try
				    {
					    while( keyValMap.MoveNext() )
					    {
                            DictionaryEntry keyNValuePair = (DictionaryEntry)keyValMap.Current;
                            tempTopic = (TemporaryTopic)keyNValuePair.Value;
						    try
						    {
							    tempTopic.delete();
						    }
						    catch (Exception)
						    {}
						    tempTopic = null;
					    }
					    m_tempTopicTable.Clear();
					    tempTopicTable.Clear();
				    }
				    catch (Exception ex)
				    {
					    System.Console.WriteLine( "Connection: RemoveTempraryQueues: " + ex.Message );
				    }
			    }
		    }
		    m_tempTopicTable = null;
		    tempTopicTable = null;
	    }
	    
	    /// <summary>
	    /// Records a new channel state and informs the state listener. A change to state 2 also
	    /// reports e to the exception listener and closes the connection unless it is already
	    /// closing or closed. Changes are ignored while the state is 3 and when the state does not
	    /// change.
	    /// </summary>
	    private void notifyConnectionStateChange(int newState, Exception e)
	    {
		    if(m_connectionState != 3 )
		    {
			    if ( m_connectionState != newState )
			    {
				    m_connectionState = newState;
				    if(m_connectionStateChangeListener != null)
				    {
					    m_connectionStateChangeListener.connectionStateChanged(newState);
				    }
				    if ( m_connectionState == 2 )
				    {
					    notifyExceptionListener( e );
					    try
					    {
						    if (!m_closing && !m_closed)
						    {
							    // close takes the same monitor; Monitor locks are re-entrant, so
							    // this works even from a thread that already holds the connection
							    // lock, and any JMSException from close is swallowed here.
							    close();
						    }
					    }
					    catch(JMSException)
					    {}
				    }
			    }
		    }
	    }
	
	    /// <summary>
	    /// Only runs when a listener is set. EIOIOException and EGeneralException are reported with
	    /// ERR_CONNECTION_DROPPED and the original as the linked exception; any other exception
	    /// goes through the generic JMSException conversion.
	    /// </summary>
	    private void notifyExceptionListener(Exception e)
	    {
		    JMSException jmsException = null;
		    if(m_exceptionListener != null)
		    {
			    if(e is EIOIOException)
			    {
                    EIOIOException unnesTopLayerException = (EIOIOException)e;
                    jmsException = JMSExceptionUtil.createJMSException(e.Message, System.Convert.ToString(Welrano.Jms.Ext.ErrorCodes.ERR_CONNECTION_DROPPED), unnesTopLayerException);
			    }
			    else if(e is EGeneralException)
			    {
                    EGeneralException unnesTopLayerException = (EGeneralException)e;
                    jmsException = JMSExceptionUtil.createJMSException(e.Message, System.Convert.ToString(Welrano.Jms.Ext.ErrorCodes.ERR_CONNECTION_DROPPED), unnesTopLayerException);
			    }
			    else
			    {
				    jmsException = JMSExceptionUtil.createJMSException(e);
			    }
			    m_exceptionListener.onException(jmsException);
		    }
	    }

	    /// <summary>
	    /// Stores the interval and passes it straight to the underlying connection.
	    /// </summary>
	    public virtual void setPingInterval(long pingInterval)
	    {
		    checkClosed();
		    m_pingInterval = pingInterval;
            m_jioConnection.setPingInterval(pingInterval);
	    }

        internal void addTemporaryTopic(String name, Topic topic)
	    {
		    lock( this )
		    {
			    // Hashtable.Add throws if a temporary topic with the same name is already
			    // registered.
			    m_tempTopicTable.Add(name, topic);	
		    }
	    }
	
	    /// <summary>
	    /// Returns quietly when the table is empty or already discarded by close. Each registered
	    /// session, iterated over a copy, checks the destination through
	    /// checkIfTempDestIsDeletable, and no broker request is sent for topics.
	    /// </summary>
	    internal void removeTemporaryTopic(String name)
	    {
		    lock (this)
		    {
                if ((m_tempTopicTable == null) || (m_tempTopicTable.Count == 0))
			    {
				    return;
			    }
			    Welrano.Jms.Destination dest = (Welrano.Jms.Destination) m_tempTopicTable[name];
			    if (dest != null)
			    {
				    ArrayList tempList = (ArrayList) m_jmsSessionsList.Clone();
				    foreach (Session session in tempList)			
				    {
					    session.checkIfTempDestIsDeletable(dest);
                        m_tempTopicTable.Remove(name);
				    }
			    }
		    }
	    }

	    internal TemporaryTopic getTemporaryTopic(String name)
	    {
		    lock( this )
		    {
			    return (TemporaryTopic) m_tempTopicTable[name];
		    }
	    }

        internal void addTemporaryQueue(String name, Queue queue)
	    {
		    addTemporaryQueue( name, queue, -1 );
	    }
	
	    /// <summary>
	    /// Registers a temporary queue with the broker through a setTempQueue admin request and
	    /// records it locally only if the broker replies true. A maxQueueSize of -1 means no size
	    /// parameter is sent.
	    /// </summary>
	    internal void addTemporaryQueue(String tempQueueName, Queue queue, int maxQueueSize)
	    {
		    lock(this)
		    {
			    IMgram mgram = MgramFactory.getMgramFactory().createMgram( true );
			    String subject = "$ISYS.admin." + m_ioChannel.getUid() + "." + m_ioChannel.getAppId() + ".setTempQueue";
			    mgram.setSubject( subject );
			    ISonicDataOutput outPayload = mgram.getPayloadOutputStreamHandle();
			    outPayload.WriteUTF( tempQueueName );
			    // The payload is the name, the parameter count, then name/value pairs. For a
			    // global queue with size 100 the count is 2, followed by ("global", true) and
			    // ("maxQueueSize", 100); a non-global queue with size -1 sends count 0.
			    int nParams = ((TemporaryQueue)queue).isGlobal() ? 1 : 0;
			    nParams += ( maxQueueSize == -1 ) ? 0 : 1;
			    outPayload.WriteInt( nParams );
			    if( ((TemporaryQueue)queue).isGlobal() )
			    {
				    outPayload.WriteUTF( "global" );
				    outPayload.WriteBoolean( true );
			    }
			    if( maxQueueSize != -1 )
			    {
				    outPayload.WriteUTF( "maxQueueSize" );
				    outPayload.WriteInt( maxQueueSize );
			    }
			    JIOChannelRequest request = null;
			    JIOChannelReply response = null;
			    try
			    {
				    request = m_ioChannel.createRequest( mgram, true, true );
				    response = m_ioChannel.sendRequest( request );
			    }
			    catch( Exception x )
			    {
				    throw JMSExceptionUtil.createJMSException( x );
			    }
			    bool retCode = false;
			    ISonicDataInput inPayload = null;
			    try
			    {
				    IMgram replyMgram = response.getMgram();
				    inPayload = replyMgram.getPayloadInputStreamHandle();
				    retCode = inPayload.ReadBoolean();
			    }
			    catch( Exception x )
			    {
				    throw JMSExceptionUtil.createJMSException( x );
			    }

			    // On refusal the reply also carries a message and an int code. The exception
			    // thrown inside the try is caught by the catch below and wrapped once more, so the
			    // caller receives a JMSException in every failure case.
			    if( !retCode )
			    {
				    try
				    {
					    String errMsg = inPayload.ReadUTF();
					    int errCode = inPayload.ReadInt32();
					    throw JMSExceptionUtil.createJMSException( errMsg, (Exception)null );
				    }
				    catch( Exception x )
				    {
					    throw JMSExceptionUtil.createJMSException( x );
				    }
			    }
			    else
			    {
				    // Hashtable.Add throws if the name is already in the table.
				    m_tempQueueTable.Add( tempQueueName, queue );
			    }
		    }
	    }
	
	    internal TemporaryQueue getTemporaryQueue(String name)
	    {
		    lock( this )
		    {
			    return (TemporaryQueue)m_tempQueueTable[name];
		    }
	    }
	
	    /// <summary>
	    /// Sends a delTempQueue request for the name and removes the local entry only when the
	    /// broker replies true. The request is sent even if the name is not in the table, as long
	    /// as the table is non-empty. Each session first checks the destination when it is known
	    /// locally.
	    /// </summary>
	    internal void removeTemporaryQueue(String tempQueueName)
	    {
		    lock( this )
		    {
			    if((m_tempQueueTable == null) || (m_tempQueueTable.Count == 0))
			    {
				    return;
			    }
			    Welrano.Jms.Destination dest = (Welrano.Jms.Destination)m_tempQueueTable[tempQueueName];
			    if( dest != null )
			    {
				    ArrayList tempList = (ArrayList)m_jmsSessionsList.Clone();
				    foreach( Session session in tempList )			
				    {
					    session.checkIfTempDestIsDeletable(dest);
				    }
			    }
			    // The request subject uses the same admin prefix, uid and application ID as
			    // setTempQueue, with the delTempQueue operation.
			    IMgram mgram = MgramFactory.getMgramFactory().createMgram( true );
			    String subject = "$ISYS.admin." + m_ioChannel.getUid() + "." + m_ioChannel.getAppId() + ".delTempQueue";
			    mgram.setSubject( subject );
			    ISonicDataOutput outPayload = mgram.getPayloadOutputStreamHandle();
			    outPayload.WriteUTF( tempQueueName );
			    JIOChannelRequest request = null;
			    JIOChannelReply response = null;
			    try
			    {
				    request = m_ioChannel.createRequest( mgram, true, true );
				    response = m_ioChannel.sendRequest( request );
			    }
			    catch( Exception x )
			    {
				    throw JMSExceptionUtil.createJMSException( x );
			    }
			    bool retCode = false;
			    ISonicDataInput replyPayload = null;
			    try
			    {
				    replyPayload = response.getMgram().getPayloadInputStreamHandle();
				    retCode = replyPayload.ReadBoolean();
			    }
			    catch( Exception x )
			    {
				    throw JMSExceptionUtil.createJMSException( x );
			    }
			    if( retCode )
			    {
				    try
				    {
					    m_tempQueueTable.Remove( tempQueueName );
				    }
				    catch( Exception e)
				    {
					    System.Console.WriteLine( "ERROR: removeTempQueue: " + e.Message);
				    }
			    }
			    else
			    {
				    // A false reply carries a message and an int code, and the result surfaces as
				    // a JMSException.
				    try
				    {
					    String errMsg = replyPayload.ReadUTF();
					    int errCode = replyPayload.ReadInt32();
					    throw JMSExceptionUtil.createJMSException( errMsg, (Exception)null );
				    }
				    catch( Exception x )
				    {
					    throw JMSExceptionUtil.createJMSException( x );
				    }
			    }
		    }
	    }

	    /// <summary>
	    /// Duplicate registrations are ignored. Neither this nor RemoveSession takes a lock.
	    /// </summary>
	    internal void AddSession( Welrano.Client.Jms.Impl.Session session )
	    {
		    if( !m_jmsSessionsList.Contains( session ) )
		    {
			    m_jmsSessionsList.Add( session );
		    }
	    }

	    internal void RemoveSession( Welrano.Client.Jms.Impl.Session session )
	    {
		    m_jmsSessionsList.Remove( session );
	    }
	    
	    /// <summary>
	    /// Hashtable.Add throws if the transaction ID is already mapped to a session.
	    /// </summary>
	    internal void AddSession( int txnId, Welrano.Client.Jms.Impl.Session session )
	    {
		    m_txnIDSessionMap.Add( txnId, session );
	    }

	    internal void RemoveSession( int txnId )
	    {
		    m_txnIDSessionMap.Remove( txnId );
	    }

	    internal Welrano.Client.Jms.Impl.Session getSession( int txnId )
	    {
		    return (Welrano.Client.Jms.Impl.Session) m_txnIDSessionMap[txnId];
	    }

        internal int getDefaultTxnBatchSize()
	    {
		    return m_defaultTxnBatchSize;
	    }

	    internal void setPrefetchCount( int count )
	    {
		    m_prefetchCount = count;
	    }
	
	    internal int getPrefetchCount()
	    {
		    return m_prefetchCount;
	    }

	    internal void setPrefetchThreshold( int val )
	    {
		    m_prefetchThreshold = val;
	    }
	
	    internal int getPrefetchThreshold()
	    {
		    return m_prefetchThreshold;
	    }

	    internal bool isLoadBalancingEnabled()
	    {
		    return m_isLoadBalancingEnabled;
	    }

	    internal long getFailoverReconnectTimeout()
        {
		    return m_failoverReconnectTimeout;
	    }

	    internal long getInitialConnectTimeout()
	    {
		    return m_initialConnectTimeout;
	    }

	    internal FTConnectOrchestrator getFTConnectOrchestrator()
	    {
		    return m_ftConnectOrchestrator;
	    }
        #endregion Metadata methods

        #region State change handlers
        
        /// <summary>
        /// Forwards every channel state change, and the exception that caused it, to the owning
        /// connection's notifyConnectionStateChange.
        /// </summary>
        public class ConnectionChannelStateChangeHandler : IJIOChannelStateChangeHandler
	    {
		    private Connection m_conn = null;
            public ConnectionChannelStateChangeHandler(Connection conn)
		    {
			    m_conn = conn;
		    }

            public void channelStateChanged(int state, Exception e)
		    {
			    m_conn.notifyConnectionStateChange(state, e);
		    }
	    }

	    /// <summary>
	    /// Installed on the channel, but resolution requests are not acted on.
	    /// </summary>
	    internal class ConnectionApplicationResolver : IJIOChannelApplicationResolver
	    {
		    private Connection m_conn = null;

            public ConnectionApplicationResolver(Connection conn)
		    {
			    m_conn = conn;
		    }

            public void applicationResolution()
		    {
			    // connection resolutions are not supported...
		    }
	    }
        #endregion State change handlers

        #region Methods from the Welrano.Jms.Connection interface

        public virtual void setConnectionStateChangeListener(ConnectionStateChangeListener listener)
	    {
		    m_connectionStateChangeListener = listener;
	    }

        public virtual ConnectionStateChangeListener getConnectionStateListener()
	    {
		    return m_connectionStateChangeListener;
	    }

        /// <summary>
        /// The connect ID reported is the channel's application ID, not the constructor argument,
        /// and is null until performPostConnectOperations has bound the channel.
        /// </summary>
        public virtual string getConnectID()
        {
            if (m_ioChannel != null)
                return m_ioChannel.getAppId();
            return null;
        }

        public virtual string getUsername()
        {
            return m_userName;
        }

        public virtual int getConnectionState()
        {
            return m_connectionState;
        }

        public virtual string getBrokerURL()
	    {
		    return m_jioConnection.getDefaultChannel().m_brokerConnection.getBrokerURL();
	    }

        /// <summary>
        /// Returns null when fault tolerance is off or when the orchestrator reports no standby
        /// URLs; an empty array is never returned.
        /// </summary>
        public virtual string[] getStandbyBrokerReconnectURLs()
	    {
		    if(isFaultTolerant())
		    {
			    string[] reconUrls = m_ftConnectOrchestrator.getStandbyBrokerReconnectURLs();
                if (reconUrls != null && reconUrls.Length > 0)
                    return reconUrls;
                else 
                    return null;
		    }
		    return null;
	    }

        public virtual string[] getBrokerReconnectURLs()
	    {
		    if(isFaultTolerant())
		    {
			    return m_ftConnectOrchestrator.getBrokerReconnectURLs();
		    }
		    return null;
	    }

        public virtual bool isFaultTolerant()
        {
            return m_isFaultTolerant;
        }

        /// <summary>
        /// Asks the broker connection directly rather than a stored flag.
        /// </summary>
        public virtual bool isSecure()
	    {
            return ((IOBrokerConnection)(m_jioConnection.getDefaultChannel().m_brokerConnection)).isSecure();
	    }

        public virtual Welrano.Jms.Session createSession(bool transacted, int acknowledgeMode)
        {
		    checkClosed();

            return new Session(this, transacted, acknowledgeMode);
        }

        public virtual string getClientID()
        {
		    checkClosed();
            return m_clientID;
        }

        /// <summary>
        /// The client ID can be set only once, and only when none came with the constructor. IDs
        /// containing '#', '*', '$' or '.' are rejected; null is accepted and leaves the ID unset.
        /// </summary>
        public virtual void setClientID(string clientID)
        {
            checkClosed();
		    if( m_clientID != null )
		    {
			    throw new IllegalStateException(SonicSystem.prAccessor.getString("CLIENT_ID_ALREADY_SET"));
		    }

            if (clientID != null)
            {
                if (clientID.IndexOf("#") != -1 ||
                    clientID.IndexOf("*") != -1 ||
                    clientID.IndexOf("$") != -1 ||
                    clientID.IndexOf(".") != -1)
                {
                    throw new InvalidClientIDException(SonicSystem.prAccessor.getString("CONN_INVALID_CLIENT_ID") + clientID);
                }
            }
            m_clientID = clientID;
        }
	
	    public virtual ExceptionListener getExceptionListener()
	    {
		    checkClosed();
		    return m_exceptionListener;
	    }

        public virtual void setExceptionListener(ExceptionListener listener)
	    {
		    checkClosed();
		    m_exceptionListener = listener;
	    }

	    /// <summary>
	    /// Starts each registered session, then channel delivery; repeated calls return early once
	    /// delivery is running. m_started is set only if the channel start succeeded, and an
	    /// exception from a session start propagates before delivery is touched.
	    /// </summary>
	    public void start()
	    {
		    lock( this )
		    {
			    JMSException localException = null;

			    checkClosed();

                if (m_deliveryStarted[0] == true)
                {
				    return;
			    }      
                IEnumerator enumerator = ((ArrayList)m_jmsSessionsList.Clone()).GetEnumerator();
                while (enumerator.MoveNext())
			    {
                    Session session = (Session)enumerator.Current;
				    session.start();
			    }
			    try
			    {
                    // The flag changes under its own monitor, together with the channel call, so
                    // the flag and the channel's delivery state change together.
                    lock (m_deliveryStarted)
				    {                       
					    m_ioChannel.deliveryStart();
					    m_deliveryStarted[0] = true;
				    }
			    }
			    catch(EUnusableConnection x)
			    {
				    if( localException == null )
				    {
					    localException = JMSExceptionUtil.createJMSException( x );
				    }
			    }
			    catch(ENetworkFailure x)
			    {
				    if ( localException == null )
				    {
					    localException = JMSExceptionUtil.createJMSException( x );
				    }
			    }
			    catch (EGeneralException x)
			    {
				    if (localException == null)
				    {
					    localException = JMSExceptionUtil.createJMSException(x);
				    }
			    }
			    if ( localException != null )
			    {
				    throw localException;
			    }
			    m_started = true;	
		    }
	    }

	    /// <summary>
	    /// Stops the sessions, then channel delivery. The session loop ends at the first
	    /// JMSException, which is kept, and channel delivery is still stopped. Errors are thrown
	    /// only after both steps, and m_started is cleared only when none occurred. Returns early
	    /// if delivery was never started.
	    /// </summary>
	    public virtual void stop()
	    {
		    lock( this )
		    {
                JMSException localException = null;
			
			    checkClosed();			

                if (m_deliveryStarted[0] == false)
                {
					    return;
				}

                IEnumerator enumerator = ((ArrayList)m_jmsSessionsList.Clone()).GetEnumerator();
				try
				{
                    while (enumerator.MoveNext())
                    {
                        Session session = (Session)enumerator.Current;
						    session.stop();
					    }
				}
				catch(JMSException e)
				{
					    if ( localException == null )
					    {
						    localException = e;
					    }
				}

			    try
			    {
				    lock (m_deliveryStarted)
				    {
					    m_ioChannel.deliveryStop();
					    m_deliveryStarted[0] = false;
					    m_stopped = true;
				    }
			    }
			    catch(EUnusableConnection x)
			    {
				    if ( localException == null )
				    {
					    localException = JMSExceptionUtil.createJMSException( x );
				    }
			    }
			    catch(ENetworkFailure x)
			    {
				    if ( localException == null )
				    {
					    localException = JMSExceptionUtil.createJMSException( x );
				    }
			    }
			    catch(ESecurityPolicyViolation x)
			    {
				    if ( localException == null )
				    {
					    localException = JMSExceptionUtil.createJMSException( x );
				    }
			    }
                catch (EGeneralException x)
                {
                    if (localException == null)
                    {
                        localException = JMSExceptionUtil.createJMSException(x);
                    }
                }
			    if ( localException != null )
			    {
                    throw localException;
			    }
			    
                m_started = false;		
		   }		
	    }
	
	    /// <summary>
	    /// Routes an error to the exception listener through notifyExceptionListener without
	    /// changing the connection state.
	    /// </summary>
	    internal void onException(JMSException e)
	    {
		    notifyExceptionListener( e );
	    }

	    public bool isClosing()
	    {
		    return m_closing;
	    }

	    public bool isClosed()
	    {
		    return m_closed;
	    }

	    /// <summary>
	    /// Throws the same closed-connection exception as checkClosed, but is keyed on m_closing
	    /// instead of m_closed.
	    /// </summary>
	    protected void checkClosing()
	    {
		    if( isClosing() )
		    {
			    throw getJMSObjectClosedException();
		    }
	    }
        #endregion Methods from the Welrano.Jms.Connection interface
    }
}
