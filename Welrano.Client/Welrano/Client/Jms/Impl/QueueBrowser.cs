namespace Welrano.Client.Jms.Impl
{
    using System;
    using System.Collections;
    using System.Threading;
    using Welrano.Client;
    using Welrano.Client.IO.Broker;
    using Welrano.Client.Jms.IO;
    using Welrano.Client.Jms;
    using Welrano.Client.Mgram;
    using Welrano.Client.SonicSystem;
    using Welrano.Client.Util;
    using Welrano.Jms;
    using Welrano.Jms.Ext;

    /// <summary>
    /// This is a QueueBrowser implementation
    /// <P>
    /// </summary>
    [CLSCompliant(false)]
	public class QueueBrowser : Welrano.Jms.Ext.QueueBrowser, Welrano.Jms.QueueBrowser
    {
        // private attribute

	    private String                          m_appid;
        
	    private String                          m_uid;
        private IOBrokerConnection              m_brokerConnection;

    
        // private attribute  
        private Session                         m_jsession                            = null;
        private Welrano.Jms.Queue                 m_jqueue                                = null;
        private string                          m_queueName                         = null;
        internal BrowseMessagesQueue            m_rxQueue                               = null;
        private string                          m_selectorString                      = null;
        private Connection                      m_jconnection                         = null;
        private int                             m_outstandingRequested                = 0;
        private int                             m_prefetchThreshold                   = 0;
        private int                             m_prefetchCount                       = 1;
        private bool                            m_closing                             = false;
        private bool                            m_closedByReconnect                   = false;
        internal bool                           m_endOfBrowse                         = false;
        private JIOChannel                      m_ioChannel                           = null;
        private IMgram                          m_getMgram                            = null;
        private bool                            m_started                             = false;
        internal IJIOChannelMgramEnqueueListener     m_ioChannelMgramEnqueueListener       = null;
        private QueueBrowserMgramSubjectDispatcher m_QueueBrowserMgramSubjectDispatcher = null;

        public static String JMS_QUEUE_BROWSER_APPID_SUFFIX = "$QB$";

        /////////////////////////////////////////////////////////////////////


        /// <summary>
        /// Constructor method for queue browser.
        /// </summary>

        public QueueBrowser(Session session, Welrano.Jms.Queue queue) : this(session, queue, null) { }

        /// <summary>
        /// Create a QueueBrowser.
        /// applicatuibs shouldn't invoke on this method directly;
        /// instead invoke Session.createBrowser() methods
        /// </summary>
        public QueueBrowser(Session session, Welrano.Jms.Queue queue, string messageSelector)
        {
            if (queue == null)
            {
                throw new InvalidDestinationException(SonicSystem.prAccessor.getString("DEST_Q_NULL"));
            }
            JIOConnection jioConn = null;
            m_rxQueue       = new BrowseMessagesQueue(this);
            m_jqueue          = queue;
            m_jsession        = session;
            m_jconnection     = session.m_connection;
            jioConn         = m_jconnection.m_jioConnection;

            m_brokerConnection = (IOBrokerConnection) m_jconnection.m_ioChannel.m_brokerConnection;

            // check and see if this is a remote queue creation
            String routingName = DestUtil.getRoutingName(queue);
            String routingNodeName = m_brokerConnection.getRoutingNodeName();
            if ((routingName != null) && (! routingName.Equals(routingNodeName)) && (! routingName.Equals("")))
            {
                throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("QUEUEBROWSER_CANNOT_USE_REMOTE_QUEUE"));
            }
            
            String appid = m_brokerConnection.getAppId();
            m_ioChannel =  jioConn.createChannel(appid+JMS_QUEUE_BROWSER_APPID_SUFFIX,
                                 m_jsession.convertJMSAckModeToChannelAckMode(m_jsession.getAcknowledgeMode(), 
                                                                                m_jsession.getTransactedFlag()),
                                    true);
          
            m_ioChannelMgramEnqueueListener = new QueueBrowserIOChannelMgramEnqueueListener(m_jsession, this);
            
            m_ioChannel.setMgramEnqueueListener(m_ioChannelMgramEnqueueListener);
            m_ioChannel.setStateChangeListener(new QueueBrowserStateChangeHandler(this));
    
            m_selectorString = messageSelector;
            m_queueName = DestUtil.getDestinationName(m_jqueue);
            String deliverySubject = getQueueBrowserDeliverySubject(m_queueName);
            
            m_ioChannel.deliveryStart();
            m_started = false;

            try
            {
                ////////////////////////////////////////////////
                // create subscription for message Delivery
                ////////////////////////////////////////////////
                m_ioChannel.createSubscription(deliverySubject, false, null, false, false, 0, -1);
                         
                ////////////////////////////////////////////////
                // send open Browser admin request to broker
                ////////////////////////////////////////////////
                sendQueueBrowserOpenRequest(m_selectorString);
    
                ////////////////////////////////////////////////
                //create Subscription for endOfBrowse notification
                ////////////////////////////////////////////////
                String endOfBrowseSubject = generateEndOfBrowseSubject();
                m_ioChannel.createSubscription(endOfBrowseSubject, false, null, false, false, 0, -1);
                m_QueueBrowserMgramSubjectDispatcher = new QueueBrowserMgramSubjectDispatcher(this);
                m_ioChannel.registerSubjectDispatcher(endOfBrowseSubject, m_QueueBrowserMgramSubjectDispatcher);

                m_jsession.AddQueueBrowser(this);

                ////////////////////////////////////////////////
                // send first Get Request to broker
                ////////////////////////////////////////////////
                prepareGetRequest();
                sendGetRequest();
            }
            
            catch (SonicSystem.ESecurityPolicyViolation e0)
            {
                cleanupChannel();
                throw JMSExceptionUtil.createJMSSecurityException(e0);
            }
            catch (SonicSystem.EParameterIsNull e)
            {
                cleanupChannel();
                throw JMSExceptionUtil.createJMSException(e);
            }
            catch (SonicSystem.EInvalidSubjectSyntax e2)
            {
                cleanupChannel();
                throw JMSExceptionUtil.createJMSException(e2);
            }
            catch (SonicSystem.ENetworkFailure e3)
            {
                cleanupChannel();
                throw JMSExceptionUtil.createJMSException(e3);
            }
            catch (SonicSystem.EUnusableConnection e4)
            {
                cleanupChannel();
                throw JMSExceptionUtil.createJMSException(e4);
            }
            catch (SonicSystem.EGeneralException e5)
            {
                cleanupChannel();
                throw JMSExceptionUtil.createJMSException(e5);
            }
            catch (Welrano.Jms.JMSException)
            {
                cleanupChannel();
                throw;
            }
        }


        /// <summary>
        /// cleanup the JIOChannel when instantiation failed.
        /// </summary>
        private void cleanupChannel()
        {
            m_jsession.RemoveQueueBrowser(this);
            if (m_ioChannel != null)
            {
                ((JIOConnection)m_jconnection.m_jioConnection).destroyChannel(m_ioChannel);
            }
        }


        /// <summary>
        /// generate end of browse subject
        /// </summary>
        private string generateEndOfBrowseSubject()
        {
            String endOfBrowseSubject =
                QueueUtil.getQueueClientPrefix(m_ioChannel.getUid(), m_ioChannel.getAppId()) +
                    ".endOfBrowse";
            return endOfBrowseSubject;
        }


        /// <summary>
        /// prepare a get request for the queue.
        /// This mgram is created in advance in order to
        /// increase request processing performance.
        /// </summary>
        private void prepareGetRequest()
        {
            String subject = null;
            try
            {
                subject =
                    getQueueBrowserDeliverySubject(DestUtil.getDestinationName((Welrano.Jms.Destination)m_jqueue));
            }
            catch (Welrano.Jms.JMSException e) {
                System.Console.WriteLine(e.StackTrace);
            }

            m_getMgram = MgramFactory.getMgramFactory().createMgram(true);
            m_getMgram.setSubject(subject);
            
            ISonicDataOutput payload = m_getMgram.getPayloadOutputStreamHandle();
            payload.WriteShort(3);
            payload.WriteInt(m_prefetchCount);
            
            m_getMgram.setType(13);
            
        }


        /// <summary>
        /// gets the subject for receiving messages from the
        /// queue browser in the broker.
        /// </summary>
        /// <param name="queueName">
        /// The name of the queue that you want to receive
        /// messages from in this queue browser.
        /// </param>
        /// <returns>
        /// A subject to be used for message delivery.
        /// </returns>
        private String getQueueBrowserDeliverySubject(String queueName)
        {
            String deliverySubject =
                "$Q." +  queueName;
            return deliverySubject;
        }


        /// <summary>
        /// sends a open queue browser request to the server,
        /// which is used to tell it to create on the queue
        /// </summary>
        /// <param name="selector">
        /// The queue browser's message selection string
        /// </param>
        private void sendQueueBrowserOpenRequest(String selector)
        {
            string queueBrowserOpenSubject = 
                IOBrokerConnection.ADMIN_PREFIX + "."+m_ioChannel.getUid()+"."+m_ioChannel.getAppId()+".openBrowser";     
            IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
            mgram.setSubject(queueBrowserOpenSubject);

            ISonicDataOutput payload = mgram.getPayloadOutputStreamHandle();
            payload.WriteUTF(DestUtil.getDestinationName((Welrano.Jms.Destination)m_jqueue));
            payload.WriteUTF( (selector == null ? "" : selector) );

            JIOChannelRequest request = m_ioChannel.createRequest(mgram, true, true);
            
            JIOChannelReply reply = m_ioChannel.sendRequest(request);
            if (reply != null)
            {
                IMgram rmgram = reply.getMgram();
                ISonicDataInput rpayload = rmgram.getPayloadInputStreamHandle();

                bool success = rpayload.ReadBoolean();
                if (success == false)
                {
                    String emsg = rpayload.ReadUTF();
                    Int32 exception = rpayload.ReadInt32();
                    if (exception == 1)
                        throw new Welrano.Jms.InvalidSelectorException(emsg);
                    else
                        throw JMSExceptionUtil.createJMSException(emsg, null);
                }
            }
            else
                throw new Welrano.Jms.JMSException("open queue browser request failed");
        }


        /// <summary>
        /// sends a close queue browser notification to the server,
        /// which is used to tell the server that the queue browser
        /// associated with the connection and queue is being closed.
        /// </summary>
        private void sendQueueBrowserCloseRequest()
        {

            string queueBrowserCloseSubject = 
                IOBrokerConnection.ADMIN_PREFIX + "."+m_ioChannel.getUid()+"."+m_ioChannel.getAppId()+".closeBrowser";
            IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
            ISonicDataOutput payload = mgram.getPayloadOutputStreamHandle();
            mgram.setSubject(queueBrowserCloseSubject);
            payload.WriteUTF(DestUtil.getDestinationName((Welrano.Jms.Destination)m_jqueue));
            
            JIOChannelRequest request = m_ioChannel.createRequest(mgram, true, true);
            
            JIOChannelReply reply = m_ioChannel.sendRequest(request);
            if (reply != null)
            {
                IMgram rmgram = reply.getMgram();
                ISonicDataInput rpayload = rmgram.getPayloadInputStreamHandle();

                bool success = rpayload.ReadBoolean();
                if (success == false)
                {
                    String emsg = rpayload.ReadUTF();
                    Int32 exception = rpayload.ReadInt32();
                    if (exception == 1)
                        throw new Welrano.Jms.InvalidSelectorException(emsg);
                    else
                        throw JMSExceptionUtil.createJMSException(emsg, null);
                }
            }
            else
                // no reply: the channel is closed, as when the broker has gone away
                throw new ENotConnected();
        }

        /// <summary>
        /// Indicates whether the browser is closing
        /// </summary>
        /// <returns>true if and only if the browser is closing</returns>
        internal bool isClosing()
        {
            return m_closing;
        }

        /// <summary>
        /// cleanup conditions set in case of breakdown/reconnect
        /// </summary>
        internal void cleanupOnReconnect()
        {
            m_closing = true;
            m_closedByReconnect = true;

            ((JIOConnection)m_jconnection.m_jioConnection).removeChannel(m_ioChannel);            
            lock (m_rxQueue)
            {
                m_rxQueue.removeAllMessages();
                Monitor.PulseAll(m_rxQueue);
            }

            m_jsession.RemoveQueueBrowser(this);
        }

        ///<summary>
        ///Returns true if the browser was closed by reconnect, false otherwise
        ///</summary>
        ///<returns>true if the browser was closed by reconnect</returns>
        internal bool isClosedByReconnect()
        {
            return m_closedByReconnect;
        }
        /// <summary>
        /// Internal class implementing IJIOChannelSubjectDispatcher for QueueBrowser.
        /// This is to dispatch the EOB end of browse notification from the server.
        /// </summary>
        internal class QueueBrowserMgramSubjectDispatcher : IJIOChannelSubjectDispatcher
        {
            private QueueBrowser thisQueueBrowser = null;
            internal QueueBrowserMgramSubjectDispatcher(QueueBrowser browser)
            {
                thisQueueBrowser = browser;
            }
            ///<summary>
            ///Called to dispatch a mgram with given subject from the given channel
            ///</summary>
            ///<param name="subject">a message delivery subject</param>
            ///<param name="mgram">mgram to be dispatched</param>
            ///<param name="iochannel">the channel where the mgram is from</param>
            public void dispatchMgram(string subject, IMgram mgram, JIOChannel iochannel)
            {
                thisQueueBrowser.m_endOfBrowse = true;
                lock (thisQueueBrowser.m_rxQueue)
                {
                    // the broker has answered every get it was sent
                    thisQueueBrowser.m_outstandingRequested = 0;
                    thisQueueBrowser.m_rxQueue.receiveEndOfBrowse();
                }
            }
        }

        /// <summary>
        /// Internal class implementing IJIOChannelStateChangeHandler for QueueBrowser.
        /// This is to handle the ACTIVE_TO_RESUMING state transition.
        /// </summary>
        public class QueueBrowserStateChangeHandler : IJIOChannelStateChangeHandler
        {
            private QueueBrowser m_browser = null;
            public QueueBrowserStateChangeHandler(QueueBrowser browser)
            {
                m_browser = browser;
            }

            /// <summary>
            /// To handle the ACTIVE_TO_RESUMING state transition.
            /// </summary>
            /// <param name="state">state that the ioChannel has transitioned into</param>
            /// <param name="e">An exception that was thrown as a consequence of a state change (if any)</param>
            public void channelStateChanged(int state, Exception e)
            {
                if (state == 1)
                {
                    m_browser.cleanupOnReconnect();
                }   
            }
        }
        /// <summary>
        /// Internal class implementing Enumation interface for this browser.
        /// This is to support multiple client threads using hasMoreElements()
        /// and nextElement() to avoid synchronize on whole browser.
        /// </summary>
        internal class QueueEnumeration : IEnumerator
        {
            private QueueBrowser thisBrowser;

            internal QueueEnumeration(QueueBrowser browser)
            {
                thisBrowser = browser;
            }

            /// <summary>
            /// Returns current element of the enumeration.
            /// </summary>
            /// 
            /// <returns> the current element
            /// </returns>
            public object Current
            {
                get
                {
                    if (thisBrowser.isClosedByReconnect())
                    {
                        thisBrowser.m_endOfBrowse = true;
                        throw new InvalidOperationException("BROWSER_CLOSED_DURING_RECONNECT");
                    }
                    try
                    {
                        thisBrowser.sendGetRequest();
                    }
                    catch (EGeneralException e)
                    {
                        throw JMSExceptionUtil.createJMSException(e);
                    }

                    Message msg = thisBrowser.m_rxQueue.nextMessage(10000);
                    if (thisBrowser.isClosing())
                    {
                        return null;
                    }
                    return msg;
                }
            }

            /// <summary>
            /// Checks whether more messages are available.
            /// </summary>
            /// <returns>Returns true if there are more messages to process</returns>
            public bool MoveNext()
            {
                if (!thisBrowser.m_rxQueue.Empty)
                    return true;

                if (thisBrowser.m_endOfBrowse)
                    return false;

                if (thisBrowser.isClosedByReconnect())
                    return true;

                try
                {
                    thisBrowser.sendGetRequest();
                }
                catch (EGeneralException e)
                {
                    throw JMSExceptionUtil.createJMSException(e);
                }

                if (thisBrowser.m_rxQueue.anyMessage(5000))
                {
                    return true;
                }
                else if (thisBrowser.m_endOfBrowse)
                {
                    return false;
                }
                else if (thisBrowser.isClosing())
                {
                    throw thisBrowser.m_jsession.getJMSObjectClosedException();
                }
                else 
                {
                    return true;
                }
            }

            /// <summary>
            /// Does nothing.
            /// </summary>
            /// 
            public void Reset() 
            { 
            }
        }
        

        /// <summary>
        /// Set maximum Get messages count.
        /// </summary>
        public void setPrefetchCount(int count)
        {
            if (isClosing() || m_jsession.isClosing())
            {
                throw m_jsession.getJMSObjectClosedException();
            }

            if (count < 1 || count < m_prefetchThreshold)
            {
                throw new Welrano.Jms.JMSException(SonicSystem.prAccessor.getString("INVALID_PREFETCH_COUNT"));
            }

            lock (m_rxQueue)
            {
                m_prefetchCount = count;
                prepareGetRequest();
            }
        }

        /// <summary>
        /// Get the current Prefetch count.
        /// </summary>
        public int getPrefetchCount()
        {
            return m_prefetchCount;
        }


        /// <summary>
        /// Set the prefetch threshold for minimal outstanding requested to unreceived messages.
        /// </summary>
        public void setPrefetchThreshold(int threshold)
        {

            if (isClosedByReconnect())
            {
                throw new IllegalStateException(SonicSystem.prAccessor.getString("BROWSER_CLOSED_DURING_RECONNECT"), "-5000");
            }
            if (isClosing() || m_jsession.isClosing())
            {
                throw m_jsession.getJMSObjectClosedException();
            }
            if (threshold > m_prefetchCount)
            {
                throw new Welrano.Jms.JMSException(SonicSystem.prAccessor.getString("INVALID_PREFETCH_THRESHOLD"));
            }

            lock (m_rxQueue)
            {
                m_prefetchThreshold = threshold;
            }
        }
        
        /// <summary>
        /// Get the prefetch threshold.
        /// </summary>
        public int getPrefetchThreshold()
        {
            return m_prefetchThreshold;
        }


        internal void sendGetRequest()
        {
            bool needGet = false;
            lock (m_rxQueue)
            {
                if (m_rxQueue.size() + m_outstandingRequested <= m_prefetchThreshold)
                {
                    needGet = true;
                    m_outstandingRequested = m_outstandingRequested+m_prefetchCount;
                }
            }
            if (needGet == true)
            {
                m_ioChannel.write(null, m_getMgram, true); 
            }
        }

        internal Message createJMSMessage(IMgram mgram)
        {
            Message msg = Message.createMessage(mgram);
            // set messageProperties readonly
            msg.setPropertiesReadOnly(true);
            // set msg body readonly
            msg.setBodyReadOnly(true);
            return msg;
        }

        /// <summary>
        /// Get the queue.
        /// </summary>
        public Welrano.Jms.Queue getQueue()
        {
            return m_jqueue;
        }

        /// <summary>
        /// Get the message selector string associated with this browser
        /// </summary>
        public String getMessageSelector()
        {
            return m_selectorString;
        }

        /// <summary>
        /// Get an enumeration over the messages in the queue.
        /// </summary>
        public IEnumerator getEnumeration()
        {
            if (isClosing() || m_jsession.isClosing())
            {
                throw m_jsession.getJMSObjectClosedException();
            }
            m_endOfBrowse = false;
            return new QueueEnumeration(this);
        }

        /// <summary>
        /// Start this queueBrowser
        /// </summary>
        internal void start()
        {
            if (!m_started)
            {
                try
                {
                    m_ioChannel.deliveryStart();
                }
                catch (EUnusableConnection e)
                {
                    throw JMSExceptionUtil.createJMSException(e);
                }
                catch (ENetworkFailure e2)
                {
                    throw JMSExceptionUtil.createJMSException(e2);
                }
                catch (ESecurityPolicyViolation e)
                {
                    throw JMSExceptionUtil.createJMSSecurityException(e);
                }
                catch (EGeneralException e3)
                {
                    throw JMSExceptionUtil.createJMSException(e3);
                } 
            }
        }

        
        /// <summary>
        /// Stop this queueBrowser
        /// </summary>
        internal void stop()
        {
            try
            {
                m_ioChannel.deliveryStop();
                m_started=false;
            }
            catch (EUnusableConnection e)
            {
                throw JMSExceptionUtil.createJMSException(e);
            }
            catch (ENetworkFailure e2)
            {
                throw JMSExceptionUtil.createJMSException(e2);
            }
            catch (ESecurityPolicyViolation e)
            {
                throw JMSExceptionUtil.createJMSSecurityException(e);
            }
            catch (EGeneralException e3)
            {
                throw JMSExceptionUtil.createJMSException(e3);
            }
        }

        /// <summary>
        /// Close this queueBrowser and release its resources on the broker.
        /// </summary>
        public void close()
        {
            if (m_closing || m_closedByReconnect)
            {
                return;
            }
            m_closing = true;
            try
            {
                try
                {
                    sendQueueBrowserCloseRequest();
                }
                catch (ENotConnected) { }

                try
                {
                    String deliverySubject = getQueueBrowserDeliverySubject(m_queueName);
                    m_ioChannel.destroySubscription(deliverySubject);
                }
                catch (ENotConnected) { }

                try
                {
                    String endOfBrowseSubject = generateEndOfBrowseSubject();
                    m_ioChannel.destroySubscription(endOfBrowseSubject);
                }
                catch (ENotConnected) { }

                lock (m_rxQueue)
                {
                    m_rxQueue.removeAllMessages();
                    Monitor.PulseAll(m_rxQueue);
                }

                try
                {
                    ((JIOConnection)m_jconnection.m_jioConnection).destroyChannel(m_ioChannel);
                }
                catch (ENotConnected) { }

                m_jsession.RemoveQueueBrowser(this);
            }
            catch (EParameterIsNull e)
            {
                throw JMSExceptionUtil.createJMSException(e);
            }
            catch (ENetworkFailure e2)
            {
                throw JMSExceptionUtil.createJMSException(e2);
            }
            catch (ESecurityPolicyViolation e3)
            {
                throw JMSExceptionUtil.createJMSException(e3);
            }
            catch (EGeneralException e4)
            {
                throw JMSExceptionUtil.createJMSException(e4);
            }
        }

        /// <summary>
        /// Internal class implementing IJIOChannelMgramEnqueueListener for QueueBrowser.
        /// This is where the browser receives message from JIOChannel.
        /// </summary>
        internal class QueueBrowserIOChannelMgramEnqueueListener : IJIOChannelMgramEnqueueListener
        {
            private Session jimplSession;
            private QueueBrowser queueBrowser;

            internal QueueBrowserIOChannelMgramEnqueueListener(Session sess, QueueBrowser browser)
            {
                jimplSession = sess;
                queueBrowser = browser;
            }

            /// <summary>
            /// Called by JIOChannel when something from server arrived and then needed to be sent to the receive queue.
            /// </summary>
            /// <param name="mgram">the mgram to be delivered</param>
            /// <param name="ioChannel">the ioChannel</param>
            public void onEnqueue(IMgram mgram, JIOChannel ioChannel)
            {
                queueBrowser.m_outstandingRequested = queueBrowser.m_outstandingRequested >= 1 ? queueBrowser.m_outstandingRequested-1 : 0 ;
                Message msg = null;

                if (mgram != null)
                {
                    ioChannel.getReceiveQueue().freeSpace(mgram);
                    msg = queueBrowser.createJMSMessage(mgram);
                }
        

                lock (queueBrowser.m_rxQueue)
                {
                    queueBrowser.m_rxQueue.receiveMessage(msg);
                }
            }
        }

        /// <summary>
        /// Internal class to store the browed messages.
        /// </summary>
        internal class BrowseMessagesQueue : Welrano.Client.Util.Queue
        {
            private QueueBrowser thisBrowser;

            internal BrowseMessagesQueue(QueueBrowser browser)
            {
                thisBrowser = browser;
            }

            /// <summary>
            /// received a message from server.
            /// The received Message will be appended to the Queue.
            /// </summary>
            public void receiveMessage(Message msg)
            {
                lock (this)
                {
                    this.enqueue(msg);
                    Monitor.PulseAll(this);
                }
            }


            /// <summary>
            /// broadcast the EOB that the server has sent out.
            /// <p/>
            ///
            /// </summary>
            public void receiveEndOfBrowse()
            {
                Monitor.PulseAll(this);
            }


            ///<summary>
            /// returns the next message in the queue.
            /// <p/>
            /// This will block until a message is available if no
            /// message is currently in the queue.
            ///</summary>
            /// <returns> next message </returns>
            public Message nextMessage()
            {
                Message msg = null;

                lock (this)
                    {
                       while (this.Empty) {
                          try {
                             Monitor.Wait(this);
                          }
                          catch (ThreadInterruptedException) {
                                throw new SystemException("should not happen: Queue Browser: nextMessage()");
                          }	
                              // if the browser is closing, return null to indicate of closing
                              if (thisBrowser.isClosing()) {
                                 return null;
                              }
                       }
                       msg = (Message)this.dequeue();
                    }
                return msg;
         }



            ///<summary>
            /// returns the next message in the queue within the time out limit.
            /// <p/>
            /// This will block until a message is available if no
            /// message is currently in the queue, or until the time out value passed in.
            /// In the later case, a null will be returned after timeout.
            ///</summary>
            /// <returns> next message or null </returns>
            public Message nextMessage(long timeout)
            {
                Message msg = null;

                lock (this)
                    {
                        if (this.Empty) 
                        {
                            try {
                                Monitor.Wait(this, (Int32)timeout);
                            }
                            catch (ThreadInterruptedException) {
                                throw new SystemException("should not happen: Queue Browser: nextMessage(timeout)");
                            }	
                        }
                        if (this.Empty) 
                        {
                            return null;
                        }
                        msg = (Message)this.dequeue();
                }
                return msg;
            }


            ///<summary>
            /// returns true if there is any message in the queue within the time out limit.
            /// <p/>
            /// This will block until a message is available if no
            /// message is currently in the queue, or until the time out value passed in.
            /// In the later case, a FALSE will be returned after timeout.
            ///</summary>
            /// <returns> true if any message in the queue, false otherwise </returns>
            public bool anyMessage(long timeout)
            {
                lock (this)
                    {
                       if (this.Empty) 
                       {
                            try {
                                    Monitor.Wait(this, (Int32)timeout);
                               }
                            catch (ThreadInterruptedException) {
                                    throw new SystemException("should not happen: Queue Browser: anyMessage");
                            }	
                        }

                        if (this.Empty) 
                        {
                            return false;
                        }

                        return true;
                     }
            }


            ///<summary>
            /// returns the next message if any in the queue.
            /// <p/>
            /// This will not block.  If there is no messages in the queue,
            /// a null will be returned.
            ///</summary>
            /// <returns> next message or null if none </returns>
            public Message nextMessageIfAny()
            {
                Message msg = null;

                lock (this)
                    {
                      if (this.Empty) 
                      {
                            return null;
                      }

                      msg = (Message)this.dequeue();
                    }
                return msg;
            }

            /// <summary>
            /// removes the entire queue.
            /// <p/>
            /// All messages will be removed from the queue; no messages
            /// will remain after this method returns.
            /// </summary>
            public void removeAllMessages()
            {
                lock (this)
                    {
                        int count = size();
                        for(int i=0; i < count; i++)
                        {
                            this.dequeue();
                        }
                    }
            }
            
        }
    }
}
