namespace Welrano.Client.IO
{
    using System;

    using Welrano.Client;
    using Welrano.Client.Evs;
    using Welrano.Client.Evs.Cs;
    using Welrano.Client.Mgram;
    
    /// <summary>
    /// I/O connection interface.
    /// </summary>
    public interface IIOConnection
    {
        /// <summary>
        /// Determines if the connection is threaded or not.
        /// </summary>
        /// <returns>
        /// true if it's threaded, false if it isn't.
        /// </returns>
        bool isThreaded();

        /// <summary>
        /// Retrieve connection statistics.
        /// </summary>
        /// <returns> An instance of IIOConnectionStatistics. </returns>
        IIOConnectionStatistics getStatistics();

        /// <summary>
        /// Used by the client application to make a connection request once the IIOConnection object is initialized (not as an accepting channel.)
        /// </summary>
        /// <exception cref="EIOException"> If attempting to close an accepting channel. Shouldn't happen. </exception>
        void connect();

        /// <summary>
        /// Used by the client application to listen for a client connect request.
        /// </summary>
        /// <param name="timeout"> The time (in millisecs) to wait for accept.</param>
        /// <returns> New connection object if a client responds to the accept. </returns>
        /// <remarks>
        /// Specifying zero as the timeout parameter indicates that the accept operation will block indefinitely.
        /// </remarks>
        /// <exception cref="EIOException">If an error occurred during this call.</exception>
        IIOConnection accept(int timeout);

        /// <summary>
        /// Starts a round of reading.
        /// </summary>
        /// <param name="dispatcher">
        /// The IIOS event dispatcher to post messages to.
        /// </param>
        /// <param name="handler">
        /// The data handler for any mgrams read.
        /// </param>
        /// <exception cref="EIOException">If read was unsuccessful.</exception>
        void read(IEvsDispatcher dispatcher, IIOConnectionMgramHandler handler);

        /// <summary>
        /// Writes an Mgram to the IOS kernel.
        /// </summary>
        /// <param name="mgram"> Protocol message to send. </param>
        /// <param name="flushContext"> Optional flush context. </param>
        /// <exception cref="EIOException"> If write was unsuccessful. </exception>
        /// <exception cref="EIOFlushPendingException"> If returned context indicates that flush is required before providing a new mgram for write. </exception>
        void write(IMgram mgram, AsyncFlushContext flushContext);

        /// <summary>
        /// Flushes the buffered Mgrams in association with this IIOConnection.
        /// </summary>
        /// <param name="flushContext"> Optional flush context. </param>
        void flush(AsyncFlushContext flushContext);

        /// <summary>
        /// Returns true if we are still receiving mgrams. The client typically polls on isRecvOpen in his while loop. 
        /// </summary>
        /// <remarks>
        /// See usWaitForMgr() and usNBWaitForMgr() as well. Those functions are for testing 
        /// purposes. End users should use the return values and exceptions thrown by usWrite(), usFlush(),
        /// usWaitForMgr() and usNBWaitForMgr() and also isRecvOpen().
        /// </remarks>
        /// <returns> True if connection is still open, false if the client should disconnect. </returns>
        /// <exception cref="EIOException">If isRecvOpen was unsuccessful.</exception>
        bool isInboundStreamOpen();

        /// <summary>
        /// Closes this connection.
        /// </summary>
        void close();

        /// <summary>
        /// Sets up the security negotiation information between the client
        /// and the broker.
        /// </summary>
        /// <param name="cipherSuite">
        /// Encryption and MAC algorithms to be used on the connection.
        /// </param>
        /// <param name="sessionKey">
        /// Symmetric encryption key.
        /// </param>
        /// <param name="digestKey">
        /// Symmetric MAC key.
        /// </param>
        /// <exception cref="ArgumentException">If keys' length is incorrect.</exception>
        void setupSecurityContext(Welrano.Client.Security.Cs.CipherSuite cipherSuite,
                                  byte[]                          sessionKey,
                                  byte[]                          digestKey);

        /// <summary>
        /// Returns the sender-side message protection context.
        /// </summary>
        Welrano.Client.Security.Cs.IMessageProtection getSenderMessageProtection();
    }
}
