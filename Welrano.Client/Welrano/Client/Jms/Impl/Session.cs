/*
 * Runs a messaging session on its own broker channel. It creates messages, producers, consumers,
 * browsers and durable subscribers, and maps the JMS acknowledge mode onto the channel's ack mode.
 * A transacted session holds a broker transaction id in m_tid and batches outgoing messages per
 * destination and acks per consumer id. Commit flushes both, and each commit or rollback reply
 * replaces the id. One delivery thread serves asynchronous consumers: it sleeps on m_msgCountLock
 * until notifyOnEnqueue counts a message, and m_closeSyncObject lets close wait for a running
 * onMessage. XA calls swap in an outside unacknowledged queue and transaction id between
 * associateToXATxn and dissociateFromXATxn.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Xml;
using Welrano.Jms;
using Welrano.Client.Jms.IO;
using Welrano.Client.Jms.Impl.Ext;
using Welrano.Client.Xa;
using Welrano.Client.IO.Broker;
using Welrano.Client.Util;
using Welrano.Client.Mgram;
using System.Threading;
using EGeneralException = Welrano.Client.SonicSystem.EGeneralException;
using ENotConnected = Welrano.Client.SonicSystem.ENotConnected;
using EUnknownTransaction = Welrano.Client.SonicSystem.EUnknownTransaction;
using ETransactionFailure = Welrano.Client.SonicSystem.ETransactionFailure;
using ETransactionRollbackByBroker = Welrano.Client.SonicSystem.ETransactionRollbackByBroker;
using EChannelTransactionFailure = Welrano.Client.SonicSystem.EChannelTransactionFailure;
using EXADuplicateXidException = Welrano.Client.SonicSystem.EXADuplicateXidException;
using EXAThereIsNoXidException = Welrano.Client.SonicSystem.EXAThereIsNoXidException;

namespace Welrano.Client.Jms.Impl
{
	public class Session : Welrano.Jms.Ext.Session, Welrano.Jms.Session
	{
		#region static structures
		/// <summary>
		/// Delivery-mode states. The first consumer fixes the mode through
		/// checkSessionDeliveryMode, and a later request for the other mode throws.
		/// </summary>
		internal static int SESSION_DELIVERYMODE_UNKNOWN = 0;
		internal static int SESSION_DELIVERYMODE_SYNC = 1;
		internal static int SESSION_DELIVERYMODE_ASYNC = 2;

		/// <summary>
		/// Topic names with this prefix count as temporary topics. validateTopic checks them
		/// against the connection, and durable subscriptions on them are refused.
		/// </summary>
		private static string TEMP_TOPIC_PREFIX = "$ISYS.USERS.TemporaryTopics";
		#endregion
		#region Fields
		public string ERRMSG_TXN_ACC_VIOL = SonicSystem.prAccessor.getString("STR160");
		/// <summary>
		/// Appended to the connection app id, once its connection suffix is stripped, to name the
		/// session's own channel in the constructor.
		/// </summary>
		public const String JMS_SESSION_APPID_SUFFIX = "$SESSION$";

		/// <summary>
		/// Status codes the broker returns as the leading short of a transaction reply. The local,
		/// duplicate-detecting and XA methods below each map them to success or to a specific
		/// exception.
		/// </summary>
		public const short TXN_SUCCESS = (short)0;
		public const short TXN_PARAM_ERR = (short)1;
		public const short TXN_NOT_FOUND = (short)2;
		public const short TXN_SEQ_ERR = (short)3;
		public const short TXN_ABORT = (short)4;
		public const short TXN_REQDATA_ERR = (short)5;
		public const short TXN_ACC_VIOL = (short)6;
		public const short TXN_INDEX_ALREADY_EXISTS = (short)7;
		public const short TXN_DATABASE_EXCEPTION = (short)8;
		public const short TXN_INVALID_DATA = (short)9;
		public const short TXN_INDICES_NOT_SUPPORTED = (short)10;
		public const short TXN_XA_DUPLICATE_XID = (short)11;
		public const short TXN_XA_NO_XID = (short)12;
		public const short TXN_INDEX_ACTIVE = (short)13;
		public const short TXN_INDEX_COMPLETE = (short)14;
		public const short TXN_RECORD_NOT_FOUND = (short)15;
		
		public const string IN_DOUBT_TXN_SUBJ = "$SYS.TRANSACTION.IN-DOUBT";
		public const string TXN_IDLE_TIMEOUT_SUBJ = "$SYS.TRANSACTION.IDLE_TIMEOUT";

		internal Connection m_connection = null;
		private int m_acknowledgeMode = 0;
		internal bool m_transacted = false;
		internal JIOChannel m_ioChannel = null; // created at connection open and closed at connection close
		private bool m_stopped = false;
		private bool m_closing = false;
		private bool m_closedInternally = false;
		private bool m_sessionDurableMessageOrder = false;
		private bool m_useDurableMessageOrderSetting = false;
		private int m_flowToDisk = 0;
		private string m_clientId;
		private int m_txnBatchSize = 0;
		private bool m_AckListEnabled = true;
		
		/// <summary>
		/// Child objects of the session. start, stop and close iterate over clones of these
		/// collections, so entries added or removed during those loops do not disturb the
		/// enumeration.
		/// </summary>
		private ArrayList m_consumers = null;
		private ArrayList m_producers = null;
		private ArrayList m_browsers = null;

		/// <summary>
		/// Durable subscribers keyed by subscription name. AddDurableSubscriber unsubscribes any
		/// subscriber already held under the same name before adding the new one.
		/// </summary>
		Hashtable m_durableSubscribers = null;

		/// <summary>
		/// Monitor for m_rcvdMsgCount. The count is raised by notifyOnEnqueue and lowered by
		/// notifyOnDequeue, and the delivery thread waits on this lock while the count is zero or
		/// below.
		/// </summary>
		private object m_msgCountLock = null;
		private long m_rcvdMsgCount = 0;
		/// <summary>
		/// Holds at most one deferred ack, recorded by setDelayedAcknowledgeMessage. It is sent
		/// when that method is next called with two nulls, as recover and dissociateFromXATxn do.
		/// </summary>
		private PendingAckMsgClosure m_pendingAckMsgClosure = null;

		private ConnectionSessionsAckProcessor m_connectionAckProcessor = null;
		private ConnectionSessionsAckProcessorQueue m_ackProcessorQueue = null;

		/// <summary>
		/// Refers to the same object as m_connection; the constructor assigns both from the same
		/// argument.
		/// </summary>
		internal Welrano.Client.Jms.Impl.Connection m_jconnection = null;
		readonly string XMESSAGE_FACTORY_CLASS = "Welrano.Client.Jms.Impl.Ext.ExtMessageFactory";

		/// <summary>
		/// Stays UNKNOWN until the first consumer declares sync or async delivery.
		/// </summary>
		private int m_deliveryMode = SESSION_DELIVERYMODE_UNKNOWN;
	
		/// <summary>
		/// A one-element array so it can serve both as a lock object and as a mutable flag. start
		/// and stop set it while holding its lock, around deliveryStart and deliveryStop on the
		/// channel.
		/// </summary>
		internal bool[] m_deliveryStarted = new bool[]{false};
		/// <summary>
		/// m_unAckedMsgQueue is the queue in use and can be swapped for an XA queue by
		/// associateToXATxn. m_theSessionUnAckedMsgQueue keeps the session's own queue so that
		/// dissociateFromXATxn can put it back.
		/// </summary>
		private UnacknowledgedMessagesQueue m_unAckedMsgQueue = null;
		private UnacknowledgedMessagesQueue m_theSessionUnAckedMsgQueue = null;
		
		/// <summary>
		/// The message the async thread is delivering, or delivered last. checkAndDeliver acks it
		/// after onMessage unless commit, rollback or recover, called from the listener, has
		/// already acked or cleared it.
		/// </summary>
		private Message deliveredMsg = null;
		/// <summary>
		/// Guards m_closing checks and m_deliveringMessage. Threads waiting for a delivery to end
		/// Wait on it, and checkAndDeliver PulseAlls it when a delivery finishes.
		/// </summary>
		protected object m_closeSyncObject = new object();
		
		private bool m_deliveringMessage = false;
		/// <summary>
		/// True only while internalSessionClose is running stop(). close() reads it to recognise a
		/// call made during that window.
		/// </summary>
		protected bool m_waitingForDeliveryThread = false;
		private bool m_defaultToPersistentDelivery = false;

		/// <summary>
		/// Created only for async sessions, and replaced by a new instance on every restart.
		/// </summary>
		private SessionDeliveryThread m_sessionDeliveryThread = null;

		private bool m_createdFromXASession = false;
		private bool m_associatedToGlobalTxn = false;
		/// <summary>
		/// Set by associateToXATxn to record whether deliveredMsg could not be moved into the XA
		/// queue.
		/// </summary>
		private bool ackMsgAgain = false;
		#endregion
		#region Local Txn fields
		/// <summary>
		/// m_tid is the transaction id currently stamped on requests, either local or XA.
		/// m_theSessiontid is the session's local id, which dissociateFromXATxn restores, and
		/// m_xaTid is the id from beginGlobalTransaction. -1 means no id has been assigned yet.
		/// </summary>
		internal int m_tid = -1;
		internal int m_theSessiontid = -1;
		internal int m_xaTid = -1;

		/// <summary>
		/// One batch mgram per destination, created on first use. The table object is also the lock
		/// for batching and flushing.
		/// </summary>
		private Hashtable m_batchTable;
		/// <summary>
		/// m_batchSize totals the body bytes batched so far and is compared with m_txnBatchSize.
		/// m_batchCount counts the mgrams batched, and sendBatch sends nothing while it is zero.
		/// </summary>
		private int m_batchSize = 0;
		private int m_batchCount = 0;
		/// <summary>
		/// Acks not yet sent, as lists of mgrams keyed by consumer id; sendBatchedAcks drains them
		/// into one ack-list mgram.
		/// </summary>
		private Hashtable m_mgramAckTable = null;
		/// <summary>
		/// True while a batch can be committed by sending it without a transaction id and skipping
		/// the broker commit. Anything that puts transaction work on the broker first clears it: an
		/// early flush, a second destination, batched acks or a named commit.
		/// </summary>
		private bool m_txnIntegrityMaintainedOnClient = true;
		/// <summary>
		/// Set when an ack is queued in m_mgramAckTable and cleared by sendBatchedAcks. While set,
		/// batch() stamps the transaction id on newly created destination mgrams.
		/// </summary>
		private bool m_batchedAcks = false;
		/// <summary>
		/// Acks already written inside the current transaction, with the consumer id for each at
		/// the same index of m_clientIdsInTxn. resendTransactedAcksInBatch rebuilds the ack list
		/// from them, and cleanupTxnState clears both.
		/// </summary>
		private ArrayList m_acksInTxn = null;
		private ArrayList m_clientIdsInTxn = null;
		/// <summary>
		/// Tracking numbers waiting for a storage ack, in the order they were enqueued; also used
		/// as the lock in receivedStorageAck.
		/// </summary>
		internal ArrayList m_txnMsgsPendingStorageAck = null;
		/// <summary>
		/// Set after a transacted ack list is written without waiting for a reply.
		/// resendTransactedAcksInBatch does nothing unless it is true, and cleanupTxnState resets
		/// it.
		/// </summary>
		private volatile bool m_ackListMgramPossiblyInDoubt = false;
		#endregion

		/// <summary>
		/// Allocates the collections and queues. The constructor calls it after the channel and its
		/// handlers are set up and before the session is registered with the connection, started or
		/// given a transaction.
		/// </summary>
		private void initialize()
		{
			m_consumers = new ArrayList();
			m_producers = new ArrayList();
			m_browsers = new ArrayList();
			m_durableSubscribers = new Hashtable();
			m_pendingAckMsgClosure = new PendingAckMsgClosure();
			m_unAckedMsgQueue = new UnacknowledgedMessagesQueue();
			m_mgramAckTable = new Hashtable();
			m_theSessionUnAckedMsgQueue = m_unAckedMsgQueue;
			m_acksInTxn = new ArrayList();
			m_clientIdsInTxn = new ArrayList();
			m_txnMsgsPendingStorageAck = new ArrayList();
		}

		/// <summary>
		/// Fed by SessionPostEnqueueHandler for mgrams that carry a transaction on a fault-tolerant
		/// connection.
		/// </summary>
		internal void addMgramToStorageAckTracking(long tracking)
		{
			m_txnMsgsPendingStorageAck.Add(tracking);
		}

		// txn lock = storageack lock
		internal void receivedStorageAck(long storageTracking)
		{
			// Removes every tracking number up to and including the acked one from the front of
			// the list, treating the ack as covering all earlier entries. Example: list [10, 11,
			// 12] and ack 11 give index 1, so 10 and 11 are removed and [12] is left. An unknown
			// number gives IndexOf -1 and removes nothing.
			ArrayList mgramsToAck = new ArrayList();
			lock(m_txnMsgsPendingStorageAck)
			{
				int i = m_txnMsgsPendingStorageAck.IndexOf(storageTracking);
				for(int j = 0;j<=i;j++)
				{
					long l = (long)m_txnMsgsPendingStorageAck[0];
					m_txnMsgsPendingStorageAck.RemoveAt(0);
					mgramsToAck.Add(l);
				}
			}
			// ask channel to send ack (after clearing from txn state)
			// channel has access to iowriternode
			for(int i=0;i<mgramsToAck.Count;i++)
			{
				// Channel calls are made after the lock is released, so the list lock is not held
				// during I/O.
				long l = (long)mgramsToAck[i];
				m_ioChannel.receivedStorageAck(l);
			}
		}

		/// <summary>
		/// A transacted session forces AUTO_ACKNOWLEDGE and takes the connection's default batch
		/// size. A non-transacted session must use one of four ack modes, or the constructor throws
		/// before any channel is created. The order of steps matters: channel and handlers, then
		/// collections, then registration, then start if the connection already runs, then the
		/// first transaction. Broker exceptions from those steps come back as JMS exceptions, with
		/// connection-limit failures carrying code "-26".
		/// </summary>
		public Session(Connection connection, bool transacted, int acknowledgeMode)
		{
			Welrano.Client.Jms.IO.JIOConnection ioc = null;
			m_connection = connection;
			m_transacted = transacted;
			m_acknowledgeMode = acknowledgeMode;
			m_jconnection = m_connection;
			m_msgCountLock = new object();
			m_clientId = m_connection.getClientID();
			m_defaultToPersistentDelivery = connection.isDefaultToPersistentDelivery();

			if (m_transacted)
			{
				m_acknowledgeMode = (int)AckMode.AUTO_ACKNOWLEDGE;
				// m_transacted is already true here, as setTxnBatchSize requires. With
				// m_batchCount still zero it only stores the size.
				setTxnBatchSize(m_jconnection.getDefaultTxnBatchSize());
			}
			else if (m_acknowledgeMode != (int)AckMode.CLIENT_ACKNOWLEDGE
				&& m_acknowledgeMode != (int)AckMode.DUPS_OK_ACKNOWLEDGE
				&& m_acknowledgeMode != (int)AckMode.AUTO_ACKNOWLEDGE
				&& m_acknowledgeMode != (int)AckMode.WELRANO_CLIENT_ACKNOWLEDGE)
			{
				throw JMSExceptionUtil.createJMSException(
					SonicSystem.prAccessor.getString("INVALID_ACKMODE"), null);
			}
			setFlowToDisk(m_jconnection.getFlowToDisk());
			ioc = connection.m_jioConnection;
			IOBrokerConnection brokerConn = (IOBrokerConnection)connection.m_ioChannel.m_brokerConnection;
			String connAppId = brokerConn.getAppId();

			try
			{
				// need to use appId without the CONNECTION suffix to create session channel
				String sessAppId = connAppId;
				// Example: "app$CONNECTION$" becomes "app", and the session channel is then named
				// "app$SESSION$". An app id without the suffix is used unchanged.
				if (sessAppId.EndsWith("$CONNECTION$"))
					sessAppId = sessAppId.Substring(0, sessAppId.LastIndexOf("$CONNECTION$"));
				m_ioChannel = ioc.createChannel(sessAppId + JMS_SESSION_APPID_SUFFIX, convertJMSAckModeToChannelAckMode(m_acknowledgeMode, m_transacted), true);
				m_ioChannel.setStorageAckResolver(new SessionStorageAckHandler(this));
				m_ioChannel.setTxnResolver(new SessionTxnResolver(this));
				m_ioChannel.setPostEnqueueHandler(new SessionPostEnqueueHandler(this));
				// The mode passed to createChannel is applied again directly on the channel, with
				// the same mapping that convertJMSAckModeToChannelAckMode uses.
				setIOChannelAckMode(m_acknowledgeMode, m_transacted, m_ioChannel);
				initialize();
				m_jconnection.AddSession(this);

				// A session created on a connection that is already started starts its own
				// delivery at once.
				if (m_jconnection.isStarted())
					start();
				// beginTxn gets the first transaction id from the broker and registers the session
				// with the connection under it.
				if (m_transacted)
					beginTxn();
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.EParameterIsNull e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.EAlreadyConnected e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.EAnonymousConnectionDisallowed e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.EConnectionLimitExceeded e)
			{
				throw JMSExceptionUtil.createJMSException(e.Message, "-26", e);
			}
			catch (Welrano.Client.SonicSystem.EUserAlreadyConnected e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ENoSubscribersFound e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
		}
		/// <summary>
		/// Transacted sessions map to TRANSACTED whatever the ack mode. WELRANO_CLIENT_ACKNOWLEDGE
		/// uses the channel's DUPS_OK mode, and acknowledge() sends its acks one message at a time.
		/// Any other value gives UNKNOWN.
		/// </summary>
		internal short convertJMSAckModeToChannelAckMode(int ackMode, bool transacted)
		{
			if (transacted)
				return IAckMode.TRANSACTED;
			else
			{
				switch (ackMode)
				{
					case (int)AckMode.AUTO_ACKNOWLEDGE:
						return IAckMode.AUTO;
					case (int)AckMode.CLIENT_ACKNOWLEDGE:
						return IAckMode.CLIENT;
					case (int)AckMode.DUPS_OK_ACKNOWLEDGE:
						return IAckMode.DUPS_OK;
					case (int)AckMode.WELRANO_CLIENT_ACKNOWLEDGE:
						return IAckMode.DUPS_OK;
				}
			}
			return IAckMode.UNKNOWN;
		}

		/// <summary>
		/// Same mapping as convertJMSAckModeToChannelAckMode, but also applies the result to the
		/// given channel; an unrecognised mode sets UNKNOWN on the channel.
		/// </summary>
		internal short setIOChannelAckMode(int ackMode, bool transacted, JIOChannel channel)
		{
			if(transacted)
			{
				channel.setAckMode(IAckMode.TRANSACTED);
				return IAckMode.TRANSACTED;
			}
			else 
			{
				switch(ackMode)
				{
					case (int)AckMode.AUTO_ACKNOWLEDGE:
						channel.setAckMode(IAckMode.AUTO);
						return IAckMode.AUTO;
					case (int)AckMode.CLIENT_ACKNOWLEDGE:
						channel.setAckMode(IAckMode.CLIENT);
						return IAckMode.CLIENT;
					case (int)AckMode.DUPS_OK_ACKNOWLEDGE:
						channel.setAckMode(IAckMode.DUPS_OK);
						return IAckMode.DUPS_OK;
					case (int)AckMode.WELRANO_CLIENT_ACKNOWLEDGE:
						channel.setAckMode(IAckMode.DUPS_OK);
						return IAckMode.DUPS_OK;
					default:
						channel.setAckMode(IAckMode.UNKNOWN);
						return IAckMode.UNKNOWN;
				}
			}
		}
		#region BaseSession interface Implementation

		/// <summary>
		/// Each message factory method first throws the closed-session IllegalStateException when
		/// close has begun; the message itself has no link to the session.
		/// </summary>
		public Welrano.Jms.BytesMessage createBytesMessage()
		{
			checkClosingAndThrowException();
			return new Welrano.Client.Jms.Impl.BytesMessage();
		}

		public Welrano.Jms.MapMessage createMapMessage()
		{
			checkClosingAndThrowException();
			return new Welrano.Client.Jms.Impl.MapMessage();
		}

		public Welrano.Jms.Message createMessage()
		{
			checkClosingAndThrowException();
			return new Welrano.Client.Jms.Impl.Message();
		}

		public Welrano.Jms.ObjectMessage createObjectMessage()
		{
			checkClosingAndThrowException();
			return new Welrano.Client.Jms.Impl.ObjectMessage();
		}

		public Welrano.Jms.ObjectMessage createObjectMessage(ISerializable obj)
		{
			checkClosingAndThrowException();
			ObjectMessage oMsg = new ObjectMessage();
			oMsg.setObject(obj);
			return oMsg;
		}

		public Welrano.Jms.StreamMessage createStreamMessage()
		{
			checkClosingAndThrowException();
			return new Welrano.Client.Jms.Impl.StreamMessage();
		}

		public Welrano.Jms.TextMessage createTextMessage()
		{
			checkClosingAndThrowException();
			return new Welrano.Client.Jms.Impl.TextMessage();
		}

		public Welrano.Jms.TextMessage createTextMessage(string text)
		{
			checkClosingAndThrowException();
			TextMessage msg = new Welrano.Client.Jms.Impl.TextMessage();
			msg.setText(text);
			return msg;
		}


		/// <summary>
		/// The producer class follows the destination's interface. Any other destination, including
		/// null, gets the generic MessageProducer. The connection's persistent default is applied
		/// after construction.
		/// </summary>
		public Welrano.Jms.MessageProducer createProducer(Welrano.Jms.Destination destination)
		{
			Welrano.Jms.MessageProducer producer = null;

			if (isClosing())
				throw getJMSObjectClosedException();

			if (destination is Welrano.Jms.Queue)
			{
				producer = new Welrano.Client.Jms.Impl.QueueSender(this, (Welrano.Jms.Queue)destination);
			}
			else if (destination is Welrano.Jms.Topic)
			{
				producer = new Welrano.Client.Jms.Impl.TopicPublisher(this, (Welrano.Jms.Topic)destination);
			}
			else
			{
				producer = new Welrano.Client.Jms.Impl.MessageProducer(this, destination);
			}

			if (isDefaultToPersistentDelivery())
				producer.setDeliveryMode(Welrano.Jms.DeliveryMode.PERSISTENT);

			return producer;
		}

		/// <summary>
		/// Unlike createProducer, a null destination throws here. A destination that is neither
		/// Queue nor Topic returns null.
		/// </summary>
		public Welrano.Jms.MessageConsumer createConsumer(Welrano.Jms.Destination destination)
		{
			Welrano.Jms.MessageConsumer consumer = null;

			if (isClosing())
				throw getJMSObjectClosedException();

			if (destination == null)
				throw new Welrano.Jms.InvalidDestinationException("Null destination passed to create consumer");

			if (destination is Welrano.Jms.Queue)
			{
				validateQueue((Welrano.Jms.Queue)destination);

				consumer = new Welrano.Client.Jms.Impl.QueueReceiver(this, (Welrano.Jms.Queue)destination);
			}
			else if (destination is Welrano.Jms.Topic)
			{
				validateTopic((Welrano.Jms.Topic)destination);

				consumer = new Welrano.Client.Jms.Impl.TopicSubscriber(this, (Welrano.Jms.Topic)destination);
			}
			return consumer;
		}
		/// <summary>
		/// Only names with the temporary-queue prefix are checked. The consumer is refused with a
		/// security exception when TemporaryQueue.isNameUnique returns true for the name on this
		/// connection.
		/// </summary>
		private void validateQueue(Welrano.Jms.Queue destination)
		{
			String queueName = destination.getQueueName();
			if(queueName.StartsWith(QueueUtil.TEMP_QUEUE_PREFIX))
			{
				bool isUniqueName = TemporaryQueue.isNameUnique(queueName, m_jconnection);
				if(isUniqueName)
					throw JMSExceptionUtil.createJMSSecurityException(
						SonicSystem.prAccessor.getString("TEMPORARY_QUEUE_INVALID_ACCESS"), null);
			}
		}
		
		/// <summary>
		/// Same check as validateQueue, using the temporary-topic prefix and
		/// TemporaryTopic.isNameUnique; it reports the same message key.
		/// </summary>
		private void validateTopic(Welrano.Jms.Topic destination)
		{
			String topicName = destination.getTopicName();
			if(topicName.StartsWith(TEMP_TOPIC_PREFIX))
			{
				bool isUniqueName = TemporaryTopic.isNameUnique(topicName, m_jconnection);
				if(isUniqueName)
					throw JMSExceptionUtil.createJMSSecurityException(
						SonicSystem.prAccessor.getString("TEMPORARY_QUEUE_INVALID_ACCESS"), null);
			}
		}


		public Welrano.Jms.MessageConsumer createConsumer(Welrano.Jms.Destination destination, string messageSelector)
		{
			Welrano.Jms.MessageConsumer consumer = null;

			if (isClosing())
				throw getJMSObjectClosedException();

			if (destination == null)
				throw new Welrano.Jms.InvalidDestinationException("Null destination passed to create consumer");

			if (destination is Welrano.Jms.Queue)
			{
				validateQueue((Welrano.Jms.Queue)destination);

				consumer = new Welrano.Client.Jms.Impl.QueueReceiver(this, (Welrano.Jms.Queue)destination, messageSelector);
			}
			else if (destination is Welrano.Jms.Topic)
			{
				validateTopic((Welrano.Jms.Topic)destination);

				consumer = new Welrano.Client.Jms.Impl.TopicSubscriber(this, (Welrano.Jms.Topic)destination, messageSelector, false);
			}
			return consumer;
		}

		/// <summary>
		/// NoLocal reaches only topic subscribers; queue receivers take the selector alone.
		/// </summary>
		public Welrano.Jms.MessageConsumer createConsumer(Welrano.Jms.Destination destination, string messageSelector, bool NoLocal)
		{
			Welrano.Jms.MessageConsumer consumer = null;

			if (isClosing())
				throw getJMSObjectClosedException();

			if (destination == null)
				throw new Welrano.Jms.InvalidDestinationException("Null destination passed to create consumer");

			if (destination is Welrano.Jms.Queue)
			{
				validateQueue((Welrano.Jms.Queue)destination);

				consumer = new Welrano.Client.Jms.Impl.QueueReceiver(this, (Welrano.Jms.Queue)destination, messageSelector);
			}
			else if (destination is Welrano.Jms.Topic)
			{
				validateTopic((Welrano.Jms.Topic)destination);

				consumer = new Welrano.Client.Jms.Impl.TopicSubscriber(this, (Welrano.Jms.Topic)destination, messageSelector, NoLocal);
			}
			return consumer;

		}

		/// <summary>
		/// A TopicSession may not create queues and a QueueSession may not create topics. The plain
		/// Session base type may create both.
		/// </summary>
		public Welrano.Jms.Queue createQueue(string queueName)
		{
			if (this is TopicSession)
				throw new IllegalStateException("Cannot create Queue from a TopicSession");
			checkClosingAndThrowException();
			return new Welrano.Client.Jms.Impl.Queue(queueName);
		}

		public Welrano.Jms.Topic createTopic(string topicName)
		{
			if (this is QueueSession)
				throw new IllegalStateException("Cannot create Topic from a QueueSession");
			checkClosingAndThrowException();
			return new Welrano.Client.Jms.Impl.Topic(topicName);
		}

		public Welrano.Jms.TemporaryTopic createTemporaryTopic()
		{
			if (this is QueueSession)
				throw new IllegalStateException("Cannot create Temporary Topic from a QueueSession");
			checkClosingAndThrowException();
			return new Welrano.Client.Jms.Impl.TemporaryTopic(this);
		}

		/// <summary>
		/// The id is built by concatenating connection id, broker id and routing node name without
		/// separators; for example 12, 3 and "nodeA" give "123nodeA".
		/// </summary>
		public Welrano.Jms.TemporaryQueue createTemporaryQueue()
		{
			if (this is TopicSession)
				throw new IllegalStateException("Cannot create Temporary Queue from a TopicSession");
			checkClosingAndThrowException();
			long connId = m_jconnection.getConnectionID();
			long brokerId = m_jconnection.getBrokerID();
			IOBrokerConnection brokerConn = 
				(IOBrokerConnection)m_jconnection.m_ioChannel.m_brokerConnection;
			String routingNode = brokerConn.getRoutingNodeName();
			String mid = "" + connId + brokerId + routingNode;
			TemporaryQueue tQueue = new TemporaryQueue(this, true, mid);
			return tQueue;
		}

		/// <summary>
		/// Takes the caller's id as given and, unlike createTemporaryQueue, has no session-type
		/// check.
		/// </summary>
		public Welrano.Jms.TemporaryQueue createGlobalTemporaryQueue(string uniqueId)
		{
			checkClosingAndThrowException();
			TemporaryQueue tQueue = new TemporaryQueue(this, true, uniqueId);
			return tQueue;
		}

		/// <summary>
		/// Checks run in this order: session type, closed state, null topic, temporary-topic
		/// prefix. The first one that fails throws.
		/// </summary>
		private void checkAndThrowDurableSubscriptionRelatedExceptions(Welrano.Jms.Topic topic)
		{
			if (this is QueueSession)
				throw new IllegalStateException("Cannot create DurableSubscriber from a QueueSession");
			checkClosingAndThrowException();
			if (topic == null)
				throw new InvalidDestinationException(SonicSystem.prAccessor.getString("DEST_T_NULL"));
			if (topic.getTopicName().StartsWith(TEMP_TOPIC_PREFIX))
				throw JMSExceptionUtil.createJMSSecurityException(SonicSystem.prAccessor.getString("TEMPORARY_TOPIC_INVALID_DURABLE_SUBSCRIPTION"), null);
		}

		public Welrano.Jms.TopicSubscriber createDurableSubscriber(
			Welrano.Jms.Topic topic, string name)
		{
			checkAndThrowDurableSubscriptionRelatedExceptions(topic);
			return new DurableSubscriber(m_jconnection, this, name, topic);

		}

		public Welrano.Jms.TopicSubscriber createDurableSubscriber(
			Welrano.Jms.Topic topic, string name, string messageSelector, bool noLocal)
		{
			checkAndThrowDurableSubscriptionRelatedExceptions(topic);
			return new DurableSubscriber(m_jconnection, this, name,
				(Welrano.Client.Jms.Impl.Topic)topic,
				messageSelector, noLocal);

		}

		public Welrano.Jms.TopicSubscriber createDurableSubscriber(
			Welrano.Jms.Topic topic, string name, long timeToLive)
		{
			checkAndThrowDurableSubscriptionRelatedExceptions(topic);
			return new DurableSubscriber(m_jconnection, this, name,
				(Welrano.Client.Jms.Impl.Topic)topic,
				timeToLive);
		}

		public Welrano.Jms.TopicSubscriber createDurableSubscriber(
			Welrano.Jms.Topic topic, string name, string
			messageSelector, bool noLocal, long timeToLive)
		{
			checkAndThrowDurableSubscriptionRelatedExceptions(topic);
			return new DurableSubscriber(m_jconnection, this, name,
				(Welrano.Client.Jms.Impl.Topic)topic,
				messageSelector, noLocal, timeToLive);
		}

		public Welrano.Jms.QueueBrowser createBrowser(Welrano.Jms.Queue queue)
		{
			if (this is TopicSession)
				throw new IllegalStateException("Cannot create QueueBrowser from a TopicSession");
			checkClosingAndThrowException();
			return new QueueBrowser(this, queue);
		}

		public Welrano.Jms.QueueBrowser createBrowser(Welrano.Jms.Queue queue,
			string messageSelector)
		{
			if (this is TopicSession)
				throw new IllegalStateException("Cannot create QueueBrowser from a TopicSession");
			checkClosingAndThrowException();
			return new QueueBrowser(this, queue, messageSelector);
		}

		/// <summary>
		/// Opens a throw-away channel under the durable app id built from the client id and
		/// subscription name, then lists its subscriptions with the "#" pattern. A subscription is
		/// destroyed only if exactly one is found. The channel is destroyed before the
		/// missing-subscription error is thrown. With two or more subscriptions nothing is
		/// destroyed and no error is raised.
		/// </summary>
		public void unsubscribe(string name)
		{
			if (this is QueueSession)
				throw new IllegalStateException("Cannot unsubscribe a DurableSubscriber from a QueueSession");
			if (isClosing())
				throw getJMSObjectClosedException();

			String subId = DurableSubscriber.createDurableAppid(m_clientId, name);

			//no other channel can suscreibe to the subscription 
			JIOChannel chnl = null;
			JIOConnection jconn = null;

			try
			{

				jconn = m_connection.m_jioConnection;
				chnl = jconn.createChannel(subId, -1, false);
				JIOSubscriptionInfo[] subj = chnl.getSubscriptionsInfo("#");
				if (subj.Length == 1)
				{
					chnl.destroySubscription(subj[0].getSubject());
				}
				jconn.destroyChannel(chnl);

				if (subj.Length == 0)
				{
					throw new InvalidDestinationException("DUR_SUB_DOES_NOT_EXIST");
				}

			}
			catch (Welrano.Client.SonicSystem.EUserAlreadyConnected e)
			{
				// Each broker failure destroys the temporary channel, if one was created, before
				// it is converted. EUserAlreadyConnected is reported with the
				// DUR_SUB_ALREADY_ACTIVE key.
				if (chnl != null)
					jconn.destroyChannel(chnl);
				throw JMSExceptionUtil.createJMSException("DUR_SUB_ALREADY_ACTIVE", e);
			}
			catch (Welrano.Client.SonicSystem.EInvalidApplicationId e)
			{
				if (chnl != null)
					jconn.destroyChannel(chnl);
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.EDefaultHandlerNotSet e)
			{
				if (chnl != null)
					jconn.destroyChannel(chnl);
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.EInvalidUserId e)
			{
				if (chnl != null)
					jconn.destroyChannel(chnl);
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException e)
			{
				if (chnl != null)
					jconn.destroyChannel(chnl);
				throw JMSExceptionUtil.createJMSException(e);
			}

		}
		/// <summary>
		/// Resolves the factory type by name on every call. If instantiation throws, the exception
		/// object is built but the method returns null, so the XML and multipart factory methods
		/// below return null.
		/// </summary>
		private IXMessageFactory getXMessageFactory()
		{
			IXMessageFactory factory = null;
			Type type = Type.GetType(XMESSAGE_FACTORY_CLASS);
			try
			{
				factory = (IXMessageFactory)UtilSupport.CreateNewInstance(type);
			}
			catch (System.Exception e)
			{
				JMSExceptionUtil.createJMSException(SonicSystem.prAccessor.getString("LOAD_CLASS_FAILED") + XMESSAGE_FACTORY_CLASS, e);
			}
			return factory;
		}

		public Welrano.Jms.Ext.XMLMessage createXMLMessage()
		{
			IXMessageFactory factory = getXMessageFactory();
			if (factory != null)
				return factory.createXMLMessage();
			return null;
		}

		public Welrano.Jms.Ext.XMLMessage createXMLMessage(System.String str)
		{
			IXMessageFactory factory = getXMessageFactory();
			if (factory != null)
				return factory.createXMLMessage(str);
			return null;
		}

		public Welrano.Jms.Ext.XMLMessage createXMLMessage(XmlDocument aDocument)
		{
			IXMessageFactory factory = getXMessageFactory();
			if (factory != null)
				return factory.createXMLMessage(aDocument);
			return null;
		}

		public Welrano.Jms.Ext.MultipartMessage createMultipartMessage()
		{
			IXMessageFactory factory = getXMessageFactory();
			if (factory != null)
				return factory.createMultipartMessage();
			return null;
		}

		/// <summary>
		/// Only updates flags: it does not begin a transaction or change the channel's ack mode.
		/// Switching transactions off leaves the acknowledge mode as it is.
		/// </summary>
		public void setTransacted(bool transacted)
		{
			m_transacted = transacted;
			if (m_transacted)
			{
				m_acknowledgeMode = (int)AckMode.AUTO_ACKNOWLEDGE;
				m_txnBatchSize = m_jconnection.getDefaultTxnBatchSize();
			}
		}
		public bool getTransacted()
		{
			checkClosingAndThrowException();
			return m_transacted;
		}

		internal bool getTransactedFlag()
		{
			return m_transacted;
		}
		/// <summary>
		/// Both listener methods always throw NotSupportedException.
		/// </summary>
		public Welrano.Jms.MessageListener getMessageListener()
		{
			throw new NotSupportedException("This method valid only for connection consumer's which is unsupported");
		}

		public void setMessageListener(Welrano.Jms.MessageListener listener)
		{
			throw new NotSupportedException("This method valid only for connection consumer's which is unsupported");
		}
		#endregion

		internal bool isDefaultToPersistentDelivery()
		{
			return m_defaultToPersistentDelivery;
		}

		internal Object getCloseSyncObject()
		{
			return m_closeSyncObject;
		}
		/// <summary>
		/// The add and remove methods lock the collection itself, so they cannot run alongside
		/// another holder of that lock.
		/// </summary>
		internal void AddConsumer(MessageConsumer consumer)
		{
			lock (m_consumers)
			{
				m_consumers.Add(consumer);
			}
		}

		internal void RemoveConsumer(MessageConsumer consumer)
		{
			lock (m_consumers)
			{
				m_consumers.Remove(consumer);
			}
		}

		internal void AddProducer(MessageProducer producer)
		{
			lock (m_producers)
			{
				m_producers.Add(producer);
			}
		}

		internal void RemoveProducer(MessageProducer producer)
		{
			lock (m_producers)
			{
				m_producers.Remove(producer);
			}
		}

		internal void AddQueueBrowser(QueueBrowser browser)
		{
			lock (m_browsers)
			{
				m_browsers.Add(browser);
			}
		}

		internal void RemoveQueueBrowser(QueueBrowser browser)
		{
			lock (m_browsers)
			{
				m_browsers.Remove(browser);
			}
		}

		public int getTxnBatchSize()
		{
			return m_txnBatchSize;
		}

		/// <summary>
		/// Requires a transacted, open session. If batching is on and messages are pending, the
		/// current batch is flushed under the transaction id before the size changes. Any exception
		/// from that flush is discarded, and the finally block stores the new size anyway. A size
		/// of 0 turns batching off.
		/// </summary>
		public void setTxnBatchSize(int txnBatchSize)
		{
			if (!m_transacted)
			{
				throw new IllegalStateException(SonicSystem.prAccessor.getString("NON_TRANSACTED"));
			}
			if (isClosing())
			{
				throw getJMSObjectClosedException();
			}
			try
			{
				if (isTxnBatchable() && m_batchCount > 0)
				{
					bool setTxnId = true;
					sendBatch(setTxnId);
				}
			}
			catch (System.Exception)
			{
			}
			finally
			{
				m_txnBatchSize = txnBatchSize;
			}
		}

		/// <summary>
		/// A message counts as acknowledged once it is absent from the queue now in use, which is
		/// the XA queue while associated with a global transaction.
		/// </summary>
		internal bool isAcknowledged(Message msg)
		{
			return (!getUnacknowledgedMessagesQueue().contains(msg));
		}

		public void setAckBatchingEnabled(bool setAckBatchingEnabled)
		{
			if (!m_transacted)
			{
				throw new IllegalStateException(SonicSystem.prAccessor.getString("NON_TRANSACTED"));
			}
			if (isClosing())
			{
				throw getJMSObjectClosedException();
			}
			m_AckListEnabled = setAckBatchingEnabled;
		}
		internal bool getAckListEnabled()
		{
			return m_AckListEnabled;
		}
		/// <summary>
		/// Any positive size turns on transacted batching; zero or a negative size turns it off.
		/// </summary>
		internal bool isTxnBatchable()
		{
			return m_txnBatchSize > 0;
		}

		/// <summary>
		/// Sends one request per destination mgram, stamping m_tid on each when setTxnId is true,
		/// then empties the table and resets both counters. Nothing is sent when m_batchCount is 0.
		/// If a send throws partway, the table and counters are left as they were and the exception
		/// is rethrown as a JMS exception.
		/// </summary>
		internal void sendBatch(bool setTxnId)
		{
			if (m_batchTable == null)
			{
				m_batchTable = new Hashtable();
			}
			try
			{
				lock (m_batchTable)
				{
					// JMS spec says only send if there's something in the batch
					if (m_batchCount > 0)
					{
						foreach (Mgram.IMgram mgram in m_batchTable.Values)
						{
							if (setTxnId)
							{
								mgram.setTxn(m_tid);
							}
							JIOChannelRequest request = m_ioChannel.createRequest(mgram, true, false);
							m_ioChannel.sendRequest(request);
						}
						m_batchTable.Clear();

						m_batchSize = 0;
						m_batchCount = 0;
					}
				}
			}
			catch (EConnectionClosing e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ETransactionFailure e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation e)
			{
				throw JMSExceptionUtil.createJMSSecurityException(e);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}

		}

		// does NOT write, assumes synchronized externally
		internal void batch(Welrano.Jms.Destination dest, Mgram.IMgram mgram, String subject)
		{
			// Created here or in sendBatch, whichever runs first; rollback relies on m_batchCount
			// > 0 meaning the table exists.
			if (m_batchTable == null)
			{
				m_batchTable = new Hashtable();
			}
			// The size test below uses the total from before this mgram is added, so a batch can
			// exceed m_txnBatchSize by one mgram. Example: limit 1000, batch at 900, adding 300
			// sends nothing (900 ≤ 1000) and leaves 1200; the next call flushes first.
			int len = mgram.getBodyLength();
			// If the size of the txn batch exceeds or is about to exceed the max client txn size, then send 
			// this batch along in a separate txn to avoid exceeding the max client txn size.
			if (m_batchSize > m_txnBatchSize)
			{
				bool setTxnId = true;
				sendBatch(setTxnId);
				// Once part of the transaction's messages has reached the broker, the client alone
				// no longer holds it, so commit must stamp ids and run a broker commit.
				m_txnIntegrityMaintainedOnClient = false;
			}
			Mgram.IMgram destinationMgram = null;
			// set brokerRecdTime to be very cautious
			long timestamp = (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
			mgram.getSidebandData().setTimestamp(timestamp);
			// for Durable + Txn, buffered msgs for pressure-lite can be enqueued,
			// thus also apply same routing policy
			mgram.setRouteLimit(7 /* MGRAM_INTERVALFILTER_HINT */);

			lock (m_batchTable)
			{
				// The first mgram for a destination is wrapped in a new transaction batch mgram
				// that carries the subject and routing name. Later mgrams for the same destination
				// are appended to that mgram, so each destination has one entry.
				destinationMgram = (Mgram.IMgram)m_batchTable[dest];
				if (destinationMgram == null)
				{
					destinationMgram = MgramFactory.getMgramFactory().buildTxnBatchMgram(mgram, m_tid);
					destinationMgram.setSubject(subject);
					String routingName = DestUtil.getRoutingName(dest);
					destinationMgram.getRoutingHandle().setRouting(routingName);
					m_batchTable.Add(dest, destinationMgram);
					// required for multi destinations txns
					// the broker has to do XA like recovery for the multiple destinations
					if (isTxnBatchable() &&
						(m_batchTable.Count > 1 || m_batchedAcks))
					{
						destinationMgram.setTxn(m_tid);
						// Only the mgram just created is stamped here. Mgrams created earlier get
						// the id when commit sees integrity is lost and flushes with setTxnId
						// true.
						m_txnIntegrityMaintainedOnClient = false;
					}
				}
				else
				{
					destinationMgram.getOperationHandle().addMgram(mgram);
				}
			}

			// Counters are updated outside the table lock; this method relies on its callers for
			// synchronization.
			m_batchSize += len;
			m_batchCount++;
		}

		public int getAcknowledgeMode()
		{
			return m_acknowledgeMode;
		}

		public void setFlowControlDisabled(bool flowControlDisabled)
		{
			m_ioChannel.setFlowControlDisabled(flowControlDisabled);
		}

		public bool getDurableMessageOrder()
		{
			return m_sessionDurableMessageOrder;
		}

		public void setDurableMessageOrder(bool durableSubscriberMessageOrder)
		{
			m_sessionDurableMessageOrder = durableSubscriberMessageOrder;
			m_useDurableMessageOrderSetting = true;
		}

		public int getFlowToDisk()
		{
			return m_flowToDisk;
		}

		/// <summary>
		/// Values above 2 are ignored and the previous value is kept; lower values, including
		/// negatives, are accepted.
		/// </summary>
		public void setFlowToDisk(int flowToDisk)
		{
			if (flowToDisk <= 2)
				m_flowToDisk = flowToDisk;
		}

		/// <summary>
		/// The public overloads pass fixed defaults down to the five-argument commit. A null
		/// transaction id selects the plain broker commit; a non-null id selects the
		/// duplicate-detecting commit.
		/// </summary>
		public void commit()
		{
			commit(null);
		}

		public void commit(String transactionId)
		{
			commit(transactionId, 0);
		}

		public void commit(String transactionId, long lifespan)
		{
			commit(transactionId, lifespan, false, 14, "");
		}

		/// <summary>
		/// Flow: check state; ack the message the async thread is delivering; clear the unacked
		/// queue; flush batched messages. If integrity is still held on the client, it returns with
		/// no broker commit and keeps m_tid. Otherwise it sends batched acks and commits at the
		/// broker. Every exception is rethrown as a JMS exception.
		/// </summary>
		internal void commit(String transactionId, long lifespan,
					 bool isChannel,
					 int channelStatus,
					 String channelId)
		{
			if (!m_transacted)
			{
				throw new IllegalStateException(SonicSystem.prAccessor.getString("NON_TRANSACTED"));
			}
			if (isClosing())
			{
				throw getJMSObjectClosedException();
			}
			// A named commit has to go to the broker for duplicate detection, so a batched
			// transaction can no longer finish on the client alone.
			if (transactionId != null && isTxnBatchable())
			{
				m_txnIntegrityMaintainedOnClient = false;
			}
			try
			{
				// Run before the queue is cleared, so the ack for a message committed from inside
				// onMessage is sent within this transaction.
				this.acknowledgeLastAsyncMsg();
				UnacknowledgedMessagesQueue unackedMsgQ = getUnacknowledgedMessagesQueue();
				// Received messages now belong to the committed work, so a later rollback or
				// recover will not redeliver them.
				unackedMsgQ.clearAllMessages();

				if (isTxnBatchable())
				{

					// no txn id set on batched msgs - txn integrity maintained on client (not
					// true if there are sendAORequest's in between these
					// messages - affects xid start msg which we don't send anyway
					if (!m_txnIntegrityMaintainedOnClient)
					{
						bool setTxnId = true;
						sendBatch(setTxnId);
					}
					// didn't send batch, so must be integrity maintained on client
					else
					{
						bool setTxnId = false;
						sendBatch(setTxnId);
					}
					// Early return: the batch went out without a transaction id, so no broker
					// commit is made, cleanupTxnState is not called, and m_tid is unchanged.
					if (m_txnIntegrityMaintainedOnClient)
					{
						return;
					}

				}
				// Acks are written before the commit request so that they belong to the
				// transaction being committed.
				sendBatchedAcks(false);
				try
				{
					if (transactionId == null)
						commitLocalTxn();
					else
						commitLocalTxnNoDup(transactionId, lifespan, isChannel,
											channelStatus, channelId);

				}
				finally
				{
					// Runs whether the commit succeeded or threw, so acks recorded for this
					// transaction are not kept for a resend.
					cleanupTxnState();
				}

				// Reached only after the broker commit returned TXN_SUCCESS.
				m_txnIntegrityMaintainedOnClient = true; // ready for next txn
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
		}

		/// <summary>
		/// Commit with broker-side duplicate detection for transactionId, held for the given
		/// lifespan. It follows the same tracking, request and reply handling as commitLocalTxn and
		/// differs only in the request built and in the message texts.
		/// </summary>
		private void commitLocalTxnNoDup(
										 String transactionId,
										 long lifespan,
										 bool isChannel,
										 int channelStatus,
										 String channelId)
		{
			MgramFactory mgramFac = MgramFactory.getMgramFactory();
			Mgram.IMgram mgram = null;
			int newTid = -1;
			bool setNewTid = false;
			short retVal;

			String errorMsg_commitFailure = SonicSystem.prAccessor.getString("STR135");
			String alreadyCommitted = SonicSystem.prAccessor.getString("STR136");


			// The tracking number is generated and registered with the channel through addRequest
			// before the request is sent. Fault-tolerant connections also set XOnce on the
			// request.
			long trackNum = m_ioChannel.generateTrackingNumber();
			mgram = mgramFac.buildNoDupCommitTxnRequest(
				m_connection.isFaultTolerant(), true, m_theSessiontid,
				(int)trackNum, m_ioChannel.getClientId(), m_ioChannel.getChannelId(), transactionId, lifespan);


			JIOChannelRequest request
				= m_ioChannel.createRequest(mgram,
											false,
											false);

			try
			{
				if (m_jconnection.isFaultTolerant())
				{
					request.setXOnce(true);
				}
				m_ioChannel.addRequest(request, trackNum);
				IMgram replyMsg = m_ioChannel.sendRequestNoSubject(request).getMgram();

				int pos = 0;
				// Reply layout: a short status at offset 0, four padding bytes, an eight-byte
				// value only when the status is TXN_INDEX_ACTIVE, then the int transaction id.
				// Example: TXN_SUCCESS puts the id at offset 6; TXN_INDEX_ACTIVE puts the long at
				// 6 and the id at 14.
				byte[] data = replyMsg.getRawBody();
				retVal = (short)ArrayUtil.readShort(data, pos);
				pos += 2;
				// skip padding
				pos += 4;

				long verificationTime = -1;

				if (retVal == TXN_INDEX_ACTIVE)
				{
					// timestamp for when active index will time out
					verificationTime = ArrayUtil.readLong(data, pos);
					pos += 8;
				}

				newTid = ArrayUtil.readInt(data, pos);
				pos += 4;
				setNewTid = true;
				// done reading the reply msg from the broker.

				if (setNewTid)
				{
					// The new id is installed and re-registered with the connection before the
					// status is checked, so the session moves to the broker's next id even when
					// the switch below throws.
					m_connection.RemoveSession(m_theSessiontid);
					m_tid = newTid;
					m_theSessiontid = m_tid;
					m_connection.AddSession(m_tid, this);
				}
				switch (retVal)
				{
					case TXN_SUCCESS:
						return;

					case TXN_NOT_FOUND:
						throw new EUnknownTransaction("Txn not found");

					case TXN_ABORT:
						if (setNewTid)
						{
							m_connection.RemoveSession(m_theSessiontid);
							m_tid = newTid;
							m_theSessiontid = m_tid;
							m_connection.AddSession(m_tid, this);
						}
						throw new ETransactionRollbackByBroker(
										   "");

					case TXN_SEQ_ERR:
						throw new ETransactionFailure(
							125, alreadyCommitted);

					case TXN_ACC_VIOL:
						throw new ETransactionFailure(
							158, ERRMSG_TXN_ACC_VIOL);

					case TXN_INDEX_ACTIVE:
					if (verificationTime > 0)
					{
						// A positive broker value is added to the current epoch milliseconds;
						// otherwise the current time is used. Example: now 1,700,000 and value
						// 5,000 give Time 1,705,000 on the thrown exception.
						verificationTime = (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond + verificationTime;
					}
					else
					{
						verificationTime = (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
					}
					EChannelTransactionFailure channel_exception = new EChannelTransactionFailure(retVal, "Channel active");
					channel_exception.Time = verificationTime;
					
					throw channel_exception;

				case TXN_INDEX_ALREADY_EXISTS:
				case TXN_DATABASE_EXCEPTION:
				case TXN_INVALID_DATA:
				case TXN_INDICES_NOT_SUPPORTED:
				if (setNewTid)
				{
					m_connection.RemoveSession(m_theSessiontid);
					m_tid = newTid;
					m_theSessiontid = m_tid;
					m_connection.AddSession(m_tid, this);
				}
				throw new ETransactionFailure(
					retVal, "Duplicate Transaction Detection exception");

				default:
					throw new ETransactionFailure(
						124, errorMsg_commitFailure);
				}
			}
			catch (EGeneralException egE)
			{
				// Broker exceptions, including the ones thrown by the switch above, pass through
				// unchanged. Any other exception, such as a reply too short to parse, becomes a
				// failure with code 124 and the STR135 message.
				throw egE;
			}
			catch (System.Exception)
			{
				throw new ETransactionFailure(
					124, errorMsg_commitFailure);
			}
		}
		// currently ack -> explicit call in consumer since we send the ack - @see
		// session.acknowledge (msg)
		// we can get siggy msgs if we send ack as part of MessageListener.onMsg
		// accepts - we do it after the app explicitly calls msg.ack() ( next
		// commit/rollback/close)
		internal void acknowledgeLastAsyncMsg()
		{
			// Acts only when called on the session's own delivery thread in async mode, that is,
			// from inside onMessage. It acks deliveredMsg through its consumer and clears it.
			// checkAndDeliver tests deliveredMsg for null before acking, so the message is not
			// acked twice. On any other thread it does nothing.
			if (m_deliveryMode == SESSION_DELIVERYMODE_ASYNC &&
			m_sessionDeliveryThread != null &&
			m_sessionDeliveryThread.m_thread == Thread.CurrentThread)
			{
				if (deliveredMsg != null)
				{
					Mgram.IMgram ackMgram = deliveredMsg.getConsumer().buildAckMgram(deliveredMsg.m_mgram);
					deliveredMsg.getConsumer().acknowledge(ackMgram, deliveredMsg.m_mgram);
				}

				deliveredMsg = null;
			}
		}

		/// <summary>
		/// Rollback steps: drop the message in delivery, return all unacked messages to their
		/// queues, then discard the batch. The broker abort is skipped when nothing ever reached
		/// the broker. Every exception is rethrown as a JMS exception.
		/// </summary>
		public void rollback()
		{
			if (!m_transacted)
				throw new IllegalStateException(SonicSystem.prAccessor.getString("NON_TRANSACTED"));
			if (isClosing())
				throw getJMSObjectClosedException();

			try
			{
				if (m_deliveryMode == SESSION_DELIVERYMODE_ASYNC &&
				m_sessionDeliveryThread != null &&
				m_sessionDeliveryThread.m_thread == Thread.CurrentThread)
				{
					// Clearing it stops checkAndDeliver from acking, after onMessage returns, a
					// message that was just rolled back.
					deliveredMsg = null;
				}
				recoverInternal();
				if (rollbackBatch())
				{
					return;
				}
				// m_batchCount > 0 implies batch() has already created m_batchTable, so Clear
				// cannot run on null.
				if (m_batchCount > 0)
				{
					m_batchTable.Clear();
					m_batchSize = 0;
					m_batchCount = 0;
				}
				rollbackTxn();
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
		}

		/// <summary>
		/// An XA-associated session first sends its pending batch and acks, so they reach the
		/// broker inside the global transaction. Returns true only when batching is on and nothing
		/// has reached the broker, in which case discarding the batch is the whole rollback.
		/// Otherwise pending acks are dropped and false is returned.
		/// </summary>
		public bool rollbackBatch()
		{
			if (isAssociatedWithGlobalTxn())
			{
				sendBatchAcksAndBatchedMsgsForXA();
			}

			if (isTxnBatchable())
			{
				if (m_batchCount > 0)
				{
					m_batchTable.Clear();
					m_batchSize = 0;
					m_batchCount = 0;
				}

				if (m_txnIntegrityMaintainedOnClient)
				{
					return true;
				}
			}
			discardBatchedAcks();
			return false;
		}

		public void discardBatchedAcks()
		{
			lock (m_mgramAckTable)
			{
				m_mgramAckTable.Clear();
			}
		}

		public void close()
		{
			lock (m_closeSyncObject)
			{
				// While internalSessionClose is running stop(), a close call only stops the
				// delivery thread, without joining it, and returns.
				if (isClosing() && m_waitingForDeliveryThread)
				{
					// if a message is in onMessage, we can assume someone is trying to
					// close us while waiting for the session delivery thread to stop.
					// So close Session delivery thread and wait for it.  Close will be
					// called again at that point.
					stopSessionDeliveryThread(false);
				}
				else
				{
					// Any later close after closing has begun returns at once.
					if (isClosing())
						return;

					// Set while holding m_closeSyncObject, the lock checkAndDeliver holds when it
					// checks isClosing and sets m_deliveringMessage. Either a delivery starts
					// first and is waited for below, or it sees the flag and skips.
					m_closing = true;
					waitForSessionDeliveryThread();
					internalSessionClose();
				}
			}
		}

		// to be called ONLY after setting m_closing to true
		private void waitForSessionDeliveryThread()
		{
			// Called on the delivery thread itself, for example from onMessage, it returns at once
			// instead of waiting on its own delivery.
			if (m_sessionDeliveryThread != null &&
			m_sessionDeliveryThread.m_thread == Thread.CurrentThread)
			{
				return;
			}

			// close() already holds this lock. Monitor.Wait releases it so checkAndDeliver's
			// finally block can clear the flag and pulse; interrupts are ignored and the loop
			// waits again.
			lock (m_closeSyncObject)
			{
				while (isDeliveringMessage())
				{
					try
					{
						System.Threading.Monitor.Wait(m_closeSyncObject);
					}
					catch (ThreadInterruptedException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Teardown order: XA flush, removal from the connection, stopping delivery, then closing
		/// consumers, durable subscribers, browsers and producers, and finally destroying the
		/// channel. Every step is attempted. The first JMSException is kept and thrown at the end,
		/// and later ones are dropped.
		/// </summary>
		private void internalSessionClose()
		{
			JMSException jmsExc = null;

			// send batched msg's and acks before rolling back txn
			if (isAssociatedWithGlobalTxn())
			{
				try
				{
					sendBatchAcksAndBatchedMsgsForXA();
				}
				catch (System.Exception he)
				{
					throw JMSExceptionUtil.createJMSException(he.Message, he);
				}
			}

			m_jconnection.RemoveSession(this);

			try
			{
				// With m_closing already true, stop() stops and joins the delivery thread and then
				// returns. It does not call deliveryStop on the channel or stop the children, and
				// m_stopped is left unchanged.
				m_waitingForDeliveryThread = true;
				stop();
			}
			catch (JMSException e)
			{
				jmsExc = e;
			}
			finally
			{
				m_waitingForDeliveryThread = false;
			}
			// Clones are iterated, so removing an entry from the live collections during a close
			// cannot break the loop.
			foreach (MessageConsumer consumer in ((ArrayList)m_consumers.Clone()))
			{
				try
				{
					consumer.closeInternal();
				}
				catch (JMSException e)
				{
					if (jmsExc == null)
					{
						jmsExc = e;
					}
				}
			}
			foreach (DurableSubscriber durSub in 
				(((Hashtable)m_durableSubscribers.Clone()).Values))
			{
				try
				{
					durSub.closeInternal();
				}
				catch (JMSException e)
				{
					if (jmsExc == null)
					{
						jmsExc = e;
					}
				}
			}
			foreach (QueueBrowser qb in ((ArrayList)m_browsers.Clone()))
			{
				try
				{
					qb.close();
				}
				catch (JMSException e)
				{
					if (jmsExc == null)
					{
						jmsExc = e;
					}
				}
			}
			foreach (MessageProducer producer in ((ArrayList)m_producers.Clone()))
			{
				try
				{
					producer.close();
				}
				catch (JMSException e)
				{
					if (jmsExc == null)
					{
						jmsExc = e;
					}
				}
			}
			try
			{
				// ENotConnected from destroying the channel is ignored. Other broker errors are
				// reported only if no earlier exception was kept.
				m_jconnection.m_jioConnection.destroyChannel(m_ioChannel);
			}
			catch (Welrano.Client.SonicSystem.ENotConnected)
			{ }
			catch (Welrano.Client.SonicSystem.EGeneralException e)
			{
				if (jmsExc == null)
				{
					jmsExc = JMSExceptionUtil.createJMSException(e);
				}
			}

			if (jmsExc != null)
				throw jmsExc;
		}

		internal bool closedInternally()
		{
			return m_closedInternally;
		}

		internal bool isClosing()
		{
			return m_closing;
		}

		/// <summary>
		/// Code -23 with the transaction-timeout message when the session was closed internally;
		/// otherwise code -22.
		/// </summary>
		internal JMSException getJMSObjectClosedException()
		{
			if (closedInternally())
				return new IllegalStateException(SonicSystem.prAccessor.getString("SESSION_CLOSED_TXN_TIMEOUT"),
							                     Convert.ToString(-23));
			else
				return new IllegalStateException(SonicSystem.prAccessor.getString("SESSION_CLOSED"),
				                                 Convert.ToString(-22));
		}

		internal void checkClosingAndThrowException()
		{
			if (isClosing())
				throw getJMSObjectClosedException();
		}

		/// <summary>
		/// Not allowed for transacted sessions. From inside onMessage in a non-client mode, the
		/// current message goes back into the unacked queue so it is redelivered with the rest, and
		/// deliveredMsg is cleared so it is not acked afterwards.
		/// </summary>
		public void recover()
		{
			if (isClosing())
				throw getJMSObjectClosedException();

			if (m_transacted)
				throw new IllegalStateException(
					SonicSystem.prAccessor.getString("TRANSACTED"));

			if (m_deliveryMode == SESSION_DELIVERYMODE_ASYNC &&
				m_sessionDeliveryThread != null &&
				m_sessionDeliveryThread.m_thread == Thread.CurrentThread &&
			    m_acknowledgeMode != (int)AckMode.CLIENT_ACKNOWLEDGE &&
			    m_acknowledgeMode != (int)AckMode.WELRANO_CLIENT_ACKNOWLEDGE)
			{
				getUnacknowledgedMessagesQueue().addMessage(deliveredMsg);
				deliveredMsg = null;
			}

			// Sends any deferred ack before redelivery starts.
			setDelayedAcknowledgeMessage(null, null);

			recoverInternal();
		}

		/// <summary>
		/// Messages are taken out while the queue lock is held; requeueing happens after the lock
		/// is released.
		/// </summary>
		private void recoverInternal()
		{
			UnacknowledgedMessagesQueue unAckedMssgQ = getUnacknowledgedMessagesQueue();
			ArrayList unackedMsgs = new ArrayList();
			lock (unAckedMssgQ)
			{
				unAckedMssgQ.removeAllMessages(unackedMsgs);
			}
			recoverReceivedMessageQueue(unackedMsgs);
		}
		
		/// <summary>
		/// For each message, marks the mgram with setSuccessor(true) and hands it to
		/// checkAndPrepend on its consumer's channel receive queue. It then counts one enqueue so
		/// the delivery thread wakes. An empty list does nothing.
		/// </summary>
		public void recoverReceivedMessageQueue(ArrayList unackedMsgs)
		{
			if (unackedMsgs.Count > 0)
			{
				IEnumerator iter = unackedMsgs.GetEnumerator();
				while (iter.MoveNext())
				{
					Message msg = (Message) iter.Current;
					IMgram mgram = msg.getMgram();
					MessageConsumer consumer = msg.getConsumer();
					JIOChannel consumerIOCh = consumer.m_ioChannel;
					mgram.setSuccessor(true);
					consumerIOCh.getReceiveQueue().checkAndPrepend(mgram);
					notifyOnEnqueue();
				}
			}
		}

		/// <summary>
		/// Delivery loop: wait until at least one message is counted, then make one pass over every
		/// consumer and durable subscriber, offering each a single message. Queue receivers also
		/// send a get request after their turn. Any exception ends the current pass silently, and
		/// the loop waits again until the thread is stopped.
		/// </summary>
		public void run()
		{
			while (!m_sessionDeliveryThread.isStopped())
			{
				waitForMsgsToBeEnqueued();

				try
				{
					if (m_sessionDeliveryThread.isStopped())
						break;

					foreach (MessageConsumer consumer in m_consumers)
					{
						if (m_sessionDeliveryThread.isStopped())
							break;

						checkAndDeliver(consumer);

						if (consumer is QueueReceiver && !m_sessionDeliveryThread.isStopped())
							((QueueReceiver)consumer).sendGetRequest();
					}
					foreach (DictionaryEntry de in m_durableSubscribers)
					{
						if (m_sessionDeliveryThread.isStopped())
							break;

						DurableSubscriber consumer = (DurableSubscriber)de.Value;
						checkAndDeliver(consumer);
					}
				}
				catch (System.Exception)
				{
				}
			}
		}
		/// <summary>
		/// Loops while the count is zero or below and the thread has not been stopped. Stop()
		/// interrupts the thread, which wakes it from Monitor.Wait, and the loop then sees the stop
		/// flag.
		/// </summary>
		internal void waitForMsgsToBeEnqueued()
		{
			lock (m_msgCountLock)
			{
				while (m_rcvdMsgCount <= 0 && !m_sessionDeliveryThread.isStopped())
				{
					try
					{
						System.Threading.Monitor.Wait(m_msgCountLock);
					}
					catch (ThreadInterruptedException)
					{
					}
				}
			}
		}

		/// <summary>
		/// recoverReceivedMessageQueue calls this once per requeued message, and the PulseAll wakes
		/// waitForMsgsToBeEnqueued.
		/// </summary>
		internal void notifyOnEnqueue()
		{
			lock (m_msgCountLock)
			{
				// always incOne, to be modified if msg not enqueued and overwritten in
				// ackQ
				m_rcvdMsgCount++;
				// provide a parm to overWrite this value - thus eliminating need for
				// dequeue
				System.Threading.Monitor.PulseAll(m_msgCountLock);
			}
		}

		/// <summary>
		/// Paired with each dequeue in checkAndDeliver. There is no pulse, because only the enqueue
		/// side wakes the waiting thread.
		/// </summary>
		internal void notifyOnDequeue()
		{
			lock (m_msgCountLock)
			{
				m_rcvdMsgCount--;
			}
		}

		/// <summary>
		/// Delivers at most one message from the consumer's channel. It checks under the lock that
		/// the thread, consumer and session are not stopping, marks delivery in progress, and
		/// dequeues and converts one mgram. onMessage runs with its exceptions swallowed, then the
		/// message is acked unless the mode is a client mode or a close began meanwhile. The
		/// finally block clears the in-progress flag and pulses waiters.
		/// </summary>
		internal void checkAndDeliver(MessageConsumer consumer)
		{
			Mgram.IMgram mgram = null;
			Message msg = null;

			if (!consumer.m_ioChannel.checkIfEnqueued())
				return;

			lock (m_closeSyncObject)
			{
				if (m_sessionDeliveryThread.isStopped())
				{
					return;
				}

				if (consumer.isClosing())
				{
					return;
				}
				if (isClosing())
				{
					return;
				}
				// Set while holding the same lock under which close sets m_closing, so a close
				// started after this point waits for the delivery to finish.
				m_deliveringMessage = true;
			}

			try
			{
				bool suppressAckException = false;
				// Dequeue, count decrement and freeing queue space happen together, so the session
				// count matches the queued messages.
				mgram = consumer.m_ioChannel.dequeueMgram();
				notifyOnDequeue();
				consumer.m_ioChannel.getReceiveQueue().freeSpace(mgram);
				msg = consumer.createJMSMessage(mgram);
				msg.setConsumer(consumer);
				deliveredMsg = msg;

				// Transacted sessions also track the message, so rollback and recover can
				// redeliver it.
				if (m_acknowledgeMode == (int)AckMode.CLIENT_ACKNOWLEDGE ||
					m_acknowledgeMode == (int)AckMode.WELRANO_CLIENT_ACKNOWLEDGE ||
					m_transacted)
				{
					getUnacknowledgedMessagesQueue().addMessage(msg);
				}


				try
				{
					consumer.getMessageListener().onMessage((Welrano.Jms.Message)msg);
				}
				catch (System.Exception)
				{
				}
				finally
				{
					lock (m_closeSyncObject)
					{
						if (consumer.isClosing())
						{
							suppressAckException = true;
						}
						if (isClosing())
						{
							suppressAckException = true;
						}
					}

					if (!suppressAckException &&
					   m_acknowledgeMode != (int)AckMode.CLIENT_ACKNOWLEDGE &&
					   m_acknowledgeMode != (int)AckMode.WELRANO_CLIENT_ACKNOWLEDGE)
					{
						try
						{
							// deliveredMsg is null here when the listener already called commit,
							// rollback or recover on this thread, in which case no second ack is
							// sent.
							if(deliveredMsg != null)
							{
								Mgram.IMgram ackMgram = consumer.buildAckMgram(mgram);
								consumer.acknowledge(ackMgram, mgram);

								ackMgram = null;
								msg = null;
								deliveredMsg = null;
							}
						}
						catch (JMSException e)
						{
							// An ack failure goes to the connection's exception listener, except
							// when the delivery thread was already stopped and the linked cause is
							// a network failure or an interruption.
							bool ackFailureIndicatesConnectionFailure = true;
							if (m_sessionDeliveryThread.isStopped())
							{
								System.Exception lnkExc = e.getLinkedException();
								if (lnkExc != null && lnkExc is
													  Welrano.Client.SonicSystem.ENetworkFailure)
									ackFailureIndicatesConnectionFailure = false;
								if (lnkExc != null && lnkExc is
													  Welrano.Client.SonicSystem.EInterrupted)
									ackFailureIndicatesConnectionFailure = false;
							}
							if (ackFailureIndicatesConnectionFailure)
								m_jconnection.onException(
									e);
						}
					}
				}

				// Returning from inside the try still runs the finally block, so waiters are
				// released.
				if (suppressAckException)
					return;
			}
			finally
			{
				lock (m_closeSyncObject)
				{
					// PulseAll wakes close(), stopSessionDeliveryThread and
					// waitForDeliveringMessage, each of which waits on this lock for the flag to
					// clear.
					m_deliveringMessage = false;
					System.Threading.Monitor.PulseAll(m_closeSyncObject);
				}
			}
		}

		internal bool isDeliveringMessage()
		{
			return m_deliveringMessage;
		}

		/// <summary>
		/// Same wait as waitForSessionDeliveryThread, except that an interrupt is rethrown as a JMS
		/// exception instead of being ignored.
		/// </summary>
		internal void waitForDeliveringMessage()
		{
			if (m_sessionDeliveryThread != null &&
			m_sessionDeliveryThread.m_thread == Thread.CurrentThread)
			{
				return;
			}

			lock (m_closeSyncObject)
			{
				while (isDeliveringMessage())
				{
					try
					{
						System.Threading.Monitor.Wait(m_closeSyncObject);
					}
					catch (ThreadInterruptedException ie)
					{
						throw JMSExceptionUtil.createJMSException("interrupted while waiting for delivery", ie);
					}
				}
			}
		}
		private bool isStopped()
		{
			return m_stopped;
		}

		/// <summary>
		/// Delivery on the channel is started first, and a broker failure is thrown before any
		/// child object is started. Children are then started from cloned collections. The async
		/// thread is started only if the delivery mode is already ASYNC; otherwise
		/// checkSessionDeliveryMode starts it later.
		/// </summary>
		internal void start()
		{
			JMSException jmsExList = null;
			m_stopped = false;

			try
			{
				lock (m_deliveryStarted)
				{
					m_ioChannel.deliveryStart();
					m_deliveryStarted[0] = true;
				}
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection e)
			{
				jmsExList = JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure e)
			{
				jmsExList = JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation e)
			{
				jmsExList = JMSExceptionUtil.createJMSSecurityException(e);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException e)
			{
				jmsExList = JMSExceptionUtil.createJMSException(e);
			}

			if (jmsExList != null)
			{
				throw jmsExList;
			}
			foreach (MessageConsumer consumer in ((ArrayList)m_consumers.Clone()))
			{
				consumer.start();
			}
			foreach (DictionaryEntry de in ((Hashtable)m_durableSubscribers.Clone()))
			{
				DurableSubscriber durSub = (DurableSubscriber)de.Value;
				durSub.start();
			}
			foreach (QueueBrowser qb in ((ArrayList)m_browsers.Clone()))
			{
				qb.start();
			}

			//Start the asynchronous Message delivery thread only for Async delivery
			//for Sync session the Application has the the responsibilty to call receive() or receiveNoWait()
			if (m_deliveryMode == SESSION_DELIVERYMODE_ASYNC)
			{
				startSessionDeliveryThread();
			}
		}

		internal void stop()
		{
			JMSException jmsExList = null;
			if (m_stopped)
				return;

			// Runs before the closing check, so a closing session still stops and joins its
			// delivery thread.
			if (m_sessionDeliveryThread != null && m_deliveryMode == SESSION_DELIVERYMODE_ASYNC)
			{
				stopSessionDeliveryThread(true);
			}
			// During close, stop goes no further than stopping the thread.
			if (isClosing())
			{
				return;
			}

			try
			{
				// NOTE - if user explicitly calls stop() we need not wait for his stop
				// method or account for his state - only the fact that he is in
				// onMessage.
				// Hence moving this clause out of lock (deliveryThread)
				if (!m_stopped)
				{
					lock (m_deliveryStarted)
					{
						m_ioChannel.deliveryStop();
						m_deliveryStarted[0] = false;
					}
				}
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection e)
			{
				jmsExList = JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure e)
			{
				jmsExList = JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation e)
			{
				jmsExList = JMSExceptionUtil.createJMSSecurityException(e);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException e)
			{
				jmsExList = JMSExceptionUtil.createJMSException(e);
			}

			if (jmsExList != null)
			{
				throw jmsExList;
			}

			// Set only after deliveryStop succeeded. If deliveryStop throws, the session is not
			// marked stopped and its children stay running.
			m_stopped = true;

			foreach (MessageConsumer consumer in ((ArrayList)m_consumers.Clone()))
			{
				consumer.stop();
			}
			foreach (DictionaryEntry de in ((Hashtable)m_durableSubscribers.Clone()))
			{
				DurableSubscriber durSub = (DurableSubscriber)de.Value;
				durSub.stop();
			}
			foreach (QueueBrowser qb in ((ArrayList)m_browsers.Clone()))
			{
				qb.stop();
			}
		}

		/// <summary>
		/// A fresh SessionDeliveryThread, and so a fresh Thread, is made on each restart, because a
		/// .NET Thread cannot be started twice.
		/// </summary>
		internal void startSessionDeliveryThread()
		{
			if (m_sessionDeliveryThread == null || m_sessionDeliveryThread.isStopped())
			{
				m_sessionDeliveryThread = new SessionDeliveryThread(this);
				m_sessionDeliveryThread.Start();
			}
		}

		/// <summary>
		/// While another thread is inside onMessage, it waits on m_closeSyncObject, then sets the
		/// stop flag and interrupts the thread. The join happens after the lock is released, so the
		/// delivery thread can still take m_closeSyncObject to finish.
		/// </summary>
		internal void stopSessionDeliveryThread(bool joinThread)
		{
			lock (m_closeSyncObject)
			{
				//We need to wait for the deliveryThread to stop before sending an unsubscribe.
				//ADV used to get confused if we sent the unsubscribes right after sending a stop.
				if (m_sessionDeliveryThread != null)
				{
					if (!m_sessionDeliveryThread.isStopped())
					{
						while (m_deliveringMessage &&
							m_sessionDeliveryThread.m_thread != Thread.CurrentThread)
						{
							// Each wait lasts at most 30000 ms, and the loop then checks the flag
							// again; the loop only exits once delivery has ended.
							System.Threading.Monitor.Wait(m_closeSyncObject, 30000);
						}

						m_sessionDeliveryThread.Stop();
					}
				}
			}

			// Join returns at once when called on the delivery thread itself.
			if (joinThread)
				m_sessionDeliveryThread.Join();
		}

		/// <summary>
		/// Wraps a Thread whose body is Session.run. The volatile flag is read by the delivery loop
		/// without a lock.
		/// </summary>
		internal class SessionDeliveryThread
		{
			Session theParentSession;

			internal ThreadStart m_threadStart = null;
			internal Thread m_thread = null;
			private volatile bool m_isStopped = false;

			internal SessionDeliveryThread(Session session)
			{
				theParentSession = session;

				m_threadStart = new ThreadStart(threadStartFunc);
				m_thread = new Thread(m_threadStart);
			}
			internal void Start()
			{
				m_isStopped = false;
				m_thread.Start();
			}
			internal void threadStartFunc()
			{
				theParentSession.run();
			}
			/// <summary>
			/// Interrupting wakes the thread from Monitor.Wait in waitForMsgsToBeEnqueued, where
			/// the ThreadInterruptedException is caught and the stop flag is checked. The thread
			/// never interrupts itself.
			/// </summary>
			internal void Stop()
			{
				m_isStopped = true;
				if (m_thread != Thread.CurrentThread)
				{
					m_thread.Interrupt();
				}
			}
			internal void Join()
			{
				if (m_thread != Thread.CurrentThread)
				{
					m_thread.Join();
				}
			}
			internal bool isStopped()
			{
				return m_isStopped;
			}
		}

		/// <summary>
		/// The first call fixes the mode. If that mode is ASYNC and the connection is already
		/// started, the delivery thread starts immediately. A later call with the other mode
		/// throws; for example, SYNC after ASYNC raises SESSION_IS_ASYNC.
		/// </summary>
		internal void checkSessionDeliveryMode(int mode)
		{
			if (m_deliveryMode == SESSION_DELIVERYMODE_UNKNOWN)
			{
				m_deliveryMode = mode;

				if (m_deliveryMode == SESSION_DELIVERYMODE_ASYNC
					&& m_jconnection.isStarted())
				{
					startSessionDeliveryThread();
				}
			}
			else if (m_deliveryMode != mode)
			{
				if (m_deliveryMode == SESSION_DELIVERYMODE_SYNC)
				{
					throw JMSExceptionUtil.createJMSException(SonicSystem.prAccessor.getString("SESSION_IS_SYNC"), null);
				}
				else if (m_deliveryMode == SESSION_DELIVERYMODE_ASYNC)
				{
					throw JMSExceptionUtil.createJMSException(SonicSystem.prAccessor.getString("SESSION_IS_ASYNC"), null);
				}
			}

			return;
		}

		/// <summary>
		/// In client ack modes, a consumer that still has messages in the unacked queue cannot be
		/// closed yet, unless the whole session is closing.
		/// </summary>
		internal bool checkIfOkToCloseConsumer(MessageConsumer consumer)
		{
			bool okToCloseConsumer = true;
			if (!isClosing())
			{
				if (m_acknowledgeMode == (int)AckMode.CLIENT_ACKNOWLEDGE ||
					m_acknowledgeMode == (int)AckMode.WELRANO_CLIENT_ACKNOWLEDGE)
				{
					if (hasUnackedMessages(consumer))
					{
						//To ack the msg, the consumer needs to remain open which is being closed
						okToCloseConsumer = false;
					}
				}
			}
			return okToCloseConsumer;
		}

		private bool hasUnackedMessages(MessageConsumer consumer)
		{
			return m_unAckedMsgQueue.contains(consumer);
		}

		/// <summary>
		/// With both arguments null, it sends the pending deferred ack through its stored consumer,
		/// if there is one, and clears it. Otherwise it records an ack for a guaranteed mgram only.
		/// A new record replaces an earlier unsent one, and a non-guaranteed mgram leaves the
		/// closure as it was.
		/// </summary>
		internal void setDelayedAcknowledgeMessage(Welrano.Jms.Message msg, IMgram mgram)
		{
			MessageConsumer consumer = null;
			if (mgram == null && msg == null)
			{
				IMgram pendingMgram = m_pendingAckMsgClosure.getPendingAckMgram();
				if (pendingMgram != null)
				{
					IMgram receivedMgram =
						m_pendingAckMsgClosure.getReceivedMgram();
					consumer = m_pendingAckMsgClosure.getPendingAckMgramConsumer();
					consumer.acknowledge(pendingMgram, receivedMgram);
					m_pendingAckMsgClosure.clearPending();
				}
			}
			else
			{
				consumer = ((Jms.Impl.Message)msg).getConsumer();
				IMgram theAckMgram = null;
				if (mgram.isGuarenteed())
				{
					theAckMgram = consumer.buildAckMgram(mgram);
					m_pendingAckMsgClosure.setPendingAckMgram(theAckMgram);
					m_pendingAckMsgClosure.setReceivedMgram(mgram);
					m_pendingAckMsgClosure.setPendingAckMgramConsumer(consumer);
				}
			}
		}

		/// <summary>
		/// Any subscriber already held under the same name is unsubscribed before the new one is
		/// added.
		/// </summary>
		internal void AddDurableSubscriber(String name, DurableSubscriber subscriber)
		{
			if (m_durableSubscribers.Contains(name))
			{
				DurableSubscriber theSub = (DurableSubscriber)
					m_durableSubscribers[name];
				unsubscribe(theSub);
			}
			m_durableSubscribers.Add(name, subscriber);
		}

		internal void RemoveDurableSubscriber(String name)
		{
			m_durableSubscribers.Remove(name);
		}

		/// <summary>
		/// Broker exceptions from unsubscribing are rethrown as JMS exceptions.
		/// </summary>
		internal void unsubscribe(DurableSubscriber sub)
		{
			try
			{
				sub.unsubscribe();
			}
			catch (Welrano.Client.SonicSystem.ENotConnected e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
		}

		internal void acknowledge(Message msg)
		{
			switch (m_acknowledgeMode)
			{
				// CLIENT_ACKNOWLEDGE acks every unacked message in the session, not only msg.
				// Example: m1 and m3 from consumer c1 and m2 from c2 go to c1's and c2's pending
				// lists, followed by one batchAcknowledge call per consumer.
				case (int)AckMode.CLIENT_ACKNOWLEDGE:
					ArrayList localUnackedMsgQueueClone = new ArrayList();
					if (getUnacknowledgedMessagesQueue().removeAllMessages(localUnackedMsgQueueClone))
					{
						Hashtable localConsumers = new Hashtable();
						for (int counter = 0; counter < localUnackedMsgQueueClone.Count; counter++)
						{
							Message uamessage = (Message)localUnackedMsgQueueClone[counter];
							MessageConsumer consumer = uamessage.getConsumer();
							if (consumer != null)
							{
								consumer.addToPendingAckList(uamessage.getMgram());
								if (!localConsumers.Contains(consumer))
								{
									localConsumers.Add(consumer, consumer);
								}
							}
						}
						foreach (MessageConsumer consumer in localConsumers.Keys)
						{
							consumer.batchAcknowledge(false);
						}
					}
					return;

				// WELRANO_CLIENT_ACKNOWLEDGE acks only this message, and only if it is still in
				// the unacked queue. Other modes ignore the call.
				case (int)AckMode.WELRANO_CLIENT_ACKNOWLEDGE:
					UnacknowledgedMessagesQueue unackedQ = getUnacknowledgedMessagesQueue();
					if (unackedQ.removeSingleMessage(msg))
					{
						MessageConsumer msgConsumer = msg.getConsumer();
						if (msgConsumer != null)
						{
							Mgram.IMgram mgram = msg.getMgram();
							Mgram.IMgram ackMgram = msgConsumer.buildAckMgram(mgram);
							msgConsumer.acknowledge(ackMgram, mgram);
							// A consumer that was left closing now completes its close once this
							// ack has been sent.
							if (msgConsumer.isClosing())
								msgConsumer.close();
						}
					}
					return;
				default:
					return;
			}
		}

		internal UnacknowledgedMessagesQueue getUnacknowledgedMessagesQueue()
		{
			return m_unAckedMsgQueue;
		}

		internal UnacknowledgedMessagesQueue getTheSessionUnacknowledgedMessagesQueue()
		{
			return m_theSessionUnAckedMsgQueue;
		}

		// Called in concurrency resolver.
		protected void checkTemporaryDestInUse(Welrano.Jms.Destination dest)
		{
			// Throws on the first consumer or browser whose queue or topic name equals the
			// destination's name; durable subscribers are not checked here.
			String compStr = null;
			if (dest is Welrano.Jms.Queue)
			{
				compStr = ((Welrano.Jms.Queue)dest).getQueueName();
			}
			else if (dest is Welrano.Jms.Topic)
			{
				compStr = ((Welrano.Jms.Topic)dest).getTopicName();
			}

			foreach (MessageConsumer consumer in m_consumers)
			{
				if (consumer is QueueReceiver)
				{
					if (compStr.Equals(((QueueReceiver)consumer).getQueue().
										getQueueName()))
						throw new Welrano.Jms.JMSException(
							"A MessageConsumer is still active for = " + compStr);
				}
				else if (consumer is TopicSubscriber)
				{
					if (compStr.Equals(((TopicSubscriber)consumer).getTopic().
										getTopicName()))
						throw new Welrano.Jms.JMSException(
							"A MessageConsumer is still active for = " + compStr);
				}
			}
			foreach (QueueBrowser browser in m_browsers)
			{
				if (compStr.Equals(browser.getQueue().getQueueName()))
					throw new Welrano.Jms.JMSException(
						"A QueueBrowser is still active for " + compStr);
			}
		}


		/// <summary>
		/// Asks the broker for a new local transaction. The reply status is read but not checked;
		/// the id is at offset 6, after the short status and four padding bytes. Any previous id is
		/// unregistered, and the session is registered with the connection under the new one.
		/// </summary>
		internal void beginTxn()
		{
			MgramFactory mgramFac = MgramFactory.getMgramFactory();
			Mgram.IMgram mgram = null;

			long trackNum = m_ioChannel.generateTrackingNumber();
			mgram = mgramFac.buildBeginTxnRequest(
				m_connection.isFaultTolerant(), (int)trackNum, m_ioChannel.getClientId(), m_ioChannel.getChannelId());

			JIOChannelRequest request
				= m_ioChannel.createRequest(mgram,
											false,
											false);


			try
			{
				if (m_jconnection.isFaultTolerant())
				{
					request.setXOnce(true);
				}
				m_ioChannel.addRequest(request, trackNum);
				IMgram replyMsg = m_ioChannel.sendRequestNoSubject(request).getMgram();

				// now parse the received data
				int pos = 0;
				byte[] data = replyMsg.getRawBody();
				int retVal;
				retVal = ArrayUtil.readShort(data, pos);
				pos += 2;
				// skip padding
				pos += 4;
				int newTID = ArrayUtil.readInt(data, pos);

				if (m_tid != -1)
				{
					// clean up old txnID
					m_connection.RemoveSession(m_tid);
				}

				m_tid = newTID;
				m_theSessiontid = newTID;
				m_connection.AddSession(m_theSessiontid, this);
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
		}


		/// <summary>
		/// Plain broker commit for m_theSessiontid. The reply layout and id replacement are the
		/// same as in commitLocalTxnNoDup, so even a failed commit leaves the session on the
		/// broker's next id.
		/// </summary>
		internal void commitLocalTxn()
		{
			int newTid = -1; // just a formal var - return type is the same as tid
			bool setNewTid = false;
			int retVal;
			String errorMsg_commitFailure = "Error communicating with broker -- commit failed";
			String alreadyCommitted = "Transaction already committed at broker";

			Mgram.IMgram mgram = null;

			long trackNum = m_ioChannel.generateTrackingNumber();
			mgram = MgramFactory.getMgramFactory().buildCommitTxnRequest(m_connection.isFaultTolerant(), true, m_theSessiontid,
													(int)trackNum, m_ioChannel.getClientId(), m_ioChannel.getChannelId());

			JIOChannelRequest request = m_ioChannel.createRequest(mgram, false, false);
			try
			{
				if (m_jconnection.isFaultTolerant())
				{
					request.setXOnce(true);
				}
				m_ioChannel.addRequest(request, trackNum);
				IMgram replyMsg = m_ioChannel.sendRequestNoSubject(request).getMgram();

				// now parse the received data
				int pos = 0;
				byte[] data = replyMsg.getRawBody();
				retVal = ArrayUtil.readShort(data, pos);
				pos += 2;
				// skip padding
				pos += 4;

				long verificationTime = -1;

				if (retVal == TXN_INDEX_ACTIVE)
				{
					// timestamp for when active index will time out
					verificationTime = ArrayUtil.readLong(data, pos);
					pos += 8;
				}

				newTid = ArrayUtil.readInt(data, pos);
				pos += 4;
				setNewTid = true;
				// done reading the reply msg from the broker.

				if (setNewTid)
				{
					m_connection.RemoveSession(m_theSessiontid);
					m_tid = newTid;
					m_theSessiontid = m_tid;
					m_connection.AddSession(m_tid, this);
				}

				switch (retVal)
				{
					case TXN_NOT_FOUND:
						throw new EUnknownTransaction("");
					case TXN_ABORT:
						if (setNewTid)
						{
							m_connection.RemoveSession(m_theSessiontid);
							m_tid = newTid;
							m_theSessiontid = m_tid;
							m_connection.AddSession(m_tid, this);
						}
						throw new ETransactionRollbackByBroker("");
					case TXN_SEQ_ERR:
						throw new ETransactionFailure(125, alreadyCommitted);
					case TXN_ACC_VIOL:
						throw new ETransactionFailure(158, ERRMSG_TXN_ACC_VIOL);
				case TXN_INDEX_ACTIVE:
					if (verificationTime > 0)
					{
						verificationTime = (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond + verificationTime;
					}
					else
					{
						verificationTime = (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
					}
					EChannelTransactionFailure channel_exception = new EChannelTransactionFailure(retVal, "Channel active");
					channel_exception.Time = verificationTime;
					
					throw channel_exception;

				case TXN_INDEX_ALREADY_EXISTS:
				case TXN_DATABASE_EXCEPTION:
				case TXN_INVALID_DATA:
				case TXN_INDICES_NOT_SUPPORTED:
				if (setNewTid)
				{
					m_connection.RemoveSession(m_theSessiontid);
					m_tid = newTid;
					m_theSessiontid = m_tid;
					m_connection.AddSession(m_tid, this);
				}
				throw new ETransactionFailure( retVal, "Duplicate Transaction Detection exception");

					// C# case order does not matter: TXN_SUCCESS returns and any status not listed
					// throws code 124.
					default:
						throw new ETransactionFailure(124, errorMsg_commitFailure);
					case TXN_SUCCESS:
						return;
				}
			}
			catch (EGeneralException e)
			{
				throw e;
			}
			catch (System.Exception)
			{
				throw new ETransactionFailure(124, errorMsg_commitFailure);
			}
		}
		/// <summary>
		/// Clears the in-doubt flag under the same lock as the lists, so a later resolve cannot
		/// resend acks from a finished transaction.
		/// </summary>
		private void cleanupTxnState()
		{
			lock (m_acksInTxn)
			{
				m_ackListMgramPossiblyInDoubt = false;
				m_acksInTxn.Clear();
				m_clientIdsInTxn.Clear();
			}
		}

		/// <summary>
		/// Aborts m_tid at the broker. The reply layout is status, padding and then the new id,
		/// with no optional long. Any status besides success, including TXN_ABORT, throws, and
		/// cleanupTxnState runs only after success.
		/// </summary>
		internal void rollbackTxn()
		{
			int newTid = -1; // just a formal var - return type is the same as tid
			bool setNewTid = false;
			int retVal;
			String errorMsg_rollbackFailure = "Error communicating with broker; rollback failed";

			Mgram.IMgram mgram = null;
			long trackNum = m_ioChannel.generateTrackingNumber();
			mgram = MgramFactory.getMgramFactory().buildAbortTxnRequest(
				m_connection.isFaultTolerant(), true, m_tid,
					(int)trackNum, m_ioChannel.getClientId(), m_ioChannel.getChannelId());

			JIOChannelRequest request
				= m_ioChannel.createRequest(mgram,
											false,
											false);

			try
			{
				if (m_jconnection.isFaultTolerant())
				{
					request.setXOnce(true);
				}
				m_ioChannel.addRequest(request, trackNum);
				IMgram replyMsg = m_ioChannel.sendRequestNoSubject(request).getMgram();

				// now parse the received data
				int pos = 0;
				byte[] data = replyMsg.getRawBody();
				retVal = ArrayUtil.readShort(data, pos);
				pos += 2;
				// skip padding
				pos += 4;
				newTid = ArrayUtil.readInt(data, pos);
				pos += 4;
				setNewTid = true;
				// done reading the reply msg from the broker.

				if (setNewTid)
				{
					m_connection.RemoveSession(m_theSessiontid);
					m_tid = newTid;
					m_theSessiontid = m_tid;
					m_connection.AddSession(m_tid, this);
				}
				switch (retVal)
				{
					case TXN_NOT_FOUND:
						throw new EUnknownTransaction("");

					case TXN_SEQ_ERR:
						throw new ETransactionFailure(125, SonicSystem.prAccessor.getString("STR132"));

					case TXN_ACC_VIOL:
						throw new ETransactionFailure(158, ERRMSG_TXN_ACC_VIOL);

					default:
						throw new ETransactionFailure(124, errorMsg_rollbackFailure);

					case TXN_SUCCESS:
						break;
				}
			}
			catch (ENotConnected e)
			{
				throw e;
			}
			catch (EGeneralException e)
			{
				throw e;
			}
			catch (System.Exception)
			{
				throw new ETransactionFailure(124, errorMsg_rollbackFailure);
			}
			cleanupTxnState();
		}

		internal void addToPendingAckList(Mgram.IMgram mgram, long clientId)
		{
			// we can probably call setTxn on all the mgrams, though that wud involve
			// knowing the backend proto instanceId.
			// for now, we send a special ackNoTxn, which updates the Txn state on the
			// backend
			// before signalling ack done ok to round trip client.  So no out of order siggy msgs
			//
			// for transacted (non subs) case, we can send a mgram list of acks, which
			// does the txn cache update on the backend
			// without signalling round trip OK to client - this is a single gret
			// backend callback to do second delegation of
			// ack based on message type.
			lock (m_mgramAckTable)
			{
				// Acks are grouped by consumer id. Any batched ack means the broker must hold
				// transaction state, so the client-only commit path is no longer available.
				ArrayList ackList = (ArrayList)m_mgramAckTable[clientId];
				if (ackList == null)
				{
					ackList = new ArrayList();
					m_mgramAckTable.Add(clientId, ackList);
				}
				ackList.Add(mgram);
				m_batchedAcks = true;
				m_txnIntegrityMaintainedOnClient = false;
			}
		}

		/// <summary>
		/// Both lists grow together, keeping each ack at the same index as its consumer id.
		/// </summary>
		internal void addAcksToTxnState(Mgram.IMgram mgram, long clientId)
		{
			lock (m_acksInTxn)
			{
				m_acksInTxn.Add(mgram);
				m_clientIdsInTxn.Add(clientId);
			}
		}

		internal void resendTransactedAcksInBatch()
		{
			// Called through SessionTxnResolver when the channel resolves the transaction. It acts
			// only after a transacted ack list was written without a reply and acks are still
			// recorded.
			if (!m_ackListMgramPossiblyInDoubt) // no acks in doubt
			{
				return;
			}

			Mgram.IMgram mgram;
			lock (m_acksInTxn)
			{
				if (m_acksInTxn.Count == 0)
				{
					return;
				}
				mgram = MgramFactory.getMgramFactory().buildAckList();
				for (int counter = 0; counter < m_acksInTxn.Count; counter++)
				{
					IMgram ackedMgram = (IMgram)m_acksInTxn[counter];
					long clientId = (long)m_clientIdsInTxn[counter];
					long trackNum = ackedMgram.getGuarenteedTrackingNum();
					// PTP mgrams and type 11 go through addQAck; all others use addAck. Both carry
					// transaction state with the current m_tid.
					if (ackedMgram.isPTP() ||
						ackedMgram.getType() == 11)
					{
						mgram.getAckListHandle().addQAck(trackNum, //msgtracking
							clientId, //lcinstance
							false,//dlv semantics
							0, //dlv expbt
							true, //include txn state
							m_tid, //txnid
							m_ioChannel.getChannelId()); // issuer channel
					}
					else
					{
						mgram.getAckListHandle().addAck(trackNum, //msgtracking
							clientId, //lcinstance
							false,//dlv semantics
							0, //dlv expbt
							true, //include txn state
							m_tid, //txnid
							m_ioChannel.getChannelId()); // issuer channel
					}
				}
			}
			// Written after the lock is released, without waiting for a reply.
			m_ioChannel.writeNoSubjectCheck(null, mgram);
		}

		/// <summary>
		/// Builds one ack-list mgram for all consumers. Transacted sessions record each ack in the
		/// transaction state and stamp m_tid; non-transacted ones send acks without it. Sending
		/// differs by case: non-transacted dupsOK writes and goes on, non-transacted otherwise
		/// waits for a reply and throws if none comes, and transacted writes and marks the list in
		/// doubt.
		/// </summary>
		internal void sendBatchedAcks(bool dupsOK)
		{
			IMgram mgram = null;
			lock (m_mgramAckTable)
			{
				foreach (long consumerId in m_mgramAckTable.Keys)
				{
					ArrayList mgramList = (ArrayList)m_mgramAckTable[consumerId];
					if (mgramList == null || mgramList.Count <= 0)
					{
						continue;
					}

					// The mgram is created only when some consumer has acks, so an empty table
					// sends nothing.
					if (mgram == null)
					{
						// this mgram gets ultiamtely used for publish
						mgram = MgramFactory.getMgramFactory().buildAckList();
					}

					if (!dupsOK)
					{
						long msgNum = m_ioChannel.generateTrackingNumber();
						mgram.setGuarenteed(msgNum);
					}

					foreach (Mgram.IMgram iMgram in mgramList)
					{
						IMgram ackedMgram = iMgram;
						long trackNum = ackedMgram.getGuarenteedTrackingNum();

						int chId = m_ioChannel.getChannelId();
						if (!m_transacted)
						{
							if (ackedMgram.isPTP() ||
								ackedMgram.getType() == 11)
							{
								mgram.getAckListHandle().addQAck(trackNum, //msgtracking
									consumerId, //lcinstance
									false,//dlv semantics
									0, //dlv expbt
									false, //include txn state
									0, //txnid
									chId); // issuer channel
							}
							else
							{
								mgram.getAckListHandle().addAck(trackNum,
									chId);
							}
						}
						else
						{
							// Recorded before the ack is written, so resendTransactedAcksInBatch
							// can rebuild it if the write ends up in doubt.
							addAcksToTxnState(ackedMgram, consumerId);
							if (ackedMgram.isPTP() ||
								ackedMgram.getType() == 11)
							{
								mgram.getAckListHandle().addQAck(trackNum, //msgtracking
									consumerId, //lcinstance
									false,//dlv semantics
									0, //dlv expbt
									true, //include txn state
									m_tid, //txnid
									chId); // issuer channel
							}
							else
							{
								mgram.getAckListHandle().addAck(trackNum, //msgtracking
									consumerId, //lcinstance
									false,//dlv semantics
									0, //dlv expbt
									true, //include txn state
									m_tid, //txnid
									chId); // issuer channel
							}
						}
					}
					// The list is emptied but its key remains, so later calls skip it as empty.
					mgramList.Clear();
				}
			}
			if (mgram != null)
			{
				if (!m_transacted)
				{
					if (dupsOK)
					{
						m_ioChannel.writeNoSubjectCheck(null, mgram);
					}
					else
					{
						JIOChannelRequest request = m_ioChannel.createRequest(mgram,
							true, false);
						JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);
						if (reply == null || (reply != null && reply.getMgram() == null))
						{
							throw new Welrano.Jms.JMSException("failed to send batched acks");
						}
					}
				}
				else
				{
					// The flag is set before the write, so a resolve triggered by that write finds
					// the acks marked for resend.
					m_ackListMgramPossiblyInDoubt = true;
					m_ioChannel.writeNoSubjectCheck(null, mgram);
				}
			}
			// Reset even when nothing was sent.
			m_batchedAcks = false;
		}


		/// <summary>
		/// Every XA operation sends an extended transaction request stamped with m_xaTid, with the
		/// op value passed by its caller: begin 0, end 1, prepare 2, commit 3, join 4, resume 5,
		/// suspend 6, rollback 7. The tracking number is registered before sending.
		/// </summary>
		private JIOChannelRequest buildXAExtendedTxnRequest(XidImpl xid, int op)
		{
			long trackNum = m_ioChannel.generateTrackingNumber();
			Mgram.IMgram mgram = MgramFactory.getMgramFactory().buildExtendedTxnRequest(
				m_connection.isFaultTolerant(), false, m_xaTid,
				(int)trackNum, m_ioChannel.getClientId(),
				m_ioChannel.getChannelId(), xid, op);
			JIOChannelRequest request = m_ioChannel.createRequest(mgram, false, false);
			m_ioChannel.addRequest(request, trackNum);
			return request;
		}

		public TxnGlobalTxnCtx beginGlobalTransaction(XidImpl xid)
		{
			TxnGlobalTxnCtx globalTxnCtx = null;
			JIOChannelRequest request = buildXAExtendedTxnRequest(xid, 0);
			try
			{
				JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);

				// now parse the received data
				IMgram replyMsg = reply.getMgram();
				int pos = 0;
				byte[] data = replyMsg.getRawBody();
				short retVal;
				retVal = ArrayUtil.readShort(data, pos);
				pos += 2;
				// On success the id is read at offset 6 and becomes both m_tid and m_xaTid,
				// registered with the connection. A duplicate xid throws. Any other status returns
				// null without an exception.
				switch (retVal)
				{
					case TXN_SUCCESS:
						pos += 4;// skip padding
						m_tid = ArrayUtil.readInt(data, pos);
						m_xaTid = m_tid;
						m_connection.AddSession(m_xaTid, this);
						globalTxnCtx = new TxnGlobalTxnCtx(m_tid, xid);
						break;

					case TXN_XA_DUPLICATE_XID:
						throw new EXADuplicateXidException(xid.ToString());
				}
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException("Failed to begin global txn ", e);
			}
			return globalTxnCtx;
		}

		/// <summary>
		/// TXN_NOT_FOUND and TXN_SEQ_ERR fail with code 126, naming m_tid. TXN_ABORT counts as
		/// success and unlisted statuses are ignored. Every exception is rethrown as a JMS
		/// exception.
		/// </summary>
		public void endGlobalTransaction(XidImpl xid)
		{
			JIOChannelRequest request = buildXAExtendedTxnRequest(xid, 1);
			try
			{
				JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);

				// now parse the received data
				IMgram replyMsg = reply.getMgram();
				int pos = 0;
				byte[] data = replyMsg.getRawBody();
				short retVal;
				retVal = ArrayUtil.readShort(data, pos);
				pos += 2;
				switch (retVal)
				{
					case TXN_NOT_FOUND:
                        throw new ETransactionFailure(126, "txn(" + m_tid + ") not found in broker.");

					case TXN_SEQ_ERR:
                        throw new ETransactionFailure(126, "txn(" + m_tid + ") sequence error in broker.");

					case TXN_SUCCESS:
					case TXN_ABORT:
						break;

					case TXN_XA_NO_XID:
						throw new EXAThereIsNoXidException(xid.ToString());
				}
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException("Failed to end global txn ", e);
			}
		}

		/// <summary>
		/// Same status handling as endGlobalTransaction, using the resume operation.
		/// </summary>
		public void resumeGlobalTransaction(XidImpl xid)
		{
			JIOChannelRequest request = buildXAExtendedTxnRequest(xid, 5);
			try
			{
				JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);

				// now parse the received data
				IMgram replyMsg = reply.getMgram();
				int pos = 0;
				byte[] data = replyMsg.getRawBody();
				short retVal;
				retVal = ArrayUtil.readShort(data, pos);
				pos += 2;
				switch (retVal)
				{
					case TXN_NOT_FOUND:
                        throw new ETransactionFailure(126, "txn(" + m_tid + ") not found in broker.");

					case TXN_SEQ_ERR:
                        throw new ETransactionFailure(126, "txn(" + m_tid + ") sequence error in broker.");

					case TXN_SUCCESS:
					case TXN_ABORT:
						break;

					case TXN_XA_NO_XID:
						throw new EXAThereIsNoXidException(xid.ToString());
				}
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException("Failed to resume global txn ", e);
			}
		}

		/// <summary>
		/// Same status handling as endGlobalTransaction, using the join operation.
		/// </summary>
		public void joinGlobalTransaction(XidImpl xid)
		{
			JIOChannelRequest request = buildXAExtendedTxnRequest(xid, 4);
			try
			{
				JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);

				// now parse the received data
				IMgram replyMsg = reply.getMgram();
				int pos = 0;
				byte[] data = replyMsg.getRawBody();
				short retVal;
				retVal = ArrayUtil.readShort(data, pos);
				pos += 2;
				switch (retVal)
				{
					case TXN_NOT_FOUND:
                        throw new ETransactionFailure(126, "txn(" + m_tid + ") not found in broker.");

					case TXN_SEQ_ERR:
                        throw new ETransactionFailure(126, "txn(" + m_tid + ") sequence error in broker.");

					case TXN_SUCCESS:
					case TXN_ABORT:
						break;

					case TXN_XA_NO_XID:
						throw new EXAThereIsNoXidException(xid.ToString());
				}
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException("Failed to join global txn ", e);
			}
		}

		/// <summary>
		/// Reads only the status short and then applies the same mapping as endGlobalTransaction.
		/// </summary>
		public void suspendGlobalTransaction(XidImpl xid)
		{
			JIOChannelRequest request = buildXAExtendedTxnRequest(xid, 6);
			try
			{
				JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);

				// now parse the received data
				IMgram replyMsg = reply.getMgram();
				byte[] data = replyMsg.getRawBody();
				int pos = 0;
				short retVal;
				retVal = ArrayUtil.readShort(data, pos);
				switch (retVal)
				{
					case TXN_NOT_FOUND:
                        throw new ETransactionFailure(126, "txn(" + m_tid + ") not found in broker.");

					case TXN_SEQ_ERR:
                        throw new ETransactionFailure(126, "txn(" + m_tid + ") sequence error in broker.");

					case TXN_SUCCESS:
					case TXN_ABORT:
						break;

					case TXN_XA_NO_XID:
						throw new EXAThereIsNoXidException(xid.ToString());
				}
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException("Failed to join global txn ", e);
			}
		}

		/// <summary>
		/// TXN_NOT_FOUND and TXN_ABORT both report a broker rollback, and unlisted statuses fail
		/// with code 124. Unlike the other XA methods, broker exceptions are not turned into JMS
		/// exceptions: they pass through unchanged, and any other exception becomes an
		/// ETransactionFailure.
		/// </summary>
		public void prepareGlobalTransaction(XidImpl xid)
		{
			JIOChannelRequest request = buildXAExtendedTxnRequest(xid, 2);
			String errorMsg_commitFailure = SonicSystem.prAccessor.getString("STR135");
			String alreadyCommitted = SonicSystem.prAccessor.getString("STR136");
			try
			{
				JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);

				// now parse the received data
				IMgram replyMsg = reply.getMgram();
				byte[] data = replyMsg.getRawBody();
				int pos = 0;
				short retVal;
				retVal = ArrayUtil.readShort(data, pos);
				switch (retVal)
				{
					default:
						throw new ETransactionFailure(124, errorMsg_commitFailure);

					case TXN_NOT_FOUND:
					case TXN_ABORT:
						throw new ETransactionRollbackByBroker("");

					case TXN_SEQ_ERR:
						throw new ETransactionFailure(125, alreadyCommitted);

					case TXN_XA_NO_XID:
						throw new EXAThereIsNoXidException(xid.ToString());

					case TXN_ACC_VIOL:
						throw new ETransactionFailure(158, ERRMSG_TXN_ACC_VIOL);

					case TXN_SUCCESS:
						break;
				}
			}
			catch (EGeneralException egE)
			{
				throw egE;
			}
			catch (System.Exception)
			{
				throw new ETransactionFailure(124, errorMsg_commitFailure);
			}
		}

		public void commitGlobalTransaction(XidImpl xid)
		{
			JIOChannelRequest request = buildXAExtendedTxnRequest(xid, 3);
			try
			{
				String alreadyCommitted = SonicSystem.prAccessor.getString("STR136");
				String errorMsg_commitFailure = SonicSystem.prAccessor.getString("STR135");

				JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);

				// now parse the received data
				IMgram replyMsg = reply.getMgram();
				int pos = 0;
				byte[] data = replyMsg.getRawBody();
				short retVal;
				retVal = ArrayUtil.readShort(data, pos);
				pos += 2;
				long verificationTime = 0;
				// No padding is skipped here, so for TXN_INDEX_ACTIVE the optional value is read
				// at offset 2, not 6.
				if ((short)retVal == TXN_INDEX_ACTIVE)
				{
					// timestamp for when active index will time out
					verificationTime = ArrayUtil.readLong(data, pos);
					pos += 8;
				}
				switch (retVal)
				{
					case TXN_ABORT:
						throw new ETransactionRollbackByBroker("");

					case TXN_SEQ_ERR:
						throw new ETransactionFailure(125, alreadyCommitted);

					case TXN_XA_NO_XID:
						if (xid == null)
						{
							throw new EXAThereIsNoXidException("null");
						}
						else
						{
							throw new EXAThereIsNoXidException(xid.ToString());
						}

					case TXN_XA_DUPLICATE_XID:
						if (xid == null)
						{
							throw new EXADuplicateXidException("null");
						}
						else
						{
							throw new EXADuplicateXidException(xid.ToString());
						}

					case TXN_ACC_VIOL:
						throw new ETransactionFailure(158, ERRMSG_TXN_ACC_VIOL);

				case TXN_INDEX_ACTIVE:
					if (verificationTime > 0)
					{
						verificationTime = (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond + verificationTime;
					}
					else
					{
						verificationTime = (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
					}
					EChannelTransactionFailure channel_exception = new EChannelTransactionFailure(retVal, "Channel active");
					channel_exception.Time = verificationTime;
					
					throw channel_exception;

				case TXN_INDEX_ALREADY_EXISTS:
				case TXN_DATABASE_EXCEPTION:
				case TXN_INVALID_DATA:
				case TXN_INDICES_NOT_SUPPORTED:
					throw new ETransactionFailure( retVal, "Duplicate Transaction Detection exception");

					default:
						throw new ETransactionFailure(124, errorMsg_commitFailure);
					// TXN_NOT_FOUND counts as success, as well as TXN_SUCCESS. A null xid is
					// reported with the text "null".
					case TXN_SUCCESS:
					case TXN_NOT_FOUND:
						break;
				}
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException("Failed to commit global txn ", e);
			}
		}


		/// <summary>
		/// The status is read at offset 0. TXN_SUCCESS and TXN_NOT_FOUND succeed; every other
		/// status throws and is rethrown as a JMS exception.
		/// </summary>
		public void rollbackGlobalTransaction(XidImpl xid)
		{
			JIOChannelRequest request = buildXAExtendedTxnRequest(xid, 7);
			try
			{
				String errorMsg_rollbackFailure = SonicSystem.prAccessor.getString("STR135");
				JIOChannelReply reply = m_ioChannel.sendRequestNoSubject(request);

				IMgram replyMsg = reply.getMgram();
				int pos = 0;
				byte[] data = replyMsg.getRawBody();
				short retVal;
				retVal = ArrayUtil.readShort(data, pos);
				pos += 2;
				// skip padding
				pos += 4;
				switch (retVal)
				{
					case TXN_SEQ_ERR:
						throw new ETransactionFailure(125, SonicSystem.prAccessor.getString("STR132"));

					case TXN_XA_NO_XID:
						if (xid == null)
						{
							throw new EXAThereIsNoXidException("null");
						}
						else
						{
							throw new EXAThereIsNoXidException(xid.ToString());
						}

					case TXN_XA_DUPLICATE_XID:
						if (xid == null)
						{
							throw new EXADuplicateXidException("null");
						}
						else
						{
							throw new EXADuplicateXidException(xid.ToString());
						}

					case TXN_ACC_VIOL:
						throw new ETransactionFailure(158, ERRMSG_TXN_ACC_VIOL);

					default:
						throw new ETransactionFailure(124, errorMsg_rollbackFailure);
					case TXN_SUCCESS:
					case TXN_NOT_FOUND:
						break;
				}
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException("Failed to rollback global txn ", e);
			}
		}

		/// <summary>
		/// Sends an admin request whose subject is built from the admin prefix, the channel app id,
		/// the uid and the method name. The reply payload is an int count followed by that many
		/// TxnInfo records.
		/// </summary>
		public ArrayList getPreparedGlobalTransactions()
		{
			ArrayList txnList = null;
			Mgram.IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
			mgram.setSubject(IOBrokerConnection.ADMIN_PREFIX + "."
				+ m_ioChannel.getAppId() + "."
				+ m_ioChannel.getUid()
				+ ".getPreparedGlobalTransactions");
			JIOChannelRequest request
				= m_ioChannel.createRequest(mgram, true, true);
			try
			{
				JIOChannelReply reply = m_ioChannel.sendRequest(request);
				// now parse the received data
				IMgram replyMsg = reply.getMgram();
				Mgram.ISonicDataInput sdi = replyMsg.getPayloadInputStreamHandle();
				int nItems = sdi.ReadInt32();
				txnList = new ArrayList(nItems);
				// The first record is read before the loop, which then starts at 1, so nItems
				// records are read in total; for example 3 gives one read here and two in the
				// loop.
				if (nItems > 0)
				{
					TxnInfo info = DeserializedTxnInfo.readFirst(sdi);
					txnList.Add(info);
				}
				for (int i = 1; i < nItems; i++)
				{
					TxnInfo info = DeserializedTxnInfo.readFirst(sdi);
					txnList.Add(info);
				}
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException("Failed to get prepared tranactions ", e);
			}
			return txnList;
		}

		public void setCreatedFromXASession(bool createdFromXASession)
		{
			m_createdFromXASession = createdFromXASession;
		}
		internal bool getCreatedFromXASession()
		{
			return m_createdFromXASession;
		}

		/// <summary>
		/// Flushes batched messages with the transaction id, then writes batched acks.
		/// rollbackBatch and internalSessionClose call it while associated with a global
		/// transaction.
		/// </summary>
		public void sendBatchAcksAndBatchedMsgsForXA()
		{
			if (isTxnBatchable())
			{
				bool setTxnId = true;
				sendBatch(setTxnId);
			}
			// must set txnintegrity on client to true - acks sent only as part of
			// txn
			sendBatchedAcks(false);
		}

		// throw XAException.XAER_RMERR, XAException.XAER_INVAL on error
		public void associateToXATxn(
				UnacknowledgedMessagesQueue unackQueue,
				TxnGlobalTxnCtx ctx)
		{
			// dont add ack to worker q if deliveredMsg already acked
			if ((m_deliveryMode == SESSION_DELIVERYMODE_ASYNC &&
				m_sessionDeliveryThread != null &&
				m_sessionDeliveryThread.m_thread == Thread.CurrentThread) ||
				(m_deliveryMode == SESSION_DELIVERYMODE_ASYNC &&
				getCreatedFromXASession()))
			{
				// If deliveredMsg is the last entry of the current unacked queue, it moves to the
				// XA queue so its ack joins the global transaction. Otherwise, or if
				// dequeueFromEnd throws, ackMsgAgain is set instead.
				try
				{
					// is ack message possibly
					if (getUnacknowledgedMessagesQueue().dequeueFromEnd(deliveredMsg) != null)
					{
						unackQueue.enqueue(deliveredMsg);
						ackMsgAgain = false;
					}
					else
					{
						ackMsgAgain = true;
					}
				}
				catch (System.Exception)
				{
					ackMsgAgain = true;
				}
			}
			// From here on, requests carry the global transaction id, and received messages are
			// tracked in the XA queue.
			m_tid = ctx.m_tid;
			m_unAckedMsgQueue = unackQueue;
			m_associatedToGlobalTxn = true;
			// Messages already batched are treated as client-held, since batching under the global
			// id starts only from this point.
			if (isTxnBatchable())
			{
				// since we cannot start batching now
				m_txnIntegrityMaintainedOnClient = true;
			}
		}

		public void dissociateFromXATxn()
		{
			if (getCreatedFromXASession())
			{
				try
				{
					setDelayedAcknowledgeMessage(null, null);
				}
				catch (Welrano.Jms.JMSException)
				{
					//Suppress broker exceptions on XA transaction complete since
					//JTA does not give a way to distinguish between app level XA
					//exception vs other exceptions from broker (like interrupted
					//transaction, EUnusableConnection etc.); the first one should
					//go to the calling app and the second should be ignored (since
					//the App does not have access to the channel/txn to act on this
					//it could throw an UnmarchalException or other BAD THINGS could happen
					//in JTA etc. land)
				}
			}

			// Restores the session's own unacked queue and local transaction id, undoing
			// associateToXATxn.
			m_unAckedMsgQueue = getTheSessionUnacknowledgedMessagesQueue();
			m_tid = m_theSessiontid;
			m_associatedToGlobalTxn = false;
			// integrity not guaranteed since it depends on XA TM protocol
			m_txnIntegrityMaintainedOnClient = false;
		}

		internal bool isAssociatedWithGlobalTxn()
		{
			return m_associatedToGlobalTxn;
		}

		// notif from producer that will destroy dest
		// checks if any consumer or producer is left on dest
		// if there is thrown an exception, destroy fails
		internal void checkIfTempDestIsDeletable(Welrano.Jms.Destination dest)
		{
			// A null destination is accepted and returns at once. Any destination that is not a
			// Queue is cast to Topic.
			String compStr = null;
			if (dest == null)
				return;
			if (dest is Welrano.Jms.Queue)
			{
				compStr = ((Welrano.Jms.Queue)dest).getQueueName();
			}
			else
			{
				compStr = ((Welrano.Jms.Topic)dest).getTopicName();
			}
			foreach (MessageConsumer consumer in ((ArrayList)m_consumers.Clone()))
			{
				if (consumer is QueueReceiver)
				{
					if (compStr.Equals(((QueueReceiver)consumer).getQueue().getQueueName()))
						throw new Welrano.Jms.JMSException("A MessageConsumer is still active for " + compStr);
				}
				else if (consumer is TopicSubscriber)
				{
					if (compStr.Equals(((TopicSubscriber)consumer).getTopic().getTopicName()))
						throw new Welrano.Jms.JMSException("A MessageConsumer is still active for " + compStr);
				}
			}
			// Unlike checkTemporaryDestInUse, durable subscribers are checked too.
			foreach (DictionaryEntry de in ((Hashtable)m_durableSubscribers.Clone()))
			{
				DurableSubscriber durSub = (DurableSubscriber)de.Value;
				if (compStr.Equals(durSub.getTopic().getTopicName()))
					throw new Welrano.Jms.JMSException("A DurableSubscriber is still active for " + compStr);
			}
			foreach (QueueBrowser qb in ((ArrayList)m_browsers.Clone()))
			{
				if (compStr.Equals(qb.getQueue().getQueueName()))
					throw new Welrano.Jms.JMSException("A QueueBrowser is still active for " + compStr);
			}
		}
	
		/// <summary>
		/// The channel calls resolveTxn, and the session answers by resending any acks of the
		/// current transaction that may be in doubt.
		/// </summary>
		internal class SessionTxnResolver : Welrano.Client.Jms.IO.IJIOChannelTxnResolver
		{
			private Session m_sess = null;
			internal SessionTxnResolver(Session sess)
			{
				m_sess = sess;
			}
			public void resolveTxn()
			{
				m_sess.resendTransactedAcksInBatch();
			}
		}

		internal class SessionStorageAckHandler : Welrano.Client.Jms.IO.IJIOChannelStorageAckHandler
		{
			private Session m_sess = null;
			internal SessionStorageAckHandler(Session sess)
			{
				m_sess = sess;
			}
			/// <summary>
			/// Looks up the session registered under tid with the connection, which can be a
			/// different session from the one that owns this handler. If no session is registered,
			/// the ack is dropped.
			/// </summary>
			public void handleStorageAck(long receiptTracking, long storageAckTracking, int tid)
			{
				// called at the I/O thread - do NOT use m_connection sess since thats at the channel level
				Session sess = m_sess.m_jconnection.getSession(tid);

				if (sess != null)
				{
					// already round tripped here
					sess.receivedStorageAck(storageAckTracking);
					// A receipt tracking of -1 means only the local bookkeeping runs; any other
					// value also writes a window ack on that session's channel, ignoring network
					// failure.
					if (receiptTracking != -1)
					{
						IMgram storageAck = MgramFactory.getMgramFactory().buildWindowAck(receiptTracking, storageAckTracking, (short)0,
							false, -1, false, tid, sess.m_ioChannel.getChannelId());
						sess.m_ioChannel.writeIgnoreNetworkFailure(storageAck, false);
					}
				}
			}
		}

		/// <summary>
		/// Only on fault-tolerant connections, and only for mgrams that carry a transaction: their
		/// guaranteed tracking number is queued until a storage ack arrives.
		/// </summary>
		internal class SessionPostEnqueueHandler : Welrano.Client.Jms.IO.IJIOChannelPostEnqueueHandler
		{
			private Session m_sess = null;
			internal SessionPostEnqueueHandler(Session sess)
			{
				m_sess = sess;
			}
			public void postEnqueue(Mgram.IMgram mgram)
			{
				if (m_sess.m_jconnection.isFaultTolerant() && mgram.hasTxn())
				{
					m_sess.addMgramToStorageAckTracking(mgram.getGuarenteedTrackingNum());
				}
			}
		}

		/// <summary>
		/// Holds one deferred ack: the ack mgram, the mgram it acknowledges and the consumer that
		/// sends it. clearPending resets all three together.
		/// </summary>
		internal class PendingAckMsgClosure
		{
			private IMgram pendingAckMgram = null;
			private MessageConsumer consumer = null;
			private IMgram receivedMgram = null;

			internal PendingAckMsgClosure()
			{

			}
			internal void setPendingAckMgram(IMgram mgram)
			{
				pendingAckMgram = mgram;
			}
			internal void setReceivedMgram(IMgram mgram)
			{
				receivedMgram = mgram;
			}
			internal IMgram getReceivedMgram()
			{
				return receivedMgram;
			}
			internal IMgram getPendingAckMgram()
			{
				return pendingAckMgram;
			}
			internal void clearPending()
			{
				pendingAckMgram = null;
				consumer = null;
				receivedMgram = null;
			}
			internal void setPendingAckMgramConsumer(MessageConsumer msgconsumer)
			{
				consumer = msgconsumer;
			}
			internal MessageConsumer getPendingAckMgramConsumer()
			{
				return consumer;
			}
		}
	}
}
