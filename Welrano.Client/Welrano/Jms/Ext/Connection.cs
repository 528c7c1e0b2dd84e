namespace Welrano.Jms.Ext
{
    /// <summary>
    /// Adds broker URL, fault-tolerance and connect-ID details to the base connection. The states
    /// named for getConnectionState are the Constants connection states, which also define FAILED
    /// (2) between RECONNECTING and CLOSED. setPingInterval here replaces the factory's ping
    /// interval for this connection only, and only before the connection is used.
    /// </summary>
    public interface Connection : Welrano.Jms.Connection
    {
        /**
         * Returns the BrokerURL for the connection. This corresponds to the current
         * Broker URL that this object is using to make connections.
         * @return the Broker URL.
         */
        string getBrokerURL();

        /**
         * Returns a standby broker URLs that a client has used to reconnect to a
         * broker after a fail-over.
         * @return an array of reconnect URLs.
         */
        string[] getStandbyBrokerReconnectURLs();

        /**
         * Returns the broker URLs that a client has used to reconnect to a broker
         * after a fail-over.
         * @return an array of reconnect URLs.
         */
        string[] getBrokerReconnectURLs();

        /**
         * Returns the routing name for the connection. This returns what ever name
         * was passed to the connection factory. If the name was not passed, this
         * will return null.
         * @return the routing name for the connection, null if it has not been set.
         */
        string getRoutingNodeName();

        /**
         * Returns the state for the connection.
         * <p>
         * The state is only of interest if the connection factory was configured for
         * fault tolerance.
         * <p>
         * The possible states are ACTIVE, RECONNECTING, and CLOSED.
         * @return an int corresponding to the connection state
         */
        int getConnectionState();

        /**
         * Sets a listener that will receive connection state change messages.
         * @param listener the connection state change listener
         */
        void setConnectionStateChangeListener(ConnectionStateChangeListener listener);

        /**
         * Returns the listener that receives connection state change messages.
         * @return the connection state change listener
         */
        ConnectionStateChangeListener getConnectionStateListener();

        /**
         * Returns whether the connection will try to reestablish on a link loss.
         * @return true if it will try to reestablish on a link loss, false otherwise
         */
        bool isFaultTolerant();

        /**
         * The WelranoMQ client may be used in a secure environment.
         * @return <CODE>true</CODE> if the WelranoMQ client is being used
         * in a secure envirionment, else <CODE>false</CODE>.
         */
        bool isSecure();

        /**
         * Returns the connect ID of the connection.
         * @return the connect ID
         */
     string getConnectID();

        /**
         * Returns the name used by a connection to authenticate with the broker
	 * @return userName used by the connection object to authenticate with the
	 * broker.
         */
	string getUsername();

	/**
	 * Set the time interval during which the WelranoMQ client periodically
	 * sends ID information to the WelranoMQ broker connected to it.  This
	 * method should only be called before the Connection is used.
	 * The value supplied will override any setting that may have been
	 * set on the ConnectionFactory that created this Connection.
	 *
	 * @param interval, the new time interval in milliseconds
	 */
	void setPingInterval(long interval);
    
  }
}
