namespace Welrano.Client.Evs.Cs.Nwlink.Http.Proxy
{
    using System;
    using System.Collections;
    
    using Welrano.Client.Evs.Cs.Nwlink;

    /// <summary>
    /// Interface to EVS Native HTTP Proxy
    /// </summary>
    /// <remarks>
    /// Currently only implements CONNECT
    /// </remarks>
    public interface IEvsHTTPProxyClient
    {
        /// <summary>
        /// Set up HTTP/1.y header and send HTTP CONNECT request to proxy.
        /// </summary>
        /// <param name="link"> Network link ID </param>
        /// <param name="broker"> Broker originating server</param>
        /// <param name="customHeaders"> Custom headers </param>
        /// <param name="asyncResult"> Container containing result information </param>
        /// <exception cref="EvsSocketTimeoutException"> if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> if connection is closed </exception>
        /// <exception cref="EvsIOException"> if other problems </exception>
        /// <returns> 'true' if write completes, else 'false' </returns>
        bool sendConnect(
            IEvsNetworkLink link, 
            EvsHTTPOriginServer broker, 
            Hashtable customHeaders, 
            ref IAsyncResult asyncResult);
 
        /// <summary>
        /// Receives HTTP CONNECT response from proxy.
        /// </summary>
        /// <param name="link"> Network read handle </param>
        /// <param name="respFlags"> Response received </param>
        /// <param name="asyncResult"> Result container </param>
        /// <exception cref="EvsSocketTimeoutException"> if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> if connection is closed </exception>
        /// <exception cref="EvsIOException"> if other problems </exception>
        /// <returns> 'true' if read completes, else 'false' </returns>
        bool recvConnectResponse(
            IEvsNetworkLink link,
            ref int respFlags,
            ref IAsyncResult asyncResult);
    }
}
