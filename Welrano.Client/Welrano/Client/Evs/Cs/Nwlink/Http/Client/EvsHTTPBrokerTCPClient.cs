/*
 * Exposes the inherited EvsHTTPBrokerClient operations through IEvsHTTPBrokerClient with one flag
 * word per instance. create chooses PFLAG_USING_PROXY or 0, the private constructor stores it, and
 * every interface method forwards its arguments and that word unchanged to the matching inherited
 * overload. Unlike the SSL variant, no call adds PFLAG_CONNECTION_ID_IN_CONTENT or
 * PFLAG_DATA_LENGTH_IN_CONTENT, so connect and read responses are handled with the stored flags
 * alone. Connection id, sequence number, contexts and async handles come from the caller on each
 * call, and the instance holds nothing else.
 */
using System;
using System.Security.Cryptography;
using System.Collections;
using Welrano.Client;
using Welrano.Client.Sys;
using Welrano.Client.Jms;
using Welrano.Client.Evs.Cs.Nwlink;
using Welrano.Client.Evs.Cs.Nwlink.Http.IO;

namespace Welrano.Client.Evs.Cs.Nwlink.Http.Client
{
    /// <summary>
    /// A class that implements the IEvsHTTPBrokerClient interface.
    /// </summary>
    /// <see cref="IEvsHTTPBrokerClient"/>
    public class EvsHTTPBrokerTCPClient : EvsHTTPBrokerClient, IEvsHTTPBrokerClient
    {
        /// <summary>
        /// Assigned only in the constructor and passed to every inherited call; it holds either
        /// PFLAG_USING_PROXY or 0.
        /// </summary>
        private int flags;

        private EvsHTTPBrokerTCPClient(int flags)
        {
            this.flags = flags;
        }
        
        /// <summary>
        /// The constructor is private, so instances exist only through this factory; usingProxy
        /// true stores PFLAG_USING_PROXY and false stores 0.
        /// </summary>
        public static IEvsHTTPBrokerClient create(bool usingProxy)
        {
            return new EvsHTTPBrokerTCPClient(usingProxy ? PFLAG_USING_PROXY : 0);
        }
        
        public bool sendConnectPost(IEvsNetworkLink link, EvsHTTPOriginServer broker, Hashtable customHeaders,
                                   ref IAsyncResult asyncResult)
        {
            return sendConnectPost(link, broker, customHeaders, flags, ref asyncResult);
        }
        
        public bool recvConnectPostResponse(IEvsNetworkLink link, ref int connectionId, ref int connectionIdleTimeout,
                                           ref int respFlags, ref IAsyncResult asyncResult)
        {
            // Passes the stored flags alone, whereas the SSL client ORs in
            // PFLAG_CONNECTION_ID_IN_CONTENT for this call.
            return recvConnectPostResponse(link, flags, ref connectionId, ref connectionIdleTimeout, ref respFlags,
                                   ref asyncResult);
        }

        public bool sendReadPost(IEvsNetworkLink link, EvsHTTPOriginServer broker, int connectionId, int sequenceNumber, Hashtable customHeaders,
                                 ref IAsyncResult asyncResult)
        {
            return sendReadPost(link, broker, connectionId, sequenceNumber, customHeaders,
                                   flags, ref asyncResult);
        }
        
        public int recvReadPostResponse(IEvsNetworkLink link, ref int sequenceNumber, EvsByteBuffer dataBlock, ref AsyncHTTPMessageRecvContext context,
                                       ref int respFlags, ref IAsyncResult asyncResult)
        {
            // Passes the stored flags alone, whereas the SSL client ORs in
            // PFLAG_DATA_LENGTH_IN_CONTENT for this call.
            return recvReadPostResponse(link, ref sequenceNumber, dataBlock, ref context, flags, ref respFlags, ref asyncResult);
        }

        public void sendWritePost(IEvsNetworkLink link, EvsHTTPOriginServer broker, int connectionId, int sequenceNumber, Hashtable customHeaders,
                                    WriteBufferArray dataBlock, ref AsyncHTTPMessageSendContext context, ref IAsyncResult asyncResult)
        {
            sendWritePost(link, broker, connectionId, sequenceNumber, customHeaders, dataBlock, ref context, flags, ref asyncResult);
        }
        
        public bool recvWritePostResponse(IEvsNetworkLink link, ref AsyncHTTPMessageRecvContext context, ref int respFlags,
                                       ref IAsyncResult asyncResult)
        {
            return recvWritePostResponse(link, ref context, flags, ref respFlags, ref asyncResult);
        }

        public bool sendPingPost(IEvsNetworkLink link, EvsHTTPOriginServer broker, int connectionId,
                                 Hashtable customHeaders, ref IAsyncResult asyncResult)
        {
            return sendPingPost(link, broker, connectionId, customHeaders, flags, ref asyncResult);
        }

        public bool recvPingPostResponse(IEvsNetworkLink link, ref int respFlags, ref IAsyncResult asyncResult)
        {
            return recvPingPostResponse(link, flags, ref respFlags, ref asyncResult);
        }

        public bool sendClosePost(IEvsNetworkLink link, EvsHTTPOriginServer broker, int connectionId,
                                 Hashtable customHeaders, ref IAsyncResult asyncResult)
        {
            return sendClosePost(link, broker, connectionId, customHeaders, flags, ref asyncResult);
        }

        public bool recvClosePostResponse(IEvsNetworkLink link, ref int respFlags, ref IAsyncResult asyncResult)
        {
            return recvClosePostResponse(link, flags, ref respFlags, ref asyncResult);
        }
    }
}
