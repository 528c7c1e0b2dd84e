using System;
using System.Collections;

using Welrano.Client.Sys;
using Welrano.Client.Evs;
using Welrano.Client.Evs.Cs.Nwlink.Http.IO;

namespace Welrano.Client.Evs.Cs.Nwlink.Http.Proxy.Client
{
	/// <summary>
	/// Opens a tunnel through an HTTP proxy by sending a CONNECT request and reading the proxy's
	/// reply. Both steps only work in blocking mode: a zero timeout or a non-null async handle is
	/// rejected.
	/// </summary>
	public class EvsHTTPProxyClient: EvsNetworkLinkObject, IEvsHTTPProxyClient
	{
		private EvsHTTPProxyClient() : base()
		{
			http = EvsHTTP.create();
			trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWLINK_HTTP_TRACE_LEVEL);
			trace.updatePrefix("HTTP Proxy Client");
		}
		/**
		* Factory method
		*
		* Creates an instance of <code>EvsHTTPProxyClient</code> and returns it.
		*
		* @param	none
		*
		* @return	the factory-constructed <code>EvsHTTPProxyClient</code> instance.
		*/ 
		public static EvsHTTPProxyClient create()
		{
			return new EvsHTTPProxyClient();
		}

		/**
		* Send HTTP CONNECT request.
		*
		* @param link			the TCP connection to the HTTP proxy server
		* @param broker			the HTTP broker (i.e. the end-point of the HTTP tunnel)
		* @param customHeaders	custom headers to include
		* @param asyncResult	Async result handle
		*
		* @throws SonicException.
		*/
		public bool sendConnect(IEvsNetworkLink link, EvsHTTPOriginServer broker, 
								Hashtable customHeaders, ref IAsyncResult asyncResult)
		{
			// A zero write timeout counts as asynchronous here and is refused. Callers must also
			// pass a null handle, so the send finishes before this method returns.
			if (CONNECT_WRITE_TIMEOUT == 0)
			{
				throw new SystemException("Internal error : Async sending of CONNECT is not supported");
			}
			if (asyncResult != null)
			{
				throw new SystemException("Internal error : Async sending of CONNECT is not supported");
			}
			// For a broker at host "b1", port 2506, the request line is "CONNECT b1:2506 "
			// followed by HTTP_VERSION.
			string requestLine=null;
			Hashtable headers=null;


			// Prepare request
			requestLine = EvsHTTP.HTTP_METHOD_CONNECT + " " + broker.host + ":" + broker.port + " " + EvsHTTP.HTTP_VERSION;

			if (customHeaders != null)
			{
				// The caller's table is cloned so the forced entries below stay out of it. The
				// link passes the same table in again when it retries after an authentication
				// challenge.
				headers = (Hashtable)customHeaders.Clone();
			}
			else
			{
				headers = new Hashtable(); 
			}

			// These three entries always override any header of the same name in customHeaders.
			headers[EvsHTTP.HTTP_HEADER_HOST] = broker.host + ":" + broker.port;
			headers[EvsHTTP.HTTP_HEADER_CONNECTION] = "keep-alive";
			headers[EvsHTTP.HTTP_HEADER_USER_AGENT] = "SonicMQ C# Client";

			WriteBufferArray	controlBlock=null;
			// An offset equal to the array length means there are no body buffers to send after
			// the headers.
			WriteBufferArray	bufferArray=new WriteBufferArray(new EvsByteBuffer[1], 1);
			
			http.sendHTTPMessage(requestLine, headers, ref controlBlock, ref bufferArray, 
					CONNECT_WRITE_TIMEOUT, 0, ref asyncResult, link);

			// A blocking send must finish completely. A leftover control block or handle would be
			// partial state that this method cannot resume.
			if (controlBlock != null)
			{
				throw new SystemException("Internal error : send HTTP message returned non-null control block when invoked with wait");
			}
			if (asyncResult != null)
			{
				throw new SystemException("Internal error : send HTTP message returned a non-null async result handle when invoked with wait");
			}

			// This is always true at this point, because a non-null handle has already thrown
			// above.
			return (asyncResult == null);
		}

		/**
		* Receive HTTP CONNECT response.
		*
		* @param link			the TCP connection to the HTTP proxy server
		* @param respFlags		(out) response flags
		* @param asyncResult	Async result handle
		*
		* @throws SonicException.
		*/
		public bool recvConnectResponse(IEvsNetworkLink link, ref int respFlags, ref IAsyncResult asyncResult)
		{
			if (CONNECT_RESPONSE_READ_TIMEOUT == 0)
			{
				throw new SystemException("Internal error : Async receiving of CONNECT response is not supported");
			}
			if (asyncResult != null)
			{
				throw new SystemException("Internal error : Async receiving of CONNECT response is not supported");
			}
			string statusLine=null;
			Hashtable headers=new Hashtable();
			
			// The authentication exceptions below cast these entries to ArrayList. Each challenge
			// header key is therefore seeded with an empty list before the read.
			headers[EvsHTTP.HTTP_HEADER_AUTHENTICATE] = new ArrayList();
			headers[EvsHTTP.HTTP_HEADER_PROXY_AUTHENTICATE] = new ArrayList();

			EvsByteBuffer bodyBuffer=null;

			EvsByteBuffer	controlBlock=null;
			int bytesProcessed=0;
			int retVal=http.recvHTTPMessage(ref statusLine, headers, ref bodyBuffer, null, ref controlBlock, ref bytesProcessed, 
							CONNECT_RESPONSE_READ_TIMEOUT, 0, ref asyncResult, link);
			if (asyncResult != null)
			{
				throw new SystemException("Internal error : recv HTTP message returned a non-null async result handle when invoked with wait");
			}
			
			// A return of -1 from recvHTTPMessage is treated as end of stream.
			if (retVal != -1)
			{
				if (bodyBuffer != null)
				{
					throw new SystemException("Internal error : recv HTTP message returned non-null controlBlock when invoked with wait");
				}
				if (asyncResult != null)
				{
					throw new SystemException("Internal error : recv HTTP message returned a non-null async result handle when invoked with wait");
				}
				
				// Note that we may have received an error message. The request is technically not 
				// failed, which is why we don't have this check in the read method.
				string connHdr=(string)headers[EvsHTTP.HTTP_HEADER_CONNECTION];
				// The flag is set before the status check, so the caller still sees it when an
				// authentication exception is thrown. The header match ignores case.
				if (connHdr != null && 0 == String.Compare(connHdr, "close", true))
				{
					respFlags |= EvsHTTPResponseFlags.CONNECTION_CLOSE;
				}

				int statusCode=0;
				string reasonPhrase=null;

				http.parseStatusLine(statusLine, ref statusCode, ref reasonPhrase);
				// Any status other than OK fails. A proxy challenge carries isProxy=true with the
				// Proxy-Authenticate list, an origin challenge carries false with the Authenticate
				// list, and any other status becomes a link exception.
				if (statusCode != EvsHTTP.HTTP_STATUS_OK)
				{
					if (statusCode == EvsHTTP.HTTP_STATUS_PROXY_UNAUTHORIZED)
					{
						throw new EEvsHTTPAuthenticationNeededException(true, (ArrayList)headers[EvsHTTP.HTTP_HEADER_PROXY_AUTHENTICATE], reasonPhrase);
					} 
					else if (statusCode == EvsHTTP.HTTP_STATUS_UNAUTHORIZED)
					{
						throw new EEvsHTTPAuthenticationNeededException(false, (ArrayList)headers[EvsHTTP.HTTP_HEADER_AUTHENTICATE], reasonPhrase);
					}
					else
					{
						throw new EEvsNetworkLinkException("recv connect response", "HTTP status=" + statusCode + " reason=" + reasonPhrase);
					}
				} 

				// NB: No body expected for CONNECT responses
			}
			else
			{
				throw new EEvsNetworkLinkException("recv connect response", "end of stream");
			}

			return true;
		}
		
		/// <summary>
		/// Both values must stay nonzero, because zero makes sendConnect and recvConnectResponse
		/// throw.
		/// </summary>
		private static int				CONNECT_WRITE_TIMEOUT=30000; // proxy can take a while to receive the request, let alone handle it.
		private static int				CONNECT_RESPONSE_READ_TIMEOUT=30000; // proxy can take a while to receive the request, let alone handle it.
		private EvsHTTP				http=null;
	}
}
