/*
 * Builds a network link that reaches a remote server through an HTTP proxy. The link either talks
 * to the proxy directly over a socket or, when tunnelling is on, first opens a tunnel with an HTTP
 * CONNECT request. The constructor resolves the settings, writes the chosen socket protocol into
 * the property table and hands that table to a Context. Context redirects the socket to the proxy
 * and holds the underlying link and the connect state. connect drives processConnectState through
 * INIT, CONNECT, the optional CONNECT exchange and READY, and it answers proxy authentication
 * challenges by retrying. read and write pass straight through to the underlying link, but only
 * once the state is READY.
 */
using System;
using System.Collections;

using Welrano.Client.Sys;
using Welrano.Client.Evs;
using Welrano.Client.Evs.Cs.Nwlink.Socket;
using Welrano.Client.Evs.Cs.Nwlink.Http.Proxy.Client;
using Welrano.Client.Evs.Cs.Nwlink.Http.Auth;

namespace Welrano.Client.Evs.Cs.Nwlink.Http.Proxy
{
	public class EvsHTTPProxyNetworkLink: EvsNetworkLink, IEvsNetworkLink
	{
		/// <summary>
		/// The property holders must exist before propertyTableToProps runs. The caller's table is
		/// modified in place, and Context later uses that same table.
		/// </summary>
		private EvsHTTPProxyNetworkLink(int type, Hashtable properties) : base()
		{
			transport = new StringProperty(EvsNetworkLinkProperties.PROPNAME_HTTP_TRANSPORT, "tcp");
			serverIPAddr = new StringProperty(EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_ADDR, "localhost");
			serverIPPort = new IntProperty(EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_PORT, "80");
			proxyIPAddr = new StringProperty(EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_IP_ADDR, "localhost");
			proxyIPPort = new IntProperty(EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_IP_PORT, "8080");
			proxyTunnel = new BooleanProperty(EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_TUNNEL, "false");
			basicProxyAuthCreds = new ObjectProperty(EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_AUTH_BASIC_CREDENTIALS, null);
			ntlmProxyAuthCreds = new ObjectProperty(EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_AUTH_NTLM_CREDENTIALS, null);

			propertyTableToProps(properties);
			trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWLINK_HTTP_TRACE_LEVEL);
			trace.updatePrefix("HTTP Proxy");
			
			this.type = type;

			// The underlying link class is "socket" for every transport. Only the socket protocol
			// property written below differs between transports.
			string transportClassName="socket";
			if (0 == String.Compare(transport.val, "tcp", true))
			{
				properties[EvsNetworkLinkProperties.PROPNAME_SOCKET_PROTOCOL] = 
					EvsNetworkLinkProperties.PROPVAL_SOCKET_PROTOCOL_TCP;
			}
			else if (0 == String.Compare(transport.val, "ssl", true) || 
				 0 == String.Compare(transport.val, "tls", true))
			{
				// With a tunnel, the proxy must read the CONNECT request in plain text, so the
				// socket starts as TCP and is switched to SSL or TLS only after the CONNECT
				// response. Without a tunnel, the socket uses SSL3 or TLS1 from the start.
				if (proxyTunnel.val)
				{
					properties[EvsNetworkLinkProperties.PROPNAME_SOCKET_PROTOCOL] = 
						EvsNetworkLinkProperties.PROPVAL_SOCKET_PROTOCOL_TCP;
				}
				else if (0 == String.Compare(transport.val, "ssl", true))
				{
					properties[EvsNetworkLinkProperties.PROPNAME_SOCKET_PROTOCOL] = 
						EvsNetworkLinkProperties.PROPVAL_SOCKET_PROTOCOL_SSL3;
				}
				else
				{
					properties[EvsNetworkLinkProperties.PROPNAME_SOCKET_PROTOCOL] = 
						EvsNetworkLinkProperties.PROPVAL_SOCKET_PROTOCOL_TLS1;
				}
			}
			else
			{
				throw new ArgumentException("Invalid HTTP transport '" + transport.val + "'");
			}
			httpClient = EvsHTTPProxyClient.create();
		
			// The link type is checked only after the transport has been validated and the proxy
			// client has been created.
			if (type == IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE)
			{
				throw new NotImplementedException("Passive HTTP proxy links are not implemented");
			} 
			else if (type == IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE)
			{
				context = new Context(transportClassName, type, proxyIPAddr.val, proxyIPPort.val, properties);
			}
			else
			{
				throw new ArgumentException("Invalid link type");
			}
		}

		public static IEvsNetworkLink create(int type, Hashtable properties)
		{
			// A null table is replaced with an empty one, so every property resolves to its
			// default.
			return new EvsHTTPProxyNetworkLink(type, (properties==null ? new Hashtable() : properties));
		}

		private void propertyTableToProps(Hashtable properties)
		{
			transport.load(properties);
			serverIPAddr.load(properties);
			serverIPPort.load(properties);
			proxyIPAddr.load(properties);
			proxyIPPort.load(properties);
			proxyTunnel.load(properties);
			basicProxyAuthCreds.load(properties);
			ntlmProxyAuthCreds.load(properties);

			// Writing the values back leaves the table holding every resolved value, defaults
			// included. For example, a port given as "0080" is stored back as "80". Context then
			// reads these strings.
			propsToPropertyTable(properties);
		}

		private Hashtable propsToPropertyTable(Hashtable properties)
		{
			transport.save(properties);
			serverIPAddr.save(properties);
			serverIPPort.save(properties);
			proxyIPAddr.save(properties);
			proxyIPPort.save(properties);
			proxyTunnel.save(properties);
			basicProxyAuthCreds.save(properties);
			ntlmProxyAuthCreds.save(properties);

			return properties;
		}

		/// <summary>
		/// Builds a new table of the current values without touching the caller's table.
		/// </summary>
		private Hashtable propsToPropertyTable()
		{
			return propsToPropertyTable(new Hashtable());
		}

		// Return null string[] and object[] if no proxy-auth is configured
		private void prepareCredArrays(ref string[] authSchemes, ref object[] credentials)
		{
			int numCreds=0;
			int idx=0;

			if (basicProxyAuthCreds.val != null)
			{
				numCreds++;
			}
			if (ntlmProxyAuthCreds.val != null)
			{
				numCreds++;
			}
			if (numCreds > 0)
			{
				authSchemes = new string[numCreds];
				credentials = new object[numCreds];

				// Basic is placed before NTLM. With both set, the arrays have length 2, with Basic
				// at index 0 and NTLM at index 1. With one set, that one sits at index 0.
				if (basicProxyAuthCreds.val != null)
				{
					authSchemes[idx] = EvsHTTPAuthenticator.AUTH_SCHEME_BASIC;
					credentials[idx] = basicProxyAuthCreds.val;
					idx++;
				}
				if (ntlmProxyAuthCreds.val != null)
				{
					authSchemes[idx] = EvsHTTPAuthenticator.AUTH_SCHEME_NTLM;
					credentials[idx] = ntlmProxyAuthCreds.val;
				}
			}
			else
			{
				authSchemes = null;
				credentials = null;
			}
		}

		/// <summary>
		/// Each state that finishes sets the next state and calls itself again, so a fully
		/// synchronous run reaches READY in a single call. When a step returns false, the recursion
		/// stops and the state is kept, so the next call resumes at that step.
		/// </summary>
		private void processConnectState(ref IAsyncResult connectResult)
		{
			try
			{
				switch (context.state)
				{
					case Context.STATE_INIT:
						if (connectResult != null)
						{
							throw new SystemException("Illegal state - (INIT, non-null handle)");
						}

						context.state = Context.STATE_CONNECT;
					
						processConnectState(ref connectResult);
						break;
				
					case Context.STATE_CONNECT:
						if (context.link.connect(ref connectResult))
						{
							// Without a tunnel, the TCP connection to the proxy is already the
							// usable link.
							context.state = proxyTunnel.val ? Context.STATE_HTTP_CONNECT : Context.STATE_READY;
							processConnectState(ref connectResult);
						}
						break;

					case Context.STATE_HTTP_CONNECT:

						// context.customHeaders carries the authorization headers prepared after a
						// proxy challenge, if there was one.
						if (httpClient.sendConnect(context.link, context.broker, context.customHeaders, ref connectResult))
						{
							context.state = Context.STATE_HTTP_CONNECT_RESPONSE_WAIT;
							processConnectState(ref connectResult);
						}
						break;
				
					case Context.STATE_HTTP_CONNECT_RESPONSE_WAIT:

						// recvConnectResponse sets the connection-close flag before it checks the
						// status, so flags is still valid in the catch block below.
						int flags=0;
						try
						{
							if (httpClient.recvConnectResponse(context.link, ref flags, ref connectResult))
							{
								// After the tunnel is up, the socket is switched to the secure
								// protocol the transport names. With plain tcp the socket is left
								// unchanged.
								if (0 == String.Compare(transport.val, "ssl", true))
								{
									((EvsSocketNetworkLink)context.link).changeProtocol(2);
								}
								else if (0 == String.Compare(transport.val, "tls", true))
								{
									((EvsSocketNetworkLink)context.link).changeProtocol(3);
								}

								context.state = Context.STATE_READY;
								processConnectState(ref connectResult);
							}
						}
						catch (EEvsHTTPAuthenticationNeededException e)
						{
							string[]	authSchemes=null;
							object[]	credentials=null;

							// Only challenges from the proxy are answered. An origin-server
							// challenge, or a response that prepareChallengeResponse declines, is
							// rethrown.
							if (e.wasChallengedByProxy())
							{
								prepareCredArrays(ref authSchemes, ref credentials);
								if (EvsHTTPAuthenticator.prepareChallengeResponse(e.getChallenges(), e.wasChallengedByProxy(),
													authSchemes, credentials, ref context.authenticator, 
													ref context.customHeaders))
								{
									// If the proxy asked to close the connection, the socket
									// cannot be reused. Context.close clears authenticator and
									// customHeaders, so both are saved and restored around it, and
									// the retry starts again from a fresh TCP connect. Otherwise
									// CONNECT is sent again on the same socket.
									if ((flags & EvsHTTPResponseFlags.CONNECTION_CLOSE) > 0)
									{
										Hashtable			customHeaders=context.customHeaders;
										EvsHTTPAuthenticator authenticator=context.authenticator;

										context.close(true);
										context.customHeaders = customHeaders;
										context.authenticator = authenticator;

										context.state = Context.STATE_CONNECT;
									}
									else
									{
										context.state = Context.STATE_HTTP_CONNECT;
									}
									processConnectState(ref connectResult);
								} 
								else
								{
									throw e;
								}
							}
							else
							{
								throw e;
							}
						}
					
						break;
				
					case Context.STATE_READY:
						if (connectResult != null)
						{
							throw new SystemException("Illegal state - (READY, non-null handle)");
						}
						break;
				}
			}
			catch (Exception e)
			{
				try
				{
					// close(true) opens a new link and resets the state to INIT, so a later
					// connect starts over. Errors from closing are swallowed so that the original
					// exception is the one raised.
					context.close(true);
				}
				catch (Exception)
				{
				}
				throw e;
			}
		}

		public int getType()
		{
			return type;
		}
		
		/// <summary>
		/// Returns true when connecting finished synchronously, that is, when the result handle is
		/// null. On failure the handle is cleared, and any exception that is not a network-link
		/// exception is wrapped in one.
		/// </summary>
		public bool connect(ref IAsyncResult result)
		{
			try
			{
				processConnectState(ref result);
			}
			catch (Exception e)
			{
				result = null;
				if (e is EEvsNetworkLinkException)
				{
					throw e;
				}
				else
				{
					throw new EEvsNetworkLinkException("connect", e);
				}
			}
			return (result == null);
		}
		
		public IEvsNetworkLink accept(ref IAsyncResult result)
		{
			throw new NotImplementedException("Passive HTTP links are not implemented");
		}
		
		public int read(EvsByteBuffer buffer, ref IAsyncResult result)
		{
			if (context.state != Context.STATE_READY) 
			{
				throw new SystemException("Internal error : Illegal state. Cannot invoke read on state=" + context.state);
			}
			return context.link.read(buffer, ref result);
		}
		
		public long write(WriteBufferArray bufferArray, ref IAsyncResult result)
		{
			if (context.state != Context.STATE_READY) 
			{
				throw new SystemException("Internal error : Illegal state. Cannot invoke write on state=" + context.state);
			}
			return context.link.write(bufferArray, ref result);
		}
		
		/// <summary>
		/// Closes only the underlying link. The state is not reset and no new link is opened.
		/// </summary>
		public void close()
		{
			context.link.close();
		}
		
		/// <summary>
		/// Holds what must survive across connect steps and authentication retries: the underlying
		/// link, the current state, the CONNECT target, and the authentication state.
		/// </summary>
		private class Context
		{
			internal const int STATE_INIT	=0;
			internal const int STATE_CONNECT=1;
			internal const int STATE_HTTP_CONNECT=2;
			internal const int STATE_HTTP_CONNECT_RESPONSE_WAIT=3;
			/// <summary>
			/// READY is set apart from the numbered connect steps.
			/// </summary>
			internal const int STATE_READY=99;

			private string						linkClass=null;
			private int							linkType;
			private Hashtable					properties=null;
			internal EvsHTTPOriginServer		broker=null;
		
			internal IEvsNetworkLink			link=null;
			internal int						state=STATE_INIT;
			internal EvsHTTPAuthenticator		authenticator=null;
			internal Hashtable					customHeaders=null;
			
			/// <summary>
			/// The original remote address and port become the CONNECT target. The table entries
			/// are then overwritten with the proxy address, so the socket link dials the proxy. For
			/// example, a remote of host:443 with a proxy of p:8080 gives a broker of host:443 and
			/// a socket to p:8080. An empty proxy address or a proxy port of 0 leaves the remote
			/// entries unchanged.
			/// </summary>
			internal Context(string linkClass, int linkType, string proxyIPAddr, int proxyIPPort, Hashtable properties)
			{
				// Fake out the connection so we send the request to the proxy instead
				string remoteIPAddr=(string)properties[EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_ADDR];
				string remoteIPPort=(string)properties[EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_PORT];
				broker = new EvsHTTPOriginServer(remoteIPAddr, Int32.Parse(remoteIPPort));
				this.linkClass = linkClass.ToString();
				this.linkType = linkType;
				this.properties = properties;
				if (proxyIPAddr.Length > 0 && proxyIPPort != 0)
				{
        			properties[EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_ADDR] = proxyIPAddr.ToString();
        			properties[EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_PORT] = proxyIPPort.ToString();
				}
				open();
			}
			
			internal void open()
			{
				// Every open creates a new underlying link from the same table and restarts the
				// state machine at INIT.
				link = EvsNetworkLinkFactory.create(linkClass, linkType, properties);
				state = STATE_INIT;
			}
			
			internal void close(bool reopen)
			{
				if (link != null)
				{
					link.close();
					link = null;
				}
				// Authentication state is cleared whether or not the link is reopened.
				authenticator = null;
				customHeaders = null;
				if (reopen)
				{
					open();
				}
			}
		}
		
		private IEvsHTTPProxyClient	httpClient=null;

		private StringProperty	transport=null;
		private StringProperty	serverIPAddr=null;
		private IntProperty		serverIPPort=null;
		private StringProperty	proxyIPAddr=null;
		private IntProperty		proxyIPPort=null;
		private BooleanProperty	proxyTunnel=null;
		private ObjectProperty	basicProxyAuthCreds=null;
		private ObjectProperty	ntlmProxyAuthCreds=null;
		private int				type=0;
		private Context			context=null;
	}
}
