namespace Welrano.Client.IO {

    /// <summary>
    /// IIO connection that works on connection protocol with a broker.
    /// </summary>
    public interface IIOBrokerConnection : IIOConnection
    {
        /// <summary>
        /// Retrieve socket id assigned by the broker.
        /// </summary>
        /// <returns> Socket id assigned by the broker.</returns>
        long getSocketId();

        /// <summary>
        /// Returns the uid.
        /// </summary>
        string getUid();

        /// <summary>
        /// The appid.
        /// </summary>
        string getAppId();

        /// <summary>
        /// Return the clientAddr object.
        /// </summary>
        byte[] getClientAddr();

        /// <summary>
        /// Clients cert. subject name
        /// </summary>
        string getClientAddrSubject();

        /// <summary>
        /// Whether or not load balancing is enabled.
        /// </summary>
        bool isLoadBalancingEnabled();

        /// <summary>
        /// Return the parentId.
        /// </summary>
        long getParentId();

        /// <summary>
        /// The channel.
        /// </summary>
        int getChannel();

        /// <summary>
        /// Returns a string that has the host information about the URL of the broker.
        /// </summary>
        string getBrokerURL();

        /// <summary>
        /// Return broker reconnection URLs.
        /// </summary>
        string[] getBrokerReconnectURLs();

        /// <summary>
        /// Return standby broker reconnection URLs.
        /// </summary>
        string[] getStandbyBrokerReconnectURLs();
    }
}
