/*
 * Carries one logical connection to an origin server as a series of HTTP POST exchanges, each kind
 * running as a small state machine with its own context and its own underlying link. Connect
 * obtains the connection id and idle timeout from the server. Read and write move data with
 * sequence numbers and can keep their link open between POSTs. A ping thread keeps the connection
 * alive, and close stops the background threads, drops the links and sends a close POST. Each
 * process*State method advances its context, recursing while steps finish at once and returning
 * with a non-null IAsyncResult while an operation is pending, so the caller waits on that handle
 * and calls again with it. connect must complete before read or write, and read, write, the ping
 * failure handler and the keep-alive checker all take the object lock before touching the read or
 * write context.
 */
using System;
using System.Collections;
using Welrano.Client.Sys;
using Welrano.Client.Evs.Cs.Nwlink;
using Welrano.Client.Evs.Cs.Nwlink.Http.Client;
using Welrano.Client.Evs.Cs.Nwlink.Http.Auth;

namespace Welrano.Client.Evs.Cs.Nwlink.Http
{
	/// <summary>
	/// Active-mode HTTP link. The constructor chooses the underlying link class and the HTTP client
	/// from the transport and proxy settings, then builds one context per kind of exchange; all of
	/// them share one origin server description. Passive mode and accept() throw
	/// NotImplementedException.
	/// </summary>
	public class EvsHTTPNetworkLink : EvsNetworkLink, IEvsNetworkLink
	{
		/// <summary>
		/// Common state of one state machine: the link it drives, its current state, and the
		/// authenticator and custom headers built up while answering auth challenges. Subclasses
		/// number their own states from 1, while STATE_INIT (0) and STATE_FIN (99) are shared by
		/// all of them.
		/// </summary>
		private class Context
		{
			internal const int			STATE_INIT			= 0;
			internal const int			STATE_FIN			= 99;
					
			private string				linkClass;
			private int				linkType;
			/// <summary>
			/// Kept so that open() can build a new link from a clone of this table whenever the
			/// previous link was dropped.
			/// </summary>
			private Hashtable			properties; 
			
			internal EvsHTTPOriginServer		broker;
			internal IEvsNetworkLink		link;
			
			internal int				state;
			internal EvsHTTPAuthenticator		authenticator;
			internal Hashtable			customHeaders;
			/// <summary>
			/// Set by checkNRetryRead and checkNRetryWrite before they close and reopen the
			/// context; open() sets it back to false.
			/// </summary>
			internal bool				isRetry;
			
			/// <summary>
			/// The constructor calls open(), so every context already holds a link object when the
			/// link is built, though nothing is connected yet.
			/// </summary>
			internal Context( string linkClass, 
					  int    linkType, 
					  EvsHTTPOriginServer broker, 
					  Hashtable properties )
			{
				this.linkClass = linkClass.ToString();
				this.linkType  = linkType;
				this.broker    = broker;
				this.properties = properties;
				open();
			}

			// (re)open the context - create a new link if there is none
			internal void open() 
			{
				// create a link only if context being (re)opened for the first time
				if (link == null)
				{
				  // Each link gets its own shallow clone of the table, so entries added or
				  // replaced by one context's link do not show up in another's table.
				  link = EvsNetworkLinkFactory.create( linkClass, linkType, (Hashtable)properties.Clone() );
				}
				// Reopening always puts the machine back in STATE_INIT and clears the retry mark;
				// code that keeps a link for reuse overwrites the state right after the reopen.
				state = STATE_INIT;
				isRetry = false;
			}

			// re-initialize the context to initial state
			internal void close( bool closeLink, bool reopen ) 
			{
				// When closeLink is false the link stays open and referenced; the null check in
				// open() then skips creating a new one, which is how read and write keep a
				// connection between POSTs.
				if ( closeLink && (link != null) )
				{
					// close the socket link
					link.close();
					link = null;
				}
				
				// nullify references used during FSM execution
				authenticator = null;
				// Both belong to a single exchange. The auth-challenge handlers copy them out
				// before calling close and put them back afterwards, so a retry on a new link goes
				// on with the same authenticator.
				customHeaders = null;
				
				// This calls Context.open and not a subclass's hiding open(). That is why
				// ReadContext and WriteContext pass reopen=false here and run their own open
				// afterwards.
				if (reopen) open();
			}
		}
		
		/// <summary>
		/// Connect machine: INIT, CONNECT, POST, POST_RESPONSE_WAIT, then FIN. Its response
		/// supplies the connection id and the idle timeout that the other machines and the ping
		/// thread use.
		/// </summary>
		private class ConnectContext : Context
		{
			internal const int	STATE_CONNECT		= 1;
			internal const int	STATE_POST		= 2;
			internal const int	STATE_POST_RESPONSE_WAIT	= 3;
									
			internal ConnectContext( string linkClass, 
						 int    linkType, 
						 EvsHTTPOriginServer broker, 
						 Hashtable properties )
				: base(linkClass, linkType, broker, properties) {}			
		}
		
		/// <summary>
		/// Read machine. After a response arrives, EXCESS_DRAIN hands out the data that did not fit
		/// in the caller's buffer and POST_RESPONSE_DONE advances the sequence numbers. FIN_WAIT
		/// parks a kept link until the next read or until the keep-alive checker expires it, and
		/// PING_FAILED is set from the ping thread.
		/// </summary>
		private class ReadContext : Context
		{
			internal const int	STATE_CONNECT		= 1;
			internal const int	STATE_POST		= 2;
			internal const int	STATE_POST_RESPONSE_WAIT	= 3;
			internal const int	STATE_EXCESS_DRAIN	= 4;
			internal const int	STATE_POST_RESPONSE_DONE	= 5;
			internal const int	STATE_PING_FAILED		= 6;
			internal const int	STATE_FIN_WAIT		= 7;
						
			/// <summary>
			/// Client sequence number sent with each read POST. It starts at 1 and increases after
			/// every completed response.
			/// </summary>
			internal int			sequenceNumber;
			/// <summary>
			/// Last server sequence number accepted; the next response is expected to carry this
			/// value plus one.
			/// </summary>
			internal int			serverSequenceNumber;
			
			/// <summary>
			/// State of a response being received across several calls, including its excess block
			/// and its byte count. It is cleared on open, so every POST starts with a fresh one.
			/// </summary>
			internal AsyncHTTPMessageRecvContext	asyncRecvContext;
			
			/// <summary>
			/// Exception that ended the ping. The ping thread stores it and the next read reports
			/// it.
			/// </summary>
			internal System.Exception              pingFailureException;
						
			/// <summary>
			/// Flags such as CONNECTION_CLOSE taken from the latest response. They are cleared
			/// before each receive and checked in POST_RESPONSE_DONE and on auth challenges.
			/// </summary>
			internal int				respFlags;
			
			/// <summary>
			/// Server sequence number of the response being received, written by
			/// recvReadPostResponse. The value -1 set by open means none has been seen yet, which
			/// skips the sequence check.
			/// </summary>
			internal int    serverSequenceNumberLast;
			
			internal ReadContext( string linkClass, 
					      int    linkType, 
					      EvsHTTPOriginServer broker, 
					      Hashtable properties )
				: base(linkClass, linkType, broker, properties) 
			{
				// Set after the base constructor, because that constructor runs Context.open and
				// not this class's open.
				sequenceNumber = 1;
			}

			// (re)open the context
			internal new void open() 
			{
				base.open();
				
				asyncRecvContext = null;
				
				respFlags = 0;				
				
				serverSequenceNumberLast = -1;
			}

			// re-initialize the context to initial state
			internal new void close( bool closeLink, bool reopen ) 
			{
				// The base close is told not to reopen, so that the reopen below runs this class's
				// open and also resets the receive context, the flags and the last server sequence
				// number.
				base.close( closeLink, false );
				
				if (reopen) open();
			}			
		}
		
		/// <summary>
		/// Write machine. It has no excess-drain state; a response flagged RESEND_DATA sends the
		/// same buffers again.
		/// </summary>
		private class WriteContext : Context
		{
			internal const int		STATE_CONNECT		= 1;
			internal const int		STATE_POST		= 2;
			internal const int		STATE_POST_RESPONSE_WAIT	= 3;
			internal const int		STATE_POST_RESPONSE_DONE	= 4;
			internal const int				STATE_PING_FAILED		= 5;
			internal const int		STATE_FIN_WAIT		= 6;
						
			/// <summary>
			/// Sequence number of the next write POST. It starts at 0 and increases after a
			/// response without RESEND_DATA, so a resent block keeps its number.
			/// </summary>
			internal int			sequenceNumber;
			
			internal AsyncHTTPMessageRecvContext	asyncRecvContext;
			/// <summary>
			/// Send progress of the current POST. rewindDataBlock uses it to put the caller's
			/// buffers back for a resend, and its totalBytesWritten is the count that write
			/// returns.
			/// </summary>
			internal AsyncHTTPMessageSendContext	asyncSendContext;
						
			internal System.Exception			pingFailureException;
						
			internal int				respFlags;
			
			internal WriteContext( string linkClass, 
					       int    linkType,					       					       
					       EvsHTTPOriginServer broker, 
					       Hashtable properties )
				: base(linkClass, linkType, broker, properties) 
			{
				sequenceNumber = 0;
			}

			// (re)open the context
			internal new void open() 
			{
				base.open();
				
				asyncRecvContext = null;
				asyncSendContext = null;
				
				respFlags = 0;
			}

			// re-initialize the context to initial state
			internal new void close( bool closeLink, bool reopen ) 
			{
				// Same pattern as ReadContext.close: the reopen runs here so the send and receive
				// contexts are cleared too.
				base.close( closeLink, false );
				
				if (reopen) open();
			}							
		}
		
		/// <summary>
		/// Ping machine, driven by the ping thread. It also keeps the time of the last response
		/// seen on read or write, so pings are skipped while other traffic shows the connection is
		/// alive.
		/// </summary>
		private class PingContext : Context
		{
			internal const int		STATE_CONNECT		= 1;
			internal const int		STATE_POST		= 2;
			internal const int		STATE_POST_RESPONSE_WAIT	= 3;
						
			/// <summary>
			/// Milliseconds counted from DateTime's tick origin. While it is still 0 the ping
			/// thread sees a very large gap, so the first check after connect sends a ping.
			/// </summary>
			private long		lastResponseTime	= (long)0;
			/// <summary>
			/// The value is guarded by this object because read and write set it while the ping
			/// thread reads it, and a 64-bit read or write is not guaranteed to be atomic.
			/// </summary>
			private object	lastResponseTimeSyncObject;

			internal System.Threading.Thread	thread;
			/// <summary>
			/// Close clears this while holding this context's monitor and then pulses it, which
			/// ends the ping thread's loop.
			/// </summary>
			internal bool			running;
						
			internal PingContext( string linkClass, 
					      int    linkType,
					      EvsHTTPOriginServer broker, 
					      Hashtable properties )
				: base(linkClass, linkType, broker, properties) 
			{
				lastResponseTimeSyncObject = new System.Object();
			}
			
			internal void setLastResponseTime()
			{
				lock (lastResponseTimeSyncObject)
				{
					// Dividing ticks (100 ns each) by TicksPerMillisecond gives milliseconds on
					// the same clock that the ping and keep-alive threads compare against.
					lastResponseTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
				}
			}

			internal long getLastResponseTime()
			{
				long retVal;
				
				lock (lastResponseTimeSyncObject)
				{
					retVal = lastResponseTime;
				}
				
				return retVal;
			}
		}	
		
		/// <summary>
		/// Close machine. Its three leading states stop the ping thread, stop the keep-alive
		/// checker and close the other contexts' links, before a close POST goes out on this
		/// context's own link.
		/// </summary>
		private class CloseContext : Context
		{
			internal const int		STATE_PING_CLOSE	= 1;
			internal const int		STATE_KEEP_ALIVE_CHECK_CLOSE	= 2;
			internal const int		STATE_CONNECTIONS_CLOSE	= 3;
			internal const int		STATE_CONNECT		= 4;
			internal const int		STATE_POST		= 5;
			internal const int		STATE_POST_RESPONSE_WAIT	= 6;

			internal CloseContext( string linkClass, 
					       int    linkType,
					       EvsHTTPOriginServer broker, 
					       Hashtable properties )
				: base(linkClass, linkType, broker, properties) {}			
		}
		
		/* Keep Alive state 
		*/
		private class KeepAliveCheckContext
		{
		  /// <summary>
		  /// Keep-alive bookkeeping. Each field holds the millisecond time at which that side's
		  /// link went idle in FIN_WAIT, or 0 while the side is busy or has no kept link.
		  /// </summary>
		  long readConnIdleTime = 0;
		  long writeConnIdleTime = 0;
		  
		  /// <summary>
		  /// The keep-alive checker thread. connect starts it only when keepAliveTimeout is above
		  /// 0, and close stops it by clearing running and pulsing this object.
		  /// </summary>
		  internal System.Threading.Thread thread;
		  internal bool running;
		  
		  internal void setReadConnIdle(bool idle)
		  {
		    // Passing true stamps the current time and passing false clears it. Read and write
		    // pass true when they enter FIN_WAIT, and pass false when they leave it or when the
		    // ping fails.
		    readConnIdleTime = idle ? (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) : 0;
		  }
		  
		  internal void setWriteConnIdle(bool idle)
		  {
		    writeConnIdleTime = idle ? (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) : 0;
		  }
		  
		  internal long getReadConnIdleTime()
		  {
		    return readConnIdleTime;
		  }
		  
		  internal long getWriteConnIdleTime()
		  {
		    return writeConnIdleTime;
		  }
		  
		  /// <summary>
		  /// Returns the earliest idle start among the sides that are idle, or 0 when neither side
		  /// is idle. For example, read idle since 1000 and write since 2500 gives 1000, and read
		  /// 1000 with write 0 also gives 1000. The checker uses this to time its next wake-up for
		  /// the side that expires first.
		  /// </summary>
		  internal long getMinIdleTime()
		  {
		    long min = 0;
		    
		    if (readConnIdleTime == 0)
		      min = writeConnIdleTime;
		    else if (writeConnIdleTime == 0)
		      min = readConnIdleTime;
		    else
		      min = System.Math.Min(readConnIdleTime, writeConnIdleTime);
		    
		    return min;
		  }
		  
		  /// <summary>
		  /// Called by close so that a later session starts with neither side marked idle.
		  /// </summary>
		  internal void close()
		  {
		    readConnIdleTime = writeConnIdleTime = 0;
		  }
		}
	
		// HTTP broker client
		private IEvsHTTPBrokerClient	httpClient;
		// Transport (tcp | ssl | tls)
		private StringProperty		transport;
		// Server IP Address
		private StringProperty		serverIPAddr;
		// Server IP Port
		private IntProperty		serverIPPort;
		// Proxy IP Address
		private StringProperty		proxyIPAddr;
		// Proxy IP Port
		private IntProperty		proxyIPPort;
		// ping interval in milliseconds
		private IntProperty		pingInterval;
		// authCreds - CRED_BASIC	
		private ObjectProperty		basicAuthCreds;
		// authCreds - CRED_NTLM	
		private ObjectProperty		ntlmAuthCreds;
		// proxyAuthCreds - CRED_BASIC	
		private ObjectProperty		basicProxyAuthCreds;
		// proxyAuthCreds - CRED_NTLM	
		private ObjectProperty		ntlmProxyAuthCreds;
		// keep alive timeout (pegging the default at 30s) 
		private IntProperty         keepAliveTimeout;
		
		// local use fields
		private int			type;
		/// <summary>
		/// Stays -1 until the connect response sets it. Close treats -1 as never connected and goes
		/// straight to FIN.
		/// </summary>
		private int			connectionId;
		/// <summary>
		/// Idle timeout in milliseconds from the connect response. When it is positive, the ping
		/// interval is capped at half of it.
		/// </summary>
		private int			connectionIdleTimeout;
				
		// execution contexts
		private ConnectContext		connectContext;
		private ReadContext			readContext;
		private WriteContext		writeContext;
		private PingContext			pingContext;
		private CloseContext			closeContext;
		
		// keep alive check context
		private KeepAliveCheckContext keepAliveCheckContext;
		
		// methods
		private EvsHTTPNetworkLink( int type, Hashtable properties )
		{
			// initialize properties
			transport			= new StringProperty(
										EvsNetworkLinkProperties.PROPNAME_HTTP_TRANSPORT, 
										"tcp");
										
			serverIPAddr		= new StringProperty(
										EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_ADDR, 
										"localhost" );
										
			serverIPPort		= new IntProperty(
										EvsNetworkLinkProperties.PROPNAME_REMOTE_IP_PORT, 
										"80" );
										
			proxyIPAddr			= new StringProperty(
										EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_IP_ADDR,
										"" );
										
			proxyIPPort			= new IntProperty( 
										EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_IP_PORT,
										"0" );
										
			pingInterval		= new IntProperty(
										EvsNetworkLinkProperties.PROPNAME_HTTP_PING_INTERVAL, 
										"30000" );
										
			basicAuthCreds		= new ObjectProperty(
										EvsNetworkLinkProperties.PROPNAME_HTTP_AUTH_BASIC_CREDENTIALS,
										null );

			ntlmAuthCreds		= new ObjectProperty(
										EvsNetworkLinkProperties.PROPNAME_HTTP_AUTH_NTLM_CREDENTIALS,
										null );
										
			basicProxyAuthCreds	= new ObjectProperty(
										EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_AUTH_BASIC_CREDENTIALS,
										null );
										
			ntlmProxyAuthCreds	= new ObjectProperty(
										EvsNetworkLinkProperties.PROPNAME_HTTP_PROXY_AUTH_NTLM_CREDENTIALS,
										null );

			keepAliveTimeout    = new IntProperty(
										EvsNetworkLinkProperties.PROPNAME_HTTP_CONNECTION_KEEP_ALIVE_TIMEOUT,
										"30000" );										
																		
			// Initialize properties from the table
			propertyTableToProps( properties );
						
			// Initialize local state
			this.type					= type;
			this.connectionId			= -1;
			
			trace.updateLevelFromConfigParam( SysConfigParams.PARAM_EVS_NWLINK_HTTP_TRACE_LEVEL );
			// The trace prefix shows -1 here; the connect machine replaces it with the id the
			// server assigns.
			trace.updatePrefix( "HTTP (" + connectionId + ")" );
		// Names the kind of link created for every context: a proxy link class when a proxy is
		// configured, otherwise a plain socket whose protocol is written into the table.
		string linkClass;
		
		bool useProxy = false;
			// A proxy is used only when the address is non-empty and the port is non-zero. For
			// example, a proxy address left with the default port 0 still connects directly to the
			// server.
			if ( (proxyIPAddr.val.Length > 0) && (proxyIPPort.val != 0) ) 
		 	{
		 		useProxy = true;
		   		// The comparisons ignore case, so values such as TLS or Ssl are accepted. Both ssl
		   		// and tls map to the https-proxy class here, while the direct branch below gives
		   		// them different socket protocols.
		   		if (String.Compare( transport.val, "tcp", true ) == 0)
		     			linkClass = "http-proxy";
		   		else if (String.Compare( transport.val, "ssl", true ) == 0)
		     			linkClass = "https-proxy";
				else if (String.Compare( transport.val, "tls", true ) == 0)
		     			linkClass = "https-proxy";
		   		else
		     			throw new System.ArgumentException("Invalid HTTP transport '" + transport.val + "'");
		 	} 
		 	else 
		 	{
				linkClass = "socket";
		
				// This writes the protocol into the table passed to the constructor, before the
				// contexts clone it, so each context's socket link is created with that protocol.
				if (String.Compare( transport.val, "tcp", true ) == 0) 
				{
					properties[EvsNetworkLinkProperties.PROPNAME_SOCKET_PROTOCOL]	= 
										EvsNetworkLinkProperties.PROPVAL_SOCKET_PROTOCOL_TCP;
				}
				else if (String.Compare( transport.val, "ssl", true ) == 0) {
					properties[EvsNetworkLinkProperties.PROPNAME_SOCKET_PROTOCOL]	=
										EvsNetworkLinkProperties.PROPVAL_SOCKET_PROTOCOL_SSL3;
				}
				else if (String.Compare( transport.val, "tls", true ) == 0) {
					properties[EvsNetworkLinkProperties.PROPNAME_SOCKET_PROTOCOL]	=
										EvsNetworkLinkProperties.PROPVAL_SOCKET_PROTOCOL_TLS1;
				}
				else
					throw new System.ArgumentException("Invalid HTTP transport '" + transport.val + "'");
			}
			
			// Initialize the HTTP broker client for the selected transport
			if (String.Compare( transport.val, "tcp", true ) == 0)
				this.httpClient = EvsHTTPBrokerTCPClient.create( useProxy );
			else if (String.Compare( transport.val, "ssl", true ) == 0)
				this.httpClient = EvsHTTPBrokerSSLClient.create( useProxy );
			else if (String.Compare( transport.val, "tls", true ) == 0)
				this.httpClient = EvsHTTPBrokerSSLClient.create( useProxy );
			else
				throw new System.ArgumentException("Invalid HTTP transport '" + transport.val + "'");			
							
			// Initialize contexts if this is an active link
			if (type == IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE) 
			{
				// passive mode not supported for now.
				throw new System.NotImplementedException("Passive HTTP links are not implemented");
			}
			else if (type == IEvsNetworkLinkConstants.LINK_TYPE_ACTIVE) 
			{
				// Built from the server address and port whether or not a proxy is used, and
				// shared by all five contexts as the target of their POSTs.
				EvsHTTPOriginServer broker	= new EvsHTTPOriginServer( serverIPAddr.val,
																  serverIPPort.val );
									  
				// Each context constructor creates its link at once, so a finished constructor
				// holds five separate link objects, none of them connected. A failure in the link
				// factory makes the constructor throw.
				connectContext				= new ConnectContext( linkClass, 
																  type, 
																  broker, 
																  properties );
																
				readContext					= new ReadContext( linkClass, 
															   type, 
															   broker, 
															   properties );
															
				writeContext				= new WriteContext( linkClass,
																type, 
																broker, 
																properties );
																
				pingContext					= new PingContext( linkClass, 
															   type, 
															   broker, 
															   properties );

				closeContext				= new CloseContext( linkClass, 
															   type, 
															   broker, 
															   properties );
				
				keepAliveCheckContext = new KeepAliveCheckContext();
			}
			else 
				throw new System.ArgumentException( "Invalid link type" );
		}			

		// factory for this link
		public static IEvsNetworkLink create( int type, Hashtable properties )
		{
			// A null table is replaced by an empty one, so every setting keeps its default value.
			return new EvsHTTPNetworkLink( type, 
										  (properties == null) ? new Hashtable() : properties );
		}
		
		private void propertyTableToProps( Hashtable properties )
		{
			// Each property reads its own entry from the table; the defaults given in the
			// constructor apply to the entries that are not set.
			transport.load( properties );
			serverIPAddr.load( properties );
			serverIPPort.load( properties );
			proxyIPAddr.load( properties );
			proxyIPPort.load( properties );
			pingInterval.load( properties );
			basicAuthCreds.load( properties );
			ntlmAuthCreds.load( properties );
			basicProxyAuthCreds.load( properties );
			ntlmProxyAuthCreds.load( properties );
			keepAliveTimeout.load( properties );
		  
			// Writes the resolved values back, so the table later cloned for each context's link
			// carries the values in effect.
			propsToPropertyTable( properties );
		}		

		/// <summary>
		/// Saves the listed settings into the given table and returns that same table.
		/// </summary>
		private Hashtable propsToPropertyTable( Hashtable properties )
		{
			transport.save( properties );
			serverIPAddr.save( properties );
			serverIPPort.save( properties );
			proxyIPAddr.save( properties );
			proxyIPPort.save( properties );
			pingInterval.save( properties );
			basicProxyAuthCreds.save( properties );
			ntlmProxyAuthCreds.save( properties );
			keepAliveTimeout.save( properties );
			
			return properties;
		}		
		 	
		/// <summary>
		/// Returns a new table filled with the current settings.
		/// </summary>
		private Hashtable propsToPropertyTable()
		{
			return propsToPropertyTable( new Hashtable() );
		}

		/// <summary>
		/// Builds parallel arrays of schemes and credentials for the authenticator, taking the
		/// server or the proxy credential pair as challengedByProxy selects. Basic goes before
		/// NTLM: with both set, index 0 is Basic and index 1 is NTLM, and with only NTLM set both
		/// arrays have length 1 and hold NTLM. With neither set, both outputs are null.
		/// </summary>
		private void prepareCredArrays( bool challengedByProxy, ref string[] authSchemes, ref object[] credentials ) 
		{
			int nCredentials = 0;
			int i			 = 0;
			
			object testBasicCreds	= challengedByProxy ? basicProxyAuthCreds.val : basicAuthCreds.val;
			object testNTLMCreds	= challengedByProxy ? ntlmProxyAuthCreds.val : ntlmAuthCreds.val;

			if ( testBasicCreds != null ) nCredentials++; 
			if ( testNTLMCreds  != null ) nCredentials++;
						  
			if (nCredentials > 0) 
			{
				authSchemes = new string[nCredentials];
				credentials = new object[nCredentials];

				if(testBasicCreds  != null) 
				{
					authSchemes[i]   = EvsHTTPAuthenticator.AUTH_SCHEME_BASIC;
					// i is advanced only after Basic, so NTLM lands at index 1 when both are
					// present and at index 0 otherwise.
					credentials[i++] = testBasicCreds;
				}
				if(testNTLMCreds  != null) 
				{
					authSchemes[i]   = EvsHTTPAuthenticator.AUTH_SCHEME_NTLM;
					credentials[i] = testNTLMCreds;
				}
			}
			else 
			{
				authSchemes	= null;
				credentials	= null;
			}
		}
						
		/// <summary>
		/// Handles a read failure that may come from a kept connection the server has already
		/// dropped. If the context is not marked as retrying and keep-alive is on, it closes and
		/// reopens the read context, clears the handle and runs the read machine again from INIT
		/// with the same buffer; that result becomes the read's result. Otherwise it rethrows e, or
		/// returns -1 when e is null, which the caller treats as end of stream.
		/// </summary>
		private int checkNRetryRead( EvsByteBuffer dataBlock, System.Exception e, ref System.IAsyncResult readResult )
		{
			int retVal = 0;
			if(!readContext.isRetry && (keepAliveTimeout.val > 0)) {
				readContext.isRetry = true;
				// The reopen resets the state to INIT, clears the receive context and creates a
				// new link, and the POST is repeated with the same client sequence number.
				readContext.close( true, true );
				// The old handle belonged to the closed link, and STATE_INIT throws on a non-null
				// handle.
				readResult = null;
				retVal = processReadState( dataBlock, ref readResult );
			}
			else {
				if ( null != e ) {
					throw e;
				}
				retVal = -1;
			}
			
			return retVal;
		}

		/// <summary>
		/// Write counterpart of checkNRetryRead. The send context first rewinds the caller's
		/// buffers so the same data goes out again over a new link; when no retry is taken, e is
		/// rethrown.
		/// </summary>
		private long checkNRetryWrite(WriteBufferArray dataBlock, System.Exception e, ref System.IAsyncResult writeResult )
		{
			long retVal = 0;
			if(!writeContext.isRetry && (keepAliveTimeout.val > 0)) {
				writeContext.isRetry = true;
				// The rewind must happen before close, because close reopens the context and
				// WriteContext.open sets asyncSendContext to null.
				writeContext.asyncSendContext.rewindDataBlock( dataBlock );
				writeContext.close( true, true );
				writeResult = null;
				retVal = processWriteState( dataBlock, ref writeResult );
			}
			else {
				throw e;
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Body of the ping thread. It sleeps on the ping context's monitor and wakes when the
		/// timeout runs out or when close pulses it. A ping is sent only after a full interval with
		/// no response seen; otherwise it sleeps for the rest of the interval. For example, a 40000
		/// ms idle timeout and a 30000 ms ping interval give interval = min(20000, 30000) = 20000,
		/// and if the last response came 5000 ms ago it sleeps 15000 ms more.
		/// </summary>
		private void pingThreadEntryPoint()
		{
			// compute initial timeout
			int interval,
			      timeout;
			long timeToLastResponse;
			
			// With the interval at most half the server's idle timeout, at least two pings go out
			// in each idle period when nothing else is received.
			if (connectionIdleTimeout > 0)
			  interval = System.Math.Min(connectionIdleTimeout / 2, pingInterval.val);
			else
			  interval = pingInterval.val;
			
			timeout = interval;
			
			// The monitor is held for the whole loop except while inside Wait, so close can clear
			// running only while this thread is waiting and never in the middle of a ping
			// exchange.
			lock ( pingContext )
			{				
				while ( pingContext.running )
				{
					// Monitor.Wait releases the lock while waiting and returns on a pulse or on
					// timeout; a timeout of -1 waits until pulsed.
					System.Threading.Monitor.Wait( pingContext, timeout );
					// monitor decides for us whether to break, or continue with the iteration
					if ( pingContext.running )
					{
						// Milliseconds since the last response seen on read or write.
						timeToLastResponse = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - pingContext.getLastResponseTime();
						// compute timeout for the next iteration
						if (timeToLastResponse >= interval) {
							timeout = interval;
							try
							{
								// attempt to send the ping and retrieve the response
								System.IAsyncResult pingResult	= null;
								
								while (true)
								{
									// Drives the ping machine to the end, blocking on each pending
									// handle and then calling again with that same handle.
									processPingState( ref pingResult );
									
									if ( null == pingResult )
										break;
										
									// if we are here, the state was not complete.
									// we should wait till the nonblocking operation completes
									pingResult.AsyncWaitHandle.WaitOne();
								}
							}
							catch (System.Exception e )
							{
								// Taken so that the read and write contexts are not changed while
								// a read or write is running its machine. Both are set to
								// PING_FAILED, so their next call reports the ping exception, and
								// neither side counts as idle any more. The timeout of -1 then
								// makes this thread wait until close pulses it.
								lock ( this ) 
								{
									readContext.pingFailureException	= e;
									readContext.state					= ReadContext.STATE_PING_FAILED;
									keepAliveCheckContext.setReadConnIdle(false);
									
									writeContext.pingFailureException	= e;
									writeContext.state					= WriteContext.STATE_PING_FAILED;
									keepAliveCheckContext.setWriteConnIdle(false);
								
									// stop pinging until the link is closed
									timeout = -1;
								}
							}
						}
						else 
						  timeout = interval - (int)timeToLastResponse;
					}
				}
			}
		}

		/// <summary>
		/// Body of the keep-alive checker. It wakes after keepAliveTimeout ms, or sooner as
		/// computed below, and runs the machine of any side parked in FIN_WAIT for longer than
		/// keepAliveTimeout. It holds the object lock while doing so, so it never runs a machine at
		/// the same time as read or write.
		/// </summary>
		private void keepAliveCheckThreadEntryPoint()
		{
		  int timeout = keepAliveTimeout.val;
			
		  lock(keepAliveCheckContext)
		  {
		    while(keepAliveCheckContext.running)
		    {
		      System.Threading.Monitor.Wait(keepAliveCheckContext, timeout);
		      // monitor decides for us whether to break, or continue with the iteration
		      if (keepAliveCheckContext.running)
		      {
		        lock(this)
		        {
		          // compute current time, get idle times
		          long now = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond,
		               idleTime;
		          
		          // peek at read and write sides
		          if ((idleTime = keepAliveCheckContext.getReadConnIdleTime()) > 0)
			  {
		    	    // read side is idle, should be in STATE_FIN_WAIT
		    	    if (readContext.state != ReadContext.STATE_FIN_WAIT)
		      		throw new System.SystemException("Internal error : Read state != FIN_WAIT (state=" + 
		      						 readContext.state + ") with idle time > 0");
		      	    
		    	    // check expiry of idle read connection
		    	    if ((now - idleTime) > keepAliveTimeout.val)
		    	    {
		      		// A null buffer tells FIN_WAIT that no client read is waiting, so the machine
		      		// moves to FIN, closes the link and clears the idle mark.
		      		System.IAsyncResult readResult = null;
	                  		processReadState(null, ref readResult);
		    	    }
		  	  }

		          if ((idleTime = keepAliveCheckContext.getWriteConnIdleTime()) > 0)
		          {
		    	    // write side is idle, should be in STATE_FIN_WAIT
		    	    if (writeContext.state != WriteContext.STATE_FIN_WAIT)
		      		throw new System.SystemException("Internal error : Write state != FIN_WAIT (state=" + 
		      						 writeContext.state + ") with idle time > 0");
		      	    
		    	    // check expiry of idle write connection
		    	    if ((now - idleTime) > keepAliveTimeout.val)
		    	    {
		      		System.IAsyncResult writeResult = null;
		      		processWriteState(null, ref writeResult);
		    	    }
		  	  }
		          
		          // now compute the new wait time for monitor
		          long minIdleTime;
		          // Sleeps until the oldest idle side would expire. For example, with
		          // keepAliveTimeout 30000 and the read side idle since 12000 ms ago, it waits
		          // 18000 ms; with no side idle it waits the full 30000 ms.
		          if ((minIdleTime = keepAliveCheckContext.getMinIdleTime()) > 0)
		            timeout = keepAliveTimeout.val - ((int)(now - minIdleTime));
		          else
		            timeout = keepAliveTimeout.val;
		        }
		      }
		    }
		  }
		}
		
		/*********************************************************
		 * State machine methods
		 *********************************************************/
		
		private void processConnectState( ref System.IAsyncResult connectResult )
		{
			// Runs the connect machine. Each case that finishes at once moves to the next state
			// and recurses, while a pending operation returns with connectResult set for the
			// caller to wait on. Any exception is traced, the context is closed and reopened at
			// INIT, and the exception is rethrown.
			try 
			{
				switch ( connectContext.state )
				{
					// A handle here would belong to an operation this machine never started.
					case Context.STATE_INIT:						
						if ( null != connectResult )
							throw new System.SystemException( "Illegal state - (INIT, non-null handle)" );
						connectContext.state = ConnectContext.STATE_CONNECT;
						processConnectState( ref connectResult );
						break;					
						
					case ConnectContext.STATE_CONNECT:
						// Returns true once the socket or proxy link is connected. False leaves a
						// pending handle and the state unchanged for the next call.
						if ( connectContext.link.connect( ref connectResult ) ) 
						{
							connectContext.state = ConnectContext.STATE_POST;
							processConnectState( ref connectResult );
						}
						break;
						
					case ConnectContext.STATE_POST:
						if ( httpClient.sendConnectPost( connectContext.link,
														 connectContext.broker,
														 connectContext.customHeaders,
														 ref connectResult ) ) 
						{
							connectContext.state = ConnectContext.STATE_POST_RESPONSE_WAIT;
							processConnectState( ref connectResult );
						}
						break;
						
					case ConnectContext.STATE_POST_RESPONSE_WAIT:
						int connectRespFlags = 0;							
						try 
						{
							// On success this fills connectionId and connectionIdleTimeout, which
							// the other machines and the ping thread read.
							if ( httpClient.recvConnectPostResponse( connectContext.link,
																	 ref connectionId,
																	 ref connectionIdleTimeout,
																	 ref connectRespFlags,
																	 ref connectResult ) ) 
							{
								trace.updatePrefix( "HTTP (id=" + connectionId + ")" );
								connectContext.state = Context.STATE_FIN;
								processConnectState( ref connectResult );					
							}						
						}
						catch ( EEvsHTTPAuthenticationNeededException e )
						{
							// prepare credentials
							string[] authSchemes = null;
							object[] credentials = null;
							
							// An auth challenge arrives as an exception, and the credentials are
							// chosen by whether the server or the proxy asked for them.
							prepareCredArrays( e.wasChallengedByProxy(), ref authSchemes, ref credentials );
								
							// prepare response for challenge, incorporate the response into custom headers
							bool resendPost = EvsHTTPAuthenticator.prepareChallengeResponse( e.getChallenges(),
																							 e.wasChallengedByProxy(),
																							 authSchemes,
																							 credentials,
																							 ref connectContext.authenticator,
																							 ref connectContext.customHeaders  );
																							
							
							// resendPost false means the authenticator has no further answer, so
							// the challenge exception is passed up to the caller.
							if (resendPost)
							{
								if ((connectRespFlags & EvsHTTPResponseFlags.CONNECTION_CLOSE) > 0)
								{
									// follow protocol - close stale connection and retry with a new connection
									// keep alive to reuse the authenticator and customheaders for the retry
									System.Collections.Hashtable customHeaders = connectContext.customHeaders;
									// close() clears the authenticator and the custom headers, so
									// both are saved across it; without this the new connection
									// would lose the challenge response just prepared.
									EvsHTTPAuthenticator	authenticator = connectContext.authenticator;
									
									connectContext.close(true, true);
									
									// restore the keep alive state
									connectContext.customHeaders = customHeaders;
									connectContext.authenticator = authenticator;
									
									// A new link has to be connected first, while on a kept
									// connection the POST is simply sent again.
									connectContext.state = ConnectContext.STATE_CONNECT;
								}
								else 
								  connectContext.state = ConnectContext.STATE_POST;	
									
								processConnectState( ref connectResult );
							}								
							else 
								// exhausted all all the auth schemes, pass exception to caller
								throw e;														
						}
						break;

					case ConnectContext.STATE_FIN:						
						if ( null != connectResult )
							throw new System.SystemException( "Illegal state - (FIN, non-null handle)" );
						
						// The connect link is closed and not reopened. From here on the connection
						// is known to the server by its id, and the other machines use their own
						// links.
						connectContext.close( true, false );

						// start the ping thread, it will take of reopening the connection							
						pingContext.running	= true;
						// The thread starts with running true and waits through its first timeout
						// before it checks anything.
						pingContext.thread	= new System.Threading.Thread( 
																	new System.Threading.ThreadStart( 
																		this.pingThreadEntryPoint )
																  );															
						pingContext.thread.Start();
						
						// The keep-alive checker runs only when links are kept between POSTs;
						// close tests the same setting before stopping it.
						if (keepAliveTimeout.val > 0)
						{
						  keepAliveCheckContext.running = true;
						  keepAliveCheckContext.thread = new System.Threading.Thread(new System.Threading.ThreadStart(
						                                                              this.keepAliveCheckThreadEntryPoint));
						  keepAliveCheckContext.thread.Start();
						}						
						break;
				}
			}
			catch ( System.Exception e )
			{
				trace.writeln( "Received exception during connect [" + e.Message + "]", 
										SysConfig.TRACE_LEVEL_ERROR );			

				// try to close the connection, but ignore any exception
				try { connectContext.close( true, true );} catch ( System.Exception ) {}
				
				throw e;
			}						
		}

		/// <summary>
		/// Runs the read machine and returns a byte count: -1 marks end of stream, 0 comes back
		/// while an operation is pending (readResult set) or when a step moved no data, and in
		/// EXCESS_DRAIN it is the number of bytes copied into dataBlock. A new read starts at INIT,
		/// or at FIN_WAIT on a kept link. Failures close and reopen the context before the
		/// exception is rethrown.
		/// </summary>
		private int processReadState( EvsByteBuffer dataBlock, ref System.IAsyncResult readResult )
		{
			int bytesRead = 0;
			
			try
			{
				switch( readContext.state )
				{
					case Context.STATE_INIT:
						if ( null != readResult )
							throw new System.SystemException( "Illegal state - (INIT, non-null handle)" );
						readContext.state = ReadContext.STATE_CONNECT;
						bytesRead = processReadState( dataBlock, ref readResult );
						break;
					
					case ReadContext.STATE_CONNECT:
						if ( readContext.link.connect( ref readResult ) ) 
						{
							readContext.state = ReadContext.STATE_POST;
							bytesRead = processReadState( dataBlock, ref readResult );
						}
						break;
					
					case ReadContext.STATE_POST:						
						try
						{
							// The POST carries the connection id and the client sequence number,
							// and its custom headers hold any auth response from an earlier
							// challenge.
							if ( httpClient.sendReadPost( readContext.link,
														  readContext.broker,
														  connectionId,
														  readContext.sequenceNumber,
														  readContext.customHeaders,
														  ref readResult ) ) 
							{
								readContext.state = ReadContext.STATE_POST_RESPONSE_WAIT;
								bytesRead = processReadState( dataBlock, ref readResult );
							}
						}
						catch( EEvsNetworkLinkException e )
						{
							// A send failure may mean a kept link was dropped by the server, so
							// the read is tried again on a new link.
							trace.writeln( "Error while sending read POST [" + e.Message + "] Retrying...", 
								SysConfig.TRACE_LEVEL_ERROR );				
				
							bytesRead = checkNRetryRead( dataBlock, e, ref readResult );
						}
						break;					
					
					case ReadContext.STATE_POST_RESPONSE_WAIT:
						try
						{
							// The flags are cleared first so that a CONNECTION_CLOSE from an
							// earlier response does not affect this one.
							readContext.respFlags = 0;
							bytesRead = httpClient.recvReadPostResponse( readContext.link, 
																	 ref readContext.serverSequenceNumberLast, 
																	 null,
																	 ref readContext.asyncRecvContext,
																	 ref readContext.respFlags,
																	 ref readResult );
							// A -1 with no bytes received for this response is taken as a link
							// that died while idle, and the read is retried. A -1 after some
							// bytes, or a retry that also ends at -1, is treated as a real end of
							// stream.
							if ( bytesRead == -1 ) 
							{
								// check for stale link failure when the connection layer recycles idle connections
								if ( readContext.asyncRecvContext.totalBytesRead == 0 ) {
									trace.writeln( "Error while receiving read POST response [end of stream] Retrying...", 
										 SysConfig.TRACE_LEVEL_ERROR );				
				
									bytesRead = checkNRetryRead( dataBlock, null, ref readResult );
								}
								
								// real EOS, no retry or retry was not an option
								if ( bytesRead == -1 ) {
								trace.writeln( "Read link closed before POST response could be received.", 
											   SysConfig.TRACE_LEVEL_ERROR );
												   
								// force the read state machine into done state
								readContext.state = Context.STATE_FIN;
								// FIN closes and reopens the context, so the next read starts a
								// new connection; -1 is still returned to the caller.
								processReadState( dataBlock, ref readResult );
							}
							}
							else
							{
								// Any data shows the connection is alive, so the ping thread puts
								// off its next ping.
								if (bytesRead > 0)
								{
									// inform ping thread of the last response
									pingContext.setLastResponseTime();
								}
								
								EvsByteBuffer excessBlock = readContext.asyncRecvContext.excessBlock;
									
								// The expected number is serverSequenceNumber + 1. With
								// serverSequenceNumber 4, a response numbered 5 is accepted, 3 or
								// 4 is a duplicate whose data is discarded, and 6 or higher means
								// a response was lost, which ends the read with a protocol error.
								if (readContext.serverSequenceNumberLast != -1)
								{
									if (readContext.serverSequenceNumberLast != readContext.serverSequenceNumber + 1)
									{
										if (readContext.serverSequenceNumberLast < (readContext.serverSequenceNumber + 1))
										{
											trace.writeln( "Duplicate message received from server (expected=" +
													(readContext.serverSequenceNumber + 1) +
												       " rcvd=" + 
												       readContext.serverSequenceNumberLast +
												       "). Discarding...", 
											       SysConfig.TRACE_LEVEL_WARN );
												
											if (excessBlock != null)
											{
												// mark the end of the meaningful data as the current
												// position of the excess content, this will lead to the 
												// slicing of the response message in the application layer
												// which will go through the read path below to silently discard
												// the unwanted data
												
												excessBlock.Mark();
											}
										}
										else
										{
											trace.writeln( "Detected lost message from server (expected=" +
													(readContext.serverSequenceNumber + 1) +
												       " rcvd=" + 
												       readContext.serverSequenceNumberLast +
												       "). Aborting...", 
											       SysConfig.TRACE_LEVEL_ERROR );
											
											throw new EEvsNetworkLinkException( "recv read post response", 
												"Protocol error - Server sequence number mismatch" );
										}
									}											
								}
								
								// The limit moves to the current position and Reset moves back to
								// the buffer's mark, so Remaining() now spans the excess bytes.
								// Those bytes are subtracted from the count, and the following
								// calls hand them out in EXCESS_DRAIN.
								if (excessBlock != null)
								{
									// excess content detected - no need to look for response flags

									excessBlock.Limit( excessBlock.Position() );
									excessBlock.Reset();
		                                
									// compensate bytesRead count to include excess bytes
									bytesRead = bytesRead - excessBlock.Remaining ();
		                              
									readContext.state = ReadContext.STATE_EXCESS_DRAIN;
								}
								else if (null == readResult)
								{
									// A null handle with no excess means the whole response has
									// arrived, so the sequence numbers are updated now; with a
									// pending handle the state stays in POST_RESPONSE_WAIT.
									readContext.state = ReadContext.STATE_POST_RESPONSE_DONE;
									processReadState( dataBlock, ref readResult );
								}
							}										
						}
						catch( EEvsHTTPAuthenticationNeededException e )
						{
							// prepare credentials
							string[] authSchemes = null;
							object[] credentials = null;
							
							prepareCredArrays( e.wasChallengedByProxy(), ref authSchemes, ref credentials );
							
							// prepare response for challenge, incorporate the response into custom headers
							bool resendPost = EvsHTTPAuthenticator.prepareChallengeResponse( e.getChallenges(),
																							 e.wasChallengedByProxy(),
																							 authSchemes,
																							 credentials,
																							 ref readContext.authenticator,
																							 ref readContext.customHeaders  );
																							
							
							if (resendPost)
							{
								if ((readContext.respFlags & EvsHTTPResponseFlags.CONNECTION_CLOSE) > 0)
								{
									// follow protocol - close stale connection and retry with a new connection
									// keep alive to reuse the authenticator and customheaders for the retry
									System.Collections.Hashtable customHeaders = readContext.customHeaders;
									EvsHTTPAuthenticator	authenticator = readContext.authenticator;
									
									readContext.close(true, true);
									
									// restore the keep alive state
									readContext.customHeaders = customHeaders;
									readContext.authenticator = authenticator;
									
									readContext.state = ReadContext.STATE_CONNECT;
								}
								else
									readContext.state = ReadContext.STATE_POST;							
								
								bytesRead = processReadState( dataBlock, ref readResult );
							}
							else 
							// exhausted all all the auth schemes, pass exception to caller
							throw e;																	
						}
						break;
					
					case ReadContext.STATE_EXCESS_DRAIN:
						{
							// Each call copies as much of the excess as fits in dataBlock. Once
							// the block is empty, the machine either finishes the response or goes
							// back to receive more into the same block.
							EvsByteBuffer excessBlock = readContext.asyncRecvContext.excessBlock;
								
							if( excessBlock.Remaining() == 0 )
							{
								// Position at capacity means the block was filled to its end and
								// fully handed out, so the response is complete. Otherwise more of
								// the response body is still being read into the block.
								if( excessBlock.Position() == excessBlock.Capacity() ) 
								{
									// excess block exhausted - no space to fetch more data. we
									// are done reading the response, return.
									if ( null != readResult )
										throw new System.SystemException( 
															"Internal error : Space not available in excess block but result handle is non-null" );

									readContext.state = ReadContext.STATE_POST_RESPONSE_DONE;
								}
								else
								{
									// a background read operation must be pending to refill the excess block
									if( null == readResult )
										throw new System.SystemException("Internal error : Space available in excess block but result handle is null");
									
									// at this point the buffer position should == limit, reset limit to capacity to read more data
									excessBlock.Limit( excessBlock.Capacity() );
									
									// The mark records where new data will start, so that the
									// excess handling after the next receive can measure how much
									// arrived.
									excessBlock.Mark();
									
									readContext.state = ReadContext.STATE_POST_RESPONSE_WAIT;
							}
					
								// see if more content stuck in the link.
								bytesRead = processReadState( null, ref readResult );
								
								// After a refill the receive step is expected to report its bytes
								// only through the excess block. A -1 skips the copy below and is
								// returned as end of stream.
								if ( bytesRead != -1 && bytesRead != 0 )
									throw new System.SystemException("Internal error : Bytes read reported > 0 when excess block is refilled");
							}
							
							
							if (bytesRead != -1)
							{
								// For example, 100 bytes free in dataBlock and 250 excess bytes
								// left copies 100 and leaves 150 for the following reads; the
								// count returned is the number copied.
								bytesRead = System.Math.Min( dataBlock.Remaining(), excessBlock.Remaining() );
								
								// each time we are in here, we may not drain the whole excess block.
								// The same excess block is presented to us again later, on subsequent reads.
								if( bytesRead > 0 )
									{
									byte [] dataBlockBytes = new byte [ bytesRead ];
									excessBlock.GetBytes( dataBlockBytes, 0, dataBlockBytes.Length );
									dataBlock.PutBytes( dataBlockBytes, 0, dataBlockBytes.Length );
								}
		}	
						}
						
						break;
						
					case ReadContext.STATE_POST_RESPONSE_DONE:
						if ( null != readResult )
							throw new System.SystemException( "Illegal state - (POST_RESPONSE_DONE, non-null handle)" );
							
						// The client number moves on after every completed response, duplicates
						// included. The server number moves only when the response carried exactly
						// the expected number.
						readContext.sequenceNumber++;
						
						if (readContext.serverSequenceNumberLast == (readContext.serverSequenceNumber + 1))
							readContext.serverSequenceNumber = readContext.serverSequenceNumberLast;
						
						// keep the link open for reuse unless the server asked to close it
						if ((readContext.respFlags & EvsHTTPResponseFlags.CONNECTION_CLOSE) == 0 &&
						    (keepAliveTimeout.val > 0))
						{
						  // The link is kept and the context reset. The state is set after the
						  // reopen, since the reopen sets INIT, and FIN_WAIT then waits for either
						  // the next read, which reuses the link, or the keep-alive checker, which
						  // closes it once it has been idle too long.
						  readContext.close(false /* close link */, true /* reopen */);
						  keepAliveCheckContext.setReadConnIdle(true);
						  readContext.state = ReadContext.STATE_FIN_WAIT;
						}
						else 
						{						    
						  readContext.state = ReadContext.STATE_FIN;
						  processReadState( dataBlock, ref readResult );
						}
						
						break;
					case ReadContext.STATE_FIN_WAIT:
					  if ( null != readResult )
						throw new System.SystemException( "Illegal state - (FIN_WAIT, non-null handle)" );
						
					  // A buffer means a caller wants more data, so a new POST goes out on the
					  // kept link without reconnecting. The keep-alive checker passes null, which
					  // leads to FIN.
					  if ( null != dataBlock)
  					    // client is blocked on additional reads
					    readContext.state = ReadContext.STATE_POST;
					  else
					    readContext.state = ReadContext.STATE_FIN;
					
					  // The idle mark is cleared on both paths, so the checker stops timing this
					  // side.
					  keepAliveCheckContext.setReadConnIdle(false);
					  bytesRead = processReadState( dataBlock, ref readResult );
					  break;
					// FIN closes the link and resets the context to INIT, so the next read
					// connects afresh.
					case ReadContext.STATE_FIN:
						if ( null != readResult )
							throw new System.SystemException( "Illegal state - (FIN, non-null handle)" );

						// close current link
						readContext.close( true, true );
						break;
						
					// The exception goes to the outer catch, which closes and reopens the context,
					// so the read after this one starts again at INIT.
					case ReadContext.STATE_PING_FAILED:
						// ping thread preceded to close the link owned by this context
						// don't close the link before re-initializing the context
						throw new EEvsNetworkLinkException( "read", "ping failure <" + readContext.pingFailureException + ">" );
				}
			}
			catch( System.Exception e )
			{
				// Every failure leaves the context at INIT with a new link object, and read()
				// clears the caller's handle.
				trace.writeln( "Received exception during read [" + e.Message + "]", 
										SysConfig.TRACE_LEVEL_ERROR );
										
				// try to close the connection, but ignore any exception
				try { readContext.close ( true, true ); } catch ( System.Exception ) {}
				
				throw e;
			}			
			
			return bytesRead;
		}

		/// <summary>
		/// Runs the write machine. It returns the bytes of a completed POST, taken from the send
		/// context's total, or 0 while an operation is pending. dataBlock is sent as one POST body;
		/// a RESEND_DATA response, an auth challenge or a link error rewinds it and sends it again.
		/// </summary>
		private long processWriteState( WriteBufferArray dataBlock, ref System.IAsyncResult writeResult )
		{
			long bytesWritten = 0;
			
			try
			{
				switch( writeContext.state )
				{
					case Context.STATE_INIT:
						if ( null != writeResult )
							throw new System.SystemException( "Illegal state - (INIT, non-null handle)" );
						writeContext.state = WriteContext.STATE_CONNECT;
						bytesWritten = processWriteState( dataBlock, ref writeResult );
						break;
						
					case WriteContext.STATE_CONNECT:
						if ( writeContext.link.connect( ref writeResult ) )
						{
							writeContext.state = WriteContext.STATE_POST;
							bytesWritten = processWriteState( dataBlock, ref writeResult );
						}
						break;
						
					case WriteContext.STATE_POST:
						try
						{
							// Completion is signalled by a null handle rather than a return value.
							// A non-null handle means part of the body is still being sent, and
							// the next call resumes through asyncSendContext.
							httpClient.sendWritePost( writeContext.link, 
													  writeContext.broker,
													  connectionId,
													  writeContext.sequenceNumber,
													  writeContext.customHeaders,
													  dataBlock,
													  ref writeContext.asyncSendContext,
													  ref writeResult );
													  
							if ( null == writeResult ) 
							{
								writeContext.state = WriteContext.STATE_POST_RESPONSE_WAIT;
								bytesWritten = processWriteState( dataBlock, ref writeResult );
							}
						}
						catch( EEvsNetworkLinkException e )
						{
							trace.writeln( "Error while sending write POST [" + e.Message + "] Retrying...", 
								SysConfig.TRACE_LEVEL_ERROR );

							bytesWritten = checkNRetryWrite( dataBlock, e, ref writeResult);			
						}
						break;					
					
					case WriteContext.STATE_POST_RESPONSE_WAIT:
						try
						{
							writeContext.respFlags = 0;
							// A true return means the full response has been read and respFlags is
							// filled.
							if ( httpClient.recvWritePostResponse( writeContext.link, 
							                                       ref writeContext.asyncRecvContext,
							                                       ref writeContext.respFlags,
							                                       ref writeResult ) ) 
							{
								// twist in the tail: server could send resend data if a server restart intervened.
								if ( (writeContext.respFlags & EvsHTTPResponseFlags.RESEND_DATA) > 0 )
								{
									// rewind the datablock and fall back into the POST state
									// the protocol requires that we start a new connection if the response has a
									// Connection: Close header.
									writeContext.asyncSendContext.rewindDataBlock(dataBlock);
									
									// close(true, true) leaves the state at INIT, so the recursive
									// call reconnects before resending.
									if ((writeContext.respFlags & EvsHTTPResponseFlags.CONNECTION_CLOSE) > 0)
									  // follow the protocol.
									  writeContext.close( true, true );
									else 
									  writeContext.state = WriteContext.STATE_POST;
									
									bytesWritten = processWriteState( dataBlock, ref writeResult );
								}
								else 
								{
									// Only a response without RESEND_DATA advances the sequence
									// number, so a resent block goes out under the same number.
									writeContext.sequenceNumber++;
									// note: do not subtract requestFooterBytes
									bytesWritten = writeContext.asyncSendContext.totalBytesWritten;
															
									// inform ping thread of the last response
									pingContext.setLastResponseTime();
														
									// The return value of the DONE step is dropped, so write
									// returns the byte total set above.
									writeContext.state = WriteContext.STATE_POST_RESPONSE_DONE;
									processWriteState( dataBlock, ref writeResult );
								}
							}
						}
						catch( EEvsHTTPAuthenticationNeededException e )
						{
							// prepare credentials
							string[] authSchemes = null;
							object[] credentials = null;
							
							prepareCredArrays( e.wasChallengedByProxy(), ref authSchemes, ref credentials );
							
							// prepare response for challenge, incorporate the response into custom headers
							bool resendPost = EvsHTTPAuthenticator.prepareChallengeResponse( e.getChallenges(),
																							 e.wasChallengedByProxy(),
																							 authSchemes,
																							 credentials,
																							 ref writeContext.authenticator,
																							 ref writeContext.customHeaders  );
																							
							// The rewind happens before any close, because close clears
							// asyncSendContext through WriteContext.open.
							if (resendPost)
							{
										
								// rewind the datablock and fall back into the POST state					
								writeContext.asyncSendContext.rewindDataBlock(dataBlock);

								if ((writeContext.respFlags & EvsHTTPResponseFlags.CONNECTION_CLOSE) > 0)
								{
									// follow protocol - close stale connection and retry with a new connection
									// keep alive to reuse the authenticator and customheaders for the retry
									System.Collections.Hashtable customHeaders = writeContext.customHeaders;
									EvsHTTPAuthenticator	authenticator = writeContext.authenticator;
									
									writeContext.close(true, true);
									
									// restore the keep alive state
									writeContext.customHeaders = customHeaders;
									writeContext.authenticator = authenticator;
									
									writeContext.state = WriteContext.STATE_CONNECT;
								}
								else
									writeContext.state = WriteContext.STATE_POST;
									
								bytesWritten = processWriteState( dataBlock, ref writeResult );
							}								
							else 
								// exhausted all all the auth schemes, pass exception to caller
								throw e;														
						}
						catch( EEvsNetworkLinkException e )
						{
							trace.writeln( "Error while receiving write POST response [" + e.Message + "] Retrying...", 
								SysConfig.TRACE_LEVEL_ERROR );
							
							// A receive failure takes the same retry path as a send failure,
							// resending the rewound buffers on a new link.
							bytesWritten = checkNRetryWrite( dataBlock, e, ref writeResult );														
						}
						break;
					
					case WriteContext.STATE_POST_RESPONSE_DONE:						
						// Same keep-alive handling as the read side: a kept link waits in FIN_WAIT
						// for reuse, and otherwise FIN closes it.
						if ( null != writeResult )
							throw new System.SystemException( "Illegal state - (POST_RESPONSE_DONE, non-null handle)" );

						// keep the link open for reuse unless the server asked to close it
						if ((writeContext.respFlags & EvsHTTPResponseFlags.CONNECTION_CLOSE) == 0 &&
						    (keepAliveTimeout.val > 0)) 
						{
						  writeContext.close(false /* close link */, true /* reopen */);
						  keepAliveCheckContext.setWriteConnIdle(true);
						  writeContext.state = WriteContext.STATE_FIN_WAIT;
						}
						else 
						{

						  writeContext.state = WriteContext.STATE_FIN;
						  processWriteState( dataBlock, ref writeResult );
						  
						}

						break;
					
					case WriteContext.STATE_FIN_WAIT:
					  if ( null != writeResult )
						throw new System.SystemException( "Illegal state - (FIN_WAIT, non-null handle)" );

					  // A buffer from write() sends the next POST over the kept link, while null
					  // from the keep-alive checker closes it.
					  if ( null != dataBlock)
					    writeContext.state = WriteContext.STATE_POST;
					  else
					    writeContext.state = WriteContext.STATE_FIN;
					  
					  keepAliveCheckContext.setWriteConnIdle(false); 
					  bytesWritten = processWriteState( dataBlock, ref writeResult );
					  break;

					case WriteContext.STATE_FIN:						
						if ( null != writeResult )
							throw new System.SystemException( "Illegal state - (FIN, non-null handle)" );

						// close current link
						writeContext.close( true, true ); 
						break;
						
					// The outer catch resets the context to INIT, so the write after this one
					// starts again at INIT.
					case WriteContext.STATE_PING_FAILED:
						trace.writeln("Ping has failed. Failing the write...", 
							SysConfig.TRACE_LEVEL_ERROR );
							
						// ping thread preceded to close the link owned by this context
						// don't close the link before re-initializing the context
						throw new EEvsNetworkLinkException( "write", "ping failure <" + writeContext.pingFailureException + ">" );
				}
			}
			catch( System.Exception e )
			{
				trace.writeln( "Received exception during write [" + e.Message + "]", 
										SysConfig.TRACE_LEVEL_ERROR );				
										
				// try to close the connection, but ignore any exception
				try { writeContext.close( true, true ); } catch( System.Exception ) {}
				
				throw e;
			}			
			
			return bytesWritten;
		}
		
		/// <summary>
		/// Runs the ping machine on its own link: it connects, sends a ping POST with the
		/// connection id, reads the response, then closes the link in FIN and resets to INIT. Auth
		/// challenges are answered as in the other machines. It is called only from the ping
		/// thread, which holds the ping context's monitor but not the object lock.
		/// </summary>
		private void processPingState( ref System.IAsyncResult pingResult ) 
		{
			try
			{
				switch ( pingContext.state )
				{
					case Context.STATE_INIT:						
						if ( null != pingResult )
							throw new System.SystemException( "Illegal state - (INIT, non-null handle)" );
						pingContext.state = PingContext.STATE_CONNECT;
						processPingState( ref pingResult );					
						break;
						
					case PingContext.STATE_CONNECT:
						if ( pingContext.link.connect( ref pingResult ) ) 
						{
							pingContext.state = PingContext.STATE_POST;
							processPingState( ref pingResult );
						}
						break;
						
					case PingContext.STATE_POST:
						if ( httpClient.sendPingPost( pingContext.link,
													  pingContext.broker,
													  connectionId,
													  pingContext.customHeaders,
													  ref pingResult ) ) 
						{
							pingContext.state = PingContext.STATE_POST_RESPONSE_WAIT;
							processPingState( ref pingResult );
						}
						break;
						
					case PingContext.STATE_POST_RESPONSE_WAIT:
						// The ping response flags stay local and are used only to decide, on a
						// challenge, whether the connection must be replaced.
						int connectRespFlags = 0;							
						try 
						{
							// A ping response does not call setLastResponseTime; the ping thread
							// simply waits a full interval after a ping.
							if ( httpClient.recvPingPostResponse( pingContext.link,
																  ref connectRespFlags,
																  ref pingResult ) ) 
							{
								pingContext.state = Context.STATE_FIN;
								processPingState( ref pingResult );												
							}						
						}
						catch ( EEvsHTTPAuthenticationNeededException e )
						{
							// prepare credentials
							string[] authSchemes = null;
							object[] credentials = null;
							
							prepareCredArrays( e.wasChallengedByProxy(), ref authSchemes, ref credentials );
							
							// prepare response for challenge, incorporate the response into custom headers
							bool resendPost = EvsHTTPAuthenticator.prepareChallengeResponse( e.getChallenges(),
																							 e.wasChallengedByProxy(),
																							 authSchemes,
																							 credentials,
																							 ref pingContext.authenticator,
																							 ref pingContext.customHeaders  );
																							
							
							if (resendPost)
							{
								if ((connectRespFlags & EvsHTTPResponseFlags.CONNECTION_CLOSE) > 0)
								{
									// follow protocol - close stale connection and retry with a new connection
									// keep alive to reuse the authenticator and customheaders for the retry
									System.Collections.Hashtable customHeaders = pingContext.customHeaders;
									EvsHTTPAuthenticator	authenticator = pingContext.authenticator;
									
									pingContext.close(true, true);
									
									// restore the keep alive state
									pingContext.customHeaders = customHeaders;
									pingContext.authenticator = authenticator;
									
									pingContext.state = PingContext.STATE_CONNECT;
								}
								else 
									pingContext.state = PingContext.STATE_POST;
									
								processPingState( ref pingResult );
							}								
							else 
								// exhausted all all the auth schemes, pass exception to caller
								throw e;																		
						}
						break;

					// The ping link is closed after every ping, so each ping connects anew.
					case PingContext.STATE_FIN:						
						if ( null != pingResult )
							throw new System.SystemException( "Illegal state - (FIN, non-null handle)" );

						// close current link
						pingContext.close( true, true ); 
						break;
				}
			}
			catch ( System.Exception e )
			{
				trace.writeln( "Received exception during ping [" + e.Message + "]", 
										SysConfig.TRACE_LEVEL_ERROR );			

				// try to close the connection, but ignore any exception
				try { pingContext.close( true, true ); } catch ( System.Exception ) {}
				
				throw e;
			}									
		}
		
		/// <summary>
		/// Runs the close machine. It first stops the ping and keep-alive threads and joins them,
		/// so neither touches a context afterwards. It then closes the other contexts' links
		/// without reopening them, and finally sends a close POST with the connection id on the
		/// close context's own link.
		/// </summary>
		private void processCloseState( ref System.IAsyncResult closeResult ) 
		{
			try
			{
				// Normal state transition - 
				// INIT->PING_CLOSE->KEEP_ALIVE_CHECK_CLOSE->CONNECTIONS_CLOSE->CONNECT->POST->POST_RESPONSE_WAIT->FIN
				//
				// Abnormal state transition - close invoked when the link was never connected
				// INIT->FIN!
				//
				switch ( closeContext.state )
				{
					case Context.STATE_INIT:						
						if ( null != closeResult )
							throw new System.SystemException( "Illegal state - (INIT, non-null handle)" );
					
						// protect against close before connect
						if (connectionId == -1)
						{
							// Both threads are started at the end of a successful connect, after
							// connectionId has been set, so a running thread here with id -1
							// breaks that rule.
							if (null != pingContext.thread)
								throw new System.SystemException("Internal error : Ping thread started with connectionId=-1");

							if (null != keepAliveCheckContext.thread)
								throw new System.SystemException("Internal error : Keep alive check thread started with connectionId=-1");
							
							closeContext.state = CloseContext.STATE_FIN;
						}
						else
							closeContext.state = CloseContext.STATE_PING_CLOSE;
						
						processCloseState( ref closeResult );
						break;
						
					case CloseContext.STATE_PING_CLOSE:
						// Taking the ping monitor waits until the ping thread is inside Wait,
						// since it holds the monitor at every other moment. The pulse wakes it to
						// see running false and leave its loop.
						lock ( pingContext ) 
						{
							pingContext.running = false;
							System.Threading.Monitor.Pulse( pingContext );
						}
						// The thread may be hung on the read but we don't use fully
						// asynchronous read, so we need to be patient!
						pingContext.thread.Join(); 
						pingContext.thread = null;
						
						closeContext.state = CloseContext.STATE_KEEP_ALIVE_CHECK_CLOSE;
						processCloseState( ref closeResult );
						break;
						
					// Skipped when keep-alive is off, matching connect, which starts the checker
					// only in that case.
					case CloseContext.STATE_KEEP_ALIVE_CHECK_CLOSE:
						if (keepAliveTimeout.val > 0)
						{
						  lock (keepAliveCheckContext)
						  {
						    keepAliveCheckContext.running = false;
						    System.Threading.Monitor.Pulse(keepAliveCheckContext);
						  }

						  // Join waits for the checker to leave its locked section, so no FIN_WAIT
						  // expiry runs on a link that is being closed below.
						  keepAliveCheckContext.thread.Join();
						  keepAliveCheckContext.thread = null;
						}
						
						closeContext.state = CloseContext.STATE_CONNECTIONS_CLOSE;
						processCloseState( ref closeResult );
						break;
						
					case CloseContext.STATE_CONNECTIONS_CLOSE:
						// close all open links and reinitialize the different contexts
						// the only state valid for 'close' is INIT, so it is okay to
						// reinitialize the mutable context fields
						connectContext.close( true, false );
						readContext.close( true, false);
						writeContext.close( true, false );
						pingContext.close( true, false );
						// Clears both idle marks now that the checker has stopped.
						keepAliveCheckContext.close();
						
						closeContext.state = CloseContext.STATE_CONNECT;
						processCloseState( ref closeResult );
						break;
						
					// The close context has held an unconnected link since construction, and it is
					// connected only now.
					case CloseContext.STATE_CONNECT:
						if ( closeContext.link.connect( ref closeResult ) ) 
						{
							closeContext.state = CloseContext.STATE_POST;
							processCloseState( ref closeResult );
						}
						break;
						
					case CloseContext.STATE_POST:
						if ( httpClient.sendClosePost( closeContext.link,
													   closeContext.broker,
													   connectionId,
													   closeContext.customHeaders,
													   ref closeResult ) ) 
						{
							closeContext.state = CloseContext.STATE_POST_RESPONSE_WAIT;
							processCloseState( ref closeResult );
						}
						break;					
						
					case CloseContext.STATE_POST_RESPONSE_WAIT:
						int closeRespFlags = 0;							
						try 
						{
							if ( httpClient.recvClosePostResponse( closeContext.link,
																   ref closeRespFlags,
																   ref closeResult ) ) 
							{
								closeContext.state = Context.STATE_FIN;
								processCloseState( ref closeResult );												
							}						
						}
						catch ( EEvsHTTPAuthenticationNeededException e )
						{
							// prepare credentials
							string[] authSchemes = null;
							object[] credentials = null;
							
							prepareCredArrays( e.wasChallengedByProxy(), ref authSchemes, ref credentials );
							
							// prepare response for challenge, incorporate the response into custom headers
							bool resendPost = EvsHTTPAuthenticator.prepareChallengeResponse( e.getChallenges(),
																							 e.wasChallengedByProxy(),
																							 authSchemes,
																							 credentials,
																							 ref closeContext.authenticator,
																							 ref closeContext.customHeaders  );
																							
							
							if (resendPost)
							{
								if ((closeRespFlags & EvsHTTPResponseFlags.CONNECTION_CLOSE) > 0)
								{
									// follow protocol - close stale connection and retry with a new connection
									// keep alive to reuse the authenticator and customheaders for the retry
									System.Collections.Hashtable customHeaders = closeContext.customHeaders;
									EvsHTTPAuthenticator	authenticator = closeContext.authenticator;
									
									closeContext.close(true, true);
									
									// restore the keep alive state
									closeContext.customHeaders = customHeaders;
									closeContext.authenticator = authenticator;
									
									closeContext.state = CloseContext.STATE_CONNECT;
								}
								else
									closeContext.state = CloseContext.STATE_POST;

								processCloseState( ref closeResult );
							}								
							else 
								// exhausted all all the auth schemes, pass exception to caller
								throw e;																	
						}
						break;

					// Also reached straight from INIT when connect never completed. The close link
					// is closed without being reopened.
					case CloseContext.STATE_FIN:						
						if ( null != closeResult )
							throw new System.SystemException( "Illegal state - (FIN, non-null handle)" );

						// close current link
						closeContext.close( true, false ); 
						break;
				}
			}
			catch ( System.Exception e )
			{
				// The close context is closed without reopening here as well, and close() swallows
				// the rethrown exception.
				trace.writeln( "Received exception during close [" + e.Message + "]", 
										SysConfig.TRACE_LEVEL_ERROR );			

				// try to close the connection, but ignore any exception
				try { closeContext.close( true, false ); } catch ( System.Exception ) {}
				
				throw e;
			}									
		}
		
		/*********************************************************
		 * IEvsNetworkLink implementation
		 *********************************************************/
		
		public int getType()
		{
			return type;
		}
		
		/// <summary>
		/// Runs the connect machine. It returns true when the machine has finished, or false with
		/// result set while an operation is pending; call again with that same handle after it
		/// completes. On failure result is cleared and the error is raised as an
		/// EEvsNetworkLinkException, wrapping any other exception type.
		/// </summary>
		public bool connect( ref System.IAsyncResult result )
		{
			try
			{
				// run the connect state machine
				processConnectState( ref result );
				
			} 
			catch ( System.Exception e )
			{
				result = null;
				
				if ( e is EEvsNetworkLinkException )
					throw e;
				else
					throw new EEvsNetworkLinkException("connect", e);
			}
			
			return (null == result);
		}
		
		public IEvsNetworkLink accept( ref System.IAsyncResult result )
		{
			// not supported for now
			throw new System.NotImplementedException("Passive HTTP links are not implemented");
		}
		
		public int read( EvsByteBuffer buffer, ref System.IAsyncResult result )
		{
			int bytesRead = 0;
			
			// The object lock stops the ping failure handler and the keep-alive checker from
			// changing the read context in the middle of a step, and it also keeps a read and a
			// write from running at once.
			lock ( this )
			{
				try
				{
					// run the read state machine
					bytesRead = processReadState( buffer, ref result );
				} 
				catch ( System.Exception e )
				{
					// A failed read leaves no pending handle, and processReadState has already
					// reset the context to INIT.
					result = null;
					
					if ( e is EEvsNetworkLinkException )
						throw e;
					else
						throw new EEvsNetworkLinkException("read", e);
				}									
			}
			
			return bytesRead;
		}
		
		/// <summary>
		/// Same locking and error wrapping as read; the result is the byte total of a completed
		/// write POST.
		/// </summary>
		public long write( WriteBufferArray bufferArray, ref System.IAsyncResult result )
		{
			long bytesWritten = 0;
			
			lock ( this )
			{
				try
				{
					// run the write state machine
					bytesWritten = processWriteState( bufferArray, ref result );
				} 
				catch ( System.Exception e )
				{
					result = null;
					
					if ( e is EEvsNetworkLinkException )
						throw e;
					else
						throw new EEvsNetworkLinkException("write", e);
				}									
			}
			
			return bytesWritten;
		}
		
		/// <summary>
		/// Drives the close machine to the end, blocking on each pending handle. Every exception is
		/// caught and ignored, so a failed close POST or thread stop does not reach the caller.
		/// </summary>
		public void close()
		{
			System.IAsyncResult closeResult = null;

			try
			{
				while( true )
				{
					// run the close state machine
					processCloseState( ref closeResult );
					
					if( null == closeResult )
						break;
					
					// if we are here, we should wait till the nonblocking operation completes
					closeResult.AsyncWaitHandle.WaitOne();
				}
			} 
			catch ( System.Exception )
			{
				// ignore the exception, close is done best-effort
			}
		}
	}
}
