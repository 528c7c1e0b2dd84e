/*
 * Wraps a Mentalis SecureSocket as a network link that is either passive (bound and listening) or
 * active (bound locally, then connecting). It runs plain TCP, or a secured stream when the
 * protocol property is SSL3 or TLS1. Settings arrive as named values in a Hashtable: init fills
 * typed property fields with defaults, overlays the table's values, writes the merged set back,
 * then builds, binds and configures the socket. For secured protocols prepareSecurityOptions
 * supplies the certificate and the verify and request callbacks, and changeProtocol can later
 * upgrade a TCP link in place. connect, accept, read and write are non-blocking polls driven by a
 * ref IAsyncResult that the caller passes back until it returns to null.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using Org.Mentalis.Security.Certificates;
using Org.Mentalis.Security.Ssl;
using Welrano.Client.Security;
using Welrano.Client.Security.Certificates;
using Welrano.Client.Sys;

namespace Welrano.Client.Evs.Cs.Nwlink.Socket
{
	/// <summary>
    /// Class that implements a socket based IEvsNetworkLink.
    /// Capable of creating active/passive sockets, accepting,
    /// connecting, reading/writing to sockets, plus some
    /// other supporting stuff.
	/// </summary>
	public class EvsSocketNetworkLink : EvsNetworkLink, IEvsNetworkLink
	{
        //protocol constants
        internal const int PROTOCOL_TCP=1;
        /// <summary>
        /// Protocol codes held in _protocol; init rejects any other value, and changeProtocol only
        /// moves from TCP to one of the two secured codes.
        /// </summary>
        internal const int PROTOCOL_SSL3=2;
        internal const int PROTOCOL_TLS1=3;
        internal const int PROTOCOL_DEFAULT=PROTOCOL_TCP;

        /*********** Generic socket properties ******************/
        private IntProperty               _protocol;
        private StringProperty   localPassiveIPAddr;
        private IntProperty               localPassiveIPPort;
        /// <summary>
        /// Active links bind to this local endpoint before connecting; the default port 0 leaves
        /// the choice of local port to the operating system.
        /// </summary>
        private StringProperty   localIPAddr;
        private IntProperty               localIPPort;
        /// <summary>
        /// Endpoint that connect() dials; a value that is not an IP literal is resolved as a host
        /// name through DNS.
        /// </summary>
        private StringProperty   remoteIPAddr;
        private IntProperty               remoteIPPort;
        /// <summary>
        /// Passed straight to Listen on passive links.
        /// </summary>
        private IntProperty               socketBacklog;
        /// <summary>
        /// Buffer sizes apply only when greater than zero; the send size is set on active links
        /// only, the receive size on passive links and on active links whose socket init created
        /// itself.
        /// </summary>
        private IntProperty               socketSendBufferSize;
        private IntProperty               socketRecvBufferSize;
        /// <summary>
        /// Combined into one LingerOption on active links; the defaults are linger on with a time
        /// of 10.
        /// </summary>
        private BooleanProperty           socketLinger;
        private IntProperty               socketLingerTime;
        /// <summary>
        /// Applied on active links as 0 or 1 through Convert.ToInt32.
        /// </summary>
        private BooleanProperty           tcpKeepAlive;
        private BooleanProperty           tcpNoDelay;

        /*********** SSL3/TLS1 Certificate Properties ***********/
        // Cert loading properties
        private IntProperty           certStoreType;
        /// <summary>
        /// Passed unchanged to CertificateLoader.GetCertificate; the store name and key file name
        /// default to different file names for passive and active links.
        /// </summary>
        private StringProperty   certStoreName;
        private StringProperty   certStoreLocation;
        private StringProperty   certPfxFilePass;
        private IntProperty           certSearchPolicy;
        private ObjectProperty     certSearchData;
        private StringProperty   certPvkFileName;
        private StringProperty   certPvkFilePass;
        
        // Cert validation properties
        private BooleanProperty     certVerify;
        /// <summary>
        /// Adds SecurityFlags.MutualAuthentication on passive secured links only; the active branch
        /// of prepareSecurityOptions never reads it.
        /// </summary>
        private BooleanProperty     mutualAuthentication;
        /// <summary>
        /// Common name handed to SecurityOptions and used by the verify callbacks through
        /// sock.CommonName; null by default and traced as &lt;null&gt;.
        /// </summary>
        private StringProperty peerCommonName;

        // one of IEvsNetworkLinkConstants.LINK_TYPE_.....
        private int _type;

        // The socket that's being managed by this class
        private SecureSocket  sock;
		
		/// <summary>
		/// Used by create(type, properties) with a null socket, and by accept with a newly accepted
		/// socket, in which case init skips creating, binding and listening.
		/// </summary>
		private EvsSocketNetworkLink(int type, SecureSocket sock, 
                                                Hashtable properties)
		{
			init(type, sock, properties);
		}

        /// <summary>
        /// Writes protocol into the caller's table before init loads it, so the argument overrides
        /// any protocol value the table already held.
        /// </summary>
        protected EvsSocketNetworkLink(int type, int protocol,
                                            Hashtable properties)
		{
            properties[EvsNetworkLinkProperties.PROPNAME_SOCKET_PROTOCOL] = protocol.ToString();
            init(type, null, properties);
        }

		/// <summary>
		/// Order matters here: first defaults, then table values, then protocol validation, trace
		/// setup and _type, and only then socket creation. That order is needed because
		/// prepareSecurityOptions reads both _protocol and _type. A failure in security setup,
		/// creation, bind, listen or option setting is rethrown as EEvsNetworkLinkException tagged
		/// with the stage. A bad protocol or type raises ArgumentException.
		/// </summary>
		private void init(int type, SecureSocket sock, Hashtable properties)
		{
            // Each property pairs a table key with a default given as a string; load replaces the
            // default when the table carries that key.
            _protocol = new IntProperty(EvsNetworkLinkProperties.PROPNAME_SOCKET_PROTOCOL, PROTOCOL_TCP.ToString());
            localPassiveIPAddr = new StringProperty(EvsNetworkLinkProperties.PROPNAME_LOCAL_PASSIVE_IP_ADDR, "0.0.0.0");
            localPassiveIPPort = new IntProperty(EvsNetworkLinkProperties.PROPNAME_LOCAL_PASSIVE_IP_PORT, "2506");
            localIPAddr = new StringProperty(EvsNetworkLinkProperties.PROPNAME_LOCAL_IP_ADDR, "0.0.0.0");
            localIPPort = new IntProperty(EvsNetworkLinkProperties.PROPNAME_LOCAL_IP_PORT, "0");
            remoteIPAddr = new StringProperty(EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_ADDR, "localhost");
            remoteIPPort = new IntProperty(EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_PORT, "2506");
            socketBacklog = new IntProperty(EvsNetworkLinkProperties.PROPNAME_SOCKET_BACKLOG, "0");
			socketSendBufferSize = new IntProperty(EvsNetworkLinkProperties.PROPNAME_SOCKET_SENDBUFFER_SIZE, "32767");
			socketRecvBufferSize = new IntProperty(EvsNetworkLinkProperties.PROPNAME_SOCKET_RECVBUFFER_SIZE, "32767");
			socketLinger = new BooleanProperty(EvsNetworkLinkProperties.PROPNAME_SOCKET_LINGER, "true");  
			socketLingerTime = new IntProperty(EvsNetworkLinkProperties.PROPNAME_SOCKET_LINGERTIME, "10");
            tcpKeepAlive = new BooleanProperty(EvsNetworkLinkProperties.PROPNAME_TCP_KEEPALIVE, "false");
            tcpNoDelay= new BooleanProperty(EvsNetworkLinkProperties.PROPNAME_TCP_NODELAY, "true");

            certStoreType = new IntProperty(EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_STORE_TYPE, 
                                            EvsNetworkLinkProperties.PROPVAL_SSL_CERTIFICATE_STORE_TYPE_FILE);
            // The default store file depends on link type, so by default passive links look for a
            // server certificate file and active links for a client one.
            certStoreName = new StringProperty(EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_STORE_NAME, 
                                                (type == IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE ? 
                                                "WelranoMQC#Server.cer" : "WelranoMQC#Client.cer"));
            certStoreLocation = new StringProperty(EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_STORE_SYSTEM_LOCATION, 
                                                    "CurrentUser");
            certPfxFilePass =  new StringProperty(EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_STORE_PFXFILE_PASSWORD, 
                                                    "");
            certSearchPolicy = new IntProperty(EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_SEARCH_POLICY, 
                                        EvsNetworkLinkProperties.PROPVAL_SSL_CERTIFICATE_SEARCH_FIRST);
            certSearchData = new ObjectProperty(EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_SEARCH_DATA, null);
            certPvkFileName = new StringProperty(EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_PVKFILE_NAME,
                                                (type == IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE ? 
                                                "WelranoMQC#Server.cer.pvk" : "WelranoMQC#Client.cer.pvk"));
            certPvkFilePass = new StringProperty(EvsNetworkLinkProperties.PROPNAME_SSL_CERTIFICATE_PVKFILE_PASSWORD, 
                                                 "password");

            certVerify = new BooleanProperty(EvsNetworkLinkProperties.PROPNAME_SSL_CERIFICATE_VERIFY, "true");
            mutualAuthentication = new BooleanProperty(EvsNetworkLinkProperties.PROPNAME_SSL_MUTUAL_AUTHENTICATION, "false");
            peerCommonName = new StringProperty(EvsNetworkLinkProperties.PROPNAME_SSL_PEER_COMMON_NAME, null);

            // After this call the caller's table holds every property, defaults included, not just
            // the ones it supplied.
            propertyTableToProps(properties);
			// Checked after loading, so a protocol arriving through the table or through the
			// protocol constructor is validated the same way.
			if(_protocol.val != PROTOCOL_TCP && _protocol.val != PROTOCOL_SSL3 && _protocol.val != PROTOCOL_TLS1)
			{
				throw new System.ArgumentException("Invalid protocol : " + _protocol.val);
			}

			// set proper trace session level based on protocol parameter
			if(_protocol.val == PROTOCOL_TCP)
			{
				trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWLINK_TCP_TRACE_LEVEL);
				trace.updatePrefix ("TCP");
			}
			else if(_protocol.val == PROTOCOL_SSL3 || _protocol.val == PROTOCOL_TLS1)
			{
				trace.updateLevelFromConfigParam (SysConfigParams.PARAM_EVS_NWLINK_SSL_TRACE_LEVEL);
                trace.updatePrefix(_protocol.val == PROTOCOL_SSL3 ? "SSL" : "TLS");
			}

            // Must be assigned before prepareSecurityOptions runs below, because that method
            // branches on _type.
            _type = type;

            if (type == IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE)
			{
				// create the socket

                if(sock == null)
				    {
                    // Stays null for TCP, which selects the SecureSocket constructor without
                    // security options.
                    SecurityOptions secOptions = null;
                    
                    try
                    {
                    	secOptions = prepareSecurityOptions();
                    }
                    catch(ECertificateLoaderException e)
                    {
                            throw new EEvsNetworkLinkException ("passive socket security setup", e);
                    }

                    try
					{
                        // Null options mean plain TCP; otherwise the socket carries the SSL/TLS
                        // settings from prepareSecurityOptions.
                        if (secOptions == null)
                        {
						    this.sock = new SecureSocket(System.Net.Sockets.AddressFamily.InterNetwork, 
												System.Net.Sockets.SocketType.Stream, 
												System.Net.Sockets.ProtocolType.Tcp);
                        }
                        else
                        {
						    this.sock = new SecureSocket(System.Net.Sockets.AddressFamily.InterNetwork, 
                            System.Net.Sockets.SocketType.Stream, 
                            System.Net.Sockets.ProtocolType.Tcp, secOptions);
                        }
					}
					catch(System.Net.Sockets.SocketException e)
					{
						throw new EEvsNetworkLinkException ("passive socket create", e);
					}

					try
					{
						// make a socket address
						IPEndPoint sockAddr = getEndPointFromAddr(localPassiveIPAddr.val, localPassiveIPPort.val);
						// bind the socket to the address
						this.sock.Bind(sockAddr);
					}
					catch (System.FormatException e)
					{
						throw new EEvsNetworkLinkException ("passive socket bind", e);
					}
					catch (System.ArgumentOutOfRangeException e)
					{
						throw new EEvsNetworkLinkException ("passive socket bind", e);
					}
					catch(System.Net.Sockets.SocketException e)
					{
						throw new EEvsNetworkLinkException ("passive socket bind", e);
					}

					// Reads the bound endpoint back so the table reports the real address and
					// port, for example the system-chosen port when the configured port was 0.
					properties[EvsNetworkLinkProperties.PROPNAME_LOCAL_PASSIVE_IP_ADDR] = ((IPEndPoint)this.sock.LocalEndPoint).Address.ToString() ;
					properties[EvsNetworkLinkProperties.PROPNAME_LOCAL_PASSIVE_IP_PORT] = ((IPEndPoint)this.sock.LocalEndPoint).Port.ToString();

					try
					{
						// start lisening for incoming connections
						this.sock.Listen(socketBacklog.val);
					}
					catch(System.Net.Sockets.SocketException e)
					{
						throw new EEvsNetworkLinkException ("passive socket listen", e);
					}
				}
				else
				{
					// socket passed in, just use it
					this.sock = sock;
				}

                // for passive sockets set property on sock
                try
				{
                    // Only the receive buffer is set on the listening socket; send buffer, linger,
                    // keep-alive and no-delay reach each accepted link through the active branch
                    // when accept builds it.
                    if(socketRecvBufferSize.val > 0)
                        this.sock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, 
                                                    System.Net.Sockets.SocketOptionName.ReceiveBuffer, 
                                                    socketRecvBufferSize.val);
                }
                catch (System.Net.Sockets.SocketException e) 
				{
					throw new EEvsNetworkLinkException ("passive socket properties set", e);
				}
			}
			else if(type == IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
			{
                // Same creation steps as the passive branch, but bound to the local active
                // endpoint and with no listen; connect() later dials the remote endpoint.
                if(sock == null)
				{
                    SecurityOptions secOptions = null;
                    try
                    {
                        secOptions = prepareSecurityOptions();
                    }
                    catch(ECertificateLoaderException e)
                    {
                        throw new EEvsNetworkLinkException ("active socket security setup", e);
                    }

                    try
					{
                        if (secOptions == null)
                        {
						    this.sock = new SecureSocket(System.Net.Sockets.AddressFamily.InterNetwork, 
												System.Net.Sockets.SocketType.Stream, 
												System.Net.Sockets.ProtocolType.Tcp);
                        }
                        else
                        {
						    this.sock = new SecureSocket(System.Net.Sockets.AddressFamily.InterNetwork, 
                            System.Net.Sockets.SocketType.Stream, 
                            System.Net.Sockets.ProtocolType.Tcp, secOptions);
                        }
					}
					catch(System.Net.Sockets.SocketException e)
					{
						throw new EEvsNetworkLinkException ("active socket create", e);
					}

					try
					{
						// make a socket address
						IPEndPoint sockAddr = getEndPointFromAddr(localIPAddr.val, localIPPort.val);
						// bind the socket to the address
						this.sock.Bind(sockAddr);
					}
					catch (System.FormatException e)
					{
						throw new EEvsNetworkLinkException ("active socket bind", e);
					}
					catch (System.ArgumentOutOfRangeException e)
					{
						throw new EEvsNetworkLinkException ("active socket bind", e);
					}
					catch(System.Net.Sockets.SocketException e)
					{
						throw new EEvsNetworkLinkException ("active socket bind", e);
					}
				}
				else
				{
					// socket passed in, use it
					this.sock = sock;
				}
                // for active sockets set properties on sock
                try
                {
                    // set recv and send buf size first
                    if(socketSendBufferSize.val > 0)
                        this.sock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, 
                                                            System.Net.Sockets.SocketOptionName.SendBuffer, 
                                                            socketSendBufferSize.val);
                    // Tests the sock parameter, not the field: a socket handed in by accept gets
                    // no receive buffer size here, only the send buffer, linger, keep-alive and
                    // no-delay options.
                    if(sock == null)
                    {
                        if(socketRecvBufferSize.val > 0)   
                            this.sock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, 
                                                            System.Net.Sockets.SocketOptionName.ReceiveBuffer, 
                                                            socketRecvBufferSize.val);
                    }
                        
                    // Applied even when socketLinger is false, in which case the LingerOption is
                    // built with linger off.
                    this.sock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, 
                                                                System.Net.Sockets.SocketOptionName.Linger, 
                                                                new System.Net.Sockets.LingerOption(socketLinger.val, socketLingerTime.val));
                    // Both options take an int, so the booleans become 1 for true and 0 for false.
                    this.sock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, 
                                                                System.Net.Sockets.SocketOptionName.KeepAlive, 
                                                                Convert.ToInt32(tcpKeepAlive.val));
                    this.sock.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, 
                                                                System.Net.Sockets.SocketOptionName.NoDelay, 
                                                                Convert.ToInt32(tcpNoDelay.val));
                }
                catch(System.Net.Sockets.SocketException e)
                {
                    throw new EEvsNetworkLinkException ("socket properties set", e);
                }
			}
			else
			{
				// Reached only after protocol validation and trace setup have run, so an invalid
				// type with a valid protocol still fails here.
				throw new System.ArgumentException("Invalid type");
			}
			
        }

        /// <summary>
        /// Loads each field from the table, then writes all fields back, so the table ends up as
        /// the merged view of defaults and supplied values.
        /// </summary>
        private void propertyTableToProps(Hashtable properties)
        {
            // load properties from given hashtable
            _protocol.load(properties);
            localPassiveIPAddr.load(properties);
            localPassiveIPPort.load(properties);
            localIPAddr.load(properties);
            localIPPort.load(properties);
            remoteIPAddr.load(properties);
            remoteIPPort.load(properties);
            socketBacklog.load(properties);
            socketSendBufferSize.load(properties);
            socketRecvBufferSize.load(properties);
            socketLinger.load(properties);
            socketLingerTime.load(properties);
            tcpKeepAlive.load(properties);
            tcpNoDelay.load(properties);
            certStoreType.load(properties);
            certStoreName.load(properties);
            certStoreLocation.load(properties);
            certPfxFilePass.load(properties);
            certSearchPolicy.load(properties);
            certSearchData.load(properties);
            certPvkFileName.load(properties);
            certPvkFilePass.load(properties);
            certVerify.load(properties);
            mutualAuthentication.load(properties);
            peerCommonName.load(properties);

            // Writes every current value, including untouched defaults, back into the same table.
            propsToPropertyTable(properties);
        }
        /// <summary>
        /// Stores all current property values into the given table and returns that same table.
        /// </summary>
        private Hashtable propsToPropertyTable(Hashtable properties)
        {
            _protocol.save(properties);
            localPassiveIPAddr.save(properties);
            localPassiveIPPort.save(properties);
            localIPAddr.save(properties);
            localIPPort.save(properties);
            remoteIPAddr.save(properties);
            remoteIPPort.save(properties);
            socketBacklog.save(properties);
            socketSendBufferSize.save(properties);
            socketRecvBufferSize.save(properties);
            socketLinger.save(properties);
            socketLingerTime.save(properties);
            tcpKeepAlive.save(properties);
            tcpNoDelay.save(properties);
            certStoreType.save(properties);
            certStoreName.save(properties);
            certStoreLocation.save(properties);
            certPfxFilePass.save(properties);
            certSearchPolicy.save(properties);
            certSearchData.save(properties);
            certPvkFileName.save(properties);
            certPvkFilePass.save(properties);
            certVerify.save(properties);
            mutualAuthentication.save(properties);
            peerCommonName.save(properties);

            return properties;
        }
        /// <summary>
        /// Snapshot into a fresh table; accept gives one to each accepted link, so the listener's
        /// settings carry over without sharing the caller's table.
        /// </summary>
        private Hashtable propsToPropertyTable()
        {
            return propsToPropertyTable(new Hashtable());
        }
        private IPEndPoint getEndPointFromAddr(string addr, int port)
        {
            IPAddress ipAddr = null;
            try 
            {
                ipAddr = IPAddress.Parse(addr);
            }
            catch(System.FormatException)
            {
                // addr is a hostname, resolve it
                IPHostEntry hostEntry = Dns.Resolve(addr);
                ipAddr = hostEntry.AddressList[0];
            }
            IPEndPoint retVal = new IPEndPoint(ipAddr, port);
            return retVal;
        }

        private SecurityOptions prepareSecurityOptions()
        {   
            // Stays null for TCP, which callers take as a request for a plain socket.
            SecurityOptions retVal = null;
			if(_type == IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE)
			{
				if(_protocol.val == PROTOCOL_SSL3 || _protocol.val == PROTOCOL_TLS1)
				{
                trace.writeln("Configuring security settings...", SysConfig.TRACE_LEVEL_INFO);
                SecureProtocol p; 
                if(_protocol.val == PROTOCOL_SSL3)
                    {
                    trace.writeln("protocol = SSL3.", SysConfig.TRACE_LEVEL_INFO);
                    // On the server side an SSL3 setting also accepts TLS1, while a TLS1 setting
                    // accepts TLS1 only.
                    p = SecureProtocol.Ssl3 | SecureProtocol.Tls1;
                }
                else
                {
                    trace.writeln("protocol = TLS1.", SysConfig.TRACE_LEVEL_INFO);
                    p = SecureProtocol.Tls1;
				}

                // Flags start empty; mutual authentication is the only flag this code ever adds.
                SecurityFlags fs = 0;
                if(mutualAuthentication.val)
                    fs |= SecurityFlags.MutualAuthentication;
                trace.writeln("Mutual Authentication=" + mutualAuthentication.val, SysConfig.TRACE_LEVEL_INFO);

                CredentialVerification cv;
                // certVerify false selects Manual verification and true selects Auto.
                if(!certVerify.val)
                    cv = CredentialVerification.Manual;
                else
                    cv = CredentialVerification.Auto;
                trace.writeln("Credential verification=" + certVerify.val, SysConfig.TRACE_LEVEL_INFO);
                trace.writeln("Common name='" + (peerCommonName.val==null?"<null>":peerCommonName.val) +
                                "'", SysConfig.TRACE_LEVEL_INFO);

                retVal= new SecurityOptions(p);

                retVal.AllowedAlgorithms = SslAlgorithms.ALL;

                // The server certificate is loaded here on every call; a loader failure surfaces
                // as ECertificateLoaderException, which init converts to EEvsNetworkLinkException.
                retVal.Certificate = 
                    CertificateLoader.GetCertificate(certStoreType.val,
                                                    certStoreName.val, certStoreLocation.val, certPfxFilePass.val,
                                                    certSearchPolicy.val, certSearchData.val,
                                                    certPvkFileName.val, certPvkFilePass.val, trace);
		        retVal.CommonName = peerCommonName.val;
                retVal.Entity = ConnectionEnd.Server;
                retVal.Flags = fs;
                // A server answers no certificate requests; client certificates it receives are
                // checked by OnClientCertificateVerify.
                retVal.RequestHandler = null;
                retVal.VerificationType = cv;
                retVal.Verifier = new CertVerifyEventHandler(OnClientCertificateVerify);
            }
            }
            else if(_type == IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
            {
                if(_protocol.val == PROTOCOL_SSL3 || _protocol.val == PROTOCOL_TLS1)
                {
                    trace.writeln("Configuring security settings...", SysConfig.TRACE_LEVEL_INFO);
                    SecureProtocol p; 
                    if(_protocol.val == PROTOCOL_SSL3)
                    {
                        trace.writeln("protocol = SSL3.", SysConfig.TRACE_LEVEL_INFO);
                    // Unlike the passive branch, an SSL3 setting on the client side selects SSL3
                    // alone.
                    p = SecureProtocol.Ssl3;
                    }
                    else
                    {
                        trace.writeln("protocol = TLS1.", SysConfig.TRACE_LEVEL_INFO);
                        p = SecureProtocol.Tls1;
                    }

                    CredentialVerification cv;
                    if(!certVerify.val)
                        cv = CredentialVerification.Manual;
                    else
                        cv = CredentialVerification.Auto;
                    trace.writeln("Credential verification=" + certVerify.val, SysConfig.TRACE_LEVEL_INFO);
                    trace.writeln("Common name='" + (peerCommonName.val==null?"<null>":peerCommonName.val) +
                        "'", SysConfig.TRACE_LEVEL_INFO);

                    retVal= new SecurityOptions(p);

                    retVal.AllowedAlgorithms = SslAlgorithms.ALL;

                    // No certificate is supplied up front; one is loaded only if the server asks,
                    // through OnClientCertificateRequest. Flags stay 0, so mutualAuthentication
                    // has no effect on active links.
                    retVal.Certificate = null;
			        retVal.CommonName = peerCommonName.val;
                    retVal.Entity = ConnectionEnd.Client;
                    retVal.Flags = 0;
                    // Requests and verification use different callbacks: this one supplies the
                    // client certificate, and OnServerCertificateVerify checks the server's.
                    retVal.RequestHandler = new CertRequestEventHandler(OnClientCertificateRequest);
                    retVal.VerificationType = cv;
                    retVal.Verifier = new CertVerifyEventHandler(OnServerCertificateVerify);
                }
            }
			else
			{
				// Thrown only if _type holds neither link type.
				throw new System.ArgumentException("Invalid type");
			}

            return retVal;
		}

        /// <summary>
        /// Loads the client certificate with the same store settings each time the server asks. A
        /// null result is traced and left in args.
        /// </summary>
        private void OnClientCertificateRequest(SecureSocket s, DistinguishedNameList nameList, RequestEventArgs args)
        {
            trace.writeln("Received request for client certificate.", SysConfig.TRACE_LEVEL_INFO);

            args.Certificate = 
                CertificateLoader.GetCertificate(certStoreType.val,
                                                    certStoreName.val, certStoreLocation.val, certPfxFilePass.val,
                                                    certSearchPolicy.val, certSearchData.val,
                                                    certPvkFileName.val, certPvkFilePass.val, trace);

            if (args.Certificate != null)
            {
                trace.writeln("****** Client (" + args.Certificate.GetName() + ") Certificate ******", SysConfig.TRACE_LEVEL_INFO);
                trace.writeln(args.Certificate.ToString(true), SysConfig.TRACE_LEVEL_INFO);
            }
            else
            {
                trace.writeln("Client certificate is <null>.", SysConfig.TRACE_LEVEL_INFO);
            }
        }

        /// <summary>
        /// Rejects a missing certificate. Otherwise the chain is checked against the socket's
        /// common name for client authentication, and only CertificateStatus.ValidCertificate marks
        /// it valid.
        /// </summary>
        private void OnClientCertificateVerify(SecureSocket sock, Certificate certificate, 
                                        CertificateChain certificateChain, VerifyEventArgs args)
        {
            trace.writeln("Received client certificate. Verifying...", SysConfig.TRACE_LEVEL_INFO);

            if (certificate != null)
            {
                trace.writeln ("****** Client ("+certificate.GetName()+") Certificate ******", SysConfig.TRACE_LEVEL_INFO);
                trace.writeln (certificate.ToString(true), SysConfig.TRACE_LEVEL_INFO);

                // VerificationFlags.None asks for the chain check with no relaxations; any status
                // other than ValidCertificate leads to rejection below.
                CertificateStatus r = certificateChain.VerifyChain(sock.CommonName, 
                                                                        AuthType.Client, VerificationFlags.None);

                trace.writeln("Client certificate verification result = " + r.ToString(), SysConfig.TRACE_LEVEL_INFO);

                args.Valid = (r == CertificateStatus.ValidCertificate);
            }
            else
            {
                trace.writeln("Client certificate is <null>. Rejecting...", SysConfig.TRACE_LEVEL_INFO);
                args.Valid = false;
            }
        }

        /// <summary>
        /// Same check as OnClientCertificateVerify but with AuthType.Server; it is installed on
        /// active links.
        /// </summary>
        private void OnServerCertificateVerify(SecureSocket sock, Certificate certificate, 
                                            CertificateChain certificateChain, VerifyEventArgs args)
        {
            trace.writeln("Received server certificate. Verifying...", SysConfig.TRACE_LEVEL_INFO);

            if (certificate != null)
            {
                trace.writeln ("****** Server ("+certificate.GetName()+") Certificate ******", SysConfig.TRACE_LEVEL_INFO);
                trace.writeln (certificate.ToString(true), SysConfig.TRACE_LEVEL_INFO);

                CertificateStatus r = 
                            certificateChain.VerifyChain(sock.CommonName, AuthType.Server, VerificationFlags.None);
                
                trace.writeln("Server certificate verification result = " + r.ToString(), SysConfig.TRACE_LEVEL_INFO);

                args.Valid = (r == CertificateStatus.ValidCertificate);
            }
            else
            {
                trace.writeln("Server certificate is <null>. Rejecting...", SysConfig.TRACE_LEVEL_INFO);
                args.Valid = false;
            }
        }


		/// <summary>
		/// The protocol comes from the table, or TCP if it is absent. A null table is replaced by
		/// an empty one, so all defaults apply and the caller sees no written-back values.
		/// </summary>
		public static IEvsNetworkLink create(int type, Hashtable properties)
		{
            return new EvsSocketNetworkLink  (type, (SecureSocket)null,
                                         properties==null?new Hashtable():properties);
		}

        /// <summary>
        /// Same, but the protocol argument overwrites whatever protocol the table holds.
        /// </summary>
        public static IEvsNetworkLink create(int type, int protocol, Hashtable properties)
		{
            return new EvsSocketNetworkLink  (type, protocol,
                                         properties==null?new Hashtable():properties);
		}
        
        /// <summary>
        /// Requesting the current protocol does nothing. Only TCP can be upgraded, and any other
        /// change throws. _protocol is updated before prepareSecurityOptions, which reads it to
        /// choose SSL3 or TLS1; the new options are then applied to the existing socket.
        /// </summary>
        internal void changeProtocol(int protocol)
        {
            try
            {
                if(_protocol.val != protocol)
                {
                    if(_protocol.val == PROTOCOL_TCP)
                    {
                        // change protocol from TCP to one of the other protocols
                        _protocol.val = protocol;
                        // Built from the current _type, so a passive link loads its server
                        // certificate and an active link installs the request callback.
                        SecurityOptions secOptions = prepareSecurityOptions();

                        sock.ChangeSecurityProtocol(secOptions);
                    }
                    else
                    {
                        throw new EEvsNetworkLinkException ("change protocol", "Can only change protocol from TCP to either SSL or TLS");
                    }
                }
            }
            catch(System.Exception e)
            {
                // This link's own exceptions pass through unchanged; anything else is wrapped with
                // the change protocol tag.
                if(e is EEvsNetworkLinkException)
                    throw e;
                else
                throw new EEvsNetworkLinkException("change protocol", e);
            }
        }
 
        public int getType()
		{
			return _type;
		}

        // connect is interpreted as follows :
        //  result == null
        //          Start a connect with socket, set result,
        //          if connect is complete, set result to null
        //  else
        //      if connect has completed, finish it and set result to null
        //
        // return true if connect has completed, false otherwise
        public bool connect(ref IAsyncResult result)
        {
            // Example: the first call with null starts BeginConnect; if that is still running,
            // result stays set and false is returned. A later call with the same result ends the
            // connect, clears result and returns true. If BeginConnect completes at once, the
            // first call already returns true.
            try
            {
                if(result == null)
                {                    
                    // start a connect and return
                    IPEndPoint remoteEP = getEndPointFromAddr(remoteIPAddr.val, remoteIPPort.val);
                    result = sock.BeginConnect (remoteEP, null, null);
                }

                if(result.IsCompleted)
                {
                    // EndConnect rethrows any connect failure, which the catch below reports.
                    sock.EndConnect (result);
                    result = null;
                }
            }
            catch(System.Exception e)
            {
                trace.writeln("Received exception during connect [" + e.Message + "]", SysConfig.TRACE_LEVEL_ERROR);
                result = null;
                // Asynchronous failures often arrive wrapped, so the inner exception is passed on
                // when present; result is cleared so the next call starts afresh.
                throw new EEvsNetworkLinkException("connect", e.InnerException==null?e:e.InnerException);
            }

            return (result == null);
        }

        // accept is interpreted as follows :
        // result == null
        //              start accept on socket, set result
        //              if accept has completed, set result to null
        // 
        // else
        //      if accept has completed, set result to null
        // at the end, if accept has completed, return an EvsNetworkLink based on the newly
        //  accepted socket
        public IEvsNetworkLink accept(ref IAsyncResult result)
        {
            IEvsNetworkLink retVal=null;
			// Works on a local copy so that result, on entry, still tells whether this call
			// started the accept.
			IAsyncResult r = result;

            try
            {
                if(r == null)
                {
                    // start an accept
                    r = sock.BeginAccept(null, null);
                }

                if(r.IsCompleted)
                {
                    SecureSocket s = null;
                    try 
                    {
                        s = (SecureSocket)sock.EndAccept(r);
                        // The accepted socket becomes an active link built from a snapshot of this
                        // link's properties. It therefore gets the linger, keep-alive, no-delay
                        // and send buffer options, but no receive buffer size.
                        retVal = new EvsSocketNetworkLink (IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE, 
                                                                s, propsToPropertyTable());
                        r = null;
                    }
                    catch(System.Exception ex)
                    {
                        // A failure on an accept started in this same call propagates. A failure
                        // while finishing an earlier accept closes any socket obtained and starts
                        // a fresh accept, returning its link if that completes immediately.
                        if(result == null)
                            throw ex;
                        else
                        {
                            // close s, it might be non-null and start new accept
                            if(s != null) s.Close();
                            r = null;

                            // next call, either a new connection has been accepted 
                            // or another accept is started
                            retVal = accept(ref r);
                        }
                    }
                }

                // A pending accept leaves result set and returns null; a finished one leaves
                // result null and returns the new link.
                result = r;
            }
            catch(System.Exception e)
            {
                trace.writeln("Received exception during accept [" + e.Message + "]", SysConfig.TRACE_LEVEL_ERROR);
                result = null;
                throw new EEvsNetworkLinkException("accept", e);
            }

            return retVal;
		}
		
        /// <summary>
        /// Returns the number of bytes received and advances the buffer position by that amount. A
        /// return of 0 means nothing finished yet, or the buffer had no room, in which case no
        /// receive is started. A completed receive of 0 bytes is reported as -1.
        /// </summary>
        public int read(EvsByteBuffer buffer, ref IAsyncResult result)
        {
            int retVal=0;

            try
            {
                // With no room left, result is left untouched and 0 is returned.
                if(buffer.Remaining() > 0)
                {
                    if(result == null)
                    {
                        // start a read
                        result = sock.BeginReceive(buffer.getUnderlyingBuffer(), buffer.Position(), buffer.Remaining(), 
                                                System.Net.Sockets.SocketFlags.None, null, null);
                    }

                    // if it has completed, call endRead
                    if(result.IsCompleted)
                    {
                        retVal = sock.EndReceive(result);
                        // Example: position 10 with 90 remaining and a receive of 40 bytes moves
                        // the position to 50 and returns 40.
                        buffer.Position(buffer.Position() + retVal);
                        result = null;
                        // Zero bytes on a completed receive signals that the peer has closed; -1
                        // keeps that case apart from the 0 meaning still pending.
                        if(retVal == 0)
                        {
                            retVal = -1;
                        }
                    }
                }
            }
            catch(System.Exception e)
            {
                trace.writeln("Received exception during read [" + e.Message + "]", SysConfig.TRACE_LEVEL_ERROR);
                result = null;
                throw new EEvsNetworkLinkException("read", e.InnerException==null?e:e.InnerException);
            }
			
            return retVal;
		}

        /// <summary>
        /// Sends the buffers of bufferArray in order, starting at bufferArray.offset, and returns
        /// the bytes sent during this call. Each buffer's position advances by the bytes sent, and
        /// the offset moves on once a buffer is empty. When a send is left pending, result holds it
        /// and the offset still points at that buffer, so the caller must call again with the same
        /// result.
        /// </summary>
        public long write(WriteBufferArray bufferArray, ref IAsyncResult result)
        {
            long retVal=0;

            try
            {   
                if(result == null)
                {
                    if(bufferArray.array.Length > 0)
                    {
                        while(bufferArray.offset < bufferArray.array.Length)
                        {
                            // pick up the next buffer in the array
                            EvsByteBuffer bufferToWrite = bufferArray.array[bufferArray.offset];
                            
                            // Empty buffers are skipped by moving the offset on without sending.
                            if(bufferToWrite.Remaining() > 0)
                            {
                                result = sock.BeginSend(bufferToWrite.getUnderlyingBuffer(), bufferToWrite.Position(), 
                                                bufferToWrite.Remaining(), 0, null, null);

                                // if it has completed, call endWrite
                                if(result.IsCompleted)
                                {
                                    int written = sock.EndSend(result);
                                    bufferToWrite.Position(bufferToWrite.Position() + written);
                                    retVal += written;
                                    result = null;
                                    // if bufferToWrite is still non-empty, this means that 
                                    // socket is too busy to send, come back some other time
                                    if(bufferToWrite.Remaining() != 0)
                                    {
                                        // Leaves result null and the offset on this buffer, so the
                                        // recursion at the end starts another send for its
                                        // remaining bytes.
                                        break;
                                    }

                                    else if (bufferToWrite.Remaining() == 0)
                                    {
                                        bufferArray.offset++;
                                    }
                                }
                                else
                                {
                                    // not completed, nothing doing
                                    break;
                                }
                            }
                            else
                            {
                                // go to the next buffer in the array
                                bufferArray.offset++;
                            }
                        }
                    }
                }
                else if (result.IsCompleted)
                {
                    // a pending send has completed, account for it
                    EvsByteBuffer bufferToWrite = bufferArray.array[bufferArray.offset];

                    // Finishes a send left pending by an earlier call and credits it to the buffer
                    // at the current offset; if result is set but not completed, neither branch
                    // runs and 0 is returned.
                    int written = sock.EndSend(result);
                    bufferToWrite.Position(bufferToWrite.Position() + written);
                    retVal += written;
                    result = null;

                    if(bufferToWrite.Remaining() == 0)
                        bufferArray.offset++;
                }

                // Whenever no send is pending and buffers remain, recurses to continue, adding
                // that call's bytes to the total. Example: buffers of 100 and 50 bytes whose first
                // send completes with only 60 bytes break out with offset 0; the recursion sends
                // the remaining 40 and then the 50.
                if(result == null && bufferArray.offset < bufferArray.array.Length)
                {
                    retVal += write(bufferArray, ref result);
                }

                return retVal;
            }
            catch(System.Exception e)
            {
                trace.writeln("Received exception during write [" + e.Message + "]", SysConfig.TRACE_LEVEL_ERROR);
                result = null;
                throw new EEvsNetworkLinkException("write", (e.InnerException==null?e:e.InnerException));
            }
        }

        /// <summary>
        /// Closes the socket if one exists; only SocketException is wrapped, so other failures
        /// propagate as thrown.
        /// </summary>
        public void close()
        {
            try
            {
                if(sock != null)
                    sock.Close();
            }
            catch(System.Net.Sockets.SocketException e)
            {
                throw new EEvsNetworkLinkException("close", e);
            }
        }
	}
}
