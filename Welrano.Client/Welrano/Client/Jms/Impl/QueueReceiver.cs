/*
 * Implements a point-to-point queue consumer that opens a receiver on the broker over its own I/O
 * channel and then pulls messages by sending get requests that each ask for a batch of
 * prefetch-count messages. Flow is credit-based. m_outstandingRequested counts messages asked for
 * but not yet enqueued; sendGetRequest sends only when queued plus outstanding messages are at or
 * below the prefetch threshold; and the enqueue listener counts each arrival down. receiveNoWait
 * sends a separate no-wait request and blocks on m_mutex until the broker answers on a queueEmpty
 * or queueNotEmpty subject, which the nested dispatcher handles. start and stop toggle the flag in
 * m_deliveryStarted, which blocking receives wait on. After a reconnection, the application
 * resolver reopens the receiver and re-issues pending requests.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;

using Welrano.Client;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;

using Welrano.Client.Jms.IO;
using Welrano.Client.IO.Broker;


namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	/// Each instance owns a dedicated channel named from the connection's app id, an optional
	/// suffix and a process-wide counter, and it is bound to one queue on the connected routing
	/// node.
	/// </summary>
	public class QueueReceiver : MessageConsumer, Welrano.Jms.Ext.QueueReceiver
	{
		internal Welrano.Jms.Queue m_jqueue;
		internal string m_queueName;

		/// <summary>
		/// Messages requested from the broker but not yet enqueued. It is raised by the prefetch
		/// count per regular get request and by one per no-wait request, lowered by one per
		/// enqueue, and reset to zero by start, stop and reconnection.
		/// </summary>
		internal int m_outstandingRequested;

		/// <summary>
		/// Appended to the channel app id only when the constructor is given a null connection.
		/// </summary>
		public const string JMS_QUEUE_RECEIVER_APPID_SUFFIX = "$QR$";

		/// <summary>
		/// Defaults, replaced in the constructor by a positive connection prefetch count or a
		/// non-negative connection threshold.
		/// </summary>
		private int m_prefetchCount = 3;
		private int m_prefetchThreshold = 1;

		/// <summary>
		/// Per-channel notification subjects. They are registered with the dispatcher in the
		/// constructor and unsubscribed on close.
		/// </summary>
		private string m_queueEmptySubject;
		private string m_queueNotEmptySubject;
		/// <summary>
		/// Written by the dispatcher before it releases a no-wait waiter; receiveNoWait reads it to
		/// choose between one more immediate poll and a bounded wait.
		/// </summary>
		internal bool m_brokerQueueEmpty;
		/// <summary>
		/// Timeout handed to nextMgram when the broker reported that the queue still holds messages
		/// after a no-wait request.
		/// </summary>
		private static int RX_NOWAIT_CONTINGENCY_TIMEOUT = 15000;

		/// <summary>
		/// m_mutex and m_requestPending form the handshake between sendGetRequestNoWait, which sets
		/// the flag and waits, and the dispatcher, which clears it and pulses.
		/// </summary>
		internal object m_mutex;
		internal bool m_requestPending;
		/// <summary>
		/// A one-element array so that the same object can serve as lock and monitor while the flag
		/// inside it changes.
		/// </summary>
		internal bool[] m_deliveryStarted = new bool[1];

		/// <summary>
		/// Prebuilt request mgrams, rebuilt by prepareGetRequest whenever the prefetch count
		/// changes because the count is part of their payload.
		/// </summary>
		private IMgram m_getRequestMgram;
		private IMgram m_getRequestNoWaitMgram;

		private Hashtable m_in_synchronous_receive;

		private IOBrokerConnection m_brokerConnection;

		/// <summary>
		/// Runs first in the constructor so the mutex and dispatcher exist before the channel
		/// registers the dispatcher.
		/// </summary>
		private void InitBlock()
		{
			m_mutex = new Object();
			m_in_synchronous_receive = new Hashtable();
			m_QueueReceiverMgramSubjectDispatcher =
				new QueueReceiverMgramSubjectDispatcher(this);
		}

		static int queueReceiverCounter = 0;
		/// <summary>
		/// Returns the value before the increment, so the first receiver in the process gets 0. The
		/// lock on the type object keeps two receivers from getting the same channel name.
		/// </summary>
		private int getNextCounter()
		{
			lock (typeof(QueueReceiver))
			{
				return queueReceiverCounter++;
			}
		}

		/// <summary>
		/// Delegates with a null connection, so the app-id suffix is used.
		/// </summary>
		public QueueReceiver(Session session, Welrano.Jms.Queue queue) :
			this(null, session, queue, null, null)
		{
		}

		public QueueReceiver(Session session, Welrano.Jms.Queue queue,
			string messageSelector) :
			this(null, session, queue, messageSelector, null)
		{
   	}

   	/// <summary>
   	/// Validates the queue and selector, creates and wires the channel, opens the receiver on the
   	/// broker, applies prefetch settings, registers with the session and starts locally if the
   	/// session is already delivering. Any failure after channel creation destroys the channel
   	/// before the exception leaves.
   	/// </summary>
   	public QueueReceiver(Connection connection, Session session,
				Welrano.Jms.Queue queue, string messageSelector, object obj) :	base (session)
		{
			InitBlock();

			Welrano.Client.Jms.IO.JIOConnection JIOConn = null;

			if (queue == null)
			{
				throw new Welrano.Jms.InvalidDestinationException(
					SonicSystem.prAccessor.getString("DEST_Q_NULL"));
			}

			m_pendingAckList = new System.Collections.ArrayList();

			// Checked before any channel exists, so a bad selector leaves nothing to clean up.
			DestUtil.validateSelector(messageSelector);

			m_jqueue = queue;
			m_jsession = session;

			// get JIOConnection
			m_jconnection = session.m_jconnection;
			JIOConn = m_jconnection.m_jioConnection;
		
			m_brokerConnection = (IOBrokerConnection)
				JIOConn.getDefaultChannel().m_brokerConnection;

			string newQname = DestUtil.getRoutingName(queue);
			string invmName = m_brokerConnection.getRoutingNodeName();

			// A null routing name, an empty one or the broker's own routing node name is accepted.
			// A queue routed to any other node is rejected, since this receiver reads only local
			// queues.
			if (newQname != null)
			{
				if (!newQname.Equals(invmName) && 
					!newQname.Equals("")) 
					// empty String is used for local queues
				{
					throw new Welrano.Jms.InvalidDestinationException(
						SonicSystem.prAccessor.getString("QUEUERECEIVER_CANNOT_USE_REMOTE_QUEUE"));
				}
   			} 
			
			string extra = null;
			string appid = m_brokerConnection.getAppId();
			// When a connection is passed, extra stays null and C# concatenation treats it as
			// empty. With app id "A" and counter 5, the channel id is "A$QR$5" without a
			// connection and "A5" with one.
			if (connection == null)
			{
				m_jconnection = session.m_jconnection;
				extra = JMS_QUEUE_RECEIVER_APPID_SUFFIX;
			}
			m_selectorString = messageSelector;

			try
			{
				// The channel acknowledgement mode is derived from the session's acknowledge mode
				// together with its transacted flag.
				short channelMode = m_jsession.convertJMSAckModeToChannelAckMode(m_jsession.getAcknowledgeMode(), m_jsession.getTransactedFlag());
			
				int counter = getNextCounter();
				m_ioChannel = JIOConn.createChannel(appid + extra + counter, 
					channelMode, false); 
				// The resolver is installed before the open request so that a reconnection after
				// this point can reopen the receiver.
				m_ioChannel.setApplicationResolver (	new 
					QueueReceiverApplicationResolver(this));

				// The listener keeps the outstanding count in step with arrivals and wakes the
				// session for listener delivery.
				m_ioChannelMgramEnqueueListener = new 
					QueueReceiverIOChannelMgramEnqueueListener(m_jsession, this);

				m_ioChannel.setMgramEnqueueListener(m_ioChannelMgramEnqueueListener);

				// Both notification subjects are built from the channel uid and app id and
				// registered before any get request is sent, so replies to a no-wait request can
				// be dispatched.
				string emptyQueue = "$QSYS.client." 
					+ m_ioChannel.getUid()
					+ "." + m_ioChannel.getAppId() 
					+ ".queueEmpty";
				m_queueEmptySubject = emptyQueue;
				m_ioChannel.registerSubjectDispatcher (emptyQueue, 
				  	m_QueueReceiverMgramSubjectDispatcher);

				string notEmptyQueue = "$QSYS.client." 
					+ m_ioChannel.getUid()
					+ "." + m_ioChannel.getAppId() 
					+ ".queueNotEmpty";
				m_queueNotEmptySubject = notEmptyQueue;
				m_ioChannel.registerSubjectDispatcher (notEmptyQueue, 
				  	m_QueueReceiverMgramSubjectDispatcher);

				// If the broker refuses the open, the channel is destroyed here before the
				// exception is rethrown.
				try 
				{	  
					sendOpenReceiverRequestAndThrowJMSException (m_selectorString);
				}
				catch (Welrano.Jms.JMSException e)
				{
					cleanupChannel();
					throw e;
				}

				m_queueName = DestUtil.getDestinationName(m_jqueue.getQueueName());
				getDeliverySubject (m_queueName);
			
				// Prefetch values are settled before prepareGetRequest, because the count is
				// written into the request payload.
				int prefetchCount = m_jsession.m_jconnection.getPrefetchCount();
				if (prefetchCount > 0)
				{
					m_prefetchCount = prefetchCount;
				}

				int prefetchThreshold = m_jsession.m_jconnection.getPrefetchThreshold();
				if (prefetchThreshold >= 0)
				{
					m_prefetchThreshold = prefetchThreshold;
				}

				session.AddConsumer(this);

				prepareGetRequest();

				// When the session already delivers, start(false) marks delivery started without a
				// remote channel start and sends the first get request if nothing is queued.
				lock (session.m_deliveryStarted)
				{
					if (session.m_deliveryStarted[0])
					{
						start(false);
					}
				} //lock
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation ex)
			{
				cleanupChannel();
				throw JMSExceptionUtil.createJMSSecurityException (
					SonicSystem.prAccessor.getString("NOT_AUTH_RECV") + 
					m_jqueue.getQueueName(), ex);
			}
			catch (Welrano.Client.SonicSystem.EParameterIsNull ex)
			{
				cleanupChannel();
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (Welrano.Client.SonicSystem.EInvalidSubjectSyntax ex)
			{
				cleanupChannel();
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure ex)
			{
				cleanupChannel();
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection ex)
			{
				cleanupChannel();
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException ex)
			{
				cleanupChannel();
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (Welrano.Jms.JMSException ex)
			{
				cleanupChannel();
				throw ex;
			}
		}

		private void cleanupChannel()
		{
			if (m_ioChannel != null)
			{
				m_jconnection.m_jioConnection.destroyChannel(m_ioChannel);
			}
		}

		public override void close()
		{
			base.close();
		}

		/// <summary>
		/// If the session does not allow the close yet, delivery is stopped remotely and the close
		/// is only marked pending. Otherwise delayed acks are flushed, the receive queue is
		/// drained, waiters are woken, and the consumer, subscriptions and channel are removed.
		/// </summary>
		internal override void closeInternalConsumer() 
		{
			if (!m_jsession.checkIfOkToCloseConsumer(this))
			{
				stop();
				m_pendingClose = true;
				return;
			}
			m_pendingClose = false;

			try
			{
				m_jsession.setDelayedAcknowledgeMessage(null, null);
			}
			catch(Welrano.Jms.JMSException je)
			{
				// A failure caused by a lost connection is ignored so that close can finish
				// offline; any other failure aborts the close.
				System.Exception le = je.getLinkedException();
				if(le == null || !(le is SonicSystem.ENotConnected))
					throw je;
			}

			try
			{
				stop(false);

				// Draining under the receive-queue lock means no enqueue interleaves. PulseAll
				// wakes threads waiting on that queue's monitor so they can observe the close.
				lock (m_ioChannel.getReceiveQueue())
				{
					//drop pending mgrams
					while (!m_ioChannel.getReceiveQueue().Empty)
					{
						m_ioChannel.getReceiveQueue().dequeue();
					}

					//notify possible pending sync receiving thread
					System.Threading.Monitor.PulseAll(m_ioChannel.getReceiveQueue());
				}//lock

				m_jsession.RemoveConsumer(this);

				// Closing should succeed even if the server is not reachable
				try 
				{
					m_ioChannel.destroySubscription (m_queueEmptySubject);
					m_ioChannel.destroySubscription (m_queueNotEmptySubject);
					m_jconnection.m_jioConnection.destroyChannel(m_ioChannel);
				}
				catch (SonicSystem.ENotConnected) 
				{
				}
			}
			catch (SonicSystem.EParameterIsNull ex)
			{
				throw JMSExceptionUtil.createJMSException (ex);
			}
			catch (SonicSystem.ENetworkFailure ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (SonicSystem.ESecurityPolicyViolation ex)
			{
				throw JMSExceptionUtil.createJMSSecurityException(ex);
			}
			catch (SonicSystem.EGeneralException ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
		}

		internal override void start()
		{
			start(true);
		}

		/// <summary>
		/// remote selects between the base class start and a local-only start that sets m_started
		/// and the channel's delivery flag directly. In both cases the flag is set and receive
		/// waiters are woken.
		/// </summary>
		private void start(bool remote)
		{
			try
			{
				lock (m_deliveryStarted) 
				{
					if (remote)
					{
						base.start();
					}
					else
					{
						m_started = true;
						m_ioChannel.setDeliveryStarted(true);
					}
					m_deliveryStarted[0] = true;
					System.Threading.Monitor.PulseAll(m_deliveryStarted);
				}

				bool isQueueEmpty = false;

				// The outstanding count is reset and the channel is checked under the
				// receive-queue lock. With nothing enqueued, sendGetRequest sees 0 + 0, which is
				// at or below the default threshold of 1, and asks for a full batch.
				lock (m_ioChannel.getReceiveQueue())
				{
					m_outstandingRequested = 0;
					isQueueEmpty = !m_ioChannel.checkIfEnqueued();
				}
				if (isQueueEmpty)     
				{
					// kick off a request to the server to deliver messages.
					sendGetRequest();
				}
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation ex)
			{
				throw JMSExceptionUtil.createJMSSecurityException(ex);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}

		}

		private void stop() 
		{
			stop(true);
		}

		/// <summary>
		/// A remote stop also stops the channel's delivery. Pulsing wakes blocked receive calls,
		/// which re-check the flag and keep waiting unless the receiver is closing.
		/// </summary>
		private void stop(bool remote)
		{
			try
			{
				lock (m_deliveryStarted)
				{
					if (remote)
					{
						m_ioChannel.deliveryStop();
					}
					m_deliveryStarted[0] = false;
				
					System.Threading.Monitor.PulseAll(m_deliveryStarted);
				}//lock

				m_outstandingRequested = 0;
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation ex)
			{
				throw JMSExceptionUtil.createJMSSecurityException(ex);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
		}
	
		
		public virtual Welrano.Jms.Queue getQueue()
		{
			checkIfClosingAndThrowException();
			return m_jqueue;
		}

		public override int getPrefetchCount()
		{
			return m_prefetchCount;
		}

		/// <summary>
		/// The count must be at least 1 and not below the current threshold; with a threshold of 2,
		/// a count of 1 is rejected. The request mgrams are rebuilt so the next request asks for
		/// the new count.
		/// </summary>
		public override void setPrefetchCount(int prefetchCount)
		{
			checkIfClosingAndThrowException();

			if (prefetchCount < 1 ||
				prefetchCount < m_prefetchThreshold)
			{
				throw new Welrano.Jms.JMSException (
					SonicSystem.prAccessor.getString("INVALID_PREFETCH_COUNT"));
			}
			m_prefetchCount = prefetchCount;

			prepareGetRequest();
		}

		private string getDeliverySubject(string queueName)
		{
			return  "$Q." + queueName;
		}

		/// <summary>
		/// Builds two type-13 mgrams addressed to "$Q." plus the destination name. Each payload is
		/// a short followed by the prefetch count; the short is 1 for the regular request and 2 for
		/// the no-wait request.
		/// </summary>
		private void prepareGetRequest()
		{
			// getRequestMgram;
			string subject = null;
			try
			{
				subject = getDeliverySubject (
					DestUtil.getDestinationName(m_jqueue));
			}
			catch (Welrano.Jms.JMSException ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}

			m_getRequestMgram = MgramFactory.getMgramFactory().createMgram(true);
			m_getRequestMgram.setSubject(subject);

			ISonicDataOutput gr_out = m_getRequestMgram.getPayloadOutputStreamHandle();
			gr_out.WriteShort(1);
			gr_out.WriteInt(m_prefetchCount);

			m_getRequestMgram.setType(13);

			// getRequestNoWaitMgram
			m_getRequestNoWaitMgram = MgramFactory.getMgramFactory().createMgram(true);
			m_getRequestNoWaitMgram.setSubject(subject);

			gr_out = m_getRequestNoWaitMgram.getPayloadOutputStreamHandle();
			gr_out.WriteShort(2);
			gr_out.WriteInt(m_prefetchCount);

			m_getRequestNoWaitMgram.setType(13);
		}

		public override int getPrefetchThreshold()
		{
			return m_prefetchThreshold;
		}

		/// <summary>
		/// The threshold may not exceed the prefetch count. It is not in the request payload, so no
		/// rebuild is needed.
		/// </summary>
		public override void setPrefetchThreshold(int prefetchThreshold)
		{
			checkIfClosingAndThrowException();

			if (prefetchThreshold > m_prefetchCount)
			{
				throw new Welrano.Jms.JMSException (
					SonicSystem.prAccessor.getString("INVALID_PREFETCH_THRESHOLD"));
			}

			m_prefetchThreshold = prefetchThreshold;
		}

		/// <summary>
		/// Blocking receive: it clears delayed acks, waits until delivery starts or the receiver is
		/// closing, tops up the broker request, then blocks in nextMgram(-1). A null mgram is
		/// passed on to processMessage with a null message.
		/// </summary>
		public override Welrano.Jms.Message receive()
		{
           Message jmsMessage = null;
			m_jsession.checkSessionDeliveryMode(Session.SESSION_DELIVERYMODE_SYNC);

			checkCommonErrorsAndThrowException();

			m_jsession.setDelayedAcknowledgeMessage (null, null);

			// m_deliveryStarted
			lock (m_deliveryStarted)
			{
				try
				{
					// This is a loop because stop also pulses this monitor while the flag stays
					// false.
					while (!m_deliveryStarted[0] && !isClosing()) 
					{
						System.Threading.Monitor.Wait (m_deliveryStarted);
					}
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					throw JMSExceptionUtil.createJMSException (
						SonicSystem.prAccessor.getString("STR006"),
						"-24",
						e);
				}
			}

			//***********************************
			// ALWAYS sendGetRequest in case there are more messages
			// Dont add else to see if there are more messages 
			try
			{
				// This is safe to call on every receive because sendGetRequest sends only when
				// queued plus outstanding messages are at or below the threshold.
				sendGetRequest();
			}
			catch (Exception ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
			//***********************************

			if (isClosing())
			{
				throw JMSExceptionUtil.createJMSException ("QUEUE_RECEIVER_CLOSED", null);
			}

			IMgram mgram = null;
			try
			{
				mgram = m_ioChannel.nextMgram(-1);
				
				if (mgram != null)
				{
					// The mgram's space is freed on the receive queue before it is converted into
					// a JMS message.
					m_ioChannel.getReceiveQueue().freeSpace(mgram); 
                    jmsMessage = createJMSMessage(mgram);
				}
			}
			catch (Exception e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			return processMessage(jmsMessage, mgram);
		}

		/// <summary>
		/// A timeout of 0 means wait forever, as in receive(). Otherwise the timeout applies
		/// separately to each wait for start and then again to nextMgram, so the total can exceed
		/// it.
		/// </summary>
		public override Welrano.Jms.Message receive(long timeout)
		{
			if (timeout == 0)
			{
				return receive();
			}

			Message jmsMessage = null;
			m_jsession.checkSessionDeliveryMode(Session.SESSION_DELIVERYMODE_SYNC);

			checkCommonErrorsAndThrowException();

			m_jsession.setDelayedAcknowledgeMessage (null, null);

			// m_deliveryStarted
			lock (m_deliveryStarted)
			{
				try
				{
					while (!m_deliveryStarted[0] && !isClosing()) 
					{
						// If the wait ends while delivery is still stopped, null is returned and
						// no get request has been sent.
						if (!System.Threading.Monitor.Wait (m_deliveryStarted, (int)timeout))
						{
							return null;
						}
					}
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					throw JMSExceptionUtil.createJMSException (
						SonicSystem.prAccessor.getString("STR006"),
						"-24",
						e);
				}
			}

			//*************************************
			// ALWAYS sendGetRequest in case there are more messages
			// Dont add else to see if there are more messages 
			try
			{
				sendGetRequest();
			}
			catch (Exception ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
			//*************************************

			if (isClosing())
			{
				throw JMSExceptionUtil.createJMSException ("QUEUE_RECEIVER_CLOSED", null);
			}

			IMgram mgram = null;
			try
			{
				mgram = m_ioChannel.nextMgram((int)timeout);
				if (mgram != null)
				{
					m_ioChannel.getReceiveQueue().freeSpace (mgram);
					jmsMessage = createJMSMessage (mgram);
				}
			}
			catch (Exception e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}

			return processMessage(jmsMessage, mgram);
		}
		
		/// <summary>
		/// It first takes a locally queued mgram without waiting. Failing that, and only while
		/// started, it sends a no-wait request and blocks until the broker reports empty or not
		/// empty. It then polls once if the broker reported empty, or else waits up to the
		/// contingency timeout for the message in flight.
		/// </summary>
		public override Welrano.Jms.Message receiveNoWait()
		{
    		    Message jmsMessage = null;

			checkCommonErrorsAndThrowException();
			m_jsession.checkSessionDeliveryMode(Session.SESSION_DELIVERYMODE_SYNC);

			// Clear the previous acked batch to help avoid concurrent
			// exceptions from happening with the Broker while looking
			// on
			// the same queue.

			m_jsession.setDelayedAcknowledgeMessage (null, null);

			IMgram mgram = null;
			try
			{
				mgram = m_ioChannel.nextMgram(0);
				
				// wait for incoming msg
				if (mgram == null)
				{
					lock (m_deliveryStarted)
					{
						// A stopped receiver with nothing local returns null without contacting
						// the broker.
						if (!m_deliveryStarted[0])
							{ // even not started
							return null;
							}
					}

					sendGetRequestNoWait();

					if (m_brokerQueueEmpty)
					{
						mgram = m_ioChannel.nextMgram (0);
					}
					else
					{
						mgram = m_ioChannel.nextMgram (RX_NOWAIT_CONTINGENCY_TIMEOUT);
					}
				}
			}
			catch (Exception e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}

			if (mgram != null) 
			{
				m_ioChannel.getReceiveQueue().freeSpace(mgram); 
				jmsMessage = createJMSMessage(mgram);
			}

			return processMessage(jmsMessage, mgram);
		}

		// for admin
		internal long getClientID()
		{
			return m_ioChannel.getClientId();
		}

		/// <summary>
		/// The subject is the channel admin prefix, uid and app id followed by ".openReceiver". The
		/// close subject differs only in its last part.
		/// </summary>
		private string getOpenReceiverSubject()
		{
			string uid = m_ioChannel.getUid();
			string appid = m_ioChannel.getAppId();
			return m_ioChannel.getAdminPrefix()
				+ "." + uid
				+ "." + appid
				+ ".openReceiver";		
		}

		private string getCloseReceiverSubject()
		{
			string uid = m_ioChannel.getUid();
			string appid = m_ioChannel.getAppId();
			return m_ioChannel.getAdminPrefix()
				+ "." + uid 
				+ "." + appid
				+ ".closeReceiver";		
		}


		/// <summary>
		/// Translates broker-side refusals into JMS exceptions: a bad selector becomes
		/// InvalidSelectorException, a refused queue becomes a security exception, and an exclusive
		/// queue or other failure becomes a plain JMSException with the broker's text.
		/// </summary>
		internal void sendOpenReceiverRequestAndThrowJMSException (string selector)
		{
			try
			{
				sendOpenReceiverRequest (selector, DestUtil.getDestinationName(m_jqueue));
			}
			catch (Welrano.Client.SonicSystem.EInvalidSelectorException ex)
			{
				throw new Welrano.Jms.InvalidSelectorException(ex.Message);
			}
			catch (Welrano.Client.SonicSystem.EUnauthorizedToReceiveFromQueue)
			{
				throw JMSExceptionUtil.createJMSSecurityException 
					(SonicSystem.prAccessor.getString("NOT_AUTH_RECV") +
					DestUtil.getDestinationName(m_jqueue), null);
			}
			catch (Welrano.Client.SonicSystem.EExclusiveQueueOpen ex)
			{
				throw JMSExceptionUtil.createJMSException (ex.Message, null);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException ex)
			{
				throw JMSExceptionUtil.createJMSException (ex.Message, null);
			}
			catch(System.IO.IOException ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
		}

		/// <summary>
		/// Does nothing while closing. The payload is the destination name and the selector, where
		/// a null selector is written as an empty string. The destination address is computed from
		/// the subject's match vector.
		/// </summary>
		private void sendOpenReceiverRequest (string selector, string destName)
		{
			//FIX FOR CMPRJMS-133
			if (isClosing())
			{
   				  return;
			} 

			IMgram request = MgramFactory.getMgramFactory().createMgram(true);
			request.setSubject (getOpenReceiverSubject());
			request.setPriority (0);
			request.setRouteLimit (7);
			request.setReplyPriority (0);
			ISonicDataOutput output = request.getPayloadOutputStreamHandle();
			output.WriteUTF(destName);
			output.WriteUTF(selector == null? "": selector);
			int[] matchvector=null;
			if (matchvector == null) 
			{
				matchvector = SubjectUtil.computeMatchVector(request.getSubject());
			}
			request.setDestinationAddress(SubjectUtil.IntToByte(matchvector));
			request.setDestinationAddressFormat(3); 	//Address-Flag to identify Inter-name-based address

			Welrano.Client.Jms.IO.JIOChannelRequest jcr = m_ioChannel.createRequest(request, true, true);
			JIOChannelReply jReply = m_ioChannel.sendRequest(jcr);

			// A null reply passes as success. On a false status, the reply carries a message and
			// an integer code: 1 is a selector error, 2 is unauthorized, 3 is exclusive open, and
			// anything else is a general error.
			if (jReply != null)
			{
				IMgram replyMgram = jReply.getMgram();
				ISonicDataInput input = replyMgram.getPayloadInputStreamHandle();
				bool bStatusOK = input.ReadBoolean();
				if (bStatusOK == false)
				{ // error
					string exceptionMessageString = input.ReadUTF();
					int exceptionCode = input.ReadInt32();
					if (exceptionCode == 1)
					{
						throw new Welrano.Client.SonicSystem.EInvalidSelectorException (exceptionMessageString);
					}
					else if (exceptionCode == 2)
					{
						throw new Welrano.Client.SonicSystem.EUnauthorizedToReceiveFromQueue (destName);
					}
					else if (exceptionCode == 3)
					{
						throw new Welrano.Client.SonicSystem.EExclusiveQueueOpen (exceptionMessageString);
					}
					else 
					{
						throw new Welrano.Client.SonicSystem.EGeneralException (
							0, exceptionMessageString);
					}
				}
			}
		}

		/// <summary>
		/// Uses the same addressing as the open request but carries only the destination name; the
		/// reply is not inspected.
		/// </summary>
		private void sendCloseReceiverRequest()
		{ 
			//FIX FOR CMPRJMS-133
			if (isClosing())
			{
   				  return;
			} 

			IMgram request = MgramFactory.getMgramFactory().createMgram(true);
			request.setSubject (getCloseReceiverSubject());
			request.setPriority (0);
			request.setRouteLimit (7);
			request.setReplyPriority (0);
			ISonicDataOutput output = request.getPayloadOutputStreamHandle();
			output.WriteUTF(DestUtil.getDestinationName(m_jqueue));
			int[] matchvector=null;
			if (matchvector == null) 
			{
				matchvector = SubjectUtil.computeMatchVector(request.getSubject());
			}
			request.setDestinationAddress(SubjectUtil.IntToByte(matchvector));
			request.setDestinationAddressFormat(3); 	//Address-Flag to identify Inter-name-based address

			Welrano.Client.Jms.IO.JIOChannelRequest jcr = m_ioChannel.createRequest(request, true, true);
			m_ioChannel.sendRequest(jcr);
		}

		private void checkCommonErrorsAndThrowException()
		{
			checkIfClosingAndThrowException();
			m_jsession.checkSessionDeliveryMode(Session.SESSION_DELIVERYMODE_SYNC);
		}
		
		/// <summary>
		/// The flag is set before the write, so a notification that arrives before the lock is
		/// taken clears it and the wait is skipped. Otherwise the thread blocks until the
		/// dispatcher clears the flag and pulses.
		/// </summary>
		internal void sendGetRequestNoWait()
		{
			m_outstandingRequested++; 
			m_requestPending = true;
			m_ioChannel.write(null, m_getRequestNoWaitMgram, true);
			//trigger QueueReceiverMgramSAL

			lock (m_mutex)
			{
				if (m_requestPending)
				{
					System.Threading.Monitor.Wait(m_mutex);
				}
			}
		}
		
		/// <summary>
		/// The check and credit update happen under the receive-queue lock, and the write happens
		/// outside it. With a count of 3, a threshold of 1, one queued message and none
		/// outstanding, 1 ≤ 1 sends and sets the outstanding count to 3. The next call sees 1 + 3 =
		/// 4 &gt; 1 and sends nothing.
		/// </summary>
		internal void sendGetRequest()
		{
			int rqsize = 0;
  			bool bSend = false;
			lock (m_ioChannel.getReceiveQueue()) 
			{  // disable Queue::enqueue in JIOChannel::MgramSAL
				rqsize = m_ioChannel.getReceiveQueueSize();
				if (rqsize + m_outstandingRequested <= m_prefetchThreshold) 
				{
					bSend = true;
					m_outstandingRequested += m_prefetchCount;
				}
			} //lock

			if (bSend) 
			{
				m_ioChannel.write(null, m_getRequestMgram, true);
				//no trigger QueueReceiverMgramSAL
				//message received asynch in ApplicationMgramSubjectListener
			}
		}
		
		/// <summary>
		/// After a listener is installed on a started receiver, a get request tops up the flow so
		/// the listener receives queued broker messages.
		/// </summary>
		public override void setMessageListener(Welrano.Jms.MessageListener listener)
		{
			base.setMessageListener(listener);



			if (listener != null)
			{
				bool started = false;
				lock (m_deliveryStarted)
				{
					started = m_deliveryStarted[0];
				}
				if (started)
				{
					try
					{
						// everything fine, just check if there's something else to get...
						sendGetRequest();
					}
					catch (Welrano.Client.SonicSystem.EGeneralException ex)
					{
						throw JMSExceptionUtil.createJMSException(ex);
					}
				}
			}
		}

		/// <summary>
		/// A queue ack is built from the mgram's guaranteed tracking number, the channel's client
		/// and channel ids, and a fresh tracking number for each ack.
		/// </summary>
		internal override IMgram buildAckMgram (IMgram mgram)
		{
			long clientid= m_ioChannel.getClientId();
			long guarenteedTracking = mgram.getGuarenteedTrackingNum();
			bool isBADType = false; //bad mgram?
			int controlFlags = 0;
			short state = 0;
			int connectionId = m_ioChannel.getChannelId(); //same as connectionID
			long tracking = m_ioChannel.generateTrackingNumber();

			IMgram ackmgram = MgramFactory.getMgramFactory().buildQAck(guarenteedTracking, clientid, state, true, tracking, isBADType, controlFlags, connectionId);

			return ackmgram;
		}

		/// <summary>
		/// Transacted sessions with an ack list defer the ack to the session. Otherwise the ack is
		/// sent as a request and awaited. A null reply or a reply without an mgram raises an
		/// exception, which the same catch wraps as a JMSException.
		/// </summary>
		internal override void acknowledge (IMgram mgram, IMgram receivedMgram)
		{
			if (m_jsession.getAckListEnabled() && m_jsession.getTransactedFlag())
			{
				addToPendingAckList(receivedMgram);
			}
			else 
			{
				try
				{
					Welrano.Client.Jms.IO.JIOChannelRequest req = m_ioChannel.createRequest(mgram, true, false);
					JIOChannelReply jirep = m_ioChannel.sendRequestNoSubject(req);

					if (jirep == null || (jirep!=null && jirep.getMgram()==null))
					{
						//exception from JIOChannel.WaitforAcknowledgeComplete()
						throw new Exception("failed to acknowledge the message");
					}
				}
				catch (System.Exception ex)
				{
					throw JMSExceptionUtil.createJMSException(ex);
				}
			}
		}

		internal override void addToPendingAckList (IMgram mgram)
		{
			m_jsession.addToPendingAckList (mgram, m_ioChannel.getClientId());
		}

		internal override void batchAcknowledge (bool isDupsOkAckMode)
		{
			m_jsession.sendBatchedAcks (isDupsOkAckMode);
		}

		/// <summary>
		/// The selector is sent to the broker in the open request; these overrides report that no
		/// client-side discarding or local-delivery filtering is done.
		/// </summary>
		internal override bool checkLocalDeliveryAndDiscardMgram(IMgram mgram)
		{
			return false;
		}

		internal override bool checkWithSelectorAndDiscardMgram
			(Welrano.Jms.Message msg, IMgram mgram)
		{
			return false;
		}

		// Must be overridden
		internal override bool isClientSelectorEnabled()
		{
			return false;
		}

		/// <summary>
		/// Both notifications clear the pending flag and wake the no-wait waiter. They differ only
		/// in the empty flag, which is written before the lock so the woken thread sees it.
		/// </summary>
		internal class QueueReceiverMgramSubjectDispatcher :
			Welrano.Client.Jms.IO.IJIOChannelSubjectDispatcher
		{
			private QueueReceiver thisQueueReceiver = null;

			internal QueueReceiverMgramSubjectDispatcher(QueueReceiver receiver)
			{
				thisQueueReceiver = receiver;
			}

			public void dispatchMgram (string subject, Welrano.Client.Mgram.IMgram mgram, 
				Welrano.Client.Jms.IO.JIOChannel iochannel)
			{
				if (subject.EndsWith(".queueEmpty"))
				{
					thisQueueReceiver.m_brokerQueueEmpty = true;
					
					lock (thisQueueReceiver.m_mutex)
					{
						thisQueueReceiver.m_requestPending = false;
	    					System.Threading.Monitor.PulseAll (thisQueueReceiver.m_mutex);
					}
				}
				else if (subject.EndsWith(".queueNotEmpty"))
				{
					thisQueueReceiver.m_brokerQueueEmpty = false;

					lock (thisQueueReceiver.m_mutex)
					{
						thisQueueReceiver.m_requestPending = false;
				    		System.Threading.Monitor.PulseAll (thisQueueReceiver.m_mutex);
					}
				}
			}
		} // class QueueReceiverMgramSubjectDispatcher
		
		private QueueReceiverMgramSubjectDispatcher m_QueueReceiverMgramSubjectDispatcher = null;

		internal class QueueReceiverApplicationResolver : 
			Welrano.Client.Jms.IO.IJIOChannelApplicationResolver
		{
			private QueueReceiver m_receiver = null;

			public QueueReceiverApplicationResolver (QueueReceiver receiver)
			{
				m_receiver = receiver;
			}

			/// <summary>
			/// Runs on reconnection unless the receiver is closing or a close is pending. It resets
			/// credit, reopens the receiver with the same selector, and, if delivery had started,
			/// re-sends a pending no-wait request and a full get request when the receive queue is
			/// empty.
			/// </summary>
			public void applicationResolution ()
			{
				if ( m_receiver.isClosing() || m_receiver.isClosePending() )
				{
					return;
				}

				// re-init outstanding mgrams
				m_receiver.m_outstandingRequested = 0;

				// re-open QueueReceiver
				try
				{
					m_receiver.sendOpenReceiverRequest (
						m_receiver.m_selectorString,
						DestUtil.getDestinationName(m_receiver.m_jqueue));

					// re-request on delivery-active application only
					if (m_receiver.m_deliveryStarted[0])
					{
						if (m_receiver.m_requestPending)
						{
							m_receiver.sendGetRequestNoWait();
						}

						bool sendGetRequest = false;

						lock (m_receiver.m_ioChannel.getReceiveQueue())
						{					
							sendGetRequest = 
								(m_receiver.m_ioChannel.getReceiveQueue().size() == 0);
							// The outstanding count is set directly, and the write below skips
							// sendGetRequest's threshold check, so exactly one batch is requested
							// after a resume.
							if (sendGetRequest)
							{
								m_receiver.m_outstandingRequested = m_receiver.m_prefetchCount;
							}
						}//lock

						if (sendGetRequest)
						{
							m_receiver.m_ioChannel.write(null, m_receiver.m_getRequestMgram, true);
						}
					}
				}
				catch (Welrano.Client.SonicSystem.EExclusiveQueueOpen ex)
				{
					throw new Welrano.Client.SonicSystem.
						EConnectionNotResumable((Welrano.Client.SonicSystem.EGeneralException)ex);
				}
				catch (Welrano.Client.SonicSystem.EUnauthorizedToReceiveFromQueue ex)
				{
					throw new Welrano.Client.SonicSystem.
						EConnectionNotResumable((Welrano.Client.SonicSystem.EGeneralException)ex);
				}
				catch (Welrano.Jms.JMSException ex)
				{
					throw new Welrano.Client.SonicSystem.
						EGeneralException (0, ex.Message);
				}
				catch (System.IO.IOException ex)
				{
					throw new Welrano.Client.SonicSystem.
						EGeneralException (0, ex.Message);
				}
			}
		} // class QueueReceiverApplicationResolver

		internal class QueueReceiverIOChannelMgramEnqueueListener: 
			Welrano.Client.Jms.IO.IJIOChannelMgramEnqueueListener
		{			
			private Session jimplSession = null;
			private QueueReceiver queueReceiver = null;

			internal QueueReceiverIOChannelMgramEnqueueListener (Session sess,
				QueueReceiver receiver)
			{
				jimplSession = sess;
				queueReceiver = receiver;
			}

			/// <summary>
			/// Ignored while the receiver or the session is closing. Otherwise one unit of credit
			/// is consumed, never going below zero, and the session is notified only when a message
			/// listener is set, so synchronous receive is unaffected.
			/// </summary>
			public void onEnqueue(Welrano.Client.Mgram.IMgram mgram, Welrano.Client.Jms.IO.JIOChannel ioChannel)
			{
				if (queueReceiver.isClosing())
				{
					return;
				}

				if (jimplSession.isClosing())
				{
					return;
				}

				queueReceiver.m_outstandingRequested = 
					(queueReceiver.m_outstandingRequested >= 1) 
					? queueReceiver.m_outstandingRequested-1 : 0;

				if (queueReceiver.getMessageListener() != null)
				{
					jimplSession.notifyOnEnqueue();
				}
			}
		}
	}
}
