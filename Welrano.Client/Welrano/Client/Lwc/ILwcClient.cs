namespace Welrano.Client.Lwc
{
    using System;

    using Welrano.Client;
    using Welrano.Client.IO;
    using Welrano.Client.Evs;

    /// <summary>
    /// Top level entity in the lightweight client framework. The Lightweight Client
    /// maintains all its connections through an ILwcClient handle.
    /// </summary>
    public interface ILwcClient
    {
        /// <summary>
        /// Acquire the dispatcher on this thread. Only call this API from the dispatch thread.
        /// </summary>
        void acquire();

        /// <summary>
        /// Retrieve a handle to the event dispatcher in use by the LWC client.
        /// </summary>
        IEvsDispatcher getDispatcher();

        /// <summary>
        /// Retrieve client statistics.
        /// </summary>
        /// <returns> An ILwcClientStatistics object. </returns>
        ILwcClientStatistics getStatistics();

        /// <summary>
        /// Add an IIOConnection connection to this wrapper.
        /// </summary>
        /// <param name="id"> Optional identifier. </param>
        /// <param name="ioconnection"> An I/O connection, established through the IIOS framework. </param>
        /// <param name="dropHandler"> An instance of a connection drop handler. </param>
        /// <exception cref="ELwcException"> Exception if method fails. </exception>
        /// <returns> Handle to the Light Weight Connection instance. </returns>
        ILwcConnection addConnection(string id, IIOConnection ioconnection, ILwcConnectionDropHandler dropHandler);

        /// <summary>
        /// Delete an IIOConnection connection from this wrapper.
        /// </summary>
        /// <param name="connection"> Reference to a LWC Connection instance. </param>
        void removeConnection(ILwcConnection connection);

        /// <summary>
        /// Dispatch events from underlying connections.
        /// </summary>
        /// <param name="timeout"> A timeout value to wait for i/o events before returning to the caller. </param>
        /// <exception cref="ELwcException"> Exception when communication problem occurs with a connection. </exception>
        void dispatch(int timeout);
    }
}
