using System;
using System.Collections;
using System.Threading;
using System.Text;

using IOBrokerConnection = Welrano.Client.IO.Broker.IOBrokerConnection;

using JIOConnection = Welrano.Client.Jms.IO.JIOConnection;
using JIOSubscriptionInfo = Welrano.Client.Jms.IO.JIOSubscriptionInfo;
using JIOChannelRequest = Welrano.Client.Jms.IO.JIOChannelRequest;
using JIOChannelReply = Welrano.Client.Jms.IO.JIOChannelReply;
using JIOChannelRecvQueue = Welrano.Client.Jms.IO.JIOChannelRecvQueue;
using JIOChannel = Welrano.Client.Jms.IO.JIOChannel;
using IJIOChannelMgramEnqueueListener = Welrano.Client.Jms.IO.IJIOChannelMgramEnqueueListener;

using IMgram = Welrano.Client.Mgram.IMgram;
using MgramFactory = Welrano.Client.Mgram.MgramFactory;

using ISelectorFactory = Welrano.Client.Jms.Impl.Parser.ISelectorFactory;


namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	/// A client uses an DurableSubscriber for receiving messages
	/// that have been published to a topic.
	/// 
	/// With durable subscriptions the JMS provider retains messages until
	/// the subscription is either explicitly removed or an expiration policy
	/// is triggered. 
	/// </summary>
	/// <exception cref="Sonic.Jms.JMSException"/>
	/// <exception cref="Sonic.Jms.IllegalStateException"/>
	/// <exception cref="Sonic.Jms.InvalidDestinationException"/>
	public class DurableSubscriber : MessageConsumer, Welrano.Jms.TopicSubscriber
	{
		/// <summary>
		/// The maximum length of an Application Identifier
		/// </summary>
		public const int AppIdMaxLength = 1024;

		private const string MESSAGE_SELECTOR_FACTORY_CLASS = "Welrano.Client.Jms.Impl.Parser.SelectorFactory";

		public static string JMS_DURABLE_APPID_PREFIX = "$DURABLE$";

		internal string m_clientId = null;
		internal string m_name = null;
		internal Welrano.Jms.Topic m_jtopic = null;
		private bool m_isSelectorAtBroker = false;
		internal bool m_inhibitLocalDelivery = false;
		private IOBrokerConnection m_brokerConnection = null;
		private bool m_waitingForDeliveryStop = false;
		private bool m_enforceCWADSStrictMessagOrder = false;
		private int m_flowToDisk = 0;

		/// <summary>
		/// The durable subscriber AppId is constructed by encapsulating the
		/// optionally specified client ID and the specified value of durable
		/// subscription name to be its unique AppId.
		/// AppIds are used to uniquely identify PriraTix subscribers and producers.
		/// 
		/// This constructor creates a durable subscriber to the specified
		/// topic
		/// </summary>
		/// <param name="jsession"></param>
		/// <param name="name"></param>
		/// <param name="topic"></param>
		/// <exception cref="Sonic.Jms.JMSException"/>
		/// <exception cref="Sonic.Jms.InvalidDestinationException"/>
		/// <exception cref="Sonic.Jms.InvalidSelectorException"/>
		/// <exception cref="Sonic.Jms.IllegalStateException"/>
		public DurableSubscriber(
			Connection jconnection,
			Session jsession, 
			string name, 
			Welrano.Jms.Topic topic)
			: this(jconnection, jsession, name,
			(Topic)topic, null, false, -1L)
		{}

		/// <summary>
		/// This constructor creates a durable subscription to the specified JMS
		/// topic name.
		/// The subscription's expiration is the optional parameter timeToLive.
		/// If it is unspecified or the value is less than or equal to zero, the
		/// subscription will never expire.
		/// </summary>
		/// <param name="jconnection"></param>
		/// <param name="jsession"></param>
		/// <param name="name"></param>
		/// <param name="topic"></param>
		/// <param name="timeToLive"></param>
		public DurableSubscriber(
			Connection jconnection,
			Session jsession, 
			string name, 
			Topic topic, 
			long timeToLive)
			: this(jconnection, jsession, name, topic, null, false, timeToLive)
		{}

		/// <summary>
		/// This constructor creates a durable subscription to the specified JMS
		/// topic name. 
		/// </summary>
		/// <param name="jconnection"></param>
		/// <param name="jsession"></param>
		/// <param name="name"></param>
		/// <param name="topic"></param>
		/// <param name="messageSelector"></param>
		/// <param name="noLocal"></param>
		public DurableSubscriber(
			Connection jconnection,
			Session jsession, 
			string name, 
			Topic topic, 
			string messageSelector, 
			bool noLocal)
			: this(jconnection, jsession, name, topic, messageSelector, noLocal, -1L)
		{
		}

		/// <summary>
		/// This constructor creates an expiring durable subscription to the specified JMS
		/// topic name. 
		/// </summary>
		/// <param name="jconnection"></param>
		/// <param name="jsession"></param>
		/// <param name="name"></param>
		/// <param name="topic"></param>
		/// <param name="messageSelector"></param>
		/// <param name="noLocal"></param>
		/// <param name="timeToLive"></param>
		/// <exception cref="Sonic.Jms.InvalidDestinationException"/>
		/// <exception cref="Sonic.Jms.JMSException"/>
		/// <exception cref="Sonic.Jms.InvalidSelectorException"/>
		/// <exception cref="Sonic.Jms.IllegalStateException"/>
		public DurableSubscriber(
			Connection jconnection,
			Session jsession, 
			string name, 
			Topic topic, 
			string messageSelector, 
			bool noLocal, 
			long timeToLive) : base(jsession)
		{
			JIOConnection jioconnection = null;
			
			if (topic == null)
			{
				throw new Welrano.Jms.InvalidDestinationException(
					SonicSystem.prAccessor.getString("TOP_PUB_UNIDENT_TOPIC"));
			}

			m_pendingAckList = new ArrayList();
			m_jsession = jsession;
			m_jconnection = jconnection;
			jioconnection = m_jconnection.m_jioConnection;
			m_brokerConnection = (IOBrokerConnection)m_jconnection.m_ioChannel.m_brokerConnection;

			string routingName = DestUtil.getRoutingName(topic);
			string currentRouting = m_brokerConnection.getRoutingNodeName();
			// Only a topic routed to this connection's own routing node is accepted. A null or
			// empty routing name counts as local.
			if (routingName != null && !routingName.Equals(currentRouting) && !routingName.Equals(""))
			{
				throw new Welrano.Jms.InvalidDestinationException(
					SonicSystem.prAccessor.getString("DURABLESUBSCRIBER_CANNOT_USE_REMOTE_TOPIC"));
			}
			if (topic is Welrano.Jms.TemporaryTopic)
			{
				throw JMSExceptionUtil.createJMSException(
					SonicSystem.prAccessor.getString("DURABLESUBSCRIPTION_INVALID_TEMP_TOPIC"), null);
			}
			m_jtopic = topic;
			// The selector is validated before any channel exists, so a bad selector fails without
			// broker work.
			DestUtil.validateSelector(messageSelector);
			string topicName = DestUtil.getDestinationName(m_jtopic);

			// When this is false and a selector is given, selection is done in the client by the
			// MessageSelector built below.
			m_isSelectorAtBroker = jconnection.isSelectorAtBroker();
			bool registered = false;
			bool constructed = false;

			try
			{
				m_name = name;
				m_inhibitLocalDelivery = noLocal;
				m_selectorString = messageSelector;

				// if the client selector flag is yes and the selector is not empty,
				// then instantiate the MessageSelector
				if (!m_isSelectorAtBroker && m_selectorString != null && m_selectorString.Length > 0)
				{
					ISelectorFactory factory = null;
					try
					{
						// Failing to load or instantiate the factory is reported as
						// LOAD_CLASS_FAILED with the class name appended.
						Type cl = Type.GetType(MESSAGE_SELECTOR_FACTORY_CLASS);
						factory = (ISelectorFactory)Client.Util.UtilSupport.CreateNewInstance(cl);
					}
					catch (Exception ex)
					{
						throw JMSExceptionUtil.createJMSException(
							SonicSystem.prAccessor.getString("LOAD_CLASS_FAILED")
							+ MESSAGE_SELECTOR_FACTORY_CLASS, ex);
					}
					try
					{
						if (factory != null)
						{
							m_selector = factory.createMessageSelector(m_selectorString);
						}
					}
					catch (Exception ex)
					{
						throw JMSExceptionUtil.createJMSException("SELECTOR ERROR", ex);
					}
				}

				m_enforceCWADSStrictMessagOrder = jsession.getDurableMessageOrder();
				m_flowToDisk = jsession.getFlowToDisk();

				m_clientId = m_jconnection.getClientID();
				string appId = null;
				JIOSubscriptionInfo[] subInfoArray = null;
				jsession.m_ioChannel.getClientId();

				appId = createDurableAppid(m_clientId, name);
				// The length check runs before createChannel, so an over-long AppId never opens a
				// channel. The primed name grows by 2 characters for each '#', '*' or '.' it
				// contains.
				if (appId.Length > DurableSubscriber.AppIdMaxLength)
				{
					throw JMSExceptionUtil.createJMSException(
						SonicSystem.prAccessor.getString("APPID_TOO_LONG"), null);
				}

				m_ioChannel = jioconnection.createChannel(
					appId,
					m_jsession.convertJMSAckModeToChannelAckMode(m_jsession.getAcknowledgeMode(), m_jsession.getTransactedFlag()),
					false);

				subInfoArray = m_ioChannel.getSubscriptionsInfo("#");
				bool createSubscription = false;
				// Zero subscriptions means create one. Exactly one is reused only if topic,
				// selector, expiration, message order, flow-to-disk and selector-at-broker all
				// match. More than one ends construction with an exception.
				if (subInfoArray.Length == 0)
				{
				    // this means the there is no subscrption at the broker
					// so we need to create a new one
					createSubscription = true;
				}
				else if (subInfoArray.Length == 1)
				{
					// the broker found a subscription that matched with 
					// the given app id
					string topicStr = subInfoArray[0].getSubject();
					string selectorString = subInfoArray[0].getSelector();
					bool selectorSpecified = (m_selectorString != null && !m_selectorString.Equals(""));

					// A null stored selector never counts as a mismatch. An empty stored selector
					// mismatches only when a non-empty one is now given. A non-empty stored
					// selector must equal the new one exactly, as a plain string comparison.
					if (!topicStr.Equals(topicName)
						|| (selectorString != null && ((selectorString.Equals("") && selectorSpecified != false)
						|| (!selectorString.Equals("") && !selectorString.Equals(m_selectorString)))))
					{
						// the durable subscription was created by specifying 
						// a different topic or different selector                                                
						// we need to recreate the subscription with the new topic
						m_ioChannel.destroySubscription(subInfoArray[0].getSubject());
						createSubscription = true;
					}
					else if (subInfoArray[0].getExpiration() != -1L
						|| timeToLive > 0L)                                            
					{
						// expiration means a different subscription
						createSubscription = true;
					}
					else if (m_enforceCWADSStrictMessagOrder != subInfoArray[0].getEnforceStrictMessageOrder()
						|| m_flowToDisk != subInfoArray[0].getFlowToDisk())
					{
						createSubscription = true;
					}
					else if (m_isSelectorAtBroker != subInfoArray[0].getSelectorAtBroker())
					{
						createSubscription = true;
					}
				}
				else
				{
					// there is more than one subscriber with the same
					// AppId which is not possible on PriraTix broker
					cleanupChannel();
					// cleanupChannel nulls m_ioChannel, so the second call in the finally block
					// does nothing.
					throw JMSExceptionUtil.createJMSException("", null);
				}

				if (createSubscription)
				{
					// A timeToLive of zero or less is normalised to -1, which the constructor docs
					// describe as never expiring.
					long localTimeToLive = -1L;
					if (timeToLive > 0L)
					{
						localTimeToLive = timeToLive;
					}
					m_ioChannel.createSubscription(
						topicName, 
						true,
						m_selectorString, 
						m_enforceCWADSStrictMessagOrder, 
						m_isSelectorAtBroker, 
						m_flowToDisk, 
						localTimeToLive);
				}

				jsession.AddDurableSubscriber(name, this);
				// Set only after AddDurableSubscriber succeeds, so the finally block removes only
				// an entry this constructor actually added.
				registered = true;

				// Listeners are attached only after the subscription exists and the subscriber is
				// registered with the session.
				m_ioChannelMgramPreEnqueueListener = new MessageConsumer.MessageConsumerPreEnqueueListener(m_jsession, this, m_ioChannel);
				m_ioChannel.setMgramPreEnqueueListener(m_ioChannelMgramPreEnqueueListener);

				m_ioChannelMgramEnqueueListener = new DurableSubscriberIOChannelMgramEnqueueListener(m_jsession, this);
				m_ioChannel.setMgramEnqueueListener(m_ioChannelMgramEnqueueListener);

				// Messages discarded by noLocal or by the client-side selector are acknowledged
				// through m_ackProcessorQueue, so the ack processor thread must be running before
				// any message can arrive.
				if (noLocal || (!m_isSelectorAtBroker && m_selector != null))
				{
					if (!m_jsession.m_connection.m_startedAckProcessorThread)
					{
						m_jsession.m_connection.startAckProcessorThread();
					}
				}
				// The subscriber starts at once only on an already started connection.
				if (m_jconnection.isStarted())
				{
					start();
				}
				// This is set last. Any exception before it makes the finally block undo the
				// session registration and destroy the channel.
				constructed = true;
			}
			catch (SonicSystem.EInvalidSubjectSyntax e)
			{
				handleException(e);
			}
			catch (SonicSystem.ENetworkFailure e)
			{
				handleException(e);
			}
			catch (SonicSystem.EBrokerVersionMismatch e)
			{
				handleException(e);
			}
			catch (SonicSystem.EParameterIsNull e)
			{
				handleException(e);
			}
			catch (SonicSystem.EConnectionLimitExceeded e)
			{
				// Need to throw specific exception so security hook can work.
				handleException(e, -26, e.Message);
			}
			catch (SonicSystem.ECredentialInUse e)
			{
				handleException(e);
			}
			catch (SonicSystem.EUnknownBrokerHost e)
			{
				handleException(e);
			}
			catch (SonicSystem.EAlreadyConnected e)
			{
				handleException(e);
			}
			catch (SonicSystem.EInauthenticBroker e)
			{
				handleException(e);
			}
			catch (SonicSystem.EUserAlreadyConnected e)
			{
				handleException(e);
			}
			catch (SonicSystem.EAnonymousConnectionDisallowed e)
			{
				handleException(e);
			}
			catch (SonicSystem.EInvalidApplicationId e)
			{
				handleException(e);
			}
			catch (SonicSystem.EPasswordExpired e)
			{
				handleException(e);
			}
			catch (SonicSystem.EUnusableConnection e)
			{
				handleException(e);
			}
			catch (SonicSystem.ESecurityPolicyViolation e)
			{
				handleException(e);
			}
			catch (SonicSystem.ESecurityGeneralException e)
			{
				handleException(e);
			}
			catch (Welrano.Jms.InvalidSelectorException e)
			{
				// A JMS InvalidSelectorException passes through unchanged. The SonicSystem
				// selector exception is converted to that same type so callers see a single
				// selector error type.
				throw e;
			}
			catch (SonicSystem.EInvalidSelectorException e)
			{
				throw new Welrano.Jms.InvalidSelectorException(e.Message);
			}
			catch (SonicSystem.EGeneralException e)
			{
				handleException(e);
			}
			catch (Welrano.Jms.JMSException e)
			{
				handleException(e);
			}
			finally
			{
				// Cleanup errors are swallowed so they never replace the exception that stopped
				// construction.
				if (!constructed)
				{
					try
					{
						if (registered)
						{
							jsession.RemoveDurableSubscriber(name);
						}
						cleanupChannel();
					}
					catch (Exception)
					{
					}
				}
			}
		}


		/// <summary>
		/// This exception structures the exception pay load so that we can
		/// tell the difference from this exception and other general exceptions.
		/// </summary>
		/// <param name="e"></param>
		/// <exception cref="Sonic.Jms.JMSException"/>
		private void handleException(Exception e)
		{
			// Both overloads always throw and never return, so every catch block that calls one
			// ends the constructor with an exception.
			if (e is Welrano.Jms.JMSException) {
				throw (Welrano.Jms.JMSException)e;
			} else {
				throw JMSExceptionUtil.createJMSException(e);
			}
		}


		/// <summary>
		/// This exception structures the exception pay load so that we can
		/// tell the difference from this exception and other general exceptions.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="errorCode"></param>
		/// <param name="reason"></param>
		/// <exception cref="Sonic.Jms.JMSException"/>
		private void handleException(Exception e, int errorCode, string reason)
		{
			if (e is Welrano.Jms.JMSException) {
				throw (Welrano.Jms.JMSException)e;
			} else {
				// The numeric code is passed as a string, for example -26 becomes "-26".
				throw JMSExceptionUtil.createJMSException(reason, "" +  errorCode, e);
			}
		}
		

		/// <summary>
		/// It checks for null and then clears the field, so calling it twice is harmless.
		/// </summary>
		private void cleanupChannel()
		{
			if (m_ioChannel != null)
			{
				m_jconnection.m_jioConnection.destroyChannel(m_ioChannel);
				m_ioChannel = null;
			}
		}

	
		/// <summary>
		/// The durable subscriber AppId is constructed by encapsulating the
		/// optionally specified client ID and the specified value of durable
		/// subscription name to be its unique AppId.
		/// AppIds are used to uniquely identify PriraTix subscribers and producers.
		/// </summary>
		/// <param name="clientId"></param>
		/// <param name="name"></param>
		internal static string createDurableAppid(string clientId, string name)
		{
			string appId, durableName;

			durableName = primeDurableName(name);

			// clientId could be empty string
			string tmp_clientId;
			if (clientId == null)
				tmp_clientId = "";
			else
				tmp_clientId = clientId;

			// Example: clientId "c1" and name "a.b" give "$DURABLE$c1$a@@@b". A null clientId
			// gives "$DURABLE$$a@@@b".
			appId = JMS_DURABLE_APPID_PREFIX + tmp_clientId + '$' + durableName;
			return appId;
		}


		/// <summary>
		/// The durable subscriber name format needs to be primed to pass block the
		/// wild card characters from being used as part of the subscription name.
		/// This method tranforms the '#','*', and '.' characters into a string of 
		/// unique pattern @@@.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal static string primeDurableName(string name)
		{
			StringBuilder nameStr = new StringBuilder();

			// Each '#', '*' or '.' becomes "@@@", so "x.y*z" becomes "x@@@y@@@z". The name must
			// not be null.
			for (int k = 0; k < name.Length; ++k)
			{
				switch (name[k])
				{
					case '#':
						nameStr.Append("@@@");
						break;
					case '*':
						nameStr.Append("@@@");
						break;
					case '.':
						nameStr.Append("@@@");
						break;
					default:
						nameStr.Append(name[k]);
						break;
				}
			}
			return nameStr.ToString();
		}


		/// <summary>
		/// Returns the topic of this subscriber.
		/// </summary>
		/// <returns></returns>
		/// <exception cref="Sonic.Jms.JMSException"/>
		public Welrano.Jms.Topic getTopic()
		{
			return m_jtopic;
		}

		/// <summary>
		/// if true then local connection messages will be ignored
		/// </summary>
		/// <returns></returns>
		/// <exception cref="Sonic.Jms.JMSException"/>
		public bool getNoLocal()
		{
			// Unlike getTopic, this throws once the consumer is closing.
			checkIfClosingAndThrowException();
			return m_inhibitLocalDelivery;
		}

		/// <summary>
		/// This is a PriraTix extension
		/// This method returns the prefetch count of the message consumer.
		/// </summary>
		/// <returns></returns>
		public override int getPrefetchCount()
		{
			// This is a PTP domain specific setting so we do not return anything back
			return -1;
		}

		/// <summary>
		/// This is a PriraTix extension
		/// This method sets the prefetch count of the message consumer.
		/// </summary>
		/// <param name="prefetchCount"></param>
		/// <exception cref="Sonic.Jms.JMSException"/>
		public override void setPrefetchCount(int prefetchCount)
		{
			// Only PTP Domain allows threshold setting
			throw new Welrano.Jms.IllegalStateException("Prefetch Settings are PTP domain specific settings");
		}

		/// <summary>
		/// This is a PriraTix extension
		/// This method returns the prefetch threshold of the message consumer.
		/// </summary>
		/// <returns></returns>
		public override int getPrefetchThreshold()
		{
			// This is a PTP domain specific setting so we do not return anything back
			return -1;
		}

		/// <summary>
		/// This is a PriraTix extension
		/// This method sets the prefetch threshold of the message consumer.
		/// </summary>
		/// <param name="prefetchThreshold"></param>
		/// <exception cref="Sonic.Jms.JMSException"/>
		public override void setPrefetchThreshold(int prefetchThreshold)
		{
			// Only PTP Domain allows threshold setting
			throw new Welrano.Jms.IllegalStateException("Prefetch Settings are PTP domain specific settings");
		}

		/// <summary>
		/// Closes the message consumer.
		/// </summary>
		/// <exception cref="Sonic.Jms.JMSException"/>
		public override void close()
		{
			lock (m_closeSyncObject)
			{
				// A close already under way returns after deliveries finish. A close left pending
				// by closeInternalConsumer is retried in full.
				if (isClosing() && !isClosePending())
				{
					// Close is in progress; Wait till the operation completes
					m_jsession.waitForDeliveringMessage();
					return;
				}
				try 
				{
					// Batched transacted acknowledgements are flushed before closing. JMS errors
					// here are ignored so the close still goes ahead.
					if(m_jsession.m_transacted && m_jsession.getAckListEnabled())
					{
						m_jsession.sendBatch(true);
					}
				} catch(Welrano.Jms.JMSException) {
				}
				// Setting m_closing before waiting stops onEnqueue from notifying the session for
				// this consumer.
				m_closing = true;
				m_jsession.waitForDeliveringMessage();
				Monitor.PulseAll(m_closeSyncObject);
				closeInternalConsumer();
			}
		}


		/// <exception cref="Sonic.Jms.JMSException"/>
		internal override void closeInternalConsumer()
		{
			if (m_started)
			{
				// stopping the consumer on the session will remove the consumer from
				// the list of started consumers
				stop();
			}
			// Check if the message consumer that wishes to close has any delayed acknowledge which 
			// needs to be either acked back to the broker or failed depending upon 
			if (!m_jsession.checkIfOkToCloseConsumer(this))
			{
				m_pendingClose = true;
				return;
			}
			
			m_pendingClose = false;

			try
			{
				// ignoring any exception and continuing the cleanup
				m_jsession.setDelayedAcknowledgeMessage(null, null);
			}
			catch (Welrano.Jms.JMSException e)
			{
				Exception le = e.getLinkedException();
				// Losing the connection is tolerated here, and any other failure aborts the close.
				if (le != null && (le is SonicSystem.ENotConnected))
				{
					// we are not connected so we just continue
				}
				else
				{
					throw e;
				}
			}

			// remove the consumer from receive queue and clean up all the pending messages
			try
			{
				// The queue is drained under its own lock, and waiters are woken so they find it
				// empty.
				lock (m_ioChannel.getReceiveQueue())
				{
					while (!m_ioChannel.getReceiveQueue().Empty)
					{
						m_ioChannel.getReceiveQueue().dequeue();
					}
					Monitor.PulseAll(m_ioChannel.getReceiveQueue());
				}
				// The subscriber is removed from the session before its channel is destroyed.
				m_jsession.RemoveDurableSubscriber(m_name);
				m_jconnection.m_jioConnection.destroyChannel(m_ioChannel);
			}
			catch (SonicSystem.ESecurityPolicyViolation e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (SonicSystem.EUnusableConnection e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (SonicSystem.ENotConnected e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (SonicSystem.ENetworkFailure e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (SonicSystem.EDefaultHandlerNotSet e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (SonicSystem.EGeneralException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
		}


		/// <exception cref="Sonic.Jms.JMSException"/>
		internal override void acknowledge(IMgram mgram, IMgram receivedMgram)
		{
			// if JMS Transacted flag is set and Ack-List flag is set, this message will be added into Ack-List
			if(m_jsession.getTransactedFlag() && m_jsession.getAckListEnabled())
			{
				batchTheAck(receivedMgram);
				
				return;
			}
			JIOChannelRequest request= m_ioChannel.createRequest(mgram, true, false);
			JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);
			if(reply == null || (reply != null && reply.getMgram() == null))
			{
				throw new Exception("failed to acknowledge the message");
			}
			// Transacted acks are recorded in the transaction state only after the broker has
			// replied.
			if(m_jsession.getTransactedFlag())
			{
				m_jsession.addAcksToTxnState(mgram, m_ioChannel.getClientId());
			}
		}


		internal void batchTheAck(IMgram mgram)
		{
			m_jsession.addToPendingAckList(mgram, m_ioChannel.getClientId());
		}
			

		internal override IMgram buildAckMgram(IMgram mgram)
		{
			long trackingNumber = mgram.getGuarenteedTrackingNum();
			long clientId       = m_ioChannel.getClientId();
			// A single-message ack uses qos 0 and is not an ack list. lcid ties it to this
			// channel.
			short qos           = 0;
			bool isAckList     = false;
			int tid             = m_jsession.m_tid;
			int lcid            = m_ioChannel.getChannelId();
			long mySeqNr        = m_ioChannel.generateTrackingNumber();
			IMgram ackMgram = MgramFactory.getMgramFactory().buildAck(
				trackingNumber, 
				clientId, 
				qos, 
				true,
				mySeqNr, 
				isAckList, 
				tid, 
				lcid);
			return ackMgram;
		}


		internal void unsubscribe()
		{
			m_ioChannel.destroySubscription(DestUtil.getDestinationName(m_jtopic));
		}

		internal override void addToPendingAckList(IMgram mgram)
		{
			m_pendingAckList.Add(mgram);
		}
		
		internal override void batchAcknowledge(bool isDupsOkAckMode)
		{
			IMgram ackListMgram = null;
			ackListMgram = MgramFactory.getMgramFactory().buildAckList();
			IEnumerator iterator = m_pendingAckList.GetEnumerator();
			while (iterator.MoveNext())
			{
				IMgram mgram = (IMgram)iterator.Current;
				long trackingNumber = mgram.getGuarenteedTrackingNum();
				ackListMgram.getAckListHandle().addAck(trackingNumber, m_ioChannel.getChannelId());
			}
			// The list is cleared before the request is sent, so these acks are not kept here if
			// the send fails.
			m_pendingAckList.Clear();

			JIOChannelRequest request= m_ioChannel.createRequest(ackListMgram, true, false);
			JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);
			if(reply == null || (reply != null && reply.getMgram() == null))
			{
				throw new Welrano.Jms.JMSException("failed to acknowledge the message");
			}
		}
	
		internal override bool checkLocalDeliveryAndDiscardMgram(IMgram mgram)
		{
			// noLocal applies only to messages from this connection's broker. The connection id is
			// the value above the low 16 bits, for example 0x30005 >> 16 gives 3.
			if (m_inhibitLocalDelivery == true && mgram.getSidebandDataReadOnly().getBrokerID() == m_jsession.m_jconnection.getBrokerID())
			{
				long localConnectionId = m_jsession.m_jconnection.getConnectionID();
				long connIDLocalID = mgram.getSidebandDataReadOnly().getConnectionAndLocalID();
				long msgsConnID = connIDLocalID>>16;
				if (msgsConnID == localConnectionId)
				{

					// we just received a local published message but the consumer
					// doesn't want local deliveries.  We free the message and
					// call receive again.

					// Create the context to take care of proper cleanup (acknowledgement)
					// of this message
					MsgAckContext context = MsgAckContext.create(m_ioChannel, this, m_jsession, m_jsession.m_tid, mgram);

					// Send the ack to the Ack Processor Thread using the Queue
					m_jsession.m_connection.m_ackProcessorQueue.addAckContext(context);
					// True tells the caller to drop the message, which is still acknowledged
					// through the ack processor.
					return true;
				}
			}
			return false;
		}
	
		internal override bool checkWithSelectorAndDiscardMgram(Welrano.Jms.Message msg, IMgram mgram)
		{
			if (m_selector != null && !m_selector.match(msg))
			{
				// Create the context to take care of proper cleanup (acknowledgement)
				// of this message
				MsgAckContext context = MsgAckContext.create(m_ioChannel, this, m_jsession, m_jsession.m_tid, mgram);

				// Send the ack to the Ack Processor Thread using the Queue
				m_jsession.m_connection.m_ackProcessorQueue.addAckContext(context);
				return true;
			}
			return false;
		}
	
	
		internal override bool isClientSelectorEnabled()
		{
			// Only true when selection is client-side and a selector was built. An empty selector
			// string never builds one.
			if (!m_isSelectorAtBroker && m_selector != null)
			{
				return true;
			}
			return false;
		}

		internal class DurableSubscriberIOChannelMgramEnqueueListener : IJIOChannelMgramEnqueueListener
		{
			private Session jimplSession;
			private DurableSubscriber dsub;
			internal DurableSubscriberIOChannelMgramEnqueueListener(Session sess, DurableSubscriber dursubscriber)
			{
				jimplSession = sess;
				dsub = dursubscriber;
			}

			/// <summary>
			/// This method is called when an mgram (normal or AckList) is just enqueued 
			/// to the receive queue.
			/// </summary>
			/// <param name="mgram"></param>
			/// <param name="ioChannel"></param>
			public void onEnqueue(IMgram mgram, JIOChannel ioChannel)
			{
				// if this consumer is asked to close cannot call async listener
				if (dsub.isClosing())
					return;

				// if the session is in the process of closing
				// cannot call async listener
				if (jimplSession.isClosing())
					return;

				// notify the session that there is a new message to dispatch.
				if (dsub.getMessageListener() != null)
				{
					// Only a registered listener triggers dispatch, so synchronous receivers get
					// no notification from here.
					jimplSession.notifyOnEnqueue();
				}
			}
		}
	}
}
