/*
 * Builds and exchanges the HTTP POST messages that carry a broker connection: connect, read,
 * write, ping and close, each as a send method paired with a receive method. Every send builds its
 * request line and headers through prepareCommonRequestHeaders and goes out through the one shared
 * EvsHTTP instance. Every receive starts from a table made by prepareCommonResponseHeaders, then
 * parses the status line, turns unauthorized and proxy-unauthorized statuses into authentication
 * exceptions and other failures into network link exceptions. The timeout constants fix which
 * operations block and which run asynchronously across repeated calls. A subclass first sends the
 * connect post and reads its response to obtain the connection id and idle timeout, which the
 * read, write, ping and close posts then carry.
 */
using System;
using System.Collections;
using Welrano.Client.Evs.Cs.Nwlink.Http;
using Welrano.Client.Evs.Cs.Nwlink.Http.IO;
using Welrano.Client.Sys;

namespace Welrano.Client.Evs.Cs.Nwlink.Http.Client
{
	public abstract class EvsHTTPBrokerClient : EvsNetworkLinkObject
	{

		/// <summary>
		/// The timeouts come in write/response pairs, one pair per operation. A non-zero value
		/// makes that step block, and zero makes it asynchronous; each method checks its constant
		/// and throws if called in the other mode. Connect, ping, close and the read-post send
		/// block, while the read-post response, write-post send and write-post response are
		/// asynchronous.
		/// </summary>
		private static int CONNECT_POST_WRITE_TIMEOUT = 30000;
		private static int CONNECT_POST_RESPONSE_READ_TIMEOUT = 30000;
		private static int READ_POST_WRITE_TIMEOUT = 30000; 
		private static int READ_POST_RESPONSE_READ_TIMEOUT = 0;
		private static int WRITE_POST_WRITE_TIMEOUT = 0; 
		private static int WRITE_POST_RESPONSE_READ_TIMEOUT = 0;
		private static int PING_POST_WRITE_TIMEOUT = 30000;
		private static int PING_POST_RESPONSE_READ_TIMEOUT = 30000;
		private static int CLOSE_POST_WRITE_TIMEOUT = 30000;
		private static int CLOSE_POST_RESPONSE_READ_TIMEOUT = 30000;
		protected static int PFLAG_DATA_LENGTH_IN_CONTENT = EvsHTTP.PFLAG_DATA_LENGTH_IN_CONTENT;
		/// <summary>
		/// The two extra request flags sit one and two bits above the shared data-length flag so
		/// the three can be combined in reqFlags without clashing. For example, if that flag had
		/// the value 1, these would be 2 and 4.
		/// </summary>
		protected static int PFLAG_CONNECTION_ID_IN_CONTENT = PFLAG_DATA_LENGTH_IN_CONTENT << 1;
		protected static int PFLAG_USING_PROXY = PFLAG_DATA_LENGTH_IN_CONTENT << 2;

		/// <summary>
		/// Created once in the constructor and used by every send and receive of this object.
		/// </summary>
		private EvsHTTP http;

		protected EvsHTTPBrokerClient( ) 
		{
			 http = EvsHTTP.create( );
			 // trace is inherited; its level is read from the HTTP trace config parameter, and its
			 // prefix tags output from this client.
			 trace.updateLevelFromConfigParam( SysConfigParams.PARAM_EVS_NWLINK_HTTP_TRACE_LEVEL);
			trace.updatePrefix("HTTP Client");
		}

		private void prepareCommonRequestHeaders( string method, string uri, EvsHTTPOriginServer broker, Hashtable customHeaders,
			int reqFlags, ref string requestLine, ref Hashtable headers )
		{
			if ((( reqFlags & PFLAG_USING_PROXY) > 0 ) )
				requestLine = method + " http://" + broker.host + ":" + broker.port + uri + " " + EvsHTTP.HTTP_VERSION ;
			else
				requestLine = method + " " + uri + " " + EvsHTTP.HTTP_VERSION ;

			if (customHeaders != null )
				headers = (Hashtable) customHeaders.Clone( );
			else
				headers = new Hashtable( );

			headers[EvsHTTP.HTTP_HEADER_HOST] = broker.host + ":" + broker.port;
			headers[EvsHTTP.HTTP_HEADER_CONTENT_TYPE] = "application/octet-stream";
			headers[EvsHTTP.HTTP_HEADER_CONNECTION] = "keep-alive";
			headers[EvsHTTP.HTTP_HEADER_CACHE_CONTROL] = "no-cache,no-store,no-transform";
			headers[EvsHTTP.HTTP_HEADER_PRAGMA] = "no-cache";
			headers[EvsHTTP.HTTP_HEADER_USER_AGENT] = "WelranoMQ C# Client";
		}

		/// <summary>
		/// The ref variable is replaced with a new table, so each response is parsed without
		/// entries left from an earlier one.
		/// </summary>
		private void prepareCommonResponseHeaders( ref Hashtable headers )
		{
			headers = new Hashtable( );
			//-- headers must be initialized for receiving authenticate and proxy-authenticate headers
			headers[EvsHTTP.HTTP_HEADER_AUTHENTICATE] = new ArrayList(  );
			headers[EvsHTTP.HTTP_HEADER_PROXY_AUTHENTICATE] = new ArrayList(  );
		}

		/// <summary>
		/// Sends the connect post to the new-connection URI with headers only and no body, and
		/// waits for the write to finish. asyncResult must be null on entry. The method returns
		/// true or throws.
		/// </summary>
		protected bool sendConnectPost( IEvsNetworkLink link, EvsHTTPOriginServer broker,
			Hashtable customHeaders, int reqFlags, ref IAsyncResult asyncResult )
		{
			// A zero timeout would mean an asynchronous send, which this method does not handle.
			if ( CONNECT_POST_WRITE_TIMEOUT == 0 )
				throw new SystemException( "Internal error : Async sending of connect post is not supported" ) ;

			if ( asyncResult != null )
				throw new SystemException( "Internal error : Async sending of connect post is not supported" ) ;

			string requestLine = null;
			Hashtable headers= null;

			prepareCommonRequestHeaders( EvsHTTP.HTTP_METHOD_POST, EvsHTTP.WELRANO_URI_NEW,
				broker, customHeaders, reqFlags, ref requestLine, ref headers );

			WriteBufferArray controlBlock = null, dataBlock = null;

			// With a non-zero write timeout the send is expected to finish in this call, leaving
			// controlBlock and asyncResult null; the next checks treat anything else as an
			// internal error.
			http.sendHTTPMessage( requestLine, headers, ref controlBlock, ref dataBlock,
				CONNECT_POST_WRITE_TIMEOUT, 0, ref asyncResult, link );

			if ( controlBlock != null )
				throw new SystemException( "Internal error : send HTTP message returned non-null control block when invoked with wait" );

			if ( asyncResult != null )
				throw new SystemException( "Internal error : send HTTP message returned a non-null async result handle when invoked with wait" );

			// Both non-null cases have already thrown, so this is always true.
			return ( asyncResult == null );
		}

		/// <summary>
		/// Reads the connect response with a wait and returns true, or throws on end of stream, on
		/// an auth challenge or on any status other than OK. On OK it reads the idle timeout from a
		/// header and the connection id from a header or from the first four content bytes, as
		/// reqFlags selects.
		/// </summary>
		protected bool recvConnectPostResponse( IEvsNetworkLink link, int reqFlags,
			ref int connectionId, ref int connectionIdleTimeout, ref int respFlags, ref IAsyncResult asyncResult )
		{
			

			if ( CONNECT_POST_RESPONSE_READ_TIMEOUT == 0 )
				throw new SystemException( "Internal error : Async receiving of connect post response is not supported" ) ;

			if ( asyncResult != null )
				throw new SystemException( "Internal error : Async receiving of connect post response is not supported" ) ;

			string statusLine = null;
			Hashtable headers = null;
			EvsByteBuffer controlBlock = null, dataBlock = null, excessBlock = null;
			int totalBytesRead=0;
			
			prepareCommonResponseHeaders( ref headers );

			int numBytesRead = http.recvHTTPMessage( ref statusLine, headers, ref controlBlock,
				dataBlock, ref excessBlock, ref totalBytesRead, CONNECT_POST_RESPONSE_READ_TIMEOUT, 0,
				ref asyncResult, link );

			if ( asyncResult != null )
				throw new SystemException( "Internal error : recv HTTP message returned a non-null async result handle when invoked with wait" );

			// A return of -1 from recvHTTPMessage means the stream ended before a response
			// arrived.
			if ( numBytesRead != -1 )
			{
				if ( controlBlock != null )
					throw new SystemException( "Internal error : recv HTTP message returned non-null controlBlock when invoked with wait" );

				if ( asyncResult != null )
					throw new SystemException( "Internal error : recv HTTP message returned a non-null async result handle when invoked with wait" ) ;

				// CONNECTION_CLOSE is only ever OR'd in and never cleared here, so any bits
				// already in respFlags stay set.
				string connection = ( string ) headers[EvsHTTP.HTTP_HEADER_CONNECTION];
				if ( ( connection != null ) && ( string.Compare( connection, "close", true) == 0 ) )
					respFlags |= EvsHTTPResponseFlags.CONNECTION_CLOSE;

				int status = 0;
				string strStatus = null;

				http.parseStatusLine( statusLine, ref status, ref strStatus );
				if ( status == EvsHTTP.HTTP_STATUS_OK )
				{
					string strConnectionIdleTimeout = ( string ) headers[EvsHTTP.WELRANO_HEADER_CONNECTION_IDLE_TIMEOUT];
					if ( strConnectionIdleTimeout == null )
						throw new EEvsNetworkLinkException( "recv connect post response", "'" +
							EvsHTTP.WELRANO_HEADER_CONNECTION_IDLE_TIMEOUT + "' header absent in response" );

					// Convert.ToInt32 throws FormatException if the header is not a decimal
					// integer.
					int aConnectionIdleTimeout = Convert.ToInt32( strConnectionIdleTimeout );

					int aConnectionId = -1;
					// Without the content flag, the id is expected in the connection-id header.
					if ( ( reqFlags & PFLAG_CONNECTION_ID_IN_CONTENT ) == 0 )
					{
						string strConnectionId = ( string ) headers[EvsHTTP.WELRANO_HEADER_CONNECTION_ID];
						aConnectionId = Convert.ToInt32( strConnectionId );

						if ( strConnectionId == null )
							throw new EEvsNetworkLinkException( "recv connect post response", "'" +
								EvsHTTP.WELRANO_HEADER_CONNECTION_ID + "' header absent in response" );
					}
					else
					{
						// With the content flag, the id is taken from excessBlock, which holds
						// content bytes received beyond the headers. After Flip, at least 4 bytes
						// must remain or the response is rejected.
						if ( excessBlock == null  )
							throw new EEvsNetworkLinkException( "recv connect post response", "connection id expected in content but not present. bytes in content=0" );

						excessBlock.Flip( );
						if ( excessBlock.Remaining( ) < 4 ) 
							throw new EEvsNetworkLinkException( "recv connect post response", "connection id expected in content but not present. bytes in content=" + excessBlock.Remaining( ) );

						byte [ ] bCId = new byte[4];
						excessBlock.GetBytes(bCId, 0, bCId.Length );

						// Big-endian decode: bytes 00 00 01 02 give 258. byte is unsigned in C#,
						// so the first byte needs no mask, but a first byte of 0x80 or more sets
						// the sign bit; 80 00 00 00 gives int.MinValue.
						aConnectionId = ( ( bCId[0] << 24 ) | ( ( bCId[1] & 0xFF) << 16 ) |
							( ( bCId[2] & 0xFF ) << 8 ) | ( bCId[3] & 0xFF ) );
					}

					// Both outputs are written only after every check has passed, so a throw
					// leaves the caller's connectionId and connectionIdleTimeout as they were.
					connectionIdleTimeout = aConnectionIdleTimeout;
					connectionId = aConnectionId;
				}
				else if ( status == EvsHTTP.HTTP_STATUS_PROXY_UNAUTHORIZED )
					throw new EEvsHTTPAuthenticationNeededException( true, ( ArrayList ) headers[EvsHTTP.HTTP_HEADER_PROXY_AUTHENTICATE], strStatus );

				else if ( status == EvsHTTP.HTTP_STATUS_UNAUTHORIZED )
					throw new EEvsHTTPAuthenticationNeededException( false, ( ArrayList ) headers[EvsHTTP.HTTP_HEADER_AUTHENTICATE], strStatus );
				else
					throw new EEvsNetworkLinkException( "recv connect post response", "HTTP status=" + status + " reason=" + strStatus );
			}
			else
				throw new EEvsNetworkLinkException( "recv connect post response", "end of stream" );

			return true;
		}

		/// <summary>
		/// Asks the broker for data by posting to the data-request URI with the connection id and
		/// sequence number, and waits for the write to finish. The matching response is read
		/// asynchronously by recvReadPostResponse. The method returns true or throws.
		/// </summary>
		protected bool sendReadPost( IEvsNetworkLink link, EvsHTTPOriginServer broker, int connectionId, int sequenceNumber,
			Hashtable customHeaders, int reqFlags, ref IAsyncResult asyncResult )
		{
			if ( READ_POST_WRITE_TIMEOUT == 0 )
				throw new SystemException( "Internal error : Async sending of read post is not supported" ) ;

			if ( asyncResult != null )
				throw new SystemException( "Internal error : Async sending of read post is not supported" ) ;

			string requestLine = null;
			Hashtable headers= null;

			prepareCommonRequestHeaders( EvsHTTP.HTTP_METHOD_POST, EvsHTTP.WELRANO_URI_REQDATA,
				broker, customHeaders, reqFlags, ref requestLine, ref headers );

			// These are set after the common headers, so they override any custom entry with the
			// same key.
			headers[EvsHTTP.WELRANO_HEADER_CONNECTION_ID] = Convert.ToString( connectionId );
			headers[EvsHTTP.WELRANO_HEADER_SEQUENCE_NUMBER] = Convert.ToString( sequenceNumber );
			
			WriteBufferArray controlBlock = null, dataBlock = null;

			http.sendHTTPMessage( requestLine, headers, ref controlBlock, ref dataBlock,
				READ_POST_WRITE_TIMEOUT, 0, ref asyncResult, link );
			if ( controlBlock != null )
				throw new SystemException( "Internal error : send HTTP message returned non-null control block when invoked with wait" );

			if ( asyncResult != null )
				throw new SystemException( "Internal error : send HTTP message returned a non-null async result handle when invoked with wait" );

			return ( asyncResult == null );
		}

		/// <summary>
		/// Asynchronous only. A call with a null asyncResult starts a new receive and makes a fresh
		/// context. A later call with the pending asyncResult must pass the same context back,
		/// because the status line, headers and partial blocks live in it. Received content goes
		/// into dataBlock, with PFLAG_DATA_DISCARD_ON_FAILURE added to reqFlags. The byte count is
		/// returned as is, including -1 at end of stream, which this method does not turn into an
		/// exception.
		/// </summary>
		protected int recvReadPostResponse( IEvsNetworkLink link, ref int sequenceNumber,
			EvsByteBuffer dataBlock, ref AsyncHTTPMessageRecvContext context,
			int reqFlags, ref int respFlags, ref IAsyncResult asyncResult )
		{
			

			if ( READ_POST_RESPONSE_READ_TIMEOUT != 0 )
				throw new SystemException( "Internal error : Sync receving of read post response is not supported" ) ;

			if ( asyncResult == null )
			{
				context = new AsyncHTTPMessageRecvContext( );
				prepareCommonResponseHeaders( ref context.headers );
			}

			int numBytesRead = http.recvHTTPMessage( ref context.statusLine, context.headers, ref context.controlBlock,
				dataBlock,  ref context.excessBlock,  ref context.totalBytesRead, READ_POST_RESPONSE_READ_TIMEOUT, reqFlags | EvsHTTP.PFLAG_DATA_DISCARD_ON_FAILURE,
				ref asyncResult, link );

			// This runs on every call, even while the receive is still pending. If the header has
			// not arrived yet, sequenceNumber is set to -1.
			string strSequenceNumber = ( string ) context.headers[EvsHTTP.WELRANO_HEADER_SEQUENCE_NUMBER];
			if ( strSequenceNumber != null )
				sequenceNumber = Convert.ToInt32( strSequenceNumber );
			else
				sequenceNumber = -1;

			// The status is checked only once the receive has completed and the stream has not
			// ended.
			if ( ( asyncResult == null ) && ( numBytesRead != -1 ) )
			{
				string connection = ( string ) context.headers[EvsHTTP.HTTP_HEADER_CONNECTION];
				if ( ( connection != null ) && ( string.Compare( connection, "close", true) == 0 ) )
					respFlags |= EvsHTTPResponseFlags.CONNECTION_CLOSE;

				int status = 0;
				string strStatus = null;

				http.parseStatusLine( context.statusLine, ref status, ref strStatus );
				// OK, RESET_CONTENT, NO_CONTENT and HTTP_STATUS_MINUSONE all count as success; any
				// other status throws.
				if ( ( status != EvsHTTP.HTTP_STATUS_OK ) && ( status != EvsHTTP.HTTP_STATUS_MINUSONE) && 
					( status != EvsHTTP.HTTP_STATUS_RESET_CONTENT ) && ( status != EvsHTTP.HTTP_STATUS_NO_CONTENT ) )
				{
					if ( status == EvsHTTP.HTTP_STATUS_PROXY_UNAUTHORIZED )
						throw new EEvsHTTPAuthenticationNeededException( true,
							( ArrayList ) context.headers[EvsHTTP.HTTP_HEADER_PROXY_AUTHENTICATE], strStatus );
					else if ( status == EvsHTTP.HTTP_STATUS_UNAUTHORIZED )
						throw new EEvsHTTPAuthenticationNeededException( false,
							( ArrayList ) context.headers[EvsHTTP.HTTP_HEADER_AUTHENTICATE], strStatus );
					else
						throw new EEvsNetworkLinkException( "recv read post response", "HTTP server status=" + status + "-" + strStatus );
				}

			}

			return numBytesRead;
		}

		/// <summary>
		/// Asynchronous only. The first call, with a null asyncResult, builds the request for the
		/// existing-connection URI and wraps dataBlock in a new send context. Later calls pass null
		/// for requestLine and headers, so sendHTTPMessage continues from context.controlBlock and
		/// asyncResult. The caller must keep the context and asyncResult together between calls.
		/// </summary>
		protected void sendWritePost( IEvsNetworkLink link, EvsHTTPOriginServer broker, int connectionId, int sequenceNumber,
			Hashtable customHeaders, WriteBufferArray dataBlock, ref AsyncHTTPMessageSendContext context,
			int reqFlags, ref IAsyncResult asyncResult )
		{
			if ( WRITE_POST_WRITE_TIMEOUT != 0 )
				throw new SystemException( "Internal error : Sync sending of write post is not supported" ) ;

			Hashtable headers = null;
			string requestLine = null;

			if ( asyncResult == null )
			{
				prepareCommonRequestHeaders( EvsHTTP.HTTP_METHOD_POST, EvsHTTP.WELRANO_URI_EXIST,
					broker, customHeaders, reqFlags, ref requestLine, ref headers );

				headers[EvsHTTP.WELRANO_HEADER_CONNECTION_ID] = Convert.ToString( connectionId );
				headers[EvsHTTP.WELRANO_HEADER_SEQUENCE_NUMBER] = Convert.ToString( sequenceNumber );
				// The context is created only on the first call; later calls must pass in the
				// context returned by the first one.
				context = new AsyncHTTPMessageSendContext( dataBlock );
			}
		
			long numBytesWritten = http.sendHTTPMessage( requestLine, headers, ref context.controlBlock, ref dataBlock,
				WRITE_POST_WRITE_TIMEOUT, 0, ref asyncResult, link );

			// Accumulates across the first call and every continuation, so the total covers the
			// whole message.
			context.totalBytesWritten += numBytesWritten;
		}

		/// <summary>
		/// Asynchronous write-post response, using the same context-reuse pattern as
		/// recvReadPostResponse. It passes no data block because only the status and headers
		/// matter. It returns false while the receive is pending and true once it has completed.
		/// Unlike the read response, end of stream throws here.
		/// </summary>
		protected bool recvWritePostResponse( IEvsNetworkLink link, ref AsyncHTTPMessageRecvContext context,
			int reqFlags, ref int respFlags, ref IAsyncResult asyncResult )
		{

			if ( WRITE_POST_RESPONSE_READ_TIMEOUT != 0 )
				throw new SystemException( "Internal error : Sync receving of write post response is not supported" ) ;
	
			if ( asyncResult == null )
			{
				context = new AsyncHTTPMessageRecvContext( );
				prepareCommonResponseHeaders( ref context.headers );
			}

			int numBytesRead = http.recvHTTPMessage( ref context.statusLine, context.headers, ref context.controlBlock,
				null, ref context.excessBlock, ref context.totalBytesRead, WRITE_POST_RESPONSE_READ_TIMEOUT, 0,
				ref asyncResult, link );

			if ( asyncResult == null )
			{
				if ( numBytesRead != -1 )
				{
					string connection = ( string ) context.headers[EvsHTTP.HTTP_HEADER_CONNECTION];
					if ( ( connection != null ) && ( string.Compare( connection, "close", true) == 0 ) )
						respFlags |= EvsHTTPResponseFlags.CONNECTION_CLOSE;

					int status = 0;
					string strStatus = null;

					http.parseStatusLine( context.statusLine, ref status, ref strStatus );
					// OK and NO_CONTENT are accepted; NO_CONTENT additionally asks the caller to
					// send the data again.
					if ( ( status != EvsHTTP.HTTP_STATUS_NO_CONTENT ) && ( status != EvsHTTP.HTTP_STATUS_OK ) )
					{
						if ( status == EvsHTTP.HTTP_STATUS_PROXY_UNAUTHORIZED )
							throw new EEvsHTTPAuthenticationNeededException( true,
								( ArrayList ) context.headers[EvsHTTP.HTTP_HEADER_PROXY_AUTHENTICATE], strStatus );
						else if ( status == EvsHTTP.HTTP_STATUS_UNAUTHORIZED )
							throw new EEvsHTTPAuthenticationNeededException( false,
								( ArrayList ) context.headers[EvsHTTP.HTTP_HEADER_AUTHENTICATE], strStatus );
						else
							throw new EEvsNetworkLinkException( "recv write post response", "HTTP server status=" + status + "-" + strStatus );
					}

					//-- we got a 204, indicate that resend is required
					if ( status == EvsHTTP.HTTP_STATUS_NO_CONTENT)
					{
						// RESEND_DATA is OR'd in, like CONNECTION_CLOSE, and never cleared by this
						// method.
						respFlags |= EvsHTTPResponseFlags.RESEND_DATA;
					}
				}
				else
					throw new EEvsNetworkLinkException( "recv write post response", "end of stream" );
			}

			return ( asyncResult == null );
		}

		/// <summary>
		/// Posts to the same new-connection URI as connect but puts the connection id in the
		/// ping-request header instead of the connection-id header. It waits for the write,
		/// asyncResult must be null on entry, and it returns true or throws.
		/// </summary>
		protected bool sendPingPost( IEvsNetworkLink link, EvsHTTPOriginServer broker, int connectionId,
			Hashtable customHeaders, int reqFlags, ref IAsyncResult asyncResult )
		{
			if ( PING_POST_WRITE_TIMEOUT == 0 )
				throw new SystemException( "Internal error : Async sending of ping post is not supported" ) ;

			if ( asyncResult != null )
				throw new SystemException( "Internal error : call to send ping post with non-null async result handle" ) ;

			string requestLine = null;
			Hashtable headers= null;

			prepareCommonRequestHeaders( EvsHTTP.HTTP_METHOD_POST, EvsHTTP.WELRANO_URI_NEW,
				broker, customHeaders, reqFlags, ref requestLine, ref headers );

			headers[EvsHTTP.WELRANO_HEADER_PING_REQUEST] = Convert.ToString( connectionId );
			
			WriteBufferArray controlBlock = null, dataBlock = null;

			http.sendHTTPMessage( requestLine, headers, ref controlBlock, ref dataBlock,
				PING_POST_WRITE_TIMEOUT, 0, ref asyncResult, link );
			
			if ( controlBlock != null )
				throw new SystemException( "Internal error : send HTTP message returned non-null control block when invoked with wait" );

			if ( asyncResult != null )
				throw new SystemException( "Internal error : send HTTP message returned a non-null async result handle when invoked with wait" );

			return ( asyncResult == null );
		}

		/// <summary>
		/// Reads the ping response with a wait and returns true, or throws on end of stream or any
		/// status other than OK. Auth challenges raise the same exceptions as in the connect
		/// response, and any content is ignored.
		/// </summary>
		protected bool recvPingPostResponse( IEvsNetworkLink link, int reqFlags,
			ref int respFlags, ref IAsyncResult asyncResult )
		{
			if ( PING_POST_RESPONSE_READ_TIMEOUT == 0 )
				throw new SystemException( "Internal error : Async receiving of ping post response is not supported" ) ;

			if ( asyncResult != null )
				throw new SystemException( "Internal error : call to recv ping post response with non-null async result handle" ) ;
			
			string statusLine = null;
			Hashtable headers = null;
			EvsByteBuffer controlBlock = null, dataBlock = null, excessBlock = null;
			int totalBytesRead = 0;
			// The table must exist before recvHTTPMessage so that authenticate headers land in the
			// pre-made lists.
			prepareCommonResponseHeaders( ref headers );

			int numBytesRead = http.recvHTTPMessage( ref statusLine, headers, ref controlBlock,
				dataBlock, ref excessBlock, ref totalBytesRead, PING_POST_RESPONSE_READ_TIMEOUT, 0,
				ref asyncResult, link );

			if ( asyncResult != null )
				throw new SystemException( "Internal error : recv HTTP message returned a non-null async result handle when invoked with wait" );
			
			if ( numBytesRead != -1 )
			{
				if ( controlBlock != null )
					throw new SystemException( "Internal error : recv HTTP message returned non-null controlBlock when invoked with wait" );

				string connection = ( string ) headers[EvsHTTP.HTTP_HEADER_CONNECTION];
				if ( ( connection != null ) && ( string.Compare( connection, "close", true) == 0 ) )
					respFlags |= EvsHTTPResponseFlags.CONNECTION_CLOSE;

				int status = 0;
				string strStatus = null;

				http.parseStatusLine( statusLine, ref status, ref strStatus );
				if ( status != EvsHTTP.HTTP_STATUS_OK )
				{
					if ( status == EvsHTTP.HTTP_STATUS_PROXY_UNAUTHORIZED )
						throw new EEvsHTTPAuthenticationNeededException( true, ( ArrayList ) headers[EvsHTTP.HTTP_HEADER_PROXY_AUTHENTICATE], strStatus );
					else if ( status == EvsHTTP.HTTP_STATUS_UNAUTHORIZED )
						throw new EEvsHTTPAuthenticationNeededException( false, ( ArrayList ) headers[EvsHTTP.HTTP_HEADER_AUTHENTICATE], strStatus );
					else
						throw new EEvsNetworkLinkException( "recv ping post response", "HTTP status=" + status + " reason=" + strStatus );
				}
			}
			else
				throw new EEvsNetworkLinkException( "recv ping post response", "end of stream" );

			return true;
		}

		/// <summary>
		/// Posts to the close URI with the connection id header and waits for the write to finish.
		/// asyncResult must be null on entry, and the method returns true or throws.
		/// </summary>
		protected bool sendClosePost( IEvsNetworkLink link, EvsHTTPOriginServer broker, int connectionId,
			Hashtable customHeaders, int reqFlags, ref IAsyncResult asyncResult )
		{
			if ( CLOSE_POST_WRITE_TIMEOUT == 0 )
				throw new SystemException( "Internal error : Async sending of close post is not supported" ) ;

			if ( asyncResult != null )
				throw new SystemException( "Internal error : call to send close post with non-null async result handle" ) ;

			string requestLine = null;
			Hashtable headers= null;

			prepareCommonRequestHeaders( EvsHTTP.HTTP_METHOD_POST, EvsHTTP.WELRANO_URI_CLOSE,
				broker, customHeaders, reqFlags, ref requestLine, ref headers );

			headers[EvsHTTP.WELRANO_HEADER_CONNECTION_ID] = Convert.ToString( connectionId );
			
			WriteBufferArray controlBlock = null, dataBlock = null;

			http.sendHTTPMessage( requestLine, headers, ref controlBlock, ref dataBlock,
				CLOSE_POST_WRITE_TIMEOUT, 0, ref asyncResult, link );

			if ( controlBlock != null )
				throw new SystemException( "Internal error : send HTTP message returned non-null control block when invoked with wait" );

			if ( asyncResult != null )
				throw new SystemException( "Internal error : send HTTP message returned a non-null async result handle when invoked with wait" );

			return ( asyncResult == null );

		}

		/// <summary>
		/// Reads the close response with a wait, using the same checks as the ping response: only
		/// OK passes, the proxy-unauthorized and unauthorized statuses raise authentication
		/// exceptions, and end of stream throws.
		/// </summary>
		protected bool recvClosePostResponse( IEvsNetworkLink link, int reqFlags,
			ref int respFlags, ref IAsyncResult asyncResult )
		{
			if ( CLOSE_POST_RESPONSE_READ_TIMEOUT == 0 )
				throw new SystemException( "Internal error : Async receiving of close post response is not supported" ) ;

			if ( asyncResult != null )
				throw new SystemException( "Internal error : call to recv close post response with non-null async result handle" ) ;
			
			string statusLine = null;
			Hashtable headers = null;
			EvsByteBuffer controlBlock = null, dataBlock = null, excessBlock = null;
			int totalBytesRead=0;
			prepareCommonResponseHeaders( ref headers );

			int numBytesRead = http.recvHTTPMessage( ref statusLine, headers, ref controlBlock,
				dataBlock, ref excessBlock, ref totalBytesRead, CLOSE_POST_RESPONSE_READ_TIMEOUT, 0,
				ref asyncResult, link );

			if ( asyncResult != null )
				throw new SystemException( "Internal error : recv HTTP message returned a non-null async result handle when invoked with wait" );
			
			if ( numBytesRead != -1 )
			{
				if ( controlBlock != null )
					throw new SystemException( "Internal error : recv HTTP message returned non-null controlBlock when invoked with wait" ) ;

				// CONNECTION_CLOSE is still reported for a close response, so a caller can tell
				// whether the broker also dropped the underlying connection.
				string connection = ( string ) headers[EvsHTTP.HTTP_HEADER_CONNECTION];
				if ( ( connection != null ) && ( string.Compare( connection, "close", true) == 0 ) )
					respFlags |= EvsHTTPResponseFlags.CONNECTION_CLOSE;

				int status = 0;
				string strStatus = null;

				http.parseStatusLine( statusLine, ref status, ref strStatus );
				if ( status != EvsHTTP.HTTP_STATUS_OK )
				{
					if ( status == EvsHTTP.HTTP_STATUS_PROXY_UNAUTHORIZED )
						throw new EEvsHTTPAuthenticationNeededException( true, ( ArrayList ) headers[EvsHTTP.HTTP_HEADER_PROXY_AUTHENTICATE], strStatus );
					else if ( status == EvsHTTP.HTTP_STATUS_UNAUTHORIZED )
						throw new EEvsHTTPAuthenticationNeededException( false, ( ArrayList ) headers[EvsHTTP.HTTP_HEADER_AUTHENTICATE], strStatus );
					else
						throw new EEvsNetworkLinkException( "recv close post response", "HTTP status=" + status + " reason=" + strStatus );
				}
			}
			else
				throw new EEvsNetworkLinkException( "recv close post response", "end of stream" );

			return true;		
		}
	}
}
