using System;
using System.Collections;
using System.Threading;

namespace Welrano.Client.Jms.IO
{
	using ENotConnected = Welrano.Client.SonicSystem.ENotConnected;
	using ENetworkFailure = Welrano.Client.SonicSystem.ENetworkFailure;
	using IIOBrokerConnection = Welrano.Client.IO.IIOBrokerConnection;
	using IIOConnection = Welrano.Client.IO.IIOConnection;
	using IOBrokerConnection = Welrano.Client.IO.Broker.IOBrokerConnection;
	using IMessageProtection = Welrano.Client.Security.Cs.IMessageProtection;
	using IQop = Welrano.Client.Security.Misc.IQop;
	using EUnknownQop = Welrano.Client.Security.Misc.EUnknownQop;
	using ILwcChannel = Welrano.Client.Lwc.ILwcChannel;
	using ILwcMgramHandler = Welrano.Client.Lwc.ILwcMgramHandler;
	using ELwcException = Welrano.Client.Lwc.ELwcException;
	using IMgram = Welrano.Client.Mgram.IMgram;
	using MgramConstants = Welrano.Client.Mgram.MgramConstants;
	using ConnectionSyncData = Welrano.Client.Mgram.V26.ConnectionSyncData;
	using SubjectUtil = Welrano.Client.Mgram.V26.SubjectUtil;
	using ClientSecurityContext = Welrano.Client.Mgram.V26.ClientSecurityContext;
	using SecurityLogic = Welrano.Client.Mgram.SecurityLogic;
	using MgramFactory = Welrano.Client.Mgram.MgramFactory;
	using ISonicDataOutput = Welrano.Client.Mgram.ISonicDataOutput;
	using ISonicDataInput = Welrano.Client.Mgram.ISonicDataInput;
	using IAckHandle = Welrano.Client.Mgram.IAckHandle;

	using IWindowAckHandle = Welrano.Client.Mgram.IWindowAckHandle;

	using ArrayUtil = Welrano.Client.Util.ArrayUtil;
	using ListNode = Welrano.Client.Util.ListNode;
	using EAssertFailure = Welrano.Client.Util.EAssertFailure;
	using StringUtil = Welrano.Client.Util.StringUtil;
	using SysConfigParams = Welrano.Client.Sys.SysConfigParams;
	using SysConfig = Welrano.Client.Sys.SysConfig;

	/// <summary>
	/// Carries one logical channel over an ILwcChannel. Outgoing mgrams go through a priority send
	/// queue that is governed by broker flow control, and handleMgram dispatches incoming ones by
	/// type. Callers waiting for an ack or reply sleep on m_requestTable, so every request state
	/// change happens under that lock and is followed by PulseAll on it.
	/// </summary>
	public class JIOChannel : JIOObject, IJIOChannel, IJIOChannelRecovery, IJIOQuencher, ILwcMgramHandler
	{
		/// <summary>
		/// Lifecycle runs OPEN, then CLOSING (set by disconnect, or by recovery of a temporary
		/// connection), then CLOSED. Only close sets CLOSED.
		/// </summary>
		public static int STATE_OPEN = 0;
		public static int STATE_CLOSING = 1;
		public static int STATE_CLOSED = 2;
		public static string REPLY_OP = "reply";
		public static int REPLY_SCODE = -1836570336;
		public static string QOPCACHE_OP = "QopCache";
		/// <summary>
		/// Compared with the big-endian Int32 at OFFSET_SCODE of the destination address in
		/// checkIfQopCacheRelatedMgram.
		/// </summary>
		public const int QOPCACHE_SCODE = -434361444;
		public static string SWIZZLE_OP = "Swizzle";
		public static int SWIZZLE_SCODE = -54234532;

		// mgram types
		private const sbyte MGRAM_TYPE_ERROR = -1;
		private const sbyte MGRAM_TYPE_PUB = 2;
		private const sbyte MGRAM_TYPE_ACK = 3;
		private const sbyte MGRAM_TYPE_FLOW_CONTROL = 6;
		private const sbyte MGRAM_TYPE_DISCONNECT = 7;
		private const sbyte MGRAM_TYPE_REQUEST = 8;
		private const sbyte MGRAM_TYPE_PUBQUEUEMESSAGE = 11;
		private const sbyte MGRAM_TYPE_QUEUEMESSAGE = 12;
		private const sbyte MGRAM_TYPE_QACK = 14;
		private const sbyte MGRAM_TYPE_BLOCK = 18;
		private const sbyte MGRAM_TYPE_RESUME = 19;
		private const sbyte MGRAM_TYPE_NACK = 20;
		private const sbyte MGRAM_TYPE_CLIENTSTATEUPDATE = 23;
		private const sbyte MGRAM_TYPE_BATCH = 27;
		private const sbyte MGRAM_TYPE_PING = 28;
		private const sbyte MGRAM_TYPE_ADMINROUTING = 32;
		private const sbyte MGRAM_TYPE_WINDOWTXNACK = 33;

		// destination address formats
		private const int ADDRESS_FORMAT_UTF = 1;
		private const int ADDRESS_FORMAT_INT32S = 3;
		/// <summary>
		/// Byte offset of the subject code inside an INT32S destination address, so bytes 10 to 13
		/// are read.
		/// </summary>
		private const int OFFSET_SCODE = 10;

		private const byte SECSVC_ENCRYPTION = 1;
		/// <summary>
		/// Storage tracking value meaning no log ID was assigned; processWindowTxnAckMgram skips
		/// the storage handler for it.
		/// </summary>
		private const long INVALID_TRACKING = -1L;

		// request errors
		private const short ERROR_CONNECTION_CLOSED = -5;
		private const short ERROR_CONNECTION_RECOVERY_ABORTED = -17;
		private const short ERROR_QUEUING_FAILED = -18;
		private const short ERROR_PUBLISHING_FAILED = -23;

		// broker result codes
		private const int E_CODE_BAD_SUBJECT = -1;
		private const int E_CODE_NOT_ALLOWED_UNAUTH_SUBJECT = -7;
		private const int E_CODE_NOT_ALLOWED_NONDURABLE = -8;
		private const int E_CODE_GENERAL_SECURITY_ERROR = -10;
		private const int E_CODE_USERALREADYCONNECTED = -17;
		private const int E_CODE_CONNECTIONLIMITEXCEEDED = -18;
		private const int E_CODE_INVALID_SELECTOR = -22;
		private const int E_CODE_HANDSHAKE = -23;
		private const int E_CODE_INVALID_TTL = -24;
		private const int E_CODE_UNKNOWNHOST = -33;
		private const int E_CODE_IPADDRESSLIMIT = -35;
		private const int E_CODE_CONNECTEDPENDINGRECONNECT = -40;

		// exception codes
		private const int NETWORK_FAILURE_DURING_WRITE = 104;
		private const int NETWORK_FAILURE_UNKNOWN_HOST = 154;
		private const int CONNECT_FAILURE_HANDSHAKE_FAILED = 179;
		private const int FLOW_CONTROL_BLOCKED_AT_SEND_QUEUE = 311;

		// subject tags
		private const string ADMIN_SUBJECT_PREFIX = "$ISYS";
		private const string SYSTEM_TOPIC_PREFIX = "$ISYS.";
		private const string SYSTEM_SUBJECT_TAG = "SYS";
		private const string QUEUE_DOM_TAG = "$Q.";
		private const string TEMP_CONNECTION_DOM_TAG = "$QB$";
		
		/// <summary>
		/// Subject to JIOSubscriptionInfo for subscriptions made on this channel.
		/// resendSubscriptions replays them, and processNormalMgram uses them to accept admin
		/// subjects.
		/// </summary>
		private Hashtable m_subjectTable = null; //for subs
		private int m_channelId;
		
		/// <summary>
		/// Stays -1 until connect succeeds or setAckMode is called; getSyncData sends it as a
		/// short.
		/// </summary>
		private int m_ackMode = -1;
		private string m_channelAppId;
		internal ILwcChannel m_lwcChannel;
		private JIOConnection m_jioConnection;
		public IIOBrokerConnection m_brokerConnection;
		private volatile ClientSecurityContext m_channelSecurityContext;

		private JIOChannelSendQueue m_sendQueue;
		private JIOChannelRecvQueue m_recvQueue;
		private Hashtable m_qopCache; // [String(payload),JIOQop] - for Dest at String
		private Hashtable m_subjectDispatcherTable; // [String(subject),IJIOChannelSubjectDispatcher]
		
		/// <summary>
		/// One request can sit here under two keys, its reply tracking and its ack tracking. Keys
		/// are boxed longs, so a lookup with a boxed int never matches.
		/// </summary>
		internal Hashtable m_requestTable; // [tracking,request]
		
		private bool m_disableFlowControl;
		/// <summary>
		/// Lowest priority the broker accepts from the send queue, taken from flow-control mgrams.
		/// close and a successful recovery reset it to 0.
		/// </summary>
		private volatile int m_minSendPriority;
		/// <summary>
		/// This and the guaranteed minimum below are raised through setMinEnqueuePriority and
		/// setMinGuarEnqueuePriority, and writers below them wait in waitForBufferSpace.
		/// </summary>
		private int m_minReceivePriority;
		private int m_minGuarReceivePriority;
		private Hashtable m_reportedBlockedDestinationsTable;
		/// <summary>
		/// Destinations that were blocked on the previous monitor pass. A destination is reported
		/// only when it is blocked on two passes in a row.
		/// </summary>
		private Hashtable m_previousBlocked;
		private bool m_blocked;
		private bool m_reportedBlocked;
		/// <summary>
		/// Milliseconds reading taken when the topic block was first seen; checkTopicFlowControl
		/// uses only its difference from later readings.
		/// </summary>
		private long m_blockedTime;
		private int m_blockedAtPriority;
		
		internal GuaranteedMsgQuencher m_guarQuencher;
		internal RecvQueueQuencher m_recvQueueQuencher;
		
		/// <summary>
		/// Tracking numbers of received guaranteed messages, handed out as do-not-resend lists
		/// during recovery. An entry is removed when its ack-ack completes.
		/// </summary>
		private ArrayList m_rcvdPSGuaranteedMsgsList;
		private ArrayList m_rcvdPTPGuaranteedMsgsList;
		private IJIOChannelApplicationResolver m_applicationResolver;
		private IJIOChannelTxnResolver m_txnResolver;
		private ArrayList m_donotresendPubsubList;
		private ArrayList m_donotresendPTPList;
		private ArrayList m_pendingRepliesList;
		private IJIOChannelMgramEnqueueListener m_mgramEnqueueListener;
		private IJIOChannelMgramPreEnqueueListener m_mgramPreEnqueueListener;
		private IJIOChannelPostEnqueueHandler m_postEnqueueHandler;
		private IJIOChannelStorageAckHandler m_storageAckHandler;
		internal IJIOChannelStateChangeHandler m_stateChangeListener;
		private bool m_deliveryStarted;
		private volatile int m_state;
		private System.Object m_closeWaitObject;
		private bool m_recovered;
		private System.Object m_recoveryWaitObject;
		/// <summary>
		/// True from notifyRecoveryStart until notifyRecoveryEnd(true). While it is set, the FT
		/// recovery thread skips buffer waits and its requests are marked as sent during IDR.
		/// </summary>
		private volatile bool m_IDRInProgress;
		/// <summary>
		/// Set by close, so every caller waiting in sendRequestCore wakes and fails with
		/// ERROR_CONNECTION_CLOSED.
		/// </summary>
		private bool m_requestTableClosed;
		private bool m_requestFailIDRAborted;
		private bool m_isConnected;
		/// <summary>
		/// Reply and ack tracking numbers share this one counter, so both kinds live in a single
		/// key space of m_requestTable.
		/// </summary>
		private long m_trackingNum;
		private bool m_throwExceptionIfClosed;

		internal JIOChannel(ILwcChannel lwcChannel, JIOConnection jioConnection, IIOBrokerConnection brokerConnection)
		{
			trace.updateLevelFromConfigParam(SysConfigParams.PARAM_JIO_CHANNEL_TRACE_LEVEL);
			trace.updatePrefix("JIO Channel (" + jioConnection.getId() + "[" + lwcChannel.getId() + "])");
			m_subjectTable = new Hashtable();

			// When false, requests and receives on a closed channel return null instead of
			// throwing ENotConnected.
			m_throwExceptionIfClosed = SysConfig.getConfigValue(SysConfigParams.PARAM_JIO_CHANNEL_THROWEXCEPTION_IF_CLOSED, false);
			m_channelId = lwcChannel.getId();
			m_lwcChannel = lwcChannel;
			m_jioConnection = jioConnection;
			m_brokerConnection = brokerConnection;
			
			m_guarQuencher = new GuaranteedMsgQuencher(this);
			m_recvQueueQuencher = new RecvQueueQuencher(this);

			// One bucket per priority from 0 through MAX_PRIORITY.
			m_sendQueue = new JIOChannelSendQueue(this, MgramConstants.MAX_PRIORITY + 1, m_guarQuencher);
			m_recvQueue = new JIOChannelRecvQueue(this, MgramConstants.MAX_PRIORITY + 1, m_recvQueueQuencher);
			m_qopCache = new Hashtable();
			m_subjectDispatcherTable = new Hashtable();
			m_requestTable = new Hashtable();
			m_disableFlowControl = false;
			m_reportedBlockedDestinationsTable = new Hashtable();
			m_previousBlocked = new Hashtable();

			m_rcvdPSGuaranteedMsgsList = new ArrayList();
			m_rcvdPTPGuaranteedMsgsList = new ArrayList();
			m_donotresendPubsubList = new ArrayList();
			m_donotresendPTPList = new ArrayList();
			m_pendingRepliesList = new ArrayList();

			m_recoveryWaitObject = new System.Object();
			m_state = STATE_OPEN;
			m_deliveryStarted = false;

			m_closeWaitObject = new System.Object();

			// Registered last, so no incoming mgram reaches handleMgram before the queues and
			// tables above exist.
			m_lwcChannel.setMgramHandler(this);
		}
		
		/// <summary>
		/// For persistent and XA RC ACKs
		/// </summary>
		private void  sendAck(long tracking)
		{
			// Sends with no transaction and client ID -1.
			sendAck(tracking, false, 0, - 1L);
		}
	
		private void  sendAck(long tracking, bool txn, int tid, long clientID)
		{
			IMgram m = MgramFactory.getMgramFactory().buildAck(tracking, clientID, 0, false, 0L, txn, tid, getChannelId());
			
			// Acks skip the buffer-space wait and the FT barrier, and a network failure while
			// sending one is swallowed.
			writeIgnoreNetworkFailure(m, false);
		}

		private void  sendQueueUnblockedEvent()
		{
			try
			{
				String uid = getUid();
				String appid = getAppId();
				// Admin events use the subject ADMIN_PREFIX.uid.appid.event, sent at MAX_PRIORITY
				// with route limit 1 so they are not held behind user traffic.
				String subject = IOBrokerConnection.ADMIN_PREFIX + "." + uid + "." + appid + ".sendresumed";
				IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
				mgram.setSubject(subject);
				mgram.setPriority(MgramConstants.MAX_PRIORITY);
				mgram.setRouteLimit(1);
				writeIgnoreNetworkFailure(mgram, true);
			}
			catch (ENetworkFailure) {}
		}
		
		/// <summary>
		/// topic unblocked event
		/// </summary>
		private void  sendTopicUnblockedEvent()
		{
			String uid = getUid();
			String appid = getAppId();
			String subject = IOBrokerConnection.ADMIN_PREFIX + "." + uid + "." + appid + ".pubresumed";
			try
			{
				IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);

				mgram.setSubject(subject);
				mgram.setPriority(MgramConstants.MAX_PRIORITY);
				mgram.setRouteLimit(1);
				ISonicDataOutput sdo = mgram.getPayloadOutputStreamHandle();
				sdo.WriteLong(getClientId());
				writeIgnoreNetworkFailure(mgram, true);
			}
			catch (System.Exception)
			{
			}
		}
		
		/// <summary>
		/// Resume send with priority
		/// </summary>
		private void  onResumeBegin(String dest, bool forRQ)
		{
			m_sendQueue.m_mgramSenderQueue.onResumeBegin(dest, forRQ);
			// A resume for any reported destination clears the whole reported table, and one
			// unblocked event covers all of them. Removing it from m_previousBlocked means it must
			// be blocked on two more passes before it is reported again.
			if (m_reportedBlockedDestinationsTable.ContainsKey(dest))
			{
				m_previousBlocked.Remove(dest);
				m_reportedBlockedDestinationsTable.Clear();
				sendQueueUnblockedEvent();
			}
		}
		
		/// <summary>
		/// Resume send with another priority
		/// </summary>
		/// <param name="m"></param>
		private void onResumeComplete(IMgram m, String dest, bool forRQ)
		{
			// A resume with no destination is not applied to the sender queue.
			if (dest == null)
			{
				return ;
			}

			m_sendQueue.m_mgramSenderQueue.onResumeComplete(dest, forRQ);

			// send 'enqueued' messages
			IMgram enqueuedMgram = null;
			int enqueued = 0, i;
			// Enqueued is read once, so at most that many mgrams are drained. A null from
			// getEnqueuedMgram sends nothing on that iteration.
			lock (m_sendQueue)
			{
				enqueued = m_sendQueue.Enqueued;
				for (i = 0; i < enqueued; i++)
				{
					enqueuedMgram = m_sendQueue.getEnqueuedMgram(m_minSendPriority);
					if (enqueuedMgram != null)
					{
						writeDirectlyToLWCChannel(enqueuedMgram, true);
					}
				}
			}
		}

		private void processQopCacheMgram(IMgram mgram)
		{
			int[] scodes = null;
			short prot = 0;
			int len = 0;
			IQop existingQop;
			String name;
			try
			{
				ISonicDataInput sdi = mgram.getPayloadInputStreamHandle();
				
				// Wire layout is a protection byte, an Int16 entry count, that many Int32 subject
				// codes, then the UTF name the table applies to. A negative count or a short
				// payload surfaces as EAssertFailure.
				prot = sdi.ReadByte(); // protection of entire table
				short numEntries = sdi.ReadInt16();
				scodes = new int[numEntries];
				for (int i = 0; i < numEntries; i++)
				{
					scodes[i] = sdi.ReadInt32();
				}
				
				// now read in the name of this object this was defined on
				name = sdi.ReadUTF();
			}
			catch (System.Exception)
			{
				throw new EAssertFailure("error processing qop cache msg");
			}
				
			// see if there already is an entry for that object
			existingQop = (IQop) m_qopCache[name];
			if (existingQop == null)
			{
				JIOQop qop = new JIOQop(prot);
				m_qopCache.Add(name, qop);
				return ;
			}
			len = existingQop.getProtection();
			if (len != (int) prot)
			{
				try 
				{
					existingQop.setProtection(prot);
				}
				catch (EUnknownQop)
				{
					// should not happen
					throw new EAssertFailure("unknown qop");
				}
			}
		}
		
		/// <summary> </summary>
		/// <returns> true if it got swallowed by checkIfQopCacheRelatedMgram
		/// </returns>
		private bool checkIfQopCacheRelatedMgram(IMgram mgram)
		{
			byte[] subAddr = null;
			switch (mgram.getDestinationAddressFormat())
			{
				case ADDRESS_FORMAT_INT32S:
					subAddr = mgram.getDestinationAddress();
					break;
				
				case ADDRESS_FORMAT_UTF:
					try
					{
						// A UTF subject is turned into its match vector, so both formats are read
						// at the same offset below.
						subAddr = ArrayUtil.IntToByte(SubjectUtil.computeMatchVector(StringUtil.UTFToString(mgram.getDestinationAddress(), 0)));
					}
					catch (System.Exception)
					{
						return false;
					}
					break;
			}

			int scode = 0;
			try
			{
				int offset = OFFSET_SCODE;
				
				// Reads a big-endian Int32 from bytes 10 to 13. An address shorter than 14 bytes,
				// or a null address from an unhandled format, throws here and the mgram is not
				// swallowed.
				scode = (((0xFF & subAddr[offset++]) << 24) | ((0xFF & subAddr[offset++]) << 16) | ((0xFF & subAddr[offset++]) << 8) | (0xFF & subAddr[offset++]));
			}
			catch (System.Exception)
			{
				return false;
			}

			if (scode == QOPCACHE_SCODE)        // scode for __SONIC__QopCache__
			{
				// Swallow this msg in here: the msg containing the table itself
				// is sent plain.
				processQopCacheMgram(mgram);
				return true;
			}
			return false;
		}

		#region Handle ACK, NACK and replies
		/// <summary>
		/// Completes a request waiting for the ack of a guaranteed message.
		/// </summary>
		/// <param name="tracking"></param>
		/// <param name="mgram"></param>
		/// <returns></returns>
		private bool handleGuaranteedAckAck(long tracking, IMgram mgram)
		{
			// Completes a request only when its own mgram is an ACK or QACK. It also drops the
			// matching tracking number from the received list, so that number is no longer
			// reported as do-not-resend. Any other request returns false and is left to
			// processAckMgram.
			lock (m_requestTable)
			{
				JIOChannelRequest request = (JIOChannelRequest)m_requestTable[tracking];

				if (request != null)
				{
					IMgram origMgram = request.getMgram();

					if (origMgram.getType() == MGRAM_TYPE_QACK)
					{
						long queryTracking = origMgram.getAckHandle().getTrackingNumber();
						
						int reqState = JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK;
						if ((request.getRequestState() & reqState) == reqState)
						{
							request.clearRequestStateFlag(JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK);
						}
						request.setReplyMgram(mgram);
						request.setRequestState(JIOChannelRequest.REQUEST_STATE_DONE);
						Monitor.PulseAll(m_requestTable); // caller waits here for reply
						
						m_rcvdPTPGuaranteedMsgsList.Remove(queryTracking);
						return true;
					}
					else if (origMgram.getType() == MGRAM_TYPE_ACK)
					{
						long pubTracking = origMgram.getAckHandle().getTrackingNumber();
						
						int reqState = JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK;
						if ((request.getRequestState() & reqState) == reqState)
						{
							request.clearRequestStateFlag(JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK);
						}
						request.setReplyMgram(mgram);
						request.setRequestState(JIOChannelRequest.REQUEST_STATE_DONE);
						
						Monitor.PulseAll(m_requestTable); // caller waits here for reply
						m_rcvdPSGuaranteedMsgsList.Remove(pubTracking);
						return true;
					}
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// send a QACK for PTP msg or ACK for all others
		/// </summary>
		/// <param name="ack">The Mgram on which ack will be sent</param>
		public void sendAckAck(IMgram ack)
		{
			// Only guaranteed ACK or QACK mgrams are answered. The answer has the same type and
			// echoes the guaranteed tracking number.
			if (ack != null && ack.isGuarenteed())
			{
				switch (ack.getType())
				{
					case MGRAM_TYPE_QACK:
					{

						IMgram qAck = MgramFactory.getMgramFactory().buildQAck(ack.getGuarenteedTrackingNum(), getClientId(), 0, false, 0L, false, 0, getChannelId());
						writeIgnoreNetworkFailure(qAck, false);
						return ;
					}

					case MGRAM_TYPE_ACK:
					{
						IMgram mack = MgramFactory.getMgramFactory().buildAck(ack.getGuarenteedTrackingNum(), getClientId(), 0, false, 0L, false, 0, getChannelId());
						writeIgnoreNetworkFailure(mack, false);
						return ;
					}
				}
				return;
			}
		}
		
		/// <summary>
		/// Process reply mgram
		/// </summary>
		/// <param name="mgram"></param>
		private void  processReplyMgram(IMgram mgram)
		{
			// Replies are matched by reply tracking; a reply with no waiting request is dropped.
			long repTracking = mgram.getReplyTracking();
			lock (m_requestTable)
			{
				if (m_requestTable.Contains(repTracking))
				{
					JIOChannelRequest request = (JIOChannelRequest) m_requestTable[repTracking];
					request.clearRequestStateFlag(JIOChannelRequest.REQUEST_STATE_EXPECTED_REPLY);
					request.setReplyMgram(mgram);
					request.setRequestState(JIOChannelRequest.REQUEST_STATE_DONE);
					Monitor.PulseAll(m_requestTable); // caller waits here for reply
				}
			}
		}
		
		/// <summary>
		/// Flow control ack.
		/// </summary>
		/// <param name="mgram"></param>
		private void  processFlowControlMgram(IMgram mgram)
		{
			int minPriority = mgram.getFlowControlHandle().getMinPriority();

			// The new broker minimum applies to later writes at once, and queued mgrams are then
			// drained against it.
			m_minSendPriority = minPriority;

			// send 'enqueued' messages
			lock (m_sendQueue)
			{
				int enqueued = m_sendQueue.Enqueued;
				for (int i = 0; i < enqueued; i++)
				{
					mgram = m_sendQueue.getEnqueuedMgram(minPriority);
					if (mgram != null)
					{
						writeDirectlyToLWCChannel(mgram, true);
					}
				}
			}

			// Leaves the blocked state only when the new minimum is at or below the priority that
			// was blocked. The unblocked event goes out only if a blocked event was sent.
			if (m_blocked && minPriority <= m_blockedAtPriority)
			{
				m_blocked = false;
				m_blockedAtPriority = -1;
				if (m_reportedBlocked)
				{
					m_reportedBlocked = false;
					sendTopicUnblockedEvent();
				}
			}
		}
		#endregion

		/// <summary>
		/// Handles processing of an ack Mgram.  If the mgram is persistent or XA delivery, an RC ack is sent to the broker.
		/// </summary>
		/// <param name="mgram">the acknowledgement</param>
		private void  processAckMgram(IMgram mgram)
		{
			long tracking = mgram.getAckHandle().getTrackingNumber();
			// Ack-acks for guaranteed queue and topic requests end here, without touching the
			// pending list or sending another ack-ack.
			if (handleGuaranteedAckAck(tracking, mgram) == true)
			{
				// this was for getting acks to guaranteed queues. only ack-ack
				// is to be performed for such messages, nothing else
				return ;
			}

			// accessed by the caller thread on send 
			lock (m_requestTable)
			{
				if (m_requestTable.ContainsKey(tracking))
				{
					JIOChannelRequest request = (JIOChannelRequest) m_requestTable[tracking];
					
					int reqState = JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK;
					if ((request.getRequestState() & reqState) == reqState)
					{
						request.clearRequestStateFlag(JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK);
					}
					
					// A request that also expects a reply keeps waiting; the ack only clears its
					// EXPECTED_ACK flag.
					if ((request.getRequestState() & JIOChannelRequest.REQUEST_STATE_EXPECTED_REPLY) == 0)
					{
						request.setReplyMgram(mgram);
						request.setRequestState(JIOChannelRequest.REQUEST_STATE_DONE);
						Monitor.PulseAll(m_requestTable); // caller waits here for reply
					}
				}
			}

			// write RC ack for persistent messages
			IAckHandle ackHandle = mgram.getAckHandle();
			long trackingNumber = ackHandle.getTrackingNumber();
			
			// Frees the pending entry and its limiter bytes even when no request waits for this
			// tracking number.
			removeFromPendingMsgsList(trackingNumber, false);
			
			if( mgram != null && mgram.isGuarenteed() )
			{
				switch (mgram.getType())
				{
					case MGRAM_TYPE_QACK:
						{
							sendAckAck(mgram);
							break;
						}

					case MGRAM_TYPE_ACK:
						{
							sendAckAck(mgram);
							break;
						}
				}
			}
		}
		
		/// <summary>
		/// Process the NACK mgram
		/// </summary>
		/// <param name="mgram"></param>
		private void  processNackMgram(IMgram mgram)
		{
			bool isPsDelivery = false;
			bool isQueueMsg = false;
			JIOMgramWrapper mw = null;
			IAckHandle nackHandle = mgram.getAckHandle();
			long tracking = nackHandle.getTrackingNumber();

			// With flow control disabled, a NACK can fail a waiting send below. Otherwise it only
			// goes to the sender queue, and no request is failed.
			if (m_disableFlowControl)
			{
				isQueueMsg = true;
				bool isAsync = m_sendQueue.m_mgramSenderQueue.isAsyncDelivery(tracking);
				if (isAsync)
				{
					m_sendQueue.m_mgramSenderQueue.nack(tracking);
					lock (m_sendQueue)
					{
						// Wakes writers waiting on the send queue so they recheck after the nack.
						Monitor.PulseAll(m_sendQueue);
					}
				}
				else
				{
					mw = removeFromPendingMsgsList(tracking, false);
				}
				
				if (mw != null)
				{
					isPsDelivery = mw.isQueueMessage();
				}
			}
			else
			{
				// this is for Async Queue sends
				m_sendQueue.m_mgramSenderQueue.nack(tracking);
				return ;
			}
			
			short err = 0;
			// A queue message fails with ERROR_QUEUING_FAILED and anything else with
			// ERROR_PUBLISHING_FAILED. An async nack leaves mw null, which gives
			// ERROR_PUBLISHING_FAILED.
			if (isQueueMsg)
			{
				if (isPsDelivery)
				{
					err = ERROR_QUEUING_FAILED;
				}
				else
				{
					err = ERROR_PUBLISHING_FAILED;
				}
			}
			else
			{
				err = nackHandle.getErr();
			}
			if (err != 0)
			{
				// write NACK to the mgram
				lock (m_requestTable)
				{
					if (m_requestTable.Contains(tracking))
					{
						JIOChannelRequest request = (JIOChannelRequest) m_requestTable[tracking];
						request.setReplyMgram(mgram);
						request.setRequestState(JIOChannelRequest.REQUEST_STATE_DONE);
						request.setError(err);
						Monitor.PulseAll(m_requestTable); // caller waits here for reply 
					}
				}
			}
		}
		
		/// <summary>
		/// Determines what type of Mgram was received and forwards it to the appropriate handler.
		/// </summary>
		/// <param name="mgram">the Mgram received from the broker</param>
		private void  processNormalMgram(IMgram mgram)
		{
			bool isAdminMsg = false;
			bool enqueued = false;
			
			// if mgram is a reply, process here
			if (mgram.isReply())
			{
				processReplyMgram(mgram);
				return ;
			}
			
			// Cheap substring test before the destination address is parsed.
			if ( - 1 != mgram.getSubject().IndexOf(QOPCACHE_OP))
			{
				bool bswallow = checkIfQopCacheRelatedMgram(mgram);
				if (bswallow)
					return ;
			}
			
			lock (m_recvQueue)
			{
					
				// check for a subscriber for this subject
				String subject = mgram.getSubject();
				// A registered dispatcher takes the mgram exclusively, and it runs while the
				// receive queue lock is held. The mgram is not enqueued and no listener is called.
				if (m_subjectDispatcherTable.Contains(subject)) 
				{
                            
					IJIOChannelSubjectDispatcher dispatcher = null;
					dispatcher = (IJIOChannelSubjectDispatcher) m_subjectDispatcherTable[subject];
					dispatcher.dispatchMgram(subject, mgram, this);
					return ;
				}
					
				if (subject != null)
					isAdminMsg = subject.StartsWith(ADMIN_SUBJECT_PREFIX);

				bool isClientSideSelected = true; // anything which is not a system message is client side selected
				// Subjects containing SYSTEM_SUBJECT_TAG skip the pre-enqueue listener. A false
				// return from the listener drops the mgram.
				if (m_mgramPreEnqueueListener != null)
				{
					int i = mgram.getSubject().IndexOf(SYSTEM_SUBJECT_TAG);
					if (- 1 == i)
					{
						isClientSideSelected = m_mgramPreEnqueueListener.checkAndEnqueue(mgram, this);
						
						if (isClientSideSelected == false)
							return ;
					}
				}
				// Guaranteed non-admin mgrams are also recorded for do-not-resend. Admin mgrams
				// are enqueued only for subjects subscribed on this channel, and all others are
				// dropped.
				if (mgram.isGuarenteed() && isAdminMsg == false)
				{
					long trackingNumber = mgram.getGuarenteedTrackingNum();
					enqueued = true;
					m_recvQueue.checkAndEnqueue(mgram);
					m_rcvdPSGuaranteedMsgsList.Add(trackingNumber);
				}
				else if (isAdminMsg == false && mgram.isGuarenteed() == false)
				{
					m_recvQueue.checkAndEnqueue(mgram);
					enqueued = true;
				}
				else if (isAdminMsg == true && (m_subjectTable.Contains(subject) == true))
				{
					m_recvQueue.checkAndEnqueue(mgram);
					enqueued = true;
				}
					
				// enqueue
				if ((isAdminMsg == false && enqueued != false) || (m_subjectTable.Contains(subject) == true && enqueued != false))
				{
					if (m_mgramEnqueueListener != null)
					{
						// This topic path passes null to onEnqueue, whereas the queue path passes
						// the mgram.
						m_mgramEnqueueListener.onEnqueue(null, this);
					}
				}
				if (enqueued)
					Monitor.PulseAll(m_recvQueue);
			}
		}
		
		/// <summary>
		/// incoming queue messages
		/// </summary>
		/// <param name="mgram"></param>
		private void  processQueueNormalMgram(IMgram mgram)
		{
			bool isAdminMsg = false;
            
			
			lock (m_recvQueue)
			{
				// Queue messages are always enqueued; there is no dispatcher, filter or
				// subscription check on this path.
				m_recvQueue.checkAndEnqueue(mgram);

				String subject = mgram.getSubject();
				
				if (subject != null)
					isAdminMsg = subject.StartsWith(ADMIN_SUBJECT_PREFIX);
				
				if (mgram.isGuarenteed() && isAdminMsg == false)
				{
					long trackingNumber = mgram.getGuarenteedTrackingNum();
					
					m_rcvdPTPGuaranteedMsgsList.Add(trackingNumber);
				}

				if (m_mgramEnqueueListener != null)
				{
					m_mgramEnqueueListener.onEnqueue(mgram, this);
				}

				Monitor.PulseAll(m_recvQueue);
			}
		}
		
		/// <summary>
		/// Processes a block mgram sent from the broker.  The flow control mechanism will not permit any further subsequent send's until a corresponding
		///  resume has been received.
		/// </summary>
		/// <param name="m">the block Mgram</param>
		private void processBlockTypeMgram(IMgram m)
		{
			String destination = m.getQueueFlowControlHandle().getFlowDestination();
			// A block with no destination is ignored.
			if (destination == null)
			{
				return ;
			}
			bool forRQ = m.getQueueFlowControlHandle().getFlowRoutingBit();
			
			m_sendQueue.m_mgramSenderQueue.onBlock(destination, forRQ);
		}
		
		/// <summary>
		/// Processes a resume mgram sent from the broker.  This allows the client to continue sending without being limited by flow control.
		/// </summary>
		/// <param name="m">the resume Mgram</param>
		private void  processResumeTypeMgram(IMgram m)
		{
			String destination = m.getQueueFlowControlHandle().getFlowDestination();
			bool forRQ = m.getQueueFlowControlHandle().getFlowRoutingBit();
			
			// A resume request is answered first by turning it into a reply and sending it back,
			// even with no destination, and then resumption begins. A plain resume completes it,
			// and a resume reply is ignored.
			if (m.isRequest())
			{
				m.setRequestReplyReply();
				writeIgnoreNetworkFailure(m, false);
				if (destination == null)
				{
					return ;
				}
				
				onResumeBegin(destination, forRQ);
			}
			else if (m.isReply() == false)
			{
				onResumeComplete(m, destination, forRQ);
			}
		}
		
		/// <summary>
		/// Processes a transacted request mgram
		/// </summary>
		/// <param name="m">the mgram</param>
		private void  processTxnRequestTypeMgram(IMgram m)
		{
			if (m.isReply() == false)
				throw new EUnexpectedMgram(m);
			
			// Tag is read at byte offset 2 of the raw body and kept as long so it matches the
			// boxed-long keys of m_requestTable.
			long tag = ArrayUtil.readInt(m.getRawBody(), 2);
			
			lock (m_requestTable)
			{
				if (m_requestTable.ContainsKey(tag))
				{
					JIOChannelRequest request = (JIOChannelRequest) m_requestTable[tag];
					request.setReplyMgram(m);
					request.clearRequestStateFlag(JIOChannelRequest.REQUEST_STATE_EXPECTED_REPLY);
					request.setRequestState(JIOChannelRequest.REQUEST_STATE_DONE);
					Monitor.PulseAll(m_requestTable); // caller waits here to txn request/reply
				}
			}
			
			if (m.isGuarenteed())
				sendAck(m.getGuarenteedTrackingNum());
		}
		
		/// <summary>
		/// Processes a batch mgram and forwards the individual Mgram's to the necessary process  handler.
		/// </summary>
		/// <param name="m">the batch Mgram</param>
		private void  processBatchTypeMgram(IMgram m)
		{
			// Synced before the list and atomic flag are read.
			m.getBatchHandle().syncBatch();
			ArrayList mgramList = m.getOperationHandle().getMgramList();
			bool atomic = m.getBatchHandle().isAtomic();
			if (mgramList == null || mgramList.Count == 0)
				return ;
			
			// In an atomic batch, every mgram but the last is marked reliable, and only the last
			// carries the batch's guaranteed tracking number. As a result, only one tracking
			// number per batch is recorded as received.
			IMgram lastMgram = (IMgram) mgramList[mgramList.Count - 1];
			for (int i = 0; i < mgramList.Count; i++)
			{
				IMgram currMgram = (IMgram) mgramList[i];
				if (currMgram != lastMgram)
				{
					if (atomic)
						currMgram.setReliable();
				}
				else
				{
					if (atomic && m.isGuarenteed()) // guaranteed only work with atomic
						currMgram.setGuarenteed(m.getGuarenteedTrackingNum());
				}

				if (currMgram.getType() == MGRAM_TYPE_QUEUEMESSAGE)
				{
					processQueueNormalMgram(currMgram);
				}
				else
				{
					processNormalMgram(currMgram);
				}
			}
		}

		private void processWindowTxnAckMgram(IMgram mgram)
		{
			IWindowAckHandle handle = (IWindowAckHandle) mgram.getWindowAckHandle();

			long trackingNum = handle.getReceiptTrackingNumber();
			long storageNum = handle.getStorageTrackingNumber();
			int txnId = handle.getTxnId();
			short err = handle.getErr();

			// The receipt tracking completes the request even when no storage log ID came back.
			terminateRequest(trackingNum, mgram);
			if (storageNum != INVALID_TRACKING)
			{
                // queue msg on guaranteed queue 
				if (m_storageAckHandler != null)
				{
					m_storageAckHandler.handleStorageAck(trackingNum, storageNum, txnId);
				}
			}
		}

		private void  processErrorTypeMgram(IMgram mgram)
		{
			mgram.dump();
		}
		
		/// <summary>
		/// close the channel
		/// </summary>
		private void  processDisconnectReply(IMgram mgram)
		{
			// A disconnect from the broker closes the channel, which wakes any caller waiting in
			// disconnect.
			close();
		}

		private String createTunnelingChannelSubject(IIOBrokerConnection brokerConnection)
		{
			return IOBrokerConnection.ADMIN_PREFIX + "." + brokerConnection.getUid() + "." + brokerConnection.getAppId() + ".tunnelingChannel";
		}
		
		private IMgram createTunnelingRequestMgram(String channelRequestSubject, long assignedSocketId, String channelAppId, int channelId, short ackMode, IIOBrokerConnection brokerConnection)
		{
			IMgram mgram = null;
			mgram = MgramFactory.getMgramFactory().createMgram(true);
			mgram.setSubject(channelRequestSubject);
			ISonicDataOutput sdo = mgram.getPayloadOutputStreamHandle();
			try
			{
				// Field order is the tunneling request layout: socket id, uid, app id, channel id,
				// parent id, reliability 0, ack mode.
				sdo.WriteLong(assignedSocketId);
				sdo.WriteUTF(brokerConnection.getUid());
				sdo.WriteUTF(channelAppId);
				sdo.WriteInt(channelId);
				sdo.WriteLong(brokerConnection.getParentId());
				short reliability = 0;
				sdo.WriteShort(reliability);
				sdo.WriteShort(ackMode);
			}
			catch (System.Exception ioe)
			{
				throw ioe;
			}
			// Sent at HIGH_PRIORITY with route limit 1 over the broker connection's channel.
			mgram.setPriority(MgramConstants.HIGH_PRIORITY);
			mgram.setRouteLimit(1);
			mgram.setChannel(brokerConnection.getChannel());
			
			// setDestinationAddress
			int[] matchVector = null;
			if (matchVector == null)
			{
				matchVector = SubjectUtil.computeMatchVector(mgram.getSubject());
			}

			mgram.setDestinationAddress(SubjectUtil.IntToByte(matchVector));
			mgram.setDestinationAddressFormat(ADDRESS_FORMAT_INT32S);
			
			return mgram;
		}

		/// <summary>
		/// Blocks until it is determined that the message being sent is permitted at the given priority.  If the waiting Mgram is guaranteed it will block indefinitely until space is available for storage
		/// </summary>
		/// <param name="prio">The priority at which the message wishes to be sent.</param>
		/// <param name="guar">The delivery model which the message is using.</param>
		private bool waitForBufferSpace(byte prio, bool guar, bool fcDisabled, String dest)
		{
			// Fast path: no wait when the priority clears the receive minimum and, for guaranteed
			// sends, the guaranteed minimum too.
			if (prio >= m_minReceivePriority)
			{
				if (!guar || (guar && prio >= m_minGuarReceivePriority)) 
				{
					return true;
				}
			}

			do
			{
				// Only when fcDisabled is true, which write passes from the async flag, does a
				// blocked destination return false instead of waiting.
				if (fcDisabled && dest != null && m_sendQueue.m_mgramSenderQueue.isDestinationBlocked(dest))
				{
					return false;
				}

				lock (m_sendQueue)
				{
					// wait here for flow control event msgs to arrive
					if (!m_sendQueue.isClosed() &&
						(prio < m_minReceivePriority || (guar && (prio < m_minGuarReceivePriority))))
					{
						if (! m_IDRInProgress || (Thread.CurrentThread != m_jioConnection.getFTRecoveryThread())) 
						{
							// Woken by setMinEnqueuePriority, setMinGuarEnqueuePriority,
							// notifyRecoveryEnd and close, after which the loop rechecks both
							// minimums.
							Monitor.Wait(m_sendQueue);
						}
					}
						
					// A close while waiting surfaces here as ENotConnected, which write and
					// writeNoSubjectCheck turn into EInterrupted.
					if (m_sendQueue.isClosed())
					{
						throw new ENotConnected();
					}
					
					if (m_IDRInProgress && Thread.CurrentThread == m_jioConnection.getFTRecoveryThread())
					{
						break; // this thread must bypass this wait - thread sending IDR mgrams
					}
				}
			}
			while(prio < m_minReceivePriority || (guar && (prio < m_minGuarReceivePriority)));
			return true;
		}
		
		#region Queue and Topic analyzer

        /// <summary>
        /// Analyzes all queues for blocked destinations - informs about non-existing ones
        /// </summary>
		private void  checkQueueFlowControl()
		{
			// Called from checkAndSendMonitorInfo. A destination is reported only when it was also
			// blocked on the previous pass; for example, blocked on passes 1 and 2 gives one
			// report on pass 2. Reported destinations stay in m_reportedBlockedDestinationsTable
			// until a resume.
			lock (this)
			{
				if (m_sendQueue.m_mgramSenderQueue.checkForBlockedMsgs())
				{
					// get blocked
					String[] destinations = m_sendQueue.m_mgramSenderQueue.getBlockedDestinations();
					ArrayList blocked = new ArrayList();
					for (int i = 0; i < destinations.Length; i++)
					{
						if (m_previousBlocked.ContainsKey(destinations[i]))
						{
							blocked.Add(destinations[i]);
							m_reportedBlockedDestinationsTable[destinations[i]] = destinations[i];
						}
					}
					
					// get what might become blocked in the future
					m_previousBlocked.Clear();
					for (int i = 0; i < destinations.Length; i++)
					{
						m_previousBlocked.Add(destinations[i], destinations[i]);
					}
					
					// send blocked event for newly modified destinations
					if (blocked.Count > 0)
					{
						String[] blockedDestinations = new String[blocked.Count];
						blocked.CopyTo(blockedDestinations);

						sendQueueBlockedEvent(blockedDestinations);
					}
				}
				else
				{
					m_previousBlocked.Clear();
				}
			}
		}
		
		/// <summary>
		/// Client informs destination that it blocks certain destinations
		/// </summary>
		/// <param name="destinations">List of blocked queues</param>
		private void  sendQueueBlockedEvent(String[] destinations)
		{
			lock (this)
			{
				try
				{
					String uid = getUid();
					String appid = getAppId();
					String subject = IOBrokerConnection.ADMIN_PREFIX + "." + uid + "." + appid + ".sendblocked";
					IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
					mgram.setSubject(subject);
					mgram.setPriority(MgramConstants.MAX_PRIORITY);
					mgram.setRouteLimit(1);
					ISonicDataOutput os = mgram.getPayloadOutputStreamHandle();
					// Payload is an Int32 count followed by one UTF name per destination.
					os.WriteInt(destinations.Length);
					for (int i = 0; i < destinations.Length; i++)
					{
						// cut out the $Q.
						if (destinations[i].StartsWith(QUEUE_DOM_TAG))
						{
							os.WriteUTF(destinations[i].Substring(QUEUE_DOM_TAG.Length));
						}
						else
						{
							os.WriteUTF(destinations[i]);
						}
					}
					// Goes through write with the security check, so it can wait for buffer space.
					// Any failure is swallowed.
					write(null, mgram, true);
				}
				catch (System.Exception)
				{
				}
			}
		}
		
        /// <summary>
        /// Checks if topic is almost blocked - sends msg if yes 
        /// </summary>
		private void  checkTopicFlowControl()
		{
			int enqueued;
			lock (this)
			{
				// The first pass that finds mgrams queued below the send minimum only records the
				// block. Each later pass while still blocked sends a blocked event with the
				// elapsed time; for example, blocked at 1000 ms and checked at 4500 ms gives 3500.
				enqueued = m_sendQueue.getEnqueuedBelow(m_minSendPriority);
				if (enqueued > 0)
				{
					if (!m_blocked)
					{
						m_blocked = true;
						m_blockedAtPriority = m_sendQueue.getMaxNonEmptyPriorityBelow(m_minSendPriority);
						// The fixed tick offset cancels in the subtraction, so only the difference
						// between two readings matters.
						m_blockedTime = (DateTime.Now.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
						return ;
					}
					long currentTime = (DateTime.Now.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
					long elapsed = currentTime - m_blockedTime;
					m_reportedBlocked = true;
					sendTopicBlockedEvent(elapsed);
				}
			}
		}
		
		/// <summary>
		/// Send msg telling all other about this blocked topic
		/// </summary>
		/// <param name="elapsed"></param>
		private void  sendTopicBlockedEvent(long elapsed)
		{
			lock (this)
			{
				String uid = getUid();
				String appid = getAppId();
				String subject = IOBrokerConnection.ADMIN_PREFIX + "." + uid + "." + appid + ".pubblocked";
				
				try
				{
					IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
					mgram.setSubject(subject);
					mgram.setPriority(MgramConstants.MAX_PRIORITY);
					mgram.setRouteLimit(1);
					ISonicDataOutput sdo = mgram.getPayloadOutputStreamHandle();
					// Payload is client id, current send minimum, then elapsed milliseconds.
					sdo.WriteLong(getClientId());
					sdo.WriteInt(m_minSendPriority);
					sdo.WriteLong(elapsed);
					write(null, mgram, true);
				}
				catch (System.Exception)
				{
				}
			}
		}

		#endregion

		/// <summary>
		/// Set the subject based on whether the channel is regular or tunneling. Used for startDelivery () and stopDelivery ()
		/// </summary>
		/// <param name="mgram">Mgram on which the subject will be set.</param>
		/// <param name="suffix">subject suffix.</param>
		private void  setSubjectBasedOnChannelId(IMgram mgram, String suffix)
		{
			// Channel 0 takes its identity from the broker connection; other channels take it from
			// m_channelSecurityContext, which stays null until connect or connectInternally sets
			// it.
			if (m_channelId == 0)
			{
				mgram.setSubject(IOBrokerConnection.ADMIN_PREFIX + "." + m_brokerConnection.getUid() + "." + m_brokerConnection.getAppId() + "." + suffix);
			}
			else
			{
                mgram.setSubject(IOBrokerConnection.ADMIN_PREFIX + "." + m_channelSecurityContext.getUid() + "." + getAppId() + "." + suffix);
			}
		}
		
		/// <summary>
		/// terminate transacted request
		/// </summary>
		/// <param name="tracking"></param>
		/// <param name="mgram"></param>
		private void  terminateRequest(long tracking, IMgram mgram)
		{
			lock (m_requestTable)
			{
				if (m_requestTable.ContainsKey(tracking))
				{
					JIOChannelRequest request = (JIOChannelRequest) m_requestTable[tracking];
					
					int reqState = JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK;
					if ((request.getRequestState() & reqState) == reqState)
					{
						request.clearRequestStateFlag(JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK);
					}

					if ((request.getRequestState() & JIOChannelRequest.REQUEST_STATE_EXPECTED_REPLY) == 0)
					{
						request.setReplyMgram(mgram);
						request.setRequestState(JIOChannelRequest.REQUEST_STATE_DONE);
						Monitor.PulseAll(m_requestTable); // caller waits here to complete request/reply
					}
				}
			}
		}
		
		/// <summary>
		/// remove a message from the pending list, and terminate any
		/// request on the tracking number.
		/// </summary>
		private IMgram removeMsgPendingAck(long tracking, bool terminateRequest)
		{
			ListNode node = m_sendQueue.m_pendingMsgs.remove(tracking);
			IMgram pendingMgram = null;
			if (node != null)
			{
				JIOMgramWrapper jmw = (JIOMgramWrapper) node.obj;
				if (jmw.isTransacted() == false)
				{
					// A negative length gives this entry's bytes back to the limiter at its
					// priority; transacted entries are skipped.
					m_sendQueue.m_pendingMsgsLimiter.Add(- jmw.getLength(), jmw.getPriority());
				}
				pendingMgram = jmw.getMgram();
			}
			if (terminateRequest)
			{
				this.terminateRequest(tracking, pendingMgram);
			}
			
			return pendingMgram;
		}
		
		/// <summary>
		/// used only for FT where the xa response disappears with the connection.
		/// </summary>
		/// <param name="tracking"></param>
		/// <returns>false if we should continue handling the notUnconfirmedAck (double
		/// transited message).
		/// </returns>
		private bool handleDoubtTransactedMsgAcked(long tracking)
		{
			JIOMgramWrapper mw = (JIOMgramWrapper) m_sendQueue.m_pendingMsgs.get(tracking);
			if (mw != null)
			{
				// m_storageAckHandler must be set whenever transacted mgrams can be pending,
				// because the receipt tracking passed here is INVALID_TRACKING.
				if (mw.isTransacted())
				{
					IMgram msg = mw.getMgram();
					int tid = msg.getTxnId();
					m_storageAckHandler.handleStorageAck(INVALID_TRACKING, tracking, tid);
					return false;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// remove from the pending queue, returning it if it exists.
		/// </summary>
		/// <param name="trackingNum">Servernode log tracking number for guaranteed/transacted
		/// messages or affinity assignment tracking number for any type
		/// of message.</param>
		private JIOMgramWrapper removeFromPendingMsgsList(long trackingNum, bool terminateReq)
		{
			JIOMgramWrapper mw = null;
			IMgram msg = null;
			ListNode node = m_sendQueue.m_pendingMsgs.remove(trackingNum);
			if (node != null)
			{
				mw = (JIOMgramWrapper) node.obj;
				msg = mw.getMgram();
				if (mw.isTransacted() == false)
				{
					m_sendQueue.m_pendingMsgsLimiter.Add(- mw.getLength(), mw.getPriority());
				}
			}
			if (terminateReq)
			{
				terminateRequest(trackingNum, msg);
			}
			
			return mw;
		}

		private byte getQopAttributes(String subject)
		{
			// A subject missing from the QoP cache falls back to the query attributes.
			IQop qop = (IQop) m_qopCache[subject];
			if (qop != null)
			{
				byte prot = (byte) qop.getProtection();
				return SecurityLogic.AttribsFromPublic(SECSVC_ENCRYPTION, prot);
			}
			return SecurityLogic.getQueryAttribs();
		}

		private void setSecurityContext(ClientSecurityContext context)
		{
			m_channelSecurityContext = context;
		}

		#region Write

		/// <summary>
		/// Handles all writing to the broker.
		/// </summary>
		/// <param name="request">request information which should be set if this mgram should generate a reply.</param>
		///  <param name="mgram">the mgram to be sent to the broker.</param>
		/// <param name="dest">the destination used for flow control of the mgram.</param>
		private void writeCore(JIOChannelRequest request, IMgram mgram, String dest)
		{
			// Every exit below calls leaveFTBarrier exactly once, and any new exit path must do
			// the same.
			m_jioConnection.crossFTBarrier(null);
			if (request == null || (request.getResentDuringIDR() == false))
			{
				IMgram resultMgram;
				lock (this.m_sendQueue) 
				{
					if (m_sendQueue.isClosed())
					{
						m_jioConnection.leaveFTBarrier(null);
						trace.writeln("Write failed - send queue is closed.", SysConfig.TRACE_LEVEL_ERROR);
						throw new ENotConnected();
					}

					m_sendQueue.write(mgram, mgram.getPriority(),
						mgram.getGuarenteedTrackingNum(), mgram.getTTE(), dest, mgram.getJMSClientHandle().getJMSAsynchronous());

					if (m_postEnqueueHandler != null)
					{
						m_postEnqueueHandler.postEnqueue(mgram);
					}

					// Sends whichever queued mgram getEnqueuedMgram yields under
					// m_minSendPriority, which need not be the one just written.
					resultMgram = this.m_sendQueue.getEnqueuedMgram(m_minSendPriority);
				}

				if (resultMgram != null)
				{
					try 
					{
						resultMgram.sync();
					
						m_lwcChannel.write( resultMgram );

						m_jioConnection.leaveFTBarrier(null);
					}
					catch(System.Exception e)
					{
						trace.writeln("Write failed - "+e.Message, SysConfig.TRACE_LEVEL_ERROR);
						if (e is ELwcException)
						{
							if (isFaultTolerant())
							{
								if (m_IDRInProgress && System.Threading.Thread.CurrentThread == m_jioConnection.getFTRecoveryThread())
								{
									m_jioConnection.leaveFTBarrier(null);

									// On the recovery thread, a failed write is thrown only for a
									// plain write. With a request, the caller's wait ends through
									// recovery abort or close.
									if (request == null)
									{
										throw new ENetworkFailure(NETWORK_FAILURE_DURING_WRITE, e.Message);
									}
								}
								else 
								{
									// recover and try to send again on new connection
									lock (m_recoveryWaitObject)
									{
										// Other threads release the barrier and wait for
										// notifyRecoveryEnd or close. close leaves m_recovered
										// false, which yields ENotConnected.
										m_recovered = false;
										m_jioConnection.leaveFTBarrier(null);
										Monitor.Wait(m_recoveryWaitObject);
										if (m_recovered == false)
										{
											trace.writeln("Recovery failed. Write returning with exception", SysConfig.TRACE_LEVEL_ERROR); 
											throw new ENotConnected();
										}
										else
										{
											// leave exception behind and allow caller to continue processing
											// request; it will resend on the new channel automatically.
											return;
										}
									}
								}
							}
							else
							{
								m_jioConnection.leaveFTBarrier(null);
								throw new ENetworkFailure(NETWORK_FAILURE_DURING_WRITE, e.Message);
							}
						}
						else
						{
							m_jioConnection.leaveFTBarrier(null);
							throw e; // rethrow
						}
					}
				}
				else
				{
					// this could happen in IDR. just go away quietly.
					m_jioConnection.leaveFTBarrier(null);
					return;
				}
			}
			else
			{
				// request is getting resent due to IDR - do not process it
				// because it will be waiting for an ack that will never come.
				m_jioConnection.leaveFTBarrier(null);
			}
		}
		
		private void  writeDirectlyToLWCChannel(IMgram mgram, bool securityCheck)
		{
			// Sends without queuing, buffer wait or FT barrier, and drops ELwcException.
			if (securityCheck)
			{
				if (mgram.getSubject() != null)
					checkAndSetupSecurity(mgram);
			}

			try
			{
				m_lwcChannel.write( mgram );
			}
			catch (ELwcException)
			{
			}
		}

		#endregion

		/// <summary>
		/// Sends a request to the broker.  This method will wait until a reply (or exception) is received.
		/// </summary>
		/// <param name="request">the Request to send. (built up with the mgram)</param>
		/// <param name="noSubjectCheck">if true, the mgram will not be set with the subject dependent attributes for security (e.x. queue messages)</param>
		public JIOChannelReply sendRequestCore(JIOChannelRequest request, bool noSubjectCheck, bool waitForReply)
		{
			// With m_throwExceptionIfClosed false, a channel that is not open returns null, so
			// callers must accept a null reply. With it true, the send goes on and throws
			// ENotConnected once the send queue is closed.
			if(m_state != STATE_OPEN)
			{
				trace.writeln("Attempt to send request on a closed channel", SysConfig.TRACE_LEVEL_WARN);
				if (!m_throwExceptionIfClosed)
				{
					return null;
				}
			}

			IMgram mgram = request.getMgram();
			if (mgram.isGuarenteed())
			{
				long origTrackingNumber = mgram.getGuarenteedTrackingNum();
				lock (m_requestTable)
				{
					// createRequest may already have added this key, and Hashtable.Add throws on a
					// duplicate, hence the check.
					if (m_requestTable.Contains(origTrackingNumber) == false)
					{
						request.setAckTracking(origTrackingNumber);
						request.setRequestState(JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK);
						m_requestTable.Add(origTrackingNumber, request);
					}
				}
			}
			if(noSubjectCheck)
			{
				writeNoSubjectCheck(request,mgram);
			}
			else
				write(request, mgram, true);

			JIOChannelReply reply = null;
			if (waitForReply)
			{
				// With neither tracking number set, or waitForReply false, the reply is null.
				if (request.getAckTracking() != - 1L || request.getReplyTracking() != - 1L)
				{
					lock (m_requestTable)
					{
						try
						{
							// All requests share one monitor, so the loop rechecks after every
							// wakeup. It ends when the request is DONE, the table is closed, or
							// the request was sent during an IDR that was aborted.
							while (m_requestTableClosed == false && ((request.getSentDuringIDR() == false || m_requestFailIDRAborted == false)
								&& (request.getRequestState() & JIOChannelRequest.REQUEST_STATE_DONE) == 0))
							{
								Monitor.Wait(m_requestTable);
							}
							if (m_requestTableClosed || (request.getSentDuringIDR() && m_requestFailIDRAborted))
							{
								request.setError(ERROR_CONNECTION_CLOSED);
							}
						}
						finally
						{
							// Both keys are removed whatever the outcome, so a late ack or reply
							// for them finds no request and is ignored.
							if (request.getAckTracking() != - 1L)
							{
								m_requestTable.Remove(request.getAckTracking());
							}
							if (request.getReplyTracking() != - 1L)
							{
								m_requestTable.Remove(request.getReplyTracking());
							}
						}
					}
					
					try
					{
						request.checkStatus();
					}
					catch(System.Exception e)
					{
						trace.writeln("Send request {ackTracking=" + request.getAckTracking() +
							" replyTracking=" + request.getReplyTracking() +
							"} failed - " + e.Message, SysConfig.TRACE_LEVEL_ERROR);
						throw e;
					}
					
					reply = new JIOChannelReply(request.getReplyMgram());
				}
			}
			return reply;
		}

		private ClientSecurityContext getSecurityContext()
		{
			return m_channelId == 0 ? ((IOBrokerConnection) m_brokerConnection).getSecurityContext() : m_channelSecurityContext;
		}

		private void  close()
		{
			// Wakes waiters in order: senders (with the minimum reset so none stays blocked on
			// it), receivers, request callers, disconnect, then recovery.
			m_minSendPriority = 0;
			lock (m_sendQueue)
			{
				m_sendQueue.emptyQueue();
				m_sendQueue.close();
				m_sendQueue.m_sendQueueLimiter.m_minPriority = 0;
				Monitor.PulseAll(m_sendQueue);
			}
			lock (m_recvQueue)
			{
				m_recvQueue.close();
				Monitor.PulseAll(m_recvQueue);
			}
			lock (m_requestTable)
			{
				m_requestTableClosed = true;
				Monitor.PulseAll(m_requestTable);
			}
			lock (m_closeWaitObject)
			{
				m_state = STATE_CLOSED;
				Monitor.PulseAll(m_closeWaitObject);
			}
			//just in case thread throwing exception is waiting; throw it
			m_recovered = false;
			lock (m_recoveryWaitObject)
			{
				Monitor.PulseAll(m_recoveryWaitObject);
			}
			m_isConnected = false;
		}
		
		internal void  connect(String channelAppId, short ackMode)
			{
			m_channelAppId = channelAppId;
			IMgram mgram = createTunnelingRequestMgram(createTunnelingChannelSubject(m_brokerConnection), m_brokerConnection.getSocketId(), channelAppId, m_channelId, ackMode, m_brokerConnection);
			
			// The tunnel request goes through the default channel, because this channel has no
			// security context until the reply arrives.
			JIOChannelRequest request = m_jioConnection.getDefaultChannel().createRequest(mgram, true, true);
			
			JIOChannelReply reply = m_jioConnection.getDefaultChannel().sendRequest(request);
			int resultCode = 0;
			String errStr = null;
			IMgram replyMgram = reply.getMgram();
			ISonicDataInput sdi = replyMgram.getPayloadInputStreamHandle();
			// Reply payload is a Boolean success flag; on success a ClientSecurityContext follows,
			// otherwise an Int32 result code and a UTF message.
			bool success = sdi.ReadBoolean();
			if (success == true)
			{
				// user has successfully connected
				m_ackMode = ackMode;
				ClientSecurityContext csc = ClientSecurityContext.create(sdi);
				setSecurityContext(csc);
				m_isConnected = true;
				return ;
			}
			resultCode = sdi.ReadInt32();
			errStr = sdi.ReadUTF();
			try
			{
				// Every failure code throws; an unlisted code is reported as an unknown host
				// carrying the broker's message.
				switch (resultCode)
				{
				    case E_CODE_CONNECTEDPENDINGRECONNECT:
                        throw new SonicSystem.EUserAlreadyConnectedPendingReconnect(errStr);
					
					case E_CODE_CONNECTIONLIMITEXCEEDED: 
						throw new SonicSystem.EConnectionLimitExceeded(SonicSystem.prAccessor.getString("STR154"));
					
					case E_CODE_USERALREADYCONNECTED: 
						throw new SonicSystem.EUserAlreadyConnected(errStr);

				    case E_CODE_IPADDRESSLIMIT: 
					
						throw new SonicSystem.EConnectionLimitExceeded(SonicSystem.prAccessor.getString("IPAddressLimitExceeded") as string);
					
					case E_CODE_UNKNOWNHOST: 
					
						throw new ENetworkFailure(NETWORK_FAILURE_UNKNOWN_HOST, SonicSystem.prAccessor.getString("STR157") + ":" + errStr);
					
					case E_CODE_HANDSHAKE: 
					
						throw new SonicSystem.EConnectFailure(CONNECT_FAILURE_HANDSHAKE_FAILED, SonicSystem.prAccessor.getString("STR167"));
					
					default: 
						throw new ENetworkFailure(NETWORK_FAILURE_UNKNOWN_HOST, SonicSystem.prAccessor.getString("STR157")+": " + errStr);
				}
			}
			catch (System.Exception e)
			{
				trace.writeln("Failed to connect channel - "+e.Message, SysConfig.TRACE_LEVEL_ERROR);
				throw e;
			}
		}

        internal void checkAndSendMonitorInfo()
        {
            checkQueueFlowControl();
            checkTopicFlowControl();

        }

		internal JIOConnection getConnection()
		{
			return m_jioConnection;
		}
		
		internal bool isConnected()
		{
			return m_isConnected;
		}
		
		internal void  onFailure()
		{
			close();
		}
		
		internal void  disconnect()
		{
			if (m_state == STATE_CLOSED)
			{
				trace.writeln("Attempt to disconnect an already disconnected channel...", SysConfig.TRACE_LEVEL_WARN);
				return ;
			}
			m_state = STATE_CLOSING;

			IMgram mgram = MgramFactory.getMgramFactory().buildDisconnectRequest(m_channelId, true);
			mgram.setPriority(MgramConstants.DISCONNECT_PRIORITY); // so it does not get flow controlled!
			try
			{
				writeNoSubjectCheck(null, mgram);
				// State is checked under the same lock that close uses, so a close landing between
				// the write and here is not missed. The wait has no timeout and ends only through
				// close.
				lock (m_closeWaitObject)
				{
					if (m_state != STATE_CLOSED)
					{
						Monitor.Wait(m_closeWaitObject);
					}
				}
			}
			catch(System.Exception ioe)
			{
				trace.writeln("Failed to disconnect channel - " + ioe.Message + " Ignoring...", SysConfig.TRACE_LEVEL_WARN);
			}
		}
		
		/// <summary>
		/// Gets the channel ID,  0 for default, other than 0 for other channels.
		/// </summary>
		/// <returns>the ID of this channel.</returns>
		public int getChannelId() 
		{
			return m_channelId;
		}
		
		public String getUid()
		{
			return m_channelId == 0 ? m_brokerConnection.getUid() : m_channelSecurityContext.getUid();
		}
		
		public long getClientId()
		{
			return m_channelId == 0 ? m_brokerConnection.getParentId() : m_channelSecurityContext.getClientId();
		}
		
		public String getAppId()
		{
			// Before connect supplies a security context, a non-default channel reports the app id
			// given to connect.
			return m_channelId == 0 ? m_brokerConnection.getAppId() : (m_channelSecurityContext == null ? m_channelAppId : m_channelSecurityContext.getAppid() );						   	
		}

		public String getAdminPrefix()
		{
			return IOBrokerConnection.ADMIN_PREFIX;
		}
		
		/// <summary>
		/// Determines whether the broker supports fault tolerance.
		/// </summary>
		public bool isFaultTolerant()
		{
			return m_jioConnection.isFaultTolerant();
		}
		
		/// <summary>
		/// Used by advanced clients that wish to disable flow control.
		/// 
		/// By default flow control is established with the broker (send message buffering configured on the server).  A bool can disable flow control
		/// so that the client will not block vst if buffering is in place, allowing the client to manage buffering themselves.
		/// </summary>
		public void  setFlowControlDisabled(bool flowControlDisabled)
		{
			m_disableFlowControl = flowControlDisabled;
		}

		public void  setAckMode(int ackMode)
		{
			m_ackMode = ackMode;
		}
		
		/// <summary>
		/// Register a callback function that all mgrams matching a given subject will be routed through.
		/// </summary>
		public void  registerSubjectDispatcher(String subject, IJIOChannelSubjectDispatcher subjectDispatcher)
		{
			// Hashtable.Add throws ArgumentException if the subject already has a dispatcher.
			m_subjectDispatcherTable.Add(subject, subjectDispatcher);
		}
		
		public void  setMgramPreEnqueueListener(IJIOChannelMgramPreEnqueueListener listener)
		{
			m_mgramPreEnqueueListener = listener;
		}
		
		public void  setMgramEnqueueListener(IJIOChannelMgramEnqueueListener listener)
		{
			m_mgramEnqueueListener = listener;
		}

		public void  setPostEnqueueHandler(IJIOChannelPostEnqueueHandler handler)
		{
			m_postEnqueueHandler = handler;
		}

		public void  setStateChangeListener(IJIOChannelStateChangeHandler stateChangeListener)
		{
			m_stateChangeListener = stateChangeListener;
		}

		public void  setApplicationResolver(IJIOChannelApplicationResolver applicationResolver)
		{
			m_applicationResolver = applicationResolver;
		}
		
		public void  setTxnResolver(IJIOChannelTxnResolver txnResolver)
		{
			m_txnResolver = txnResolver;
		}

		public void setStorageAckResolver(IJIOChannelStorageAckHandler handler)
		{
			m_storageAckHandler = handler;
		}

		public void  setDeliveryStarted(bool started)
		{
			m_deliveryStarted = started;
		}
		
		/// <summary>
		/// Start receiving messages.
		/// Only necessary if a consumer registers 'async'.
		/// </summary>
		public void  deliveryStart()
		{
			IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
			setSubjectBasedOnChannelId(mgram, "startDelivery");

			// setDestinationAddress
			int[] matchVector = null;
			if (matchVector == null)
			{
				matchVector = SubjectUtil.computeMatchVector(mgram.getSubject());
			}

			mgram.setDestinationAddress(SubjectUtil.IntToByte(matchVector));
			mgram.setDestinationAddressFormat(ADDRESS_FORMAT_INT32S);
			
			// The request is sent at the lowest priority; only its reply is raised to
			// HIGH_PRIORITY.
			mgram.setPriority((byte) 0);
			mgram.setRouteLimit(7);
			mgram.setReplyPriority(MgramConstants.HIGH_PRIORITY);
			checkAndSetupSecurity(mgram);
			JIOChannelRequest request = createRequest(mgram, true, true);
			JIOChannelReply reply = sendRequest(request);
			// m_deliveryStarted changes only when a reply came back, so a null reply from a
			// non-open channel leaves it as it was.
			if (reply != null)
			{
				m_deliveryStarted = true;
			}
		}

		public long generateTrackingNumber()
		{
			return m_trackingNum++;
		}
		
		/// <summary>
		/// Used for sending messages to the broker over this channel without blocking for replies (if applicable). The client can close this JIOChannel or its parent and reconnect while preserving
		/// messages sent asynchronously (using this method) inside the sendQueue. If the message has been sent but not Ack'd (if applicable), the client can later send an, at-most-once strong, at-least-once
		/// weak or once only (OPT jms transaction) request to the broker to verify the fate of the message on the broker.
		/// </summary>
		/// <param name="request">request information which should be set if this mgram should generate a reply.</param>
		/// <param name="mgram">the mgram to be sent to the broker.</param>
		/// <param name="securityCheck">if true, we need to set the attributes for this mgram (compute the appropriate s.code)</param>
		public void write(JIOChannelRequest request, IMgram mgram, bool securityCheck)
		{
			if (securityCheck)
			{
				checkAndSetupSecurity(mgram);
			}

		    byte priority = mgram.getPriority();
		    // Only PTP or pub-queue mgrams that are guaranteed and not discardable wait on the
		    // guaranteed minimum; guaranteed topic mgrams wait like unguaranteed ones.
		    bool isGuar = mgram.isGuarenteed() && (mgram.isPTP() || mgram.getType() == MGRAM_TYPE_PUBQUEUEMESSAGE) && !mgram.isDiscardable();
		    long trackingNumber = mgram.getGuarenteedTrackingNum();
		    long tte = mgram.getTTE();
		    bool isAsync = mgram.getJMSClientHandle().getJMSAsynchronous();

		    String dest = null;
			
		    dest = mgram.getSubject();
			int[] matchVector = null;
			// An address is filled in only when none is set, so an existing address, including a
			// UTF one, is kept.
			if (mgram.getDestinationAddress() == null)
			{
				matchVector = SubjectUtil.computeMatchVector(dest);	

				try 
				{
					mgram.setDestinationAddress(SubjectUtil.IntToByte(matchVector));
					mgram.setDestinationAddressFormat(ADDRESS_FORMAT_INT32S);
				} 
				catch (System.Exception e) 
				{
					// leak prevention: should not happen anyway
					trace.writeln("Write failed while setting dest addr - "+e.Message + " Ignoring...", SysConfig.TRACE_LEVEL_WARN);
				}

			}
			
			mgram.setRouteLimit(7);
			
			// we must specify a destination at the origin of the send
			// otherwise the flow control will not be checked for a queue. this introduces queues into flow control.
			String tempDest = null;
			// Queue sends use routing::dest as the flow-control key, or ::dest when routing is
			// empty; topics and mgrams without routing use the subject. For example, routing R1
			// and dest Q give R1::Q.
			String routing = mgram.getRouting();
			if (routing != null)				
			{
				if (mgram.isPTP() || mgram.getType() == MGRAM_TYPE_PUBQUEUEMESSAGE)
				{
					if (routing.Equals(""))
						tempDest = "::" + dest;
					else
						tempDest = routing + "::" + dest;
				}
				else
					tempDest = dest;
			}
			else
				tempDest = dest;

			// System topics skip the per-destination checks below.
			if (dest != null)
			if (!dest.StartsWith(SYSTEM_TOPIC_PREFIX))
			{
			if (m_disableFlowControl)
			{
				//If async, check whether this queue is blocked, if yes, send back to user
				if(priority < m_minSendPriority)
				{
					throw new EFlowControlException(FLOW_CONTROL_BLOCKED_AT_SEND_QUEUE, "The broker is not accepting messages at this priority");
				}
				
				if(mgram.isPTP() || mgram.getType() == MGRAM_TYPE_PUBQUEUEMESSAGE)
				{
					// if the message is sent as discardable, do not apply flow control - allow it to fill up the queue
					if (!mgram.isDiscardable())
					{
						bool blocked  = m_sendQueue.m_mgramSenderQueue.isDestinationBlocked(tempDest);
						
						if(blocked)
						{
							if (mgram.isPTP() || mgram.getType() == MGRAM_TYPE_PUBQUEUEMESSAGE)
							{
								throw new EFlowControlException(FLOW_CONTROL_BLOCKED_AT_SEND_QUEUE, "Queue destination is currently blocked - send rejected.");
							}
							else
							{
								throw new EFlowControlException(FLOW_CONTROL_BLOCKED_AT_SEND_QUEUE, "Topic destination is currently blocked - publish rejected.");
							}
						}

						isAsync = mgram.getJMSClientHandle().getJMSAsynchronous();
					}
				}
			}
			}

			bool ok = true;
			try
			{
				// isAsync is passed as fcDisabled, so only async sends get false back for a
				// blocked destination.
				ok = waitForBufferSpace(priority, isGuar, isAsync, tempDest);
			}
			catch (System.Exception)
			{
				// Any failure while waiting, including ENotConnected on close, is reported as
				// EInterrupted.
				throw new SonicSystem.EInterrupted();
			}

			if (isAsync && ok == false)
			{
				if (mgram.isPTP() || mgram.getType() == MGRAM_TYPE_PUBQUEUEMESSAGE)
				{
					throw new EFlowControlException(FLOW_CONTROL_BLOCKED_AT_SEND_QUEUE, "Queue destination is currently blocked - send rejected.");
				}
				else
				{
					throw new EFlowControlException(FLOW_CONTROL_BLOCKED_AT_SEND_QUEUE, "Topic destination is currently blocked - publish rejected.");
				}
			}
			
            
			// nonblocking fault tolerance - send pending writes
			writeCore(request, mgram, tempDest);
		}
		
		/// <summary>
		/// Used for sending messages to the broker over this channel without blocking for replies (if applicable). The client can close this JIOChannel or its parent and reconnect while preserving
		/// messages sent asynchronously (using this method) inside the sendQueue. If the message has been sent but not Ack'd (if applicable), the client can later send an, at-most-once strong, at-least-once
		/// weak or once only (OPT jms transaction) request to the broker to verify the fate of the message on the broker.
		/// </summary>
		/// <param name="mgram">the mgram to be sent to the broker.</param>
		/// <param name="securityCheck">if true, we need to set the attributes for this mgram (compute the appropriate s.code)</param>
		public void  writeIgnoreNetworkFailure(IMgram mgram, bool securityCheck)
		{
			IMgram resultMgram = null;
			byte priority = mgram.getPriority();
			// Skips waitForBufferSpace and the FT barrier and passes no destination, so control
			// and ack mgrams are never held by flow control.
			if (securityCheck && mgram.getSubject() != null)
			{
				checkAndSetupSecurity(mgram);
			}

			lock (m_sendQueue)
			{
				m_sendQueue.write(mgram, priority, 0L, 0L, null, false);
				resultMgram = m_sendQueue.getEnqueuedMgram(m_minSendPriority);
				
			}

			if (resultMgram != null)
			{
				try
				{
					m_lwcChannel.write(resultMgram);
				}
				catch (ELwcException)
				{
				}
			}
		}
		
		public void  writeNoSubjectCheck(JIOChannelRequest request, IMgram mgram)
		{
		    // No destination is passed, so per-destination blocking never applies here, though the
		    // priority wait still does.
		    bool isGuaranteed = mgram.isGuarenteed() && (mgram.isPTP() || mgram.getType() == MGRAM_TYPE_PUBQUEUEMESSAGE) && !mgram.isDiscardable();
			try
			{
				waitForBufferSpace(mgram.getPriority(), isGuaranteed, mgram.getJMSClientHandle().getJMSAsynchronous(), null);
			}
			catch (System.Exception)
			{
				throw new Welrano.Client.SonicSystem.EInterrupted();
			}
			writeCore(request, mgram, null);
		}

		/// <summary>
		/// Create a new JIOChannelRequest for use with the sendRequest method.  A JIOChannelRequest object is used to configure a request and specify the tracking numbers so that Acknowledgements and replies can later be associated with the request.
		/// </summary>
		/// <param name="mgram">the received mgram.</param>
		public JIOChannelRequest createRequest(IMgram mgram, bool ackExpected, bool replyExpected)
		{
			// The request is registered before sending, so a fast reply or ack always finds its
			// entry. Reply and ack take separate numbers from one counter; for example, with the
			// counter at 5, reply tracking is 5 and ack tracking is 6.
			JIOChannelRequest request = new JIOChannelRequest(mgram);
			if (replyExpected)
			{
				long tracking = generateTrackingNumber();
				if (m_channelId == 0)
				{
					mgram.setRequest(tracking, m_brokerConnection.getClientAddr(), m_brokerConnection.getClientAddrSubject());
				}
				else 
				{
					mgram.setRequest(tracking, m_channelSecurityContext.getDirectedAddr(), m_channelSecurityContext.getDirectedAddrString());
				}
				lock (m_requestTable)
				{
					request.setReplyTracking(tracking);
					request.setRequestState(JIOChannelRequest.REQUEST_STATE_EXPECTED_REPLY);
					m_requestTable.Add(tracking, request);
				}
			}

			long ackTracking = - 1L;
			// A non-guaranteed mgram is made guaranteed with a fresh tracking number so its ack
			// can be matched.
			if (ackExpected && mgram.isGuarenteed() == false)
			{
				ackTracking = generateTrackingNumber();
				mgram.setGuarenteed(ackTracking);
			}
            else if (ackExpected && mgram.isGuarenteed() == true)
            {
                ackTracking = mgram.getGuarenteedTrackingNum();
            }

			if (ackTracking != - 1L)
			{
				lock (m_requestTable)
				{
					request.setAckTracking(ackTracking);
					request.setRequestState(JIOChannelRequest.REQUEST_STATE_EXPECTED_ACK);
					// Hashtable.Add throws if the key exists; for an already guaranteed mgram this
					// key is the mgram's own tracking number.
					m_requestTable.Add(ackTracking, request);
					
				}
				
			}
			// Only requests created on the FT recovery thread during IDR are marked, and
			// notifyRecoveryAbort fails just these.
			if (m_IDRInProgress && Thread.CurrentThread == m_jioConnection.getFTRecoveryThread())
			{
				request.setSentDuringIDR(true);
			}

			return request;
		}

        #region Subscrioption Methods

		/// <summary>
		/// Set additional security parameters on an Mgram if the protocol version requires it.
		/// </summary>
		/// <param name="mgram">mgram for which additional security attributes will be set (if necessary).</param>
		public void  checkAndSetupSecurity(IMgram mgram)
		{
			// Nothing is set while QoP security is off. On a non-default channel this needs
			// connect to have set the security context.
			if (getSecurityContext().getQopSecurityEnabled())
			{
				byte attribs;

				// set senders secure object
				IMessageProtection senderMP = ((IIOConnection)m_brokerConnection).getSenderMessageProtection();
				mgram.setMgramSecure(senderMP);
				bool perMessageSalted = mgram.getJMSClientHandle().isPerMsgEncrypted();
				// Per-message encryption forces privacy; otherwise protection comes from the QoP
				// cache entry for the subject.
				if (perMessageSalted)
				{
					attribs = SecurityLogic.AttribsFromPublic(SECSVC_ENCRYPTION, (byte) SecurityLogic.PRIVACY);
				}
				else 
				{
					attribs = getQopAttributes(mgram.getSubject());
				}
				mgram.setSecurityAttribute(attribs);
				
				//	 per message encryption
				if (mgram.getType() == MGRAM_TYPE_BATCH)
				{
					mgram.getBatchHandle().syncBatchSecurity();
					getSecurityContext();
					mgram.getBatchHandle().syncPerMsgEnc(senderMP);
				}
			}
		}
		
		public void  addRequest(JIOChannelRequest request, long replyTracking)
		{
			try
			{
				// On a duplicate key, Hashtable.Add throws; the error is printed and the existing
				// entry is kept.
				lock (m_requestTable)
				{
					request.setReplyTracking(replyTracking);
					request.setRequestState(JIOChannelRequest.REQUEST_STATE_EXPECTED_REPLY);
					m_requestTable.Add(replyTracking, request);
				}
			}catch(System.Exception e)
			{
				System.Console.WriteLine("addRequest Error = "+e.Message);
			}
		}
		
        public JIOChannelReply sendRequest(JIOChannelRequest request)
        {
            return sendRequestCore(request, false, true);
        }
		
		public JIOChannelReply  sendRequestNoSubject(JIOChannelRequest request)
		{
			return sendRequestCore(request, true, true);
		}

        public void sendRequestNoWait(JIOChannelRequest request)
        {
            sendRequestCore(request, false, false);
        }

		/// <summary>
		/// Create a subscription on the broker.
		/// </summary>
		/// <param name="subject">subscribe subject. use * and # as wildcards (#= any number of any tokens; *= one token</param>
		/// <param name="persistent">persistent topic?</param>
		/// <param name="selectorString">selector, use to filter out unwanted messages</param>
		/// <param name="enforceDurableMessageOrder"></param>
		/// <param name="selectorAtBroker">true: select at broker who does not send NACKed messages to the client at all; false: at client</param>
		/// <param name="flowToDisk">if full, message overflows to disk. 0=none, 1=unguaranteed, 2=guaranteed, 3=all</param>
		public void  createSubscription(String subject, bool persistent, String selectorString, bool enforceDurableMessageOrder, bool selectorAtBroker, int flowToDisk, long expirationTime)
		{
			IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
			
			mgram.setSubject(IOBrokerConnection.ADMIN_PREFIX + "." + getUid() + "." + getAppId() + ".subscribe");
			
			ISonicDataOutput os = mgram.getPayloadOutputStreamHandle();
			
			// Payload order: subject, global flag false, expiration, persistent, route limit 7,
			// selector (empty string for none), selector-at-broker, strict order, flow-to-disk.
			os.WriteUTF(subject);
			
			//	Indicate whether the subscriber will participate globally
			os.WriteBoolean(false);
			
			os.WriteLong(expirationTime);
			
			os.WriteBoolean(persistent);
			
			os.WriteInt(7);
			
			if (selectorString != null)
				os.WriteUTF(selectorString);
			else
				os.WriteUTF("");
			
			os.WriteBoolean(selectorAtBroker);
			
			os.WriteBoolean(enforceDurableMessageOrder);
			
			os.WriteInt(flowToDisk);
			
			mgram.setPriority((byte) 0);
			mgram.setRouteLimit(7);
			mgram.setReplyPriority(MgramConstants.HIGH_PRIORITY); // high for so it doesnt get flowcontrolled
			
			// setDestinationAddress
			int[] matchVector = null;
			if (matchVector == null)
			{
				matchVector = SubjectUtil.computeMatchVector(mgram.getSubject());
			}
			mgram.setDestinationAddress(SubjectUtil.IntToByte(matchVector));
			mgram.setDestinationAddressFormat(ADDRESS_FORMAT_INT32S);
			
			JIOChannelRequest request = createRequest(mgram, true, true);
			
			JIOChannelReply reply = sendRequest(request);
			if (reply != null)
			{
				IMgram replyMgram = reply.getMgram();
				if (replyMgram != null)
				{
					ISonicDataInput mgramSdis = replyMgram.getPayloadInputStreamHandle();
					// Reply starts with an Int32 result. Codes not listed below count as success,
					// and the subscription is then recorded.
					int rc = mgramSdis.ReadInt32();
					switch (rc)
					{
					case E_CODE_NOT_ALLOWED_UNAUTH_SUBJECT: 
						throw new Welrano.Client.SonicSystem.EUnauthorizedClient(SonicSystem.prAccessor.getString("STR115")+"" + subject);
						
					case E_CODE_NOT_ALLOWED_NONDURABLE: 
						throw new Welrano.Client.SonicSystem.EUnauthorizedClient(SonicSystem.prAccessor.getString("STR116")+"" + subject);
						
					case E_CODE_GENERAL_SECURITY_ERROR: 
						throw new Welrano.Client.SonicSystem.ESecurityGeneralException(SonicSystem.prAccessor.getString("STR098"));

					case E_CODE_INVALID_TTL:
						throw new Welrano.Client.SonicSystem.EInvalidTTLException(mgram.getTTE());
						
					case E_CODE_INVALID_SELECTOR:
						throw new Welrano.Client.SonicSystem.EInvalidSelectorException(SonicSystem.prAccessor.getString("STR191"));
						
					case E_CODE_BAD_SUBJECT:
						throw new Welrano.Client.SonicSystem.EInvalidSubjectSyntax(SonicSystem.prAccessor.getString("STR176"));
					
					}
				}
				// Recorded once per subject so resendSubscriptions can replay it after recovery; a
				// second subscribe to the same subject keeps the first settings.
				if (m_subjectTable.Contains(subject) == false)
				{
					JIOSubscriptionInfo jsi = new JIOSubscriptionInfo();
					jsi.setSubject(subject);
					jsi.setGuranteed(persistent);
					jsi.setExpiration(- 1);
					jsi.setRouteLimit(7);
					jsi.setPersistent(persistent);
					jsi.setSelector(selectorString);
					jsi.setSelectorAtBroker(selectorAtBroker);
                    jsi.setEnforceStrictMessageOrder(enforceDurableMessageOrder);
					jsi.setFlowToDisk(flowToDisk);
					m_subjectTable.Add(subject, jsi);

                }
			}
		}
		
		/// <summary>
		/// Get active subscriptions.
		/// </summary>
		public JIOSubscriptionInfo[] getSubscriptionsInfo(String subject)
		{
			IMgram mgram = null;
			IMgram replyMgram = null;
			ISonicDataOutput os = null;
			ISonicDataInput sdis = null;
            ArrayList infoList = null;
			mgram = MgramFactory.getMgramFactory().createMgram(true);
			
			setSubjectBasedOnChannelId(mgram, "getSubscriptionsInfo");
			

			os = mgram.getPayloadOutputStreamHandle();
			os.WriteUTF(subject);
			mgram.setPriority(MgramConstants.MAX_PRIORITY);
			
			try
			{	
				JIOChannelRequest request = createRequest(mgram, true, true);
				JIOChannelReply reply = sendRequest(request);
				replyMgram = reply.getMgram();
				
				sdis = replyMgram.getPayloadInputStreamHandle();
				
				// The Int32 is either E_CODE_BAD_SUBJECT or the entry count. Each entry is
				// subject, guaranteed, expiration, persistent, route limit, selector,
				// selector-at-broker, subscriber name, strict order and flow-to-disk, with a
				// Boolean before each of the two optional strings.
				int sizeOrResult = sdis.ReadInt32();

                 if (sizeOrResult == E_CODE_BAD_SUBJECT)
                 {
                     throw new Welrano.Client.SonicSystem.EInvalidSubjectSyntax(subject);
                 }


                 // Any other negative value makes the ArrayList constructor throw.
                 infoList = new ArrayList(sizeOrResult);
                 for (; sizeOrResult > 0; sizeOrResult--)
                 {
                     String getsubject = sdis.ReadUTF();
                     bool getguarenteed = sdis.ReadBoolean();
                     long getExpiration = sdis.ReadInt64();
                     bool getpersistant = sdis.ReadBoolean();
                     int getroutelimit = sdis.ReadInt32();
                     String getselector = null;
                     
                     if (sdis.ReadBoolean()) 
                     {
                         getselector = sdis.ReadUTF();
                     }
                     
                     bool getselectorAtBroker = sdis.ReadBoolean();
                     String getSubscriberName = null;

                     if (sdis.ReadBoolean()) 
                     {
                         getSubscriberName = sdis.ReadUTF();
                     }
                     
                     bool getEnforceStrictMessageOrder= sdis.ReadBoolean();
                     int gettFlowToDisk = sdis.ReadInt32();

                     // Admin subscriptions are read to keep the stream aligned but are left out of
                     // the result.
                     if (getsubject.StartsWith(ADMIN_SUBJECT_PREFIX) == false)
                     {
                         JIOSubscriptionInfo jsi = new JIOSubscriptionInfo();
                         jsi.setSubject(getsubject);
                         jsi.setGuranteed(getguarenteed);
                         jsi.setExpiration(getExpiration);
                         jsi.setPersistent(getpersistant);
                         jsi.setRouteLimit(getroutelimit);
                         jsi.setSelector(getselector);
                         jsi.setSelectorAtBroker(getselectorAtBroker);
                         jsi.setEnforceStrictMessageOrder(getEnforceStrictMessageOrder);
                         jsi.setFlowToDisk(gettFlowToDisk);
                         jsi.setSubscriberName(getSubscriberName);
                         infoList.Add(jsi);
                     }      
                 }
			}catch(System.Exception e)
			{
				throw e;
			}
			
			JIOSubscriptionInfo[] jsiArray = new JIOSubscriptionInfo[infoList.Count];

			for (int i = 0; i < infoList.Count; i++)
			{
				jsiArray[i] = (JIOSubscriptionInfo) infoList[i];
			}

			return jsiArray;
		}

		#endregion
		
		/// <summary>
		/// removes a durable subscription from the broker
		/// </summary>
		public void  destroySubscription(String subject)
		{
			IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
			setSubjectBasedOnChannelId(mgram, "unsubscribe");

			ISonicDataOutput os = mgram.getPayloadOutputStreamHandle();
			// A leading Int32 0 precedes the subject in the unsubscribe payload.
			os.WriteInt(0);
			os.WriteUTF(subject);
			mgram.setPriority((byte) 0);
			mgram.setRouteLimit(7);
			mgram.setReplyPriority(MgramConstants.HIGH_PRIORITY); // high for so it doesnt get flowcontrolled

			// setDestinationAddress
			int[] matchVector = null;
			if (matchVector == null)
			{
				matchVector = SubjectUtil.computeMatchVector(mgram.getSubject());
			}
			mgram.setDestinationAddress(SubjectUtil.IntToByte(matchVector));
			mgram.setDestinationAddressFormat(ADDRESS_FORMAT_INT32S);
			
			JIOChannelRequest request = createRequest(mgram, true, true);
			JIOChannelReply reply = sendRequest(request);
			if (reply != null)
			{
				IMgram replyMgram = reply.getMgram();
                if (m_subjectTable.Contains(subject) == true)
                {
                    m_subjectTable.Remove(subject);
                }
			}
		}

		/// <summary>
		/// check if any messages have been received
		/// </summary>
		public bool checkIfEnqueued()
		{
			bool enqueued;
			lock (m_recvQueue)
			{
				enqueued = ! m_recvQueue.Empty;
			}

			return enqueued;
		}
		
		/// <summary>
		/// Retrieves a Mgram from the current queue.
		/// </summary>
		public IMgram dequeueMgram()
		{
			IMgram mgram;
			lock (m_recvQueue)
			{
				mgram = (IMgram)m_recvQueue.dequeue();
			}

			return mgram;
		}
		
		/// <summary>
		/// Waits up to timeout milliseconds (-1 for no limit, 0 for no wait) for an Mgram to be received.
		/// </summary>
		public IMgram nextMgram(int timeout)
		{
			lock (m_recvQueue)
			{
				// A timeout of 0 returns null at once when the queue is empty. A timeout of -1
				// becomes Int32.MaxValue ms, about 24.8 days. There is one wait only, so a wakeup
				// for another consumer returns null early.
				if (m_recvQueue.Empty && (m_recvQueue.isClosed() == false))
				{
					// want to wait now for 'timeout'
					if (timeout == 0)
					{
						return null; 
					}
					if (timeout == - 1)
					{
						timeout = System.Int32.MaxValue;
					}
					Monitor.Wait(m_recvQueue, timeout);
					if (m_recvQueue.isClosed())
					{
						if (m_throwExceptionIfClosed)
						{
							throw new ENotConnected();
						}
						return null;
					}
					if (m_recvQueue.size() == 0)
					{
						return null;
					}
				}
				else 
				{
					if (m_recvQueue.isClosed())
					{
						if (m_throwExceptionIfClosed)
						{
							throw new ENotConnected();
						}
						return null;
					}
				}
				return (IMgram) m_recvQueue.dequeue();
			}
		}
		
		/// <summary>
		/// Returns the receive queue.
		/// </summary>
		/// <returns>If there has been an asynchronous receipt of messages, this call will return the receive queue of Mgram's which have been received, and not yet dispatched to the upper layer (consumer).</returns>
		public JIOChannelRecvQueue getReceiveQueue()
		{
			return m_recvQueue;
		}
		
		/// <summary>
		/// Returns the size of the receiveQueue.
		/// </summary>
		/// <returns>The number of Mgram's which have been received, and not yet dispatched to the upper layer.</returns>
		public int getReceiveQueueSize()
		{
			return m_recvQueue.size();
		}
		
		/// <summary>
		/// Stop receiving msgs
		/// </summary>
		public void  deliveryStop()
		{
			IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
			setSubjectBasedOnChannelId(mgram, "stopDelivery");
			
			// setDestinationAddress
			int[] matchVector = null;
			if (matchVector == null)
			{
				matchVector = SubjectUtil.computeMatchVector(mgram.getSubject());
			}
			mgram.setDestinationAddress(SubjectUtil.IntToByte(matchVector));
			mgram.setDestinationAddressFormat(ADDRESS_FORMAT_INT32S);
			
			mgram.setPriority(MgramConstants.MAX_PRIORITY);
			mgram.setRouteLimit(7);
			mgram.setReplyPriority(MgramConstants.HIGH_PRIORITY); // high for so it doesnt get flowcontrolled
			JIOChannelRequest request = createRequest(mgram, true, true);
			JIOChannelReply reply = sendRequest(request);
			if (reply != null)
			{
				m_deliveryStarted = false;
			}
		}
		
		/// <summary>
		/// Notify channel that recovery has begun.
		/// </summary>
		/// <returns>Returns true iff the channel wants to completely give up on recovery.</returns>
		public bool  notifyRecoveryStart()
		{

            // Temporary connections, whose app id contains TEMP_CONNECTION_DOM_TAG, are not
            // recovered; they are marked closing and closed below.
            bool isConnTemporary = (getAppId().IndexOf(TEMP_CONNECTION_DOM_TAG) >= 0);
			if(isConnTemporary)
			{
				m_state = STATE_CLOSING;
			}
			// IDR started again right after a previous IDR was aborted.
			if (isChecked && m_state == STATE_CLOSED)
			{
				throw new SystemException("Internal error : State is CLOSED on recovery start!!");
			}
			// a closing channel gives up on recovery and is closed
			if (m_state == STATE_CLOSING)
			{              
				close();
				return true;
			}
			
			// Lists are cleared so only this recovery's broker notifications fill them before
			// processIDRLists.
			m_donotresendPubsubList.Clear();
			m_donotresendPTPList.Clear();
			m_pendingRepliesList.Clear();

			lock (m_sendQueue)
			{
				m_sendQueue.emptyQueue();
			}

			lock (m_requestTable)
			{
				m_requestFailIDRAborted = false;
				IEnumerator e = m_requestTable.Values.GetEnumerator();
				while (e.MoveNext())
				{
					JIOChannelRequest jr = (JIOChannelRequest)e.Current;
					// Flags are reset so every outstanding request can be resent once in this
					// recovery.
					jr.setSentDuringIDR(false);
					jr.setResentDuringIDR(false);
				}
			}

			m_IDRInProgress = true;

			return false;
		}
		
		/// <summary>
		/// Update state of channel on disconnect/reconnect.  Some objects are permitted to exist across JIOChannel objects (eg RecvQueue).
		/// </summary>
		public void  updateOnReconnect(IIOBrokerConnection brokerConnection, ILwcChannel lwcChannel)
		{
			// Receive queue, request table and pending lists are kept; only the transport is
			// swapped. The handler is registered again so the new lwc channel delivers here.
			m_brokerConnection = brokerConnection;
			m_lwcChannel = lwcChannel;
			m_lwcChannel.setMgramHandler(this);
		}
		
		/// <summary>
		/// Get channel sync data, for the purpose of synchronizing state with failover broker.
		/// </summary>
		/// <returns>channel's sync data</returns>
		public ConnectionSyncData  getSyncData()
		{
			String appID = getAppId();
			String uid = null;
			if (m_channelId > 0)
			{
				uid = m_jioConnection.m_jioChannel.getUid();
				// Client guarantees to have the same uid as the default channel as long as this channel is open.

			}
			else
			{
				uid = getUid();
			}
			
			// Packs two 32-bit subject codes, app id high and uid low. The mask stops the low
			// half's sign bits from overwriting the high half; for example, codes 1 and -1 give
			// 0x00000001FFFFFFFF.
			long id = ((long) SubjectUtil.computeSCode(appID, 0, appID.Length) << 32) | ((long) SubjectUtil.computeSCode(uid, 0, uid.Length) & 0xFFFFFFFFL);
			return new ConnectionSyncData(getChannelId(), id, m_state, m_deliveryStarted, getSecurityContext(), (short)m_ackMode);
		}
		
		public void  connectInternally(ConnectionSyncData csd)
		{
			// For channel 0, the context is installed on the broker connection instead of on this
			// channel.
			m_channelId = csd.getChannel();
			// expect m_ackMode to be set, as getSyncData() will have been called prior to connectInternally()
			if (m_channelId == 0)
			{
				((IOBrokerConnection) m_brokerConnection).setClientSecurityContext(csd.getClientSecurityContext());
			}
			else
			{
				m_channelSecurityContext = csd.getClientSecurityContext();
			}
		}
		
		/// <summary>
		/// Does the channel have any messages pending acknowledgement
		/// from the broker?
		/// </summary>
		/// <returns></returns>
		public bool hasGuaranteedMessagesPending()
		{
			bool ret;
			lock (m_sendQueue)
			{
				ret = m_sendQueue.m_pendingMsgs.count() > 0;
			}
			return ret;
		}
		
		/// <summary>
		/// Get tracking numbers of all requests with xonce flavors.
		/// </summary>
		/// <returns>channel's list of requests</returns>
		public ArrayList getPendingXOnceRequestsList()
		{
			ArrayList trackingNumList = new ArrayList();
			lock (m_requestTable)
			{
				long currentTracking;
				JIOChannelRequest request;
				IEnumerator itr = m_requestTable.Keys.GetEnumerator();
				while (itr.MoveNext())
				{
					// Keys are boxed longs, so this cast is valid.
					currentTracking = (long) itr.Current;
					request = (JIOChannelRequest) m_requestTable[currentTracking];
					if (request.getXOnce())
					{
						trackingNumList.Add(currentTracking);
					}
				}
			}
			return trackingNumList;
		}
		
		/// <summary>
		/// Message with XA (guaranteed) delivery received its log ID.
		/// </summary>
		public JIOMgramWrapper receivedStorageAck(long trackingNum)
		{
			// Completes the waiting request with the stored mgram as its reply.
			return removeFromPendingMsgsList(trackingNum, true);
		}

		public ArrayList getPubSubDoNotResendList()
		{
			return m_rcvdPSGuaranteedMsgsList;
		}

		public ArrayList getPTPDoNotResendList()
		{
			return m_rcvdPTPGuaranteedMsgsList;
		}

		public void receivedPSDoNotResendTrackingNumber(long tracking)
		{
			m_donotresendPubsubList.Add(tracking);
		}

		public void receivedPTPDoNotResendTrackingNumber(long tracking)
		{
			m_donotresendPTPList.Add(tracking);
		}

		public void receivedUnconfirmedGuarAckTrackingNumber(long tracking)
		{
			bool helped = handleDoubtTransactedMsgAcked(tracking);
			if(helped)
			{
				return ; // storageHandler will check for this msg in its priority queue
			}
			
			removeMsgPendingAck(tracking, true);
		}
		
		public void receivedPendingReplyTrackingNumber(long tracking)
		{
			m_pendingRepliesList.Add(tracking);
		}

		/// <summary>
		/// Resolve any solo requests claiming IDR had found them
		/// Allowing time for the other side to notify the client on what it wants to do with the client's request.
		/// </summary>
		public void processIDRLists()
		{
			JIOMgramWrapper mw;

			// Persistent or transacted topic mgrams that the broker has not reported as received
			// are queued for resend in priority order. Pending queue mgrams and all other entries
			// are removed, and requests are terminated only for non-queue mgrams.
			JIOChannelSendQueue resendQueue = new JIOChannelSendQueue(this, MgramConstants.MAX_PRIORITY + 1, m_guarQuencher);
			IEnumerator itr = m_sendQueue.m_pendingMsgs.elements();
			bool ptp;
			while (itr.MoveNext())
			{
				mw = (JIOMgramWrapper) itr.Current;
				ptp = mw.getType() == MGRAM_TYPE_PUBQUEUEMESSAGE;

				if (mw.isPersistent() || mw.isTransacted()) // resend discardables also, broker must have filtered these already if present
				{
					if (ptp == false) // OK to resend topic message but dont resend queue messages during IDR if they had arrived there

					{
						if (m_donotresendPubsubList.Contains(mw.getTrackingNum()) == false && m_donotresendPTPList.Contains(mw.getTrackingNum()) == false)
						{
							resendQueue.enqueue(mw, mw.getPriority());
						}
					}
					else
					{
						removeMsgPendingAck(mw.getTrackingNum(), ! ptp);
					}
				}
				else
				{
					removeMsgPendingAck(mw.getTrackingNum(), ! ptp);
				}
				
			}
			
			long trackingN;
			// Transacted mgrams the broker already has are completed with a null reply mgram.
			itr = m_donotresendPubsubList.GetEnumerator();
			while (itr.MoveNext())
			{
				trackingN = (long) itr.Current;
				mw = (JIOMgramWrapper) m_sendQueue.m_pendingMsgs.get(trackingN);
				if (mw != null && mw.isTransacted() == true)
				{
					terminateRequest(mw.getTrackingNum(), null);
				}
			}
			
			itr = m_donotresendPTPList.GetEnumerator();
			while (itr.MoveNext())
			{
				trackingN = (long) itr.Current;
				mw = (JIOMgramWrapper) m_sendQueue.m_pendingMsgs.get(trackingN);
				if (mw != null && mw.isTransacted() == true)
				{
					terminateRequest(mw.getTrackingNum(), null);
				}
			}
			
			long tracking;
			JIOChannelRequest request;
			lock (m_requestTable)
			{
				itr = m_pendingRepliesList.GetEnumerator();
				while (itr.MoveNext())
				{
					tracking = (long) itr.Current;
					request = (JIOChannelRequest) m_requestTable[tracking];
					if (request != null)
					{
						// Requests the broker still owes a reply for are marked so resendRequests
						// skips them.
						request.setPendingResponse(true);
					}
				}
			}
			
			m_donotresendPubsubList.Clear();
			m_donotresendPTPList.Clear();
			m_pendingRepliesList.Clear();

			// resend preserved mgrams on resend queue
			IMgram mgram = null;
			while (resendQueue.Empty == false)
			{
				mgram = ((JIOMgramWrapper) resendQueue.dequeue()).getMgram();

				// Resent directly, with security attributes recomputed, bypassing the send queue
				// and flow control.
				writeDirectlyToLWCChannel(mgram, true);
			}
		}
		
		/// <summary>
		/// Notify of application resolution.
		/// </summary>
		public void  resolveTxn()
		{
			if (m_txnResolver != null)
			{
				m_txnResolver.resolveTxn();
			}
		}
		
        public void notifyApplicationResolution()
        {
            if (m_applicationResolver != null) 
            {
                m_applicationResolver.applicationResolution();
            }

		}
		
		/// <summary>
		/// Resend requests based on their type
		/// </summary>
		public void  resendRequests()
		{
			IEnumerator itr;
			JIOChannelRequest request;
			lock (m_requestTable)
			{
				itr = m_requestTable.Keys.GetEnumerator();
				while (itr.MoveNext())
				{
					request = (JIOChannelRequest) m_requestTable[itr.Current];
					if (request.getPendingResponse() == false)
					{
						// ACK, QACK and PING requests are always resent. Other requests are resent
						// only while they still expect a reply and were not resent already in this
						// recovery. All writes bypass flow control.
						if (request.getMgram().getType() == MGRAM_TYPE_ACK || request.getMgram().getType() == MGRAM_TYPE_QACK || request.getMgram().getType() == MGRAM_TYPE_PING)
						{
							writeIgnoreNetworkFailure(request.getMgram(), false);
							request.setResentDuringIDR(true);
							continue;
						}
						else 
						{
							int reqState = JIOChannelRequest.REQUEST_STATE_EXPECTED_REPLY;
							if ((request.getRequestState() & reqState) == JIOChannelRequest.REQUEST_STATE_EXPECTED_REPLY)
							{
								// a request resent during IDR is not resent again
								if (request.getResentDuringIDR() == false)
								{
									if (request != null)
									{
										if (request.getPendingResponse() == false)
										{
											writeIgnoreNetworkFailure(request.getMgram(), false);
											request.setResentDuringIDR(true);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		
		public void resendSubscriptions()
		{
			IEnumerator itr = m_subjectTable.Values.GetEnumerator();
			while (itr.MoveNext())
			{
				JIOSubscriptionInfo jsi = (JIOSubscriptionInfo) itr.Current;
				// Non-persistent subscriptions are always recreated; persistent ones only when
				// they use flow-to-disk or strict ordering.
				if (jsi.getPersistent() == false || (jsi.getPersistent() && (jsi.getFlowToDisk() != 0 || jsi.getEnforceStrictMessageOrder())))
				{
					createSubscription(jsi.getSubject(), jsi.getPersistent(), jsi.getSelector(), jsi.getEnforceStrictMessageOrder(), jsi.getSelectorAtBroker(), jsi.getFlowToDisk(), jsi.getExpiration());
				}
			}
		}
		
		/// <summary>
		/// Notify recovery aborted (may happen interleaved with notifyRecoveryStart)
		/// so that guys who relied on us to ack their failures after SPEC can still finish
		/// </summary>
		public void  notifyRecoveryAbort()
		{
			// notify caller of transacted request
			lock (m_requestTable)
			{
				IEnumerator itr = m_requestTable.Values.GetEnumerator();
				while (itr.MoveNext())
				{
					JIOChannelRequest request = (JIOChannelRequest) itr.Current;
					// Only requests sent during this IDR fail. m_requestFailIDRAborted also ends
					// the wait of any such request that begins waiting after this point.
					if (request.getSentDuringIDR())
					{
						request.setError(ERROR_CONNECTION_RECOVERY_ABORTED);
						request.setRequestState(JIOChannelRequest.REQUEST_STATE_DONE);
						Monitor.PulseAll(m_requestTable); // caller waits here to complete request/reply
					}
				}
				m_requestFailIDRAborted = true;
			}
		}
		
		/// <summary>
		/// Notify recovery end.
		/// </summary>
		public void  notifyRecoveryEnd(bool connected)
		{
			// Nothing changes on a failed recovery: m_IDRInProgress stays set, and writers waiting
			// in writeCore stay blocked until close.
			if (connected)
			{
				// The send minimum is reset so the new connection is unthrottled until the broker
				// sends flow control.
				m_minSendPriority = 0;
				lock (m_sendQueue)
				{
					m_sendQueue.m_sendQueueLimiter.m_minPriority = 0;
					
					// wake up anyone waiting for buffer space here
					Monitor.PulseAll(m_sendQueue);
				}
				lock (m_recoveryWaitObject)
				{
					m_recovered = connected;
					Monitor.PulseAll(m_recoveryWaitObject);
				}
				m_IDRInProgress = false;
			}
		}

		#region IJIOQuencher Methods

		public void setMinEnqueuePriority(int priority)
		{
			// Writers waiting in waitForBufferSpace recheck against the new value.
			m_minReceivePriority = priority;


			// wake up anyone waiting for buffer space here
			lock (m_sendQueue)
			{
				Monitor.PulseAll(m_sendQueue);
			}
		}

		public void setMinGuarEnqueuePriority(int prio)
		{
			m_minGuarReceivePriority = prio;

			// wake up anyone waiting for buffer space here
			lock (m_sendQueue)
			{
				Monitor.PulseAll(m_sendQueue);
			}
		}

		#endregion
		
		/// <summary>
		/// Determines what sort of mgram is received and calls the appropriate function to handle it.
		/// </summary>
		/// <param name="mgram">the mgram to evaluate</param>
		public void  handleMgram(IMgram mgram, long channelId)
		{
			// ACK and QACK share processAckMgram; CLIENTSTATEUPDATE and ADMINROUTING go to the FT
			// state manager. Unknown types are logged and dumped, not thrown.
			switch (mgram.getType())
			{
				
				case MGRAM_TYPE_FLOW_CONTROL: 
					processFlowControlMgram(mgram);
					break;
				
				case MGRAM_TYPE_ACK: 
					processAckMgram(mgram);
					break;
				
                case MGRAM_TYPE_NACK: 
					processNackMgram(mgram);
					break;
				
				case MGRAM_TYPE_PUB: 
					processNormalMgram(mgram);
					break;

                case MGRAM_TYPE_QUEUEMESSAGE:
					processQueueNormalMgram(mgram);
					break;

                case MGRAM_TYPE_QACK: 
					processAckMgram(mgram);
					break;
				
				case MGRAM_TYPE_BATCH: 
					processBatchTypeMgram(mgram);
					break;
				
				case MGRAM_TYPE_CLIENTSTATEUPDATE:
				case MGRAM_TYPE_ADMINROUTING: 
					m_jioConnection.getFTStateManager().processFaultToleranceRelatedMgrams(mgram, this);
					break;
				
				case MGRAM_TYPE_BLOCK: 
					processBlockTypeMgram(mgram);
					break;
				
				case MGRAM_TYPE_RESUME: 
					processResumeTypeMgram(mgram);
					break;
				
				case MGRAM_TYPE_REQUEST: 
					processTxnRequestTypeMgram(mgram);
					break;
				
				case MGRAM_TYPE_ERROR: 
					processErrorTypeMgram(mgram);
					break;
				
				case MGRAM_TYPE_DISCONNECT:
					processDisconnectReply(mgram);
					break;
				
				case MGRAM_TYPE_WINDOWTXNACK:
					processWindowTxnAckMgram(mgram);
					break;

				default: 
					trace.writeln("Received Unknown Mgram type => " + mgram.getType() + "on channel number => " + mgram.getChannel(), SysConfig.TRACE_LEVEL_ERROR);
					mgram.dump();
					break;
				
			}
		}

		#region mgram quenchers
		
		/// <summary>
		/// sends flow control mgrams for the send queue
		/// </summary>
		internal class GuaranteedMsgQuencher : IJIOQuencher
		{
			private JIOChannel m_ioChannel;

			internal GuaranteedMsgQuencher(JIOChannel iochannel)
			{
				m_ioChannel = iochannel;
			}

			public void setMinEnqueuePriority(int priority)
			{
				IMgram mgram = null;
				// The cast keeps the low 8 bits, so the priority must be in 0 to 255. Sent via
				// writeIgnoreNetworkFailure so it is never held by the flow control it reports.
				mgram = MgramFactory.getMgramFactory().buildFlowControlMgram((byte)priority, m_ioChannel.getChannelId());
				m_ioChannel.writeIgnoreNetworkFailure(mgram, false);
			}
		}
		
		/// <summary>
		/// sends flow control mgrams for the receive queue
		/// </summary>
		internal class RecvQueueQuencher : IJIOQuencher
		{
			private JIOChannel m_ioChannel;

			internal RecvQueueQuencher(JIOChannel iochannel)
			{
				m_ioChannel = iochannel;
			}

			public void setMinEnqueuePriority(int priority)
			{
				IMgram mgram = MgramFactory.getMgramFactory().buildFlowControlMgram((byte)priority, m_ioChannel.getChannelId());
				m_ioChannel.writeIgnoreNetworkFailure(mgram, false);
			}
		}

		#endregion

	}
}
