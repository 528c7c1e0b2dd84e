namespace Welrano.Client.Evs.Cs.Nwlink.Http
{
    using System;
    using System.Collections;
    
    using Welrano.Client.Evs.Cs.Nwlink;

    /// <summary>
    /// Interface to EVS Native HTTP Client.
    /// </summary>
    public interface IEvsHTTPBrokerClient
    {
        /// <summary>
        /// Sets up HTTP/1.y header and send POST message to HTTP tunneling protocol broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="broker"> URL of broker. </param>
        /// <param name="customHeaders"> Hashtable containing custom headers. </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        bool sendConnectPost(
            IEvsNetworkLink link,
            EvsHTTPOriginServer broker, 
            Hashtable customHeaders, 
            ref IAsyncResult asyncResult);

        /// <summary>
        /// Receives HTTP CONNECT response from HTTP tunneling protocol broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="connectionId"> Connection identifier determined by broker. </param>
        /// <param name="connectionIdleTimeout"> Determined by the broker </param>
        /// <param name="respFlags"> Returned HTTP response code </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        bool recvConnectPostResponse(
            IEvsNetworkLink link,
            ref int connectionId,
            ref int connectionIdleTimeout,
            ref int respFlags,
            ref IAsyncResult asyncResult);

        /// <summary>
        /// Sets up HTTP/1.y header and sends HTTP tunneling protocol READ request to broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="broker"> URL of broker. </param>
        /// <param name="connectionId"> Connection identifier determined by broker. </param>
        /// <param name="sequenceNumber"> Number embedded in message header usd for clients kernel </param>
        /// <param name="customHeaders"> Hashtable containing custom headers. </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        bool sendReadPost(
            IEvsNetworkLink link,
            EvsHTTPOriginServer broker, 
            int connectionId, 
            int sequenceNumber, 
            Hashtable customHeaders, 
            ref IAsyncResult asyncResult);

        /// <summary>
        /// Receives the response from a HTTP read post to broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="sequenceNumber"> Number embedded in message header used for clients kernel </param>
        /// <param name="dataBlock"> Byte array containg response data. </param>
        /// <param name="context"> Context used for asynchronous processing. </param>
        /// <param name="respFlags"> Returned HTTP response code </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        /// <returns> &lt; 0 If response is incomplete and another recv() is required; Use asyncResult parameter for asynchronous operation </returns>
        /// <returns> &gt;= 0 If response has been fully received; Value indicates number of data bytes received </returns>
        int recvReadPostResponse(
            IEvsNetworkLink link,
            ref int sequenceNumber,
            EvsByteBuffer dataBlock, 
            ref AsyncHTTPMessageRecvContext context, 
            ref int respFlags, 
            ref IAsyncResult asyncResult);

        /// <summary>
        /// Sets up HTTP/1.y header and sends HTTP tunneling protocol WRITE request to broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="broker"> URL of broker. </param>
        /// <param name="connectionId"> Connection identifier determined by broker. </param>
        /// <param name="sequenceNumber"> Number embedded in message header used for clients kernel </param>
        /// <param name="customHeaders"> Hashtable containing custom headers. </param>
        /// <param name="dataBlock"> Byte array containg response data. </param>
        /// <param name="context"> Context used for asynchronous processing. </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        /// <returns> No return value </returns>
        void sendWritePost(
            IEvsNetworkLink link,
            EvsHTTPOriginServer broker, 
            int connectionId, 
            int sequenceNumber, 
            Hashtable customHeaders, 
            WriteBufferArray dataBlock, 
            ref AsyncHTTPMessageSendContext context, 
            ref IAsyncResult asyncResult);

        /// <summary>
        /// Receives HTTP WRITE response from HTTP tunneling protocol broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="recvContext"> Context used for asynchronous processing. </param>
        /// <param name="respFlags"> Returned HTTP response code </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        bool recvWritePostResponse(
            IEvsNetworkLink link,
            ref AsyncHTTPMessageRecvContext recvContext,
            ref int respFlags, 
            ref IAsyncResult asyncResult);

        /// <summary>
        /// Sets up HTTP/1.y header and sends HTTP tunneling protocol PING request to broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="broker"> URL of broker. </param>
        /// <param name="connectionId"> Connection identifier determined by broker. </param>
        /// <param name="customHeaders"> Hashtable containing custom headers. </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        bool sendPingPost(
            IEvsNetworkLink link, 
            EvsHTTPOriginServer broker, 
            int connectionId, 
            Hashtable customHeaders, 
            ref IAsyncResult asyncResult);

        /// <summary>
        /// Receives HTTP PING response from HTTP tunneling protocol broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="respFlags"> Returned HTTP response code </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        bool recvPingPostResponse(IEvsNetworkLink link, ref int respFlags, ref IAsyncResult asyncResult);

        /// <summary>
        /// Sets up HTTP/1.y header and sends HTTP tunneling protocol CLOSE request to broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="broker"> URL of broker. </param>
        /// <param name="connectionId"> Connection identifier determined by broker. </param>
        /// <param name="customHeaders"> Hashtable containing custom headers. </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        bool sendClosePost(
            IEvsNetworkLink link, 
            EvsHTTPOriginServer broker, 
            int connectionId, 
            Hashtable customHeaders, 
            ref IAsyncResult asyncResult);

        /// <summary>
        /// Receives HTTP CLOSE response from HTTP tunneling protocol broker.
        /// </summary>
        /// <param name="link"> Connection identifier for EVS network link. </param>
        /// <param name="respFlags"> Returned HTTP response code </param>
        /// <param name="asyncResult"> </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        bool recvClosePostResponse(IEvsNetworkLink link, ref int respFlags, ref IAsyncResult asyncResult);
    }
}
