namespace Welrano.Client.Evs.Cs.Nwlink
{
    using System;
    
    using Welrano.Client.Evs;
    
    /// <summary>
    /// Interface to EVS Native Network Interface.
    /// </summary>
    /// <remarks>
    /// Note that return exceptions are not EvsBaseException, but rather more specific
    /// exception types:
    /// 
    /// EvsAddressNotFoundException     - Remote IP address not found
    /// EvsConnectionRefusedException   - Server refused connection
    /// EvsSocketTimeoutException       - Connection timed out
    /// EvsSocketClosedException        - Connection is closed
    /// EvsIOException                  - All other errors
    /// EvsConnectionResetException     - Connection reset by peer
    /// 
    /// See comments for connect(), accept(), read() and write() for details about which of these
    /// exceptions can be thrown by the various members.
    /// </remarks>
    public interface IEvsNetworkLink
    {
        /// <summary>
        /// Returns the native network link type.
        /// </summary>
        int getType();

        /// <summary>
        /// Connect to the broker host.
        /// </summary>
        /// <param name="asyncResult">
        /// null         - Synchronous operation
        /// else Non-null - Asynchronous operation; if connect operation does not complete then asyncResult will not be null at return.
        /// </param>
        /// <returns>
        /// true  - Operation is completed
        /// </returns>
        bool connect(ref IAsyncResult asyncResult);

        /// <summary>
        /// Accept a connection
        /// </summary>
        /// <param name="asyncResult">
        /// null         - Synchronous operation
        /// else Non-null - Asynchronous operation; if accept operation does not complete then asyncResult will not be null at return.
        /// </param>
        /// <returns>
        /// The accepted network link.
        /// </returns>
        IEvsNetworkLink accept(ref IAsyncResult asyncResult);

        /// <summary>
        /// Receive bytes from connection.
        /// </summary>
        /// <param name="buffer"> Inbound buffer </param>
        /// <param name="asyncResult"> null - Synchronous operation
        ///                          else Non-null - Asynchronous operation; if recv operation does not complete then asyncResult will not be null at return </param>
        /// <exception cref="EvsSocketTimeoutException"> - if recv timeoutElapsed gets beyond recv_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        /// <returns> &gt; 0 operation is completed; return bytes recv'ed </returns>
        /// <returns> == 0 operation is completed; connection closed locally and gracefully </returns>
        /// <returns> &lt; 0 asynchronous operation </returns>
        int read(EvsByteBuffer buffer, ref IAsyncResult asyncResult);

        /// <summary>
        /// Send bytes from buffer array through connection.
        /// </summary>
        /// <param name="array"> List of buffers to send </param>
        /// <param name="asyncResult"> null - Synchronous operation
        ///                          else Non-null - Asynchronous operation; if send operation does not complete then asyncResult will not be null at return </param>
        /// <exception cref="EvsSocketTimeoutException"> - if send timeoutElapsed gets beyond send_timeout </exception>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        /// <returns> &gt;= 0 operation is completed; return bytes sent </returns>
        /// <returns> &lt; 0 asynchronous operation </returns>
        long write(WriteBufferArray array, ref IAsyncResult asyncResult);

        /// <summary>
        /// Close connection in gentle way.
        /// </summary>
        /// <exception cref="EvsSocketClosedException"> - if connection is closed </exception>
        /// <exception cref="EvsIOException"> - if other problems </exception>
        void close();
    }
}
