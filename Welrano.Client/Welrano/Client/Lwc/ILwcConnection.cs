namespace Welrano.Client.Lwc
{
    using System;

    using Welrano.Client;
    using Welrano.Client.IO;
    using Welrano.Client.Mgram;

    /// <summary>
    /// LWC connection.
    /// </summary>
    public interface ILwcConnection
    {
        /// <summary>
        /// Retrieve handle to this connection's parent client.
        /// </summary>
        /// <returns> Handle to the client. </returns>
        ILwcClient getClient();

        /// <summary>
        /// Initiate data flow through the connection and all its channels.
        /// </summary>
        /// <exception cref="ELwcConnectionClosedException"> Thrown if attempt to start a closed connection. </exception>
        /// <exception cref="ELwcException"> Exception thrown in the event of an error. </exception>
        void start();

        /// <summary>
        /// Retrieve handle to the connection's default channel. There is no requirement to
        /// start the connection in order to retrieve its default channel.
        /// </summary>
        /// <returns> Reference to default channel. </returns>
        ILwcChannel getDefaultChannel();

        /// <summary>
        /// Create a channel.
        /// </summary>
        /// <param name="channelId"> Channel identifier. Must be a non-zero, positive integer. </param>
        /// <exception cref="ArgumentException"> Thrown if attempt to create a channel with a channel id that's already in use. </exception>
        /// <returns> Handle to the created channel </returns>
        ILwcChannel createChannel(int channelId);

        /// <summary>
        /// Destroy a channel.
        /// </summary>
        /// <param name="channel"> Handle to channel. </param>
        void destroyChannel(ILwcChannel channel);

        /// <summary>
        /// Start/stop ping using a user specified ping interval.
        /// </summary>
        /// <param name="interval"> Interval of Ping- 0 turns off ping functionality, while -1 results in connection-specific default. </param>
        /// <exception cref="ELwcException"> Exception thrown in the event of an error. </exception>
        /// <exception cref="ELwcConnectionNotStartedException"> Thrown if attempt to set ping on a stopped connection. </exception>
        /// <exception cref="ELwcConnectionClosedException"> Thrown if attempt to set ping on a closed connection. </exception>
        void setPing(int interval);

        /// <summary>
        /// Retrieve underlying protocol specific connection. For instance, if the LWC is running over IIOS,
        /// returned value can be cast to ILwcConnection.
        /// </summary>
        /// <returns> IIOConnection </returns>
        IIOConnection getUnderlyingConnection();

        /// <summary>
        /// Retrieve connection statistics.
        /// </summary>
        /// <returns> ILwcConnectionStatistics </returns>
        ILwcConnectionStatistics getStatistics();

        /// <summary>
        /// Retrieve connection state.
        /// </summary>
        /// <returns> One of ILwcConnectionState </returns>
        int getState();

        /// <summary>
        /// Write (i.e. send) a mgram on the connection. A mgram sent in this manner is ALWAYS sent on channel 0.
        /// 
        /// This is a shortcut for <code> getDefaultChannel().write(mgram)</code>
        /// </summary>
        /// <param name="mgram"> An instance of an MGram. </param>
        /// <exception cref="ELwcConnectionNotStartedException"> Thrown if attempting to write while connection is not started. </exception>
        /// <exception cref="ELwcConnectionClosedException"> Thrown if attempting to write on a closed connection. </exception>
        /// <exception cref="ELwcException"> Lwc exception upon I/O error. </exception>
        void write(IMgram mgram);

        /// <summary>
        /// Stop data flow through the connection and all its channels.
        /// </summary>
        /// <exception cref="ELwcException"> Exception thrown in the event of an error. </exception>
        void stop();

        /// <summary>
        /// Call this method to artificially fail the connection. 
        /// For testing purposes only.
        /// </summary>
        void fail();
    }
}
