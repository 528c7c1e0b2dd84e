namespace Welrano.Jms.Ext
{
    /**
     * This is the Welrano JMS specific interface for a ConnectionFactory.
     * This interface extends JMS but adds more options that are specific to Welrano JMS.
     */
    public interface ConnectionFactory : Welrano.Jms.ConnectionFactory
    {
        /**
         * Returns the Broker URLs or Broker URL if set.
         * @return the broker list/url set for this connection factory.
         */
        string getUrlsOrUrl();

        /**
         * Returns the current Fault Tolerant Authentication interface implementation.
         * @return the interface implementation class name
         */
        string getLoginSPI();

        /**
         * Sets the role authentication service provider interface implementation class.
         * @param className the name of the Fault Tolerant Authentication interface
         * implementation class. Passing null would clear the previous setting.
         */
        void setLoginSPI(string className);

        /**
         * Sets the library containing the login SPI class to be used.
         * @param the name of the library.  The life of the current
         * session should be used if a dynamic library is not desired.
         */
        void setLoginSPILibrary(string libraryName);

        /**
         * Returns True by default if selector parsing will be done at the broker
         */
        bool getSelectorAtBroker();

        /**
         * To turn off selector parsing at the broker, the default is on.
         * @param flag True to have the broker parse, false to have the client parse.
         */
        void setSelectorAtBroker(bool flag);

        /**
         * Returns true by default if delivery order of durable subscriber messages is required.
         * @return true if durable subscriber messages are to be sent in order and false otherwise.
         */
        bool getDurableMessageOrder();

        /**
         * To turn on or off message order when sending messages to durable subscribers.
         * <p>
         * Normally the broker preserves delivery order of messages to a
         * durable subscriber. To allow out of order message delivery, set this
         * status variable to false. Out of order delivery is allowed for improved
         * performance in fault tolerant environments.
         *
         * @param durableSubscriberMessageOrder <br>true
         * means that the broker will send messages to the durable subscriber
         * in the order it received the messages.
         * <br>false means that the broker will allow messages to be sent to the
         * durable subscriber prior to persisting the message.
         */
        void setDurableMessageOrder(bool durableSubscriberMessageOrder);

        /**
         * Get the keep alive interval for use in a fault tolerant environment.
         * @return the ping interval in milliseconds
         * @deprecated Please use getPingIntervalLong() instead
         */
        long getPingInterval();

        /**
         * Get the keep alive interval for use in a fault tolerant environment.
         * @return the ping interval that will be used to send keep alive messages
         */
        long getPingIntervalLong();

        /**
         * Set the keep alive interval for use in a fault tolerant environment.
         * @param interval, the new time interval in milliseconds
         * @deprecated Please use setPingIntervalLong() instead
         */
        void setPingInterval(long interval);

        /**
         * Set the time interval during which the WelranoMQ client periodically
         * sends ID information to the WelranoMQ broker connected to it.
         * @param interval, the new time interval in milliseconds
         */
        void setPingIntervalLong(long interval);

        /**
         * Returns the monitor interval used by the routing node, in milliSec.
         */
        int getMonitorInterval();

        /**
         * Refresh the monitor interval used by the routing node. The routingNodeMonitorInterval
         * property on the broker i.e. broker.properties will determine the most frequent
         * occurence of thread pings. A default of 30000 millisec is used, if the value is not specified
         * in the broker property.
         * The value specified will determine the frequency of pings with which routing node from
         * this client will access the broker for statistical update.
         * @param interval, in milliSec
         */
        void setMonitorInterval(int interval);

        /**
         * Returns whether the connection attempts link loss reestablishment.
         * @return true if reconnect on link loss is attempted
         */
        bool getFaultTolerant();

        /**
         * Sets whether the connection attempt link loss reestablishment.
         *
         * @param faultTolerant a boolean indicating whether the connection should
         * reestablish the connection upon link loss
         */
        void setFaultTolerant(bool faultTolerant);

        /**
         * Returns the timeout period used when the connection attempts link loss reestablish
         * with a broker.
         * @return the timeout period in seconds
         */
        int getFaultTolerantReconnectTimeout();

        /**
         * Sets the timeout period used when the connection attempts link loss
         * reestablish with a broker.
         * @param seconds the timeout period in seconds
         */
        void setFaultTolerantReconnectTimeout(int seconds);

        /**
         * Return the timeout period used when the connection initially
         * attempts establish with a broker.
         * @return the timeout period in seconds
         */
        int getInitialConnectTimeout();

        /**
         * Sets the timeout period used when the connection initially
         * attempts establish with a broker.
         *
         * @param seconds the timeout period in seconds
         */
        void setInitialConnectTimeout(int seconds);

        /**
         * Returns the transaction buffer size on the client.
         * @return the transaction buffer size on the client
         */
        long getClientTransactionBufferSize();

        /**
         * Sets the transaction buffer size at the client.
         *
         * @param size the client transaction buffer size
         */
        void setClientTransactionBufferSize(long size);

        /**
         * Returns the flow to disk setting on the client.
         * @return the flow to disk setting on the client
         */
        int getFlowToDisk();

        /**
         * Sets the flow to disk property to override the settings
         * at the broker.
         * <p>
         * @param flag the client flow to disk flag
         * There  where usePrioritySetting_None and Use_Broker_Setting both means
         * "use the setting from the broker". When the setMessageOrder(true) is used
         * on Welrano.Jms.Ext.ConnectionFactory, the flowToDisk persistence setting is
         * overridden.  When this behavior occurs logging to failure exception log will occur
         * if the persistence setting is not using the broker setting.
         */
        void setFlowToDisk(int flag);

        /**
         * Returns the setting of loadBalancing flag.
         * @return true if loadBalancing flag is on otherwise false.
         */
        bool getLoadBalancing();

        /**
         * Returns the boolean representation of loadBalancing flag.
         * @return true if loadBalancing flag is on otherwise false.
         */
        bool getLoadBalancingBoolean();

        /**
         * Sets the flag to enable/disable the connection load balancing.
         * In CUC's InitialContext setting this flag to true has no effect
         * because in CUC all the connections created have loadBalancing flag
         * on.
         *
         * @param loadBalancing A boolean value determing whether connection
         * load balancing should be on or not.
         * It is deprecated, it is here for backward compatibility reasons.
         */
        void setLoadBalancing(bool loadBalancing);

        /**
         * Sets the flag to enable/disable the connection load balancing.
         * In CUC's InitialContext setting this flag to true has no effect
         * because in CUC all the connections created have loadBalancing flag
         * on.
         *
         * @param loadBalancing A boolean value determing whether connection
         * load balancing should be on or not.
         */
        void setLoadBalancingBoolean(bool loadBalancing);

        /**
         * Returns the comma separated URLs being used for the connection.
         * @return a string of the URLs used in the connection.
         */
        string getConnectionURLs();

        /**
         * Set the tiebreaker list used for the connection.  The format for
         * the URL list is a comma-separated list of URLs, such as
         * URLs:tcp://broker1:2506,tcp://broker2:2506.
         * This method is used internally to registered new connections
         * based upon notifications from the router.  It is included
         * as a public API for completeness.
         * @param brokerList the list of URLs to be used in tiebreaker order
         */
        void setConnectionURLs(string brokerList);

        /**
         * Returns the setting of sequential flag.
         * @return true if sequential flag is on otherwise false.
         */
        bool getSequential();

        /**
         * Returns the boolean representation of sequential flag.
         * @return true if sequential flag is on otherwise false.
         */
        bool getSequentialBoolean();

        /**
         * Sets the flag to specify whether the tiebreaker list is to
         * be used sequentially or in round-robin fashion.  The default
         * is false (the RoundRobin or CUC mode)/
         * @param sequential true to use the list in sequential order, false for round-robin.
         * It is deprecated, it is here for backward compatibility reasons.
         */
        void setSequential(bool sequential);

        /**
         * Sets the flag to specify whether the tiebreaker list is to
         * be used sequentially or in round-robin fashion.  The default
         * is false (the RoundRobin or CUC mode)/
         * @param sequential true to use the list in sequential order, false for round-robin.
         */
        void setSequentialBoolean(bool sequential);

        /*
         * 	For internal use.  This property is normally used by experts.
         * Default value (1) means that broker will send messages to
         * persistent subscriber by doing 2-phase persistence.
         * When set to anything but default value (1) broker will
         * disable persistence and send messages immediately after
         * receiving them. Even if messages will be persisted later
         * this can cause some relative ordering to be destroyed.
         * YOU SHOULD NOT CHANGE IT.
         *
         * @return persistentDelivery
         * @deprecated Use DurableMessageOrder instead.
         */
        bool getPersistentDelivery();

        /// <summary>
        /// Same bool result as getPersistentDelivery under a Boolean-named getter. The note on
        /// getPersistentDelivery describes the flag, and points to DurableMessageOrder as the
        /// setting to use instead.
        /// </summary>
        bool getPersistentDeliveryBoolean();

        /*
         * 	For internal use.  This property is normally used by experts.
         * Default value (1) means that broker will send messages to
         * persistent subscriber by doing 2-phase persistence.
         * When set to anything but default value (1) broker will
         * disable persistence and send messages immediately after
         * receiving them. Even if messages will be persisted later
         * this can cause some relative ordering to be destroyed.
         * YOU SHOULD NOT CHANGE IT.
         *
         * @param int persistentDelivery
         * @deprecated Use DurableMessageOrder instead.
         */
        void setPersistentDelivery(bool persistentDelivery);

        /// <summary>
        /// Boolean-named form of setPersistentDelivery. Per the note above, keeping the default
        /// gives two-phase persistence to durable subscribers; moving off it sends messages as soon
        /// as they arrive and can break their relative order even if they are persisted later.
        /// </summary>
        void setPersistentDeliveryBoolean(bool persistentDelivery);

        /**
         * Returns the message prefetch count setting of this connection factory.
         * @return the prefetch message count
         */
        int getPrefetchCount();

        /// <summary>
        /// Integer-named form of getPrefetchCount with the same int result. setPrefetchCount is
        /// kept only for backward compatibility, so new code can use this pair.
        /// </summary>
        int getPrefetchCountInteger();

        /**
         * Sets the number of messages the client will prefetch from
         * the broker.
         * @param count the number to prefetch
         * The deprecated method setPrefetchCount(int) is here for
         * backward compatibility reasons.
         */
        void setPrefetchCount(int count);

        /// <summary>
        /// Counterpart of setPrefetchCount. The count applies to every consumer from this factory;
        /// Ext.MessageConsumer has its own setPrefetchCount for a single consumer.
        /// </summary>
        void setPrefetchCountInteger(int count);

        /**
         * Returns the message prefetch threshold setting for this connection factory.
         * @return the message prefetch threshold
         */
        int getPrefetchThreshold();

        /// <summary>
        /// Integer-named form of getPrefetchThreshold. The threshold has no effect unless client
        /// prefetch is on, so read it together with the prefetch count.
        /// </summary>
        int getPrefetchThresholdInteger();

        /**
         * Sets the number of messages to prefetch prior to acknowledging them.
         * This property is only used when client prefetch is turned on.
         */
        void setPrefetchThreshold(int val);

        /// <summary>
        /// Counterpart of setPrefetchThreshold. A single consumer can set its own threshold through
        /// Ext.MessageConsumer.setPrefetchThreshold.
        /// </summary>
        void setPrefetchThresholdInteger(int val);

        /**
         * Returns the default transaction (ExplicitAcksMode) batch size.
         * This value is used for transactions (SESSION_TRANSACTED) when
         * the batch size is not specified on the session.
         * @return the batch size used for implicit transaction acknowledges.
         */
        int getDefaultTxnBatchSize();

        /// <summary>
        /// Integer-named form of getDefaultTxnBatchSize. It applies only to SESSION_TRANSACTED
        /// sessions, value 0 in SessionMode, that set no batch size of their own.
        /// </summary>
        int getDefaultTxnBatchSizeInteger();

        /**
         * Default for session acknowledgement is to process after every message.
         * This sets the default batch size for transaction acknowlegement
         * (SESSION_TRANSACTED).
         * @param size the acknowledge and forward batch size
         */
        void setDefaultTxnBatchSize(int size);

        /// <summary>
        /// Counterpart of setDefaultTxnBatchSize. With no batch size, acknowledgement follows every
        /// message; a larger value acknowledges in batches of that many.
        /// </summary>
        void setDefaultTxnBatchSizeInteger(int val);

        /**
         * Sets the client certificate information in the connection factory.
         * @param certStoreType the client certificate store type.
         * @param certStoreName the client certificate store name; used only for
         * Windows CAPI certificate store type. Specify null for other store types.
         * @param certSearchPolicy the client certificate search policy; used only
         * for Windows CAPI certificate store type. This value is ignored for other
         * store types. Specify any value less than 0 (0<).
         * @param certStoreInfo the client certificate store type specific information.
         */
        void setSSLCertificate(int certStoreType, string certStoreName, int certSearchPolicy, object certStoreInfo);

        /**
         * Sets a list of SSL certificate common names in the connection factory.
         * Multiple common names must be separated by a semicolon ';'.
         * @param commonName the common name(s)
         */
        void setSSLCommonName(string commonName);

        /**
         * Sets the client side HTTP proxy information.
         * @param the HTTP proxy server host
         * @param the HTTP proxy server port
         * @param the HTTP proxy tunnel flag; specify true to use the HTTP proxy
         * server in tunnelling mode and false otherwise.
         */
        void setHTTPProxyInfo(string proxyHost, int proxyPort, bool proxyTunnel);

        /**
         * Sets the client's credentials used in communicating with the HTTP proxy
         * server or the HTTP tunnel server.
         * @param flag indicating whether the credentials are used for
         * proxy server (true) or tunnel server (false).
         * @param scheme the HTTP authentication scheme.
         * @param credentials the user name, password, and domain name.
         */
        void setHTTPCredentials(bool proxyAuth, int authScheme, object credentials);

        /**
          * Returns the brokerURL property
          * @return brokerURL, the broker URL value
          */
        string getBrokerURL();

        /** Sets the brokerURL property
          * @param brokerURL the broker URL value
          */
        void setBrokerURL(string url);

        /**
         * Returns the connect ID
         * @return newConnectID the connect ID
         * (routing node name + time stamp)
         */
        string getConnectID();
    
        /**
         * Sets the connect ID of the connection.  The format is:
         *       Routing Node Name: _ConnectID / _deleted /
         *       MonotonicallyIncreasingName / OriginalRoutingNodeName / TimeStamp|
         *       ThreadID|SocketID|Generation
         * <p>
         * Example:
         * <p>
         * jam:_ConnectID/_deleted/MRSTest/LocalNode/975622859013|867|0|0
         *
         * @param newConnectID the new Connection ID to set
         */
        void setConnectID(string connectID);

        /**
         * Returns the default user property
         * @return defaultUser, the default user for authentication
         */
        string getDefaultUser();

        /** Sets the default user property
         * @param defaultUser the user name for default authentication
         */
        void setDefaultUser(string user);

        /**
         * Returns the default password property
         * @return defaultPassword, the password for default authentication
         */
        string getDefaultPassword();

        /** Sets the defaultPassword property
         * @param defaultPassword the password for authentication
         */
        void setDefaultPassword(string password);

        /**
         * Returns the broker host name to connect to.
         * @return defaultBrokerHostName
         */
        string getBrokerHostName();

        /** Sets the broker host name to connect to.
         * @param the host name value
         */
        void setBrokerHostName(string hostname);

        /**
         * Returns the default broker connecting protocol value.
         * @return defaultBrokerProtocol
         */
        string getBrokerProtocol();

        /** Sets the default broker connecting protocol value.
         * @param the protocol value to use as the default
         */
        void setBrokerProtocol(string protocol);

        /**
         * Returns the default broker port number to connect to.
         * @return defaultBrokerPort
         */
        int getBrokerPort();

        /** Sets the default broker port number to connect to.
         * @param the port number to use for the default port
         */
        void setBrokerPort(int port);

        /**
         * Returns the default clientID setting.
         * @return clientID by default
         */
        string getClientID();

        /**
         * Sets the ClientID used by durable subscriber connections.
         * @param clientID the client ID
         */
        void setClientID(string clientID);
    }
}
