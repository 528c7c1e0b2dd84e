namespace Welrano.Client.Jms.Impl
{
	using System;
	using Welrano.Jms;
	using Welrano.Jms.Xa;
	using Welrano.Client;
	using Welrano.Client.Jms.IO;
	using Welrano.Client.Mgram;
	using Welrano.Client.Jms.Impl.Parser;
	using Welrano.Client.IO;
	using Welrano.Client.IO.Broker;

	using SecurityPolicyViolation			= Welrano.Client.SonicSystem.ESecurityPolicyViolation;
	using GeneralException					= Welrano.Client.SonicSystem.EGeneralException;
	using NetworkFailure					= Welrano.Client.SonicSystem.ENetworkFailure;
	using ParameterIsNull       			= Welrano.Client.SonicSystem.EParameterIsNull;        

	/// <summary>
	/// TopicSubscriber class provides the ability to receive the message of a particular 
	/// topic destination.
	/// </summary>
	public class TopicSubscriber : MessageConsumer, Welrano.Jms.TopicSubscriber, Welrano.Jms.MessageConsumer
	{
		/// <summary>
		/// This factory is loaded by name only when selectors are evaluated on the client.
		/// Type.GetType with an unqualified name searches only the calling assembly and the core
		/// library.
		/// </summary>
		private static readonly string MESSAGE_SELECTOR_FACTORY_CLASS = "Welrano.Client.Jms.Impl.Parser.SelectorFactory";

		/// <summary>
		/// This is appended to the connection's app id to name the channel that carries a
		/// non-durable subscription.
		/// </summary>
		public static readonly string JMS_NONDURABLE_APPID_PREFIX = "$NONDURABLE$";

		// specify if local published messages are ignored
		private bool m_inhibitLocalDelivery = false;

		// topic specify the specified destination to receive messages
		private Welrano.Jms.Topic m_jtopic = null;

		// Flag indicating where to pass selector evaluation.
		internal bool m_isSelectorAtBroker;

		/// <summary>
		/// Read from the connection in the constructor and passed unchanged to createSubscription.
		/// </summary>
		private int m_flowToDisk = 0;

		// brokerConnection is m_jconnection.m_ioChannel.getBrokerConnection
		private IOBrokerConnection m_brokerConnection = null;
	
		/// <summary>
		/// Constructs a TopicSubscriber by domain topic, and specified the topic name to subscribe
		/// Only messages published for this topic will be consumed by this Consumer until unsubscribes
		/// </summary>
		/// <param name="session">the Session that create this Consumer</param>
		/// <param name="topic">the topic destination</param>
		public TopicSubscriber(Session session, Welrano.Jms.Topic topic):this(session, topic, null, false)
		{
		}		

		/// <summary>
		/// Constructs a TopicSubscriber of certain Selector by domain topic, and specified 
		/// the topic name to subscribe, This Consumer will only receive the published messages 
		/// which matched the specified selector
		/// </summary>
		/// <param name="session">the Session that create this Consumer</param>
		/// <param name="topic">the topic destination</param>
		/// <param name="messageSelector">sql syntax string for message selector</param>
		/// <param name="noLocal">indicate if local published messages should ignore</param>
		public TopicSubscriber(Session session, Welrano.Jms.Topic topic, string messageSelector, bool noLocal) : base(session)
		{		
			JIOConnection	jioConnection = null;
			string			appId			= null;
			string			topicName		 = null;
	      
			// A null topic is rejected before any connection state is read.
			if (topic == null)
				throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("TOP_PUB_UNIDENT_TOPIC"));
	
			// The selector is validated before a channel exists, so an invalid selector needs no
			// cleanup.
			DestUtil.validateSelector(messageSelector);
	
			m_jsession = session;
			m_jconnection = session.m_connection;
			jioConnection = m_jconnection.m_jioConnection;
			m_brokerConnection = (IOBrokerConnection)m_jconnection.m_ioChannel.m_brokerConnection;
			string iRoutingName = DestUtil.getRoutingName(topic);
			string routingNodeName = m_brokerConnection.getRoutingNodeName();
			// The routing name must be null, empty or equal to this broker's routing node. For
			// example, a topic "N2::t" on a broker whose routing node is "N1" is rejected as
			// remote.
			if (iRoutingName != null && !iRoutingName.Equals(routingNodeName) && !iRoutingName.Equals(""))
				throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("TOPICSUBSCRIBER_CANNOT_USE_REMOTE_TOPIC"));
	
			m_jtopic = topic;
			m_selectorString = messageSelector;
	
			appId = m_brokerConnection.getAppId();
			m_isSelectorAtBroker = m_jconnection.isSelectorAtBroker();
					
			try
			{
				// A client-side selector is built only when the broker does not evaluate selectors
				// and the selector is non-empty. A null or empty selector leaves m_selector null,
				// so every message matches.
				if (!m_isSelectorAtBroker && m_selectorString != null && m_selectorString.Length > 0)
				{
					// Create message selector
					ISelectorFactory selectorFactory = null;
					try
					{
						Type mssc = Type.GetType(MESSAGE_SELECTOR_FACTORY_CLASS);
						selectorFactory = (ISelectorFactory)(Welrano.Client.Util.UtilSupport.CreateNewInstance(mssc));
					}
					catch (Exception e1)
					{
						// The factory class name is appended to the message so a load failure
						// shows which type could not be created.
						throw JMSExceptionUtil.createJMSException(SonicSystem.prAccessor.getString("LOAD_CLASS_FAILED") + MESSAGE_SELECTOR_FACTORY_CLASS, e1);
					}
					try
					{
						if (selectorFactory != null)
						{
							m_selector = selectorFactory.createMessageSelector(m_selectorString);
						}
					}
					catch (Exception e2)
					{
						throw JMSExceptionUtil.createJMSException("SELECTOR ERROR", e2);
					}
				}
				string realAppId = appId;
				// A trailing "$CONNECTION$" is removed before the channel name is built. For
				// example, "app1$CONNECTION$" becomes "app1", giving the channel name
				// "app1$NONDURABLE$".
				if( realAppId.EndsWith("$CONNECTION$") )
				{
					realAppId = realAppId.Substring(0, realAppId.LastIndexOf("$CONNECTION$"));
				}
				m_ioChannel = jioConnection.createChannel(realAppId + JMS_NONDURABLE_APPID_PREFIX, 
					m_jsession.convertJMSAckModeToChannelAckMode(m_jsession.getAcknowledgeMode(), m_jsession.getTransactedFlag()), true);
				// The channel's acknowledge mode is set from the session's acknowledge mode and
				// transacted flag.
				m_jsession.setIOChannelAckMode(m_jsession.getAcknowledgeMode(), m_jsession.getTransactedFlag(), m_ioChannel);
	
				topicName = DestUtil.getDestinationName(m_jtopic);
				m_selectorString = messageSelector;
				m_isSelectorAtBroker = m_jconnection.isSelectorAtBroker();
				m_flowToDisk = m_jconnection.getFlowToDisk();
				m_inhibitLocalDelivery = noLocal;
				/* create a non-durable subscription */	  		 
				m_ioChannel.createSubscription(topicName, false, m_selectorString, false, m_isSelectorAtBroker, m_flowToDisk, -1);
				
				// The consumer is registered and both listeners are installed before start(),
				// which runs only when the connection is already started.
				m_jimplSession.AddConsumer(this);
				m_ioChannelMgramPreEnqueueListener = new MessageConsumerPreEnqueueListener(m_jsession, this, m_ioChannel);
				m_ioChannel.setMgramPreEnqueueListener(m_ioChannelMgramPreEnqueueListener);
				m_ioChannelMgramEnqueueListener = new TopicSubscriberIOChannelMgramEnqueueListener(m_jsession, this);
				m_ioChannel.setMgramEnqueueListener(m_ioChannelMgramEnqueueListener);
				if (m_jconnection.isStarted())
				{
					start();
				}
				// Messages discarded for noLocal or by a client-side selector are still
				// acknowledged through contexts queued on the connection's ack processor queue.
				// That thread must therefore be running, and it is started only once per
				// connection.
				if (noLocal || (!m_isSelectorAtBroker && m_selector != null))
				{
					if (!m_jsession.m_connection.m_startedAckProcessorThread)
						m_jsession.m_connection.startAckProcessorThread();
				}
			}
			catch (Welrano.Jms.InvalidSelectorException invJms)
			{
				// Every failure path removes the consumer and destroys the channel if one was
				// created, then rethrows as a JMS exception.
				channelCleanup();
				throw invJms;
			}
			catch (Welrano.Client.SonicSystem.EInvalidSelectorException e)
			{
				channelCleanup();
				// Only the message of the internal selector exception is carried over.
				throw new Welrano.Jms.InvalidSelectorException(e.Message);
			}	
			catch (SecurityPolicyViolation ep)
			{
				channelCleanup();
				throw JMSExceptionUtil.createJMSSecurityException(ep);
			}
			catch (ParameterIsNull ep)
			{
				channelCleanup();
				throw JMSExceptionUtil.createJMSException(ep);
			}
			catch (Welrano.Client.SonicSystem.EInvalidSubjectSyntax e)
			{
				channelCleanup();
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (NetworkFailure ep)
			{
				channelCleanup();
				throw JMSExceptionUtil.createJMSException(ep);
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection ep)
			{
				channelCleanup();
				throw JMSExceptionUtil.createJMSException(ep);
			}
			catch (GeneralException ep)
			{
				channelCleanup();
				throw JMSExceptionUtil.createJMSException(ep);
			}
			catch(Welrano.Jms.JMSException jmsEx)
			{
				// JMSException is caught ahead of Exception, so it passes through unwrapped.
				channelCleanup();
				throw jmsEx;
			}
			catch(Exception ex)
			{
				channelCleanup();
				throw JMSExceptionUtil.createJMSException(ex);
			}
		}

		/// <summary>
		/// This can be called before the channel exists. If createChannel failed, only the consumer
		/// is removed.
		/// </summary>
		private void channelCleanup()
		{
			m_jsession.RemoveConsumer(this);
			if (m_ioChannel != null)
			{
				m_jconnection.m_jioConnection.destroyChannel(m_ioChannel);
			}
		}

		/// <summary>
		/// Because a JMS Session provides a JMS.MessageListener object with single-threaded context semantics,
		/// no messages are delivered to either a Consumer's or a MessageListener's receive method while the
		/// listener's onMessage method is being called or while a subscriber receives a message.						
		/// </summary>
		internal override void closeInternalConsumer()
		{
			// The name is read before any state changes. If the session still has pending work for
			// this consumer, the consumer is stopped and flagged for a later close, and nothing is
			// released.
			string strSubName = DestUtil.getDestinationName(m_jtopic);
			//don't close the consumer if there exist in pending list
			if(!m_jsession.checkIfOkToCloseConsumer(this))
			{
				stop();
				m_pendingClose = true;
				return;
			}
			else
			{
				m_pendingClose = false;
			}
			
			//Release message context
			try
			{
				// This releases any delayed acknowledge context. A JMSException whose linked
				// exception is ENotConnected is swallowed so that close can finish on a lost
				// connection; any other JMSException aborts the close.
				m_jimplSession.setDelayedAcknowledgeMessage(null, null);
			}
			catch(Welrano.Jms.JMSException jmsEx)
			{			
				Exception linkedEx = jmsEx.getLinkedException();
				if( linkedEx == null || !(linkedEx is Welrano.Client.SonicSystem.ENotConnected ) )
				{
					throw jmsEx;
				}
			}
			// Clear the receive queue and remove the subscription
			try
			{
				//Clear the receive queue
				lock(m_ioChannel.getReceiveQueue())
				{
					// The queue is drained under its own monitor. PulseAll then wakes every thread
					// waiting in Monitor.Wait on that queue.
					while(!m_ioChannel.getReceiveQueue().Empty)
					{
						m_ioChannel.getReceiveQueue().dequeue();
					}
					System.Threading.Monitor.PulseAll(m_ioChannel.getReceiveQueue());
				}
				m_jsession.RemoveConsumer(this);	
				// The subscription is destroyed while the channel still exists; channelCleanup
				// then destroys the channel.
				m_ioChannel.destroySubscription(strSubName);
				channelCleanup();
			}
			catch (ParameterIsNull ep)
			{
				throw JMSExceptionUtil.createJMSException(ep);
			}
			catch (NetworkFailure ep)
			{
				throw JMSExceptionUtil.createJMSException(ep);
			}
			catch (SecurityPolicyViolation ep)
			{
				throw JMSExceptionUtil.createJMSSecurityException(ep);
			}
			catch (GeneralException ep)
			{
				throw JMSExceptionUtil.createJMSException(ep);
			}
		}//end closeInternalConsumer
		
		/// <summary>
		/// close a TopicSubscriber
		/// <para>Because a JMS Session provides a JMS.MessageListener object with single-threaded
		/// context semantics, no messages are delivered to either a Consumer's or a
		/// JMS.MessageListener's receive method while the listener's onMessage method
		/// is being called or while a subscriber receives a message.						
		/// </para>
		/// </summary>
		public override void close()
		{
			base.close();
		}
				
		/// <summary>
		/// Get the Topic associated with this subscriber
		/// </summary>
		/// <returns> the Topic that this TopicSubscriber is subscribed to</returns>
		public Welrano.Jms.Topic getTopic()
		{
			checkIfClosingAndThrowException();
			return m_jtopic;
		}

		/// <summary>
		/// Get the NoLocal attribute for this subscriber, The default value of this attribute
		/// is false.
		/// </summary>
		/// <returns> if the constructor for this subscriber specified that local
		/// messages should be inhibited, 
		/// </returns>
		public bool getNoLocal()
		{
			checkIfClosingAndThrowException();
			return m_inhibitLocalDelivery;
		}

		/// <summary>
		/// Receive the next message produced for this message consumer.
		/// 
		/// This call blocks indefinitely until a message is produced or until
		/// this consumer is closed.
		/// 
		/// If this <CODE>receive</CODE> is done within the <CODE>onMessage</CODE> method of
		/// a Message Listener, then the message is acknowledged before returning.
		/// </summary>
		/// <returns> a message object, or null otherwise</returns>
		/// <seealso cref="receive(long)"></seealso>
		/// <seealso cref="receiveNoWait()"></seealso>
		public new Welrano.Jms.Message receive()
		{
			checkIfClosingAndThrowException();
			return base.receive();
		}

		/// <summary>
		/// Receive the next message that arrives within the specified timeout interval.
		/// 
		/// This call blocks until a message is produced, the timeout expires, or the
		/// consumer is closed.
		/// 
		/// If this <CODE>receive</CODE> is done within the <CODE>onMessage</CODE> method of
		/// a Message Listener, then the message is acknowledged before returning.
		/// </summary>
		/// <param name="timeout"> the timeout value, in millisseconds</param>
		/// <returns> a message object, or explicitly returns a null value
		/// if the timeout expires.</returns>
		/// <seealso cref="receive()"></seealso>
		/// <seealso cref="receiveNoWait()"></seealso>
		public new Welrano.Jms.Message receive(long timeout)
		{
			checkIfClosingAndThrowException();
			return base.receive(timeout);
		}
		
		/// <summary>
		/// Receive the next message if one is immediately available.
		/// 
		/// This receive call returns a message if one is pending. If not, it will 
		/// return immediately.
		/// 
		/// If this <CODE>receive</CODE> is done within the <CODE>onMessage</CODE> method of
		/// a Message Listener, then the message is acknowledged before returning. 
		/// </summary>
		/// <returns> a message object, or null otherwise</returns>
		/// <seealso cref="receive()"></seealso>
		public new Welrano.Jms.Message receiveNoWait()
		{
			checkIfClosingAndThrowException();
			return base.receiveNoWait();
		}

		/// <summary>
		/// Prefetch applies only to the point-to-point domain. The getters report -1 and the
		/// setters always throw IllegalStateException.
		/// </summary>
		public int getPrefetchCount()
		{
			return -1;
		}

		public int getPrefetchThreshold()
		{
			return -1;
		}

		public void setPrefetchCount(int count)
		{
			throw new IllegalStateException("Prefetch Settings are PTP domain specific settings");
		}
		
		public void setPrefetchThreshold(int threshold)
		{
			throw new IllegalStateException("Prefetch Settings are PTP domain specific settings");
		}
		
		/// <summary>
		/// When the session is transacted and its ack list is enabled, the received mgram is added
		/// to the session's pending list and nothing is sent here. Otherwise only guaranteed mgrams
		/// are acknowledged, with a request; a null reply is treated as failure.
		/// </summary>
		internal override void acknowledge(IMgram ackMgram, IMgram receivedMgram)
		{
			if (m_jsession.getAckListEnabled() && m_jsession.getTransactedFlag())
			{
				batchTheAck(receivedMgram);
				return;
			}
			
			if (ackMgram.isGuarenteed())
			{
				JIOChannelRequest ioRequest = m_ioChannel.createRequest(ackMgram,
					ackMgram.isGuarenteed(), false);
				JIOChannelReply mgramReply = m_ioChannel.sendRequestNoSubject(ioRequest);
				if(mgramReply == null)
				{
					throw new Welrano.Jms.JMSException("acknowledge failed");
				}
			}
		}

		internal void batchTheAck(IMgram mgram)
		{
			m_jsession.addToPendingAckList(mgram, m_ioChannel.getClientId());
		}		

		/// <summary>
		/// The ack refers to the received mgram's tracking number and is addressed with this
		/// channel's client id and channel id. It carries its own new tracking number, no flags and
		/// no compression.
		/// </summary>
		internal override IMgram buildAckMgram(IMgram mgram)
		{
			long trackingNum = mgram.getGuarenteedTrackingNum();
			long toClientId = m_ioChannel.getClientId();
			short flags = (short)0x00;
			bool internalDelivery = false;
			int compressionlevel = 0;
			int serviceId = m_ioChannel.getChannelId();
			long msgAckId = m_ioChannel.generateTrackingNumber();
			IMgram ackMgram = MgramFactory.getMgramFactory().buildAck(trackingNum,
																	toClientId,
																	flags,
																	mgram.isGuarenteed(),
																	msgAckId,
																	internalDelivery,
																	compressionlevel,
																	serviceId);
			return ackMgram;
		}

		/// <summary>
		/// This is a no-op for topic subscribers; transacted batching goes through batchTheAck
		/// instead.
		/// </summary>
		internal override void addToPendingAckList(IMgram mgram)
		{
		}

		internal override void batchAcknowledge(bool isDupsOkAckMode)
		{
		}
		 
		/// <summary>
		/// An mgram is discarded only when noLocal is set and the mgram came from this broker and
		/// this connection. The connection id is held above the low 16 bits, so cid 0x30007 gives
		/// connection 3. A discarded mgram is still acknowledged through the ack processor queue.
		/// </summary>
		internal override bool checkLocalDeliveryAndDiscardMgram(IMgram mgram)

		{
			if (!m_inhibitLocalDelivery||
					mgram.getSidebandDataReadOnly().getBrokerID() !=
					m_jsession.m_jconnection.getBrokerID())
			{
				return false;
			}
			long connID = m_jsession.m_jconnection.getConnectionID();
			long cid = mgram.getSidebandDataReadOnly().getConnectionAndLocalID();
			long connidfrommgram = cid >> 16;

			if (connidfrommgram == connID)
			{
				MsgAckContext cntx = MsgAckContext.create(m_ioChannel, this,
					m_jsession, m_jsession.m_tid, mgram);
				m_jsession.m_connection.m_ackProcessorQueue.addAckContext(cntx);
				return true;
			}
			return false;
		}

		internal override bool checkWithSelectorAndDiscardMgram(Welrano.Jms.Message msg, IMgram mgram)
		{
			// This applies only when a client-side selector was built. A mismatching message is
			// acknowledged through the ack processor queue and then dropped.
			if (m_selector != null && !m_selector.match(msg))
			{
				MsgAckContext cntx = MsgAckContext.create(m_ioChannel,
					this,
					m_jsession,
					m_jsession.m_tid, 
					mgram);
				m_jsession.m_connection.m_ackProcessorQueue.addAckContext(cntx);
		 		return true;
			}
			return false;
		}
		
		/// <summary>
		/// This is true only when the broker does not evaluate selectors and a selector object
		/// exists.
		/// </summary>
		internal override bool isClientSelectorEnabled()
		{
		    if (!m_isSelectorAtBroker && m_selector != null)
		    {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// This listener wakes the session only for subscribers that have a MessageListener.
		/// Enqueues are ignored once the subscriber or the session is closing.
		/// </summary>
		internal class TopicSubscriberIOChannelMgramEnqueueListener : IJIOChannelMgramEnqueueListener
		{
			private Session jimplSession;
			private TopicSubscriber sub;
			
			internal TopicSubscriberIOChannelMgramEnqueueListener(
				Session sess,
				TopicSubscriber subscriber)
			{
				jimplSession = sess;
				sub = subscriber;
			}
			
			public void onEnqueue(IMgram mgram, JIOChannel ioChannel)
			{
				if (sub.isClosing()) return;
				if (jimplSession.isClosing()) return;
				if (sub.getMessageListener() != null) jimplSession.notifyOnEnqueue();
			}
		};
	}	
}
