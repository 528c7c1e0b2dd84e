/*
 * Holds one mgram as three parts: a static header byte array, a dynamic header and a payload. It
 * reads, writes, clones, protects and serializes that mgram. Parsing from a stream reads the
 * static header first and stops there for a session ack. Otherwise it builds a plain or secure
 * dynamic header and a payload whose class is chosen from the header's type, decrypting and
 * checking MACs when all security objects are supplied. The dynamic header and the payload can
 * each be held either as a parsed object or as raw cached bytes, and accessors call
 * createDynamicHeader or createPayload to parse the cache on first use. Clones may share the
 * static header array, so most setters that edit it call unprotectStaticHeader first, and most
 * members lock on the instance and rely on re-entrant monitors for nested calls.
 */
namespace Welrano.Client.Mgram.V26
{
	
    using StreamUtil = Welrano.Client.Util.StreamUtil;
	
    using ArrayUtil = Welrano.Client.Util.ArrayUtil;
	
	using LongHashTable = Welrano.Client.Util.LongHashTable;
	using IndexedList = Welrano.Client.Util.IndexedList;
	using MemoryUtil = Welrano.Client.Util.MemoryUtil;
	
	using IMessageProtection = Welrano.Client.Security.Cs.IMessageProtection;
	using CryptoInfoLinkedList = Welrano.Client.Security.Cs.CryptoInfoLinkedList;
	using IContains = Welrano.Client.Util.IContains;
	

	/// <summary> Mgrams.
	/// 
	/// Each mgram can be in one of 4 states:
	/// 
	/// UNINITIALIZED
	/// STATIC_HEADER_INITIALIZED
	/// DYNAMIC_HEADER_INITIALIZED
	/// PAYLOAD_INITIALIZED
	/// 
	/// </summary>
	public sealed partial class Mgram:System.ICloneable, IMgram, IContains, IMgramConverterHandle, IBrokerHandle, IJMSClientHandle
    {
		/// <summary>
		/// Every constructor runs these defaults first. The sender ID and the redirect ack target
		/// start at -1, and the session version starts from the configured default until a session
		/// ack or setSessionVer replaces it.
		/// </summary>
		private void  InitBlock()
		{
			m_status = UNINITIALIZED_STATUS;
			m_sessionVer = MgramConfig.SESSION_VER;
            m_redirectAckTarget = - 1;
            m_senderID = -1;
		}
		private const bool DEBUG_TRACE_DATA = false;
		/* doesn't change. it is still 8 */
		internal const int PROTECTED_HEADER_LEN = 8;
        /// <summary>
        /// Request/reply field values written into the static header by setRequestReplySend,
        /// setRequest and setRequestReplyReply.
        /// </summary>
        public const int RRS_SEND = 0;
        public const int RRS_REQUEST = 2;
        public const int RRS_REPLY = 3;
        internal const int AF_NONE = 0;
        internal const int AF_STRING = 1;
        internal const int AF_FIXED = 2;
        internal const int AF_VAR = 3;
		
		public static readonly byte CURR_VERSION = 26;
		
		/// <summary>
		/// Status codes held in m_status. The constructors set PAYLOAD_INITIALIZED whether or not
		/// any parts were built, and other values arrive only through setStatus.
		/// </summary>
		internal const int UNINITIALIZED_STATUS = 0;
		internal const int STATIC_HEADER_INITIALIZED = 1;
		internal const int DYNAMIC_HEADER_INITIALIZED = 2;
		internal const int PAYLOAD_INITIALIZED = 3;
		
		internal const int ID_LEN = 16;
		
		private int m_status;
		private IMgramStatusListener m_listener = null;
		/// <summary>
		/// Raw static header. While m_staticHeaderProtected is true it may be shared with another
		/// mgram, so it must be copied before any in-place write.
		/// </summary>
		private byte[] m_staticHeader = null;
		/// <summary>
		/// Parsed dynamic header. The setters and createDynamicHeader null whichever of this and
		/// m_dynamicHeaderCache is stale, so normally only one of the pair is live.
		/// </summary>
		private DynamicHeader m_dynamicHeader = null;
		private byte[] m_dynamicHeaderCache = null;
		/// <summary>
		/// The payload object and its raw-byte counterpart follow the same either-or rule as the
		/// dynamic header pair, with createPayload parsing the cache on demand.
		/// </summary>
		private Payload m_payload = null;
		private byte[] m_payloadCache = null;
		
		private long m_senderID;
		private long m_sequenceNumber; // used to provide priority-queue ordering
		
		/// <summary>
		/// Volatile, so that reads made without the instance lock, as in getFromDB and getFromLog,
		/// see the latest write from another thread.
		/// </summary>
		private volatile bool m_fromDb;
		private volatile object m_logEvent;
        private bool m_ack_noreply;
		
		/// <summary>
		/// The transaction publish id and sequence are kept in fields, not in the payload.
		/// serialize appends them after the payload, and unserialize restores them through
		/// setTxnPublish.
		/// </summary>
		private int m_txnpublish_tid;
		private int m_txnpublish_tidseq;
        private bool m_txnPublishFromLog;
		
        private bool m_batchedPublished = false;
        private long m_batchId = - 1;
		private bool m_dbSaveRequested;
		private bool m_dbSaved;
		
		/// <summary>
		/// Client IDs whose message headers are recorded as saved. The list is created on the first
		/// add and reset to null whenever it becomes empty.
		/// </summary>
		private IndexedList m_msgHeadersSaved = null;
		private byte m_sessionVer;
		
		/// <summary>
		/// True while the TTE value in the static header is still a relative time-to-live that
		/// convertTTE must turn into an absolute time.
		/// </summary>
		private bool m_isTTE_TTL = false;
		/// <summary>
		/// Cached absolute TTE in milliseconds since the Unix epoch. A value of 0 means not yet
		/// read, so convertTTE loads it from the header.
		/// </summary>
		private long m_tte = 0;
		
		private IMgram m_nextInTxn;
		
		/// <summary>
		/// Cached memory lengths of the dynamic header and the payload. A value of -1 means unknown
		/// and forces memoryLength to measure the part again.
		/// </summary>
		private int m_dynamicHeaderMemLen = - 1;
		private int m_payloadMemLen = - 1;
		/// <summary>
		/// When set, getEnqueuedSize returns m_enqueuedSize instead of computing memoryLength, and
		/// serialize writes the value after its flag.
		/// </summary>
		private bool m_enqueuedSizeSet = false;
		private int m_enqueuedSize;
		
		/// <summary>
		/// Copy-on-write flag for m_staticHeader. It is true when the array may be shared with
		/// another mgram made by protectedClone or shallowClone of a protected mgram.
		/// </summary>
		private bool m_staticHeaderProtected = false;
		
		private bool m_targeted = false;
		private bool m_fromRemoteBroker = false;
		private bool m_pushBackAck = false;
		
		private bool m_isJMSAsynchronous = false;
		
		private bool m_isPerMsgEncrypted = false;
			
		/// <summary>
		/// Estimated base object size. It is set once in the static constructor and added to every
		/// memoryLength result.
		/// </summary>
		internal static readonly int s_mgramMemSize;
		
		private string m_localQName;
		
		private long m_redirectAckTarget;
		
		// bug 15617: this table is used in place of the proxy recip list
		// so we don't allow new proxy recips to be one of the nodes in here
		// when we replace a node, we still add its proxy recips to this list
		// so even if we remove the node, we can still use this list to give
		// to any new proxy
		// the key is client ID of the receiver
		//
		// the value is the proxy node channel
		// this value is only for debugging purposes -- if we are debugging
		// and we see that the channels of the nodes in the table are offline,
		// it probably will indicate that the user needs to restart the mgram router
		// and redirect mgrams are stored on it.
		// 
		private LongHashTable m_proxyRecipsTable;
		
		/// <summary>
		/// Explicit tracked size. While it is unset, getTrackedSize falls back to serializedLength.
		/// </summary>
		private int m_trackedSize;
		private bool m_trackedSizeSet = false;
		/// <summary>
		/// Tracking number stored outside the payload, valid only after setDbTracking.
		/// getDbTracking prefers the payload's number for guaranteed mgrams.
		/// </summary>
		private bool m_dbTrackingSet = false;
		private long m_dbTracking;
		
		/// <summary>
		/// When true, isGuarenteed reads the static header's guaranteed bit inverted, and
		/// getGuarenteedTrackingNum returns m_dbTracking. correctGuarFormat rewrites the header bit
		/// and clears this flag; setGuarenteed and setReliable also clear it.
		/// </summary>
		private bool m_guarFormatIncorrect = false;
		
		/////
		
		internal void  setStatusListener(IMgramStatusListener listener)
		{
			m_listener = listener;
		}
		
		/// <summary>
		/// The array is used directly, not copied. The copy-on-write flag is cleared, so later
		/// setters write straight into this array.
		/// </summary>
		public void  setStaticHeader(byte[] staticHeader)
		{
			m_staticHeader = staticHeader;
			m_staticHeaderProtected = false;
		}
		
		/// <summary>
		/// Replacing the parsed header drops any raw cache, so the two forms never disagree.
		/// </summary>
		public void  setDynamicHeader(DynamicHeader dynamicHeader)
		{
			m_dynamicHeader = dynamicHeader;
			m_dynamicHeaderCache = null;
		}
		
		/// <summary>
		/// As in setDynamicHeader, the now stale raw payload bytes are dropped.
		/// </summary>
		public void  setPayload(Payload payload)
		{
			m_payload = payload;
			m_payloadCache = null;
		}
		
		public IBrokerHandle getBrokerHandle()
		{
			return this;
		}
		
		public bool getSecure()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.isSecure(m_staticHeader);
		}
		
		public bool getGuarenteedInternal()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.isGuarenteed(m_staticHeader);
		}
		
		/// <summary>
		/// Parses the dynamic header from cache if needed. For a secure mgram that holds only
		/// cached bytes, createDynamicHeader throws instead.
		/// </summary>
		public IMessageProtection getMessageProtection()
		{
			createDynamicHeader();
			return m_dynamicHeader.getMessageProtection();
		}
		
		public int getRequestReplyFieldType()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.getRequestReplyFieldType(m_staticHeader);
		}
		
		public bool getPostSV22()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.isPostSV22(m_staticHeader);
		}
		
		public long getSenderID()
		{
			return m_senderID;
		}
		
		public void  setSenderID(long value)
		{
			m_senderID = value;
		}
		
		public bool getTargeted()
		{
			return m_targeted;
		}
		
		public void  setTargeted(bool value)
		{
			m_targeted = value;
		}
		
		public long getRedirectAckTarget()
		{
			return m_redirectAckTarget;
		}
		
		public void  setRedirectAckTarget(long value)
		{
			m_redirectAckTarget = value;
		}
		
		public LongHashTable getProxyRecipsTable()
		{
			return m_proxyRecipsTable;
		}
		
		public void  setProxyRecipsTable(LongHashTable value)
		{
			m_proxyRecipsTable = value;
		}
		
		public bool getAckNoReply()
		{
			return m_ack_noreply;
		}
		
		public void  setAckNoReply(bool value)
		{
			m_ack_noreply = value;
		}
		
		public bool getFromDB()
		{
			return m_fromDb;
		}
		
		public void  setFromDB(bool value)
		{
			m_fromDb = value;
		}
		
		public bool getDBSaveRequested()
		{
			return m_dbSaveRequested;
		}
		
		public void  setDBSaveRequested(bool value)
		{
			m_dbSaveRequested = value;
		}
		
		public bool getDBSaved()
		{
			return m_dbSaved;
		}
		
		public void  setDBSaved(bool value)
		{
			m_dbSaved = value;
		}
		
		public string getLocalQueueName()
		{
			return m_localQName;
		}
		
		public void  setLocalQueueName(string value)
		{
			m_localQName = value;
		}
		
		public bool getSend()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.isSend(m_staticHeader);
		}
		
		/// <summary>
		/// Type code 2 counts directly. A batch defers to its payload, and an operation wrapping a
		/// guaranteed-format mgram defers to the first mgram in its list; every other type yields
		/// false.
		/// </summary>
		public bool isPubSub()
		{
			if (getType() == 2)
			{
				return true;
			}
			
			if (getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_BATCH)
			{
				createPayload();
				return m_payload.isPubSub();
			}
			
			return getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_OPERATION && getOperationHandle().getOperationType() == IOperationHandle_Fields.WRAPPED_GUAR_FORMAT_MGRAM && ((IMgram) getOperationHandle().getMgramList()[0]).isPubSub();
		}
		
		/// <summary>
		/// Mirrors isPubSub but tests type code 12, the same type that acknowledgeAndForward sets.
		/// </summary>
		public bool isPTP()
		{
			if (getType() == 12)
			{
				return true;
			}
			
			if (getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_BATCH)
			{
				createPayload();
				return m_payload.isPTP();
			}
			
			return getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_OPERATION && getOperationHandle().getOperationType() == IOperationHandle_Fields.WRAPPED_GUAR_FORMAT_MGRAM && ((IMgram) getOperationHandle().getMgramList()[0]).isPTP();
		}
		
		internal void  setTTE_TTL(bool value)
		{
			m_isTTE_TTL = value;
		}
		
		public bool getBatchedPublish()
		{
			return m_batchedPublished;
		}
		
		public void  setBatchedPublish(bool value)
		{
			m_batchedPublished = value;
		}
		
		public long getBatchId()
		{
			return m_batchId;
		}
		
		public void  setBatchId(long value)
		{
			m_batchId = value;
		}
		
		public int getTxnPublishTid()
		{
			return m_txnpublish_tid;
		}
		
		public int getTxnPublishTidSeqNo()
		{
			return m_txnpublish_tidseq;
		}
		
		public byte getSessionVersion()
		{
			return m_sessionVer;
		}
		
		public object getLogEvent()
		{
			return m_logEvent;
		}
		
		public void  setLogEvent(object value)
		{
			m_logEvent = value;
		}
		
		/// <summary>
		/// An mgram counts as coming from the log exactly when a log event object is attached, so
		/// setLogEvent(null) turns this false.
		/// </summary>
		public bool getFromLog()
		{
			return m_logEvent != null;
		}
		
		public int getStatus()
		{
			return m_status;
		}
		
		public void  setStatus(int value)
		{
			m_status = value;
		}
		
		/// <summary>
		/// Installs raw bytes and discards the parsed header, so the next accessor parses these
		/// bytes again through createDynamicHeader.
		/// </summary>
		public void  setDynamicHeaderCache(byte[] value)
		{
			m_dynamicHeaderCache = value;
			m_dynamicHeader = null;
		}
		
		public void  setPayloadCache(byte[] value)
		{
			m_payloadCache = value;
			m_payload = null;
		}
		
		public bool getFromRemoteBroker()
		{
			return m_fromRemoteBroker;
		}
		
		public void  setFromRemoteBroker(bool value)
		{
			m_fromRemoteBroker = value;
		}
		
		public bool getTranswelmezoPublish()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.isTxnPublish(m_staticHeader);
		}
		
		public bool getTxnPublishFromLog()
		{
			return m_txnPublishFromLog;
		}
		
		public void  setTxnPublishFromLog(bool value)
		{
			m_txnPublishFromLog = value;
		}
		
		/// <summary>
		/// The transaction end-of-file and save-point markers are recognized only by the negative
		/// type codes -2 and -3.
		/// </summary>
		public bool getTxnEOFMarker()
		{
			return getType() == -2;
		}
		
		public bool getTxnSavePointMarker()
		{
			return getType() == -3;
		}
		
		public IMgram getNextInTxn()
		{
			return m_nextInTxn;
		}
		
		public void  setNextInTxn(IMgram value)
		{
			m_nextInTxn = value;
		}
		
		/// <summary>
		/// Guaranteed mgrams always report a tracking number because it can come from the payload;
		/// other mgrams report one only after setDbTracking.
		/// </summary>
		public bool getDbTrackingSet()
		{
			return isGuarenteed() || m_dbTrackingSet;
		}
		
		/// <summary>
		/// Throws an assertion failure when no tracking number is available. Example: a reliable
		/// mgram after setDbTracking(7) returns 7, while a guaranteed mgram returns
		/// getGuarenteedTrackingNum.
		/// </summary>
		public long getDbTracking()
		{
			if (!getDbTrackingSet())
			{
				throw new Welrano.Client.Util.EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
			}
			
			if (!isGuarenteed())
			{
				return m_dbTracking;
			}
			
			return getGuarenteedTrackingNum();
		}
		
		public void  setDbTracking(long value)
		{
			m_dbTracking = value;
			m_dbTrackingSet = true;
		}
		
		public bool getGuarFormatIncorrect()
		{
			return m_guarFormatIncorrect;
		}
		
		public void  setGuarFormatIncorrect(bool value)
		{
			m_guarFormatIncorrect = value;
		}
		
		public bool getEnqueuedSizeSet()
		{
			return m_enqueuedSizeSet;
		}
		
		public IJMSClientHandle getJMSClientHandle()
		{
			return this;
		}
		
		public bool getJMSAsynchronous()
		{
			return m_isJMSAsynchronous;
		}
		
		public void  setJMSAsynchronous(bool value)
		{
			m_isJMSAsynchronous = value;
		}
		
		public bool isPerMsgEncrypted()
		{
			return m_isPerMsgEncrypted;
		}
		
		public void  setPerMsgEncrypted(bool value)
		{
			m_isPerMsgEncrypted = value;
		}
		
		/////
        
		/// <summary> Class Ctor
		/// 
		/// </summary>
		public Mgram(bool initialize)
		{
			InitBlock();
			m_listener = null;
			// With initialize true, the mgram gets a default static header plus a default dynamic
			// header and payload owned by this instance. With false, all three stay null until a
			// stream or the setters fill them.
			if (initialize)
			{
				m_staticHeader = Welrano.Client.Mgram.V26.StaticHeader.getDefaultByteArray();
				m_dynamicHeader = new DefaultDynamicHeader(this);
				m_payload = new DefaultPayload(this);
			}
			setStatus(PAYLOAD_INITIALIZED);
		}

        /// <summary>
        /// Parses a complete mgram from the given bytes through the stream overload without
        /// security objects, so a secure payload is read undecrypted.
        /// </summary>
        internal Mgram(byte[] value)
        {
            InitBlock();
            m_listener = null;
            initMgramFromStream(new System.IO.MemoryStream(value));
        } // Ends Method Ctor
		
		/// <summary>
		/// Copies every field by reference, so the new mgram shares the static header, the parsed
		/// parts and the caches with the source. The clone methods then replace whatever must not
		/// be shared.
		/// </summary>
		internal Mgram(Mgram m)
		{
			InitBlock();
			
			m_status = m.m_status;
			m_listener = m.m_listener;
			m_staticHeader = m.m_staticHeader;
			m_dynamicHeader = m.m_dynamicHeader;
			m_dynamicHeaderCache = m.m_dynamicHeaderCache;
			m_payload = m.m_payload;
			m_payloadCache = m.m_payloadCache;
			m_dynamicHeaderMemLen = m.m_dynamicHeaderMemLen;
			m_payloadMemLen = m.m_payloadMemLen;
			
			m_staticHeaderProtected = m.m_staticHeaderProtected;
			
			m_senderID = m.m_senderID;
			m_sequenceNumber = m.m_sequenceNumber;
			
			m_logEvent = m.m_logEvent;
			m_fromDb = m.m_fromDb;
			m_ack_noreply = m.m_ack_noreply;
			
			m_txnpublish_tid = m.m_txnpublish_tid;
			m_txnpublish_tidseq = m.m_txnpublish_tidseq;
			m_txnPublishFromLog = m.m_txnPublishFromLog;
			
			m_batchedPublished = m.m_batchedPublished;
			
			m_dbSaveRequested = m.m_dbSaveRequested;
			m_dbSaved = m.m_dbSaved;
			
			m_sessionVer = m.m_sessionVer;
			
			m_isTTE_TTL = m.m_isTTE_TTL;
			m_tte = m.m_tte;
			
			m_nextInTxn = m.m_nextInTxn;
			
			m_enqueuedSizeSet = m.m_enqueuedSizeSet;
			m_enqueuedSize = m.m_enqueuedSize;
			
			m_localQName = m.m_localQName;
			
			m_targeted = m.m_targeted;
			m_fromRemoteBroker = m.m_fromRemoteBroker;
			m_redirectAckTarget = m.m_redirectAckTarget;
			m_pushBackAck = m.m_pushBackAck;
			
			m_proxyRecipsTable = m.m_proxyRecipsTable;
			
			m_isJMSAsynchronous = m.m_isJMSAsynchronous;
			
			m_isPerMsgEncrypted = m.m_isPerMsgEncrypted;
			
			m_batchedPublished = m.m_batchedPublished;
			m_batchId = m.m_batchId;
			
			m_trackedSize = m.m_trackedSize;
			m_trackedSizeSet = m.m_trackedSizeSet;
			
			m_dbTrackingSet = m.m_dbTrackingSet;
			m_dbTracking = m.m_dbTracking;
			
			m_msgHeadersSaved = m.m_msgHeadersSaved;
			
			m_guarFormatIncorrect = m.m_guarFormatIncorrect;
		}
		
		
		// abstract methods of Cloneable interface
		public System.Object Clone()
		{
			// A deep copy made under the instance lock. Parts are cloned with the new mgram as
			// their owner and all byte arrays are copied, so the clone owns everything and its
			// copy-on-write flag can be cleared.
			lock (this)
			{
				Mgram clone = new Mgram(this);
				
				if (m_dynamicHeader != null)
					clone.m_dynamicHeader = (DynamicHeader) m_dynamicHeader.Clone(clone);
				if (m_payload != null)
					clone.m_payload = (Payload) m_payload.Clone(clone);
				
				if (m_staticHeader != null)
				{
					clone.m_staticHeader = new byte[m_staticHeader.Length];
					
					System.Array.Copy(m_staticHeader, 0, clone.m_staticHeader, 0, m_staticHeader.Length);
				} // Ends if
				
				if (m_dynamicHeaderCache != null)
				{
					clone.m_dynamicHeaderCache = new byte[m_dynamicHeaderCache.Length];
					
					System.Array.Copy(m_dynamicHeaderCache, 0, clone.m_dynamicHeaderCache, 0, m_dynamicHeaderCache.Length);
				} // Ends if
				
				if (m_payloadCache != null)
				{
					clone.m_payloadCache = new byte[m_payloadCache.Length];
					
					System.Array.Copy(m_payloadCache, 0, clone.m_payloadCache, 0, m_payloadCache.Length);
				} // Ends if
				
				// protected semantics
				clone.m_staticHeaderProtected = false;
				
				return clone;
			}
		} // Ends Method Clone
		
		/// <summary>
		/// Only the parsed parts are re-owned, through their own shallowClone. The static header
		/// array and any raw caches stay shared with the original, and the copy-on-write flag is
		/// copied as it is.
		/// </summary>
		public System.Object shallowClone()
		{
			lock (this)
			{
				Mgram clone = new Mgram(this);
				
				if (m_dynamicHeader != null)
					clone.m_dynamicHeader = (DynamicHeader) m_dynamicHeader.shallowClone(clone);
				if (m_payload != null)
					clone.m_payload = (Payload) m_payload.shallowClone(clone);
				
				return clone;
			}
		} // Ends Method shallowClone
		
		/// <summary> Protected clone. A protected copy does a lazy patch up of the copy to produce
		/// a new mgram. This feature is intended to be used within the severs
		/// written using this package. It causes a new mgram to be produced from
		/// the copied stream on demand from the clone.  The new mgram is deep clone.
		/// Changes to the new mgram are not reflected in the original. This method
		/// operates by calling protect on the current mgram and then performing a
		/// shallow clone method call.
		/// </summary>
		/// <returns> Cloned copy of the mgram.
		/// </returns>
		public System.Object protectedClone()
		{
			lock (this)
			{
				Mgram clone = new Mgram(this);
				
				// protected semantics
				clone.m_staticHeaderProtected = true;
				
				if (m_dynamicHeader != null)
					clone.m_dynamicHeader = (DynamicHeader) m_dynamicHeader.protectedClone(clone);
				
				if (m_payload != null)
					clone.m_payload = (Payload) m_payload.protectedClone(clone);
				
				// The original is protected as well because the clone shares its static header.
				// Without this, a later setter on the original would change the clone's header
				// too.
				protect();
				
				return clone;
			}
		} // Ends Method protectedClone
		
		/// <summary>
		/// Marks the static header as copy-on-write and asks each parsed part to protect itself; a
		/// part still held only as cached bytes is not touched.
		/// </summary>
		public void  protect()
		{
			lock (this)
			{
				m_staticHeaderProtected = true;
				
				if (m_dynamicHeader != null)
					m_dynamicHeader.protect();
				
				if (m_payload != null)
					m_payload.protect();
			}
		} // Ends Method protect
		
		/// <summary>
		/// Runs before in-place writes to the static header. If the array may be shared, a private
		/// copy replaces it and the flag clears, so later writes in the same mgram skip the copy; a
		/// null header only clears the flag.
		/// </summary>
		private void  unprotectStaticHeader()
		{
			// copy on write of the static header for protected mgrams
			if (m_staticHeaderProtected)
			{
				if (m_staticHeader != null)
				{
					byte[] tmpStaticHeader = new byte[m_staticHeader.Length];
					
					System.Array.Copy(m_staticHeader, 0, tmpStaticHeader, 0, m_staticHeader.Length);
					
					m_staticHeader = tmpStaticHeader;
				} // Ends if
				
				m_staticHeaderProtected = false;
			}
		} // Ends Method unprotectStaticHeader
		
		
        // for server handler use only
        // this is a private method if unprotectStaticHeader is
        // still protected, required if a copy write is tripped
        // when modifying a clone successor for the server handler
        public void unprotectSuccessor()
        {
            lock (this)
            {
                unprotectStaticHeader();
            }
        }

		/// <summary>
		/// Reads without security objects or counter, so the payload of a secure mgram is read
		/// without decryption or MAC checks.
		/// </summary>
		public void initMgramFromStream(System.IO.Stream inputStream)
		{
			initMgramFromStream(inputStream, null, null, null, false, null);
		} // Ends Method initMgramFromStream
		
		
		/// <summary> Initializes the mgram from an input stream.
		/// </summary>
		public void  initMgramFromStream(System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, bool tteTTLConvert, StreamUtilCounter sc)
		{
			if (sc != null)
			{
				sc.resetCounter();
			}
			// The static header must be read first, because its type decides whether anything
			// follows and which payload class is used. A session ack ends after the static header
			// and its optional session-version byte. Any counter is reset before reading begins.
			initStaticHeaderFromStream(inputStream, m_listener, tteTTLConvert);
			
			if (getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_SESSION_ACK)
				return ;
			
			initRemainingMgram(inputStream, sis, mp, csc, sc);
		} // Ends Method initMgramFromStream

		/// <summary>
		/// Same as the overload above, except that the caller has already taken the version byte
		/// from the stream and passes it in.
		/// </summary>
		public void  initMgramFromStream(sbyte version, System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, bool tteTTLConvert, StreamUtilCounter sc)
		{
			if (sc != null)
			{
				sc.resetCounter();
			}
			initStaticHeaderFromStream(version, inputStream, m_listener, tteTTLConvert);
			
			if (getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_SESSION_ACK)
				return ;
			
			initRemainingMgram(inputStream, sis, mp, csc, sc);
		} // Ends Method initMgramFromStream

        /// <summary>
        /// Non-secure variant. The dynamic header class still follows the header's secure bit but
        /// gets no protection object, and the payload is read as plain bytes.
        /// </summary>
        public void initMgramFromStreamNonSecure(sbyte version, System.IO.Stream inputStream, bool tteTTLConvert, StreamUtilCounter sc)
        {
            if (sc != null)
            {
                sc.resetCounter();
            }
            initStaticHeaderFromStream(version, inputStream, m_listener, tteTTLConvert);

            if (getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_SESSION_ACK)
                return;

            initRemainingMgramNonSecure(inputStream, sc);
        } // Ends Method initMgramFromStreamNonSecure
		
		//      params: input stream, session key, digest key and message key OR
		//              input stream, session key, digest key, message key and
		//              decrypt streamer

		private void  initRemainingMgram(System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, StreamUtilCounter sc)
		{
			bool isSecure = Welrano.Client.Mgram.V26.StaticHeader.isSecure(m_staticHeader);
			
			// The dynamic header must be read before the payload, because payload decryption and
			// MAC checks use its security byte, lengths, message key and digest.
			m_dynamicHeader = initDynamicHeaderFromStream(inputStream, isSecure, mp, this);
			
			m_payload = initPayloadFromStream(inputStream, sis, mp, csc, m_staticHeader, m_dynamicHeader, this, sc);
		}
		
		private void  initRemainingMgramNonSecure(System.IO.Stream inputStream, StreamUtilCounter sc)
		{
            bool isSecure = Welrano.Client.Mgram.V26.StaticHeader.isSecure(m_staticHeader);

            m_dynamicHeader = initDynamicHeaderFromStream(inputStream, isSecure, null, this);

            m_payload = initPayloadFromStream(inputStream, null, null, null, m_staticHeader, m_dynamicHeader, this, sc);
		}
		
		
		/// <summary> Initialize the static header from an input stream.
		/// </summary>
		/// <param name="inputStream">Input stream.
		/// </param>
		/// <exception cref="System.IO.IOException">If could not read static header from the input stream.
		/// </exception>
		private void  initStaticHeaderFromStream(System.IO.Stream inputStream, IMgramStatusListener ml, bool tteTTLConvert)
		{
			initStaticHeaderFromStream(- 1, inputStream, ml, tteTTLConvert);
		}

		/// <summary>
		/// A version of -1 means the first header byte is read from the stream. Any other value
		/// means the caller already consumed that byte, so byte 0 waits for setVersion and reading
		/// resumes at offset 1.
		/// </summary>
		private void  initStaticHeaderFromStream(sbyte version, System.IO.Stream inputStream, IMgramStatusListener ml, bool tteTTLConvert)
		{
			int offset = 0;
			int current_len = Welrano.Client.Mgram.V26.StaticHeader.getHeaderLen();
			
			m_staticHeader = new byte[current_len];
			
			
			// Fails fast with EMgramUnknownBufferSizeException unless 20 bytes are reported
			// available; this code reads exactly 20 static header bytes from the wire.
			if (!MgramUtil.checkIfAvailable(inputStream, 20))
			{
				throw new EMgramUnknownBufferSizeException("unknown buffer size");
			}
			
			if (version == - 1)
			{
				// The listener sees WAITING before the possibly blocking first-byte read, and
				// READ_FIRST_BYTE once that byte is in.
				if (ml != null)
					ml.setStatus(IMgramStatusListener_Fields.WAITING);
				
				Welrano.Client.Util.StreamUtil.readBytes(inputStream, m_staticHeader, offset, 1);

			} // Ends if
				
			offset += 1;
			
			// sill don't know good way to handle the end of a connection in the middle of a mgram
			
			if (ml != null)
				ml.setStatus(IMgramStatusListener_Fields.READ_FIRST_BYTE);
			
			// Reads the rest of the 20-byte header; with offset already at 1, that is 19 bytes.
			Welrano.Client.Util.StreamUtil.readBytes(inputStream, m_staticHeader, offset, 20 - offset);
			
			
			if (version != - 1)
			{
				Welrano.Client.Mgram.V26.StaticHeader.setVersion((byte) version, m_staticHeader);
			}
			
			// Only session acks are exempt from the version check. Any other mgram whose version
			// byte differs from CURR_VERSION throws EMgramVersionMismatch carrying the version
			// that was read.
			if (Welrano.Client.Mgram.V26.StaticHeader.getType(m_staticHeader) != Welrano.Client.Mgram.V26.StaticHeader.MGRAM_SESSION_ACK && Welrano.Client.Mgram.V26.StaticHeader.getVersion(m_staticHeader) != CURR_VERSION)
			{
				throw new EMgramVersionMismatch(Welrano.Client.Mgram.V26.StaticHeader.getVersion(m_staticHeader));
			}
			
			// implicit contract: if the static header flags say the mgram type
			// is a session ack, but there is no data to follow, we will just
			// leave it in cache

			if (Welrano.Client.Mgram.V26.StaticHeader.getType(m_staticHeader) == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_SESSION_ACK)
			{
				// A session ack flagged with a session version is followed by one extra byte, the
				// version itself, which writeStaticHeaderToStream writes in the same place.
				if (Welrano.Client.Mgram.V26.StaticHeader.hasSessionVer(m_staticHeader))
				{
					if (MgramUtil.checkIfAvailable(inputStream, 1))
					{
						m_sessionVer = Welrano.Client.Util.StreamUtil.readByte(inputStream);
					}
					else
					{
						throw new EMgramUnknownBufferSizeException("unknown buffer size");
					}
				} // Ends if
				
				return ;
			} // Ends if
			
			// When converting, a relative TTE is made absolute. Example: a TTE field of 5000 read
			// when 1,000,000 ms have passed since the Unix epoch becomes 1,005,000, and the mgram
			// is marked as holding an absolute time.
			if (Welrano.Client.Mgram.V26.StaticHeader.hasTTE(m_staticHeader))
			{
				if (tteTTLConvert)
				{
					long tte = Welrano.Client.Mgram.V26.StaticHeader.getTTE(m_staticHeader);
					System.DateTime dt = System.DateTime.UtcNow;
					System.DateTime dt1 = new System.DateTime(1970, 1, 1);
					System.TimeSpan span = dt.Subtract(dt1);
					double totalMilliSeconds = span.TotalMilliseconds;

					tte += (long)totalMilliSeconds;
					Welrano.Client.Mgram.V26.StaticHeader.setTTE(tte, m_staticHeader);
					
					m_isTTE_TTL = false;
				} // Ends if
			} // Ends if
		} // Ends Method initStaticHeaderFromStream
		
		
		/// <summary>
		/// The header class is picked from the static header's secure bit. A secure header keeps
		/// the given protection object, which may be null when the caller reads without security.
		/// </summary>
		public static DynamicHeader initDynamicHeaderFromStream(System.IO.Stream inputStream, bool isSecure, IMessageProtection mp, Mgram m)
		{
			DynamicHeader dynamicHeader = null;
			
			if (isSecure)
			{
				dynamicHeader = new SecureDynamicHeader(m, mp);
				
				dynamicHeader.initDynamicHeaderFromStream(inputStream);
			}
			else
			{
				dynamicHeader = new DefaultDynamicHeader(m);
				
				dynamicHeader.initDynamicHeaderFromStream(inputStream);
			} // Ends if/else
			
			return dynamicHeader;
		}
		
		private Payload getPayloadObject(byte type)
		{
			return Welrano.Client.Mgram.V26.MgramCreator.getPayloadObject(type, this);
		}
		
		/// <summary>
		/// Pre-secure data is always read from the raw stream. The rest is decrypted and
		/// MAC-checked only when the header is secure and all of sis, mp and csc are given;
		/// otherwise it is read as plain bytes.
		/// </summary>
		public static Payload initPayloadFromStream(System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, byte[] staticHeader, DynamicHeader dh, Mgram m, StreamUtilCounter sc)
		{
			Payload payload = Welrano.Client.Mgram.V26.MgramCreator.getPayloadObject(Welrano.Client.Mgram.V26.StaticHeader.getType(staticHeader), m);
			
			payload.readPreSecureData(inputStream);
			
			if (Welrano.Client.Mgram.V26.StaticHeader.isSecure(staticHeader) && sis != null && mp != null && csc != null)
			{
				decryptSecurePayload(inputStream, dh, payload, sis, mp, csc, sc);
				
				verifyMacs(mp, csc, staticHeader, dh, payload);
			}
			else
			{
				payload.initPayloadFromStream(inputStream, sc);
			} // Ends if/else
			
			return payload;
		}
		
		
		
		
		/// <summary>
		/// Chooses where the payload bytes come from using the dynamic header's security byte. With
		/// a message-key digest or header MAC, the encrypted message key is first decrypted with
		/// the session key and stored back in clear, which verifyMacs needs afterwards. If
		/// message-key encryption is also set, the payload is read through the decrypting stream;
		/// otherwise session-key encryption reads through that stream with the session key, and
		/// anything else reads plain bytes.
		/// </summary>
		private static Payload decryptSecurePayload(System.IO.Stream inputStream, DynamicHeader dh, Payload p, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, StreamUtilCounter sc)
		{
			csc.getSessionKey(); // trigger session key negotiation -- must happen here 
			byte security = dh.getSecurity();
			if (Welrano.Client.Mgram.SecurityLogic.isMKeyDigest(security) || Welrano.Client.Mgram.SecurityLogic.isMKeyMacHeader(security))
			{
				// decrypt message key
				int messageKeyLen = mp.getSecretKeyLength();
				byte[] clearMessageKey = new byte[messageKeyLen];
				byte[] encMessageKey = dh.getMessageKey();
				mp.decryptWithSessionKey(encMessageKey, 0, encMessageKey.Length, clearMessageKey, 0);
				
				dh.setMessageKey(clearMessageKey);
				
				if (Welrano.Client.Mgram.SecurityLogic.isMKeyEncryption(security))
				{
					int clearMkeyLen = dh.getMessageKey().Length;
					byte[] clearMkey = new byte[clearMkeyLen];
					// The decrypting stream gets its own copy of the clear key rather than the
					// header's array.
					System.Array.Copy(dh.getMessageKey(), 0, clearMkey, 0, clearMkeyLen);
					
					sis.setMessageKey(clearMkey);
					// The decrypting stream is told to expect the payload plus padding. Example: a
					// message length of 100 with a pad of 12 means 112 encrypted bytes.
					sis.bytesExpected(dh.getMessageLength() + dh.getMessagePad());
					System.IO.Stream decryptStream = sis.getInputStream();
					p.initPayloadFromStream(decryptStream, sc);
					return p;
				} // Ends if
			} // Ends if
			else  // use or decrypt with session key
			if (Welrano.Client.Mgram.SecurityLogic.isSKeyEncryption(security))
			{
				sis.useSessionKey();
				sis.bytesExpected(dh.getMessageLength() + dh.getMessagePad());
				p.initPayloadFromStream(sis.getInputStream(), sc);
				return p;
			} // Ends else-if
			
			// Reached for secure payloads that are not encrypted, including the message-key digest
			// case without message-key encryption, which falls out of the first branch.
			p.initPayloadFromStream(inputStream, sc);
			
			return p;
		}
		
		
		/// <summary>
		/// Runs after decryptSecurePayload, so any message key is already in clear. The checks
		/// exclude each other and are tried in this order: session-key digest over the payload's
		/// MAC info list with the context's digest key, message-key digest over the same list with
		/// the message key, then message-key MAC over the first PROTECTED_HEADER_LEN static header
		/// bytes. A mismatch throws EIntegrityCompromised, and a security byte with none of these
		/// flags is not checked.
		/// </summary>
		private static void  verifyMacs(IMessageProtection mp, SecurityContext csc, byte[] staticHeader, DynamicHeader dh, Payload p)
		{
			CryptoInfoLinkedList cil = null;
			byte securityByte = dh.getSecurity();
			
			if (Welrano.Client.Mgram.SecurityLogic.isSKeyDigest(securityByte) || Welrano.Client.Mgram.SecurityLogic.isMKeyDigest(securityByte))
			{
				cil = createMacInfoLinkedList(p);
			} // Ends if
			
			if (Welrano.Client.Mgram.SecurityLogic.isSKeyDigest(securityByte))
			{
				byte[] digestKey = csc.getDigestKey();
				
				bool goodmac = mp.verifyMac(digestKey, 0, digestKey.Length, cil, dh.getDigest(), 0, dh.getDigest().Length);
				
				if (!goodmac)
				{
					throw new Welrano.Client.SonicSystem.EIntegrityCompromised();
				} // Ends if
			}
			else if (Welrano.Client.Mgram.SecurityLogic.isMKeyDigest(securityByte))
			{
				bool goodmac = mp.verifyMac(dh.getMessageKey(), 0, dh.getMessageKey().Length, cil, dh.getDigest(), 0, dh.getDigest().Length);
				
				if (!goodmac)
				{
					throw new Welrano.Client.SonicSystem.EIntegrityCompromised();
				} // Ends if
			}
			else if (Welrano.Client.Mgram.SecurityLogic.isMKeyMacHeader(securityByte))
			{
				bool goodmac = mp.verifyMac(dh.getMessageKey(), 0, dh.getMessageKey().Length, staticHeader, 0, PROTECTED_HEADER_LEN, dh.getDigest(), 0, dh.getDigest().Length);
				
				if (!goodmac)
				{
					throw new Welrano.Client.SonicSystem.EIntegrityCompromised();
				} // Ends if
			} // Ends if
		}
		
		// no verification because not used, no decryption nessesary
		// since this outgoing
		
		public byte[] calculateMac(byte[] key, IMessageProtection mp)
		{
			// Parses the payload if needed, builds its MAC info list and MACs it with the given
			// key into a buffer of the protection's hash size.
			lock (this)
			{
				createPayload();
				
				CryptoInfoLinkedList cil = createMacInfoLinkedList(m_payload);
				
				// The protection object is locked while in use, so mgrams sharing one protection
				// instance take turns with it.
				lock (mp)
				{
					byte[] mac = new byte[mp.getHashSize()];
					
					mp.mac(key, 0, key.Length,
					cil,
					mac,
					0,
					mac.Length);

					return mac;
				}
			}
		} // Ends Method calculateMac
		
		
		
		/// <summary>
		/// Stores in the dynamic header how much padding the cipher adds. Example: a 100-byte
		/// payload whose cipher output size is 112 gets a pad of 12, and protections that need no
		/// padding get 0.
		/// </summary>
		public void  recalculatePad(IMessageProtection mp)
		{
			lock (this)
			{
				// first create payload to determine payloadLength and then create
				// dynamic header for getMessageLength call.
				
				if (mp.needsPadding())
				{
					createPayload();
					
					int payloadLength = m_payload.length();
					
					// depending on encryption algorithm input and output sizes may differ
					// padding needed for proper decryption
					// OutputSize <= InputSize
					//
					// encryption encApplies padding and decrypting removes it.
					// round up to the nearest interval
					int outputSize = mp.getOutputSize(payloadLength);
					
					createDynamicHeader();
					
					m_dynamicHeader.setMessagePad(outputSize - payloadLength);
				}
				else
				{
					createPayload();
					createDynamicHeader();
					
					m_dynamicHeader.setMessagePad(0);
				} // Ends if/else						
			}
		} // Ends method recalculatePad
		
		private static CryptoInfoLinkedList createMacInfoLinkedList(Payload p)
		{
			return p.createMacInfoLinkedList();
		}
		
		/// <summary>
		/// Each handle getter below parses the payload first if only raw bytes are held, then
		/// delegates to the payload under the instance lock.
		/// </summary>
		public IQueueFlowControlHandle getQueueFlowControlHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getQueueFlowControlHandle();
			}
		}
		
		public IFlowControlHandle getFlowControlHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getFlowControlHandle();
			}
		}
		
		public IAckHandle getAckHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getAckHandle();
			}
		}
		
		public IWindowAckHandle getWindowAckHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getWindowAckHandle();
			}
		}
		
		public IAckListHandle getAckListHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getAckListHandle();
			}
		}
		
		public IFailoverStatusNotificationHandle getFailoverStatusNotificationHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getFailoverStatusNotificationHandle();
			}
		}
		
		public IIDRHandle getIDRHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getIDRHandle();
			}
		}
		
		public IConnectionSyncHandle getConnectionSyncHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getConnectionSyncHandle();
			}
		}
		
		public ITXNRequestHandle getTXNRequestHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getTXNRequestHandle();
			}
		}
		
		public IExtendedTXNRequestHandle getExtendedTXNRequestHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getExtendedTXNRequestHandle();
			}
		}
		
		public IErrorHandle getErrorHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getErrorHandle();
			}
		}
		
		////
		
        public IMgramConverterHandle getMgramConverterHandle()
        {
            return this;
        }
		
		////
		
		public IStateEventHandle getStateEventHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getStateEventHandle();
			}
		}
		
		////
		
		public IRoutingHandle getRoutingHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getRoutingHandle();
			}
		}
		
		////
		
		public IReplicatedMgramHandle getReplicatedMgramHandle()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getReplicatedMgramHandle();
			}
		}
		
		////
        
        public bool supportsRouting()
        {
            lock (this)
            {
                createPayload();
                return m_payload.supportsRouting();
            }
        }
        
        /// <summary>
        /// Only operation and batch mgrams carry child mgrams. memoryLength, networkLength,
        /// serializedLength and the MAC methods add the children in through getOperationHandle.
        /// </summary>
        public bool supportsOperationHandle()
        {
            if ((getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_OPERATION) || (getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_BATCH))
            {
                return true;
            } // Ends if
            
            return false;
        } // Ends Method supportsOperationHandle
                
		public IDynamicHeader getInternalDynamicHeader()
		{
			lock (this)
			{
				createDynamicHeader();
				
				return m_dynamicHeader;
			}
		}
		
		public byte[] getInternalStaticHeader()
		{
			return m_staticHeader;
		}
		
		public IPayload getInternalPayload()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload;
			}
		}
        
        /*	Guaranteeds
        */
        
        public bool isGuarenteed()
        {
            // The header bit is inverted while m_guarFormatIncorrect is set. Example: a bit of
            // false with the flag set reports guaranteed.
            bool temp = Welrano.Client.Mgram.V26.StaticHeader.isGuarenteed(m_staticHeader);
            
            if (m_guarFormatIncorrect)
            {
                temp = ! temp;
            }
            
            return temp;
        } // Ends Method isGuarenteed
		
		/// <summary>
		/// With the guaranteed format flagged incorrect, the number stored by setDbTracking is
		/// returned instead of the payload's number.
		/// </summary>
		public long getGuarenteedTrackingNum()
		{
			lock (this)
			{
				createPayload();
				
				if (m_guarFormatIncorrect)
				{
					return m_dbTracking;
				} // Ends if
				
				return m_payload.getGuarenteedTrackingNum();
			}
		}
		
		/// <summary> Sets the guarenteed successor bit in the header.
		/// 
		/// </summary>
		/// <param name="value"> True or false.
		/// 
		/// </param>
		public void  setSuccessor(bool value)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setSucessor(value, m_staticHeader);
			}
		}
		
		public byte getSecurity()
		{
			lock (this)
			{
				createDynamicHeader();
				
				return m_dynamicHeader.getSecurity();
			}
		}
		
		public int getMessageLength()
		{
			createDynamicHeader();
			
			return m_dynamicHeader.getMessageLength();
		}
		
		public int getBodyLength()
		{
			createPayload();
			
			return m_payload.getBodyLength();
		}
		
		public int getMessagePad()
		{
			lock (this)
			{
				createDynamicHeader();
				
				return m_dynamicHeader.getMessagePad();
			}
		}
		
		public byte[] getMessageKey()
		{
			lock (this)
			{
				createDynamicHeader();
				
				return m_dynamicHeader.getMessageKey();
			}
		}
		
		public int getDestinationAddressFormat()
		{
			lock (this)
			{
				return Welrano.Client.Mgram.V26.StaticHeader.getDestinationAddressFormat(m_staticHeader);
			}
		}
		
		// same as other address methods
		public byte[] getDestinationAddress()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload.getDestinationAddress();
			}
		}
		
		public void  setDestinationAddress(byte[] address)
		{
			lock (this)
			{
				createPayload();
				
				m_payload.setDestinationAddress(address);
			}
		}
		
		/// <summary>
		/// Writes only when the format actually changes, so a no-op call on a protected mgram does
		/// not copy the shared header.
		/// </summary>
		public void  setDestinationAddressFormat(int daf)
		{
			lock (this)
			{
				if (Welrano.Client.Mgram.V26.StaticHeader.getDestinationAddressFormat(m_staticHeader) != daf)
				{
					unprotectStaticHeader();
					
					Welrano.Client.Mgram.V26.StaticHeader.setDestinationAddressFormat(daf, m_staticHeader);
				}
			}
		}
		
		public sbyte getType()
		{
			//not syncing here for performance optimization. This method is called many
			//times when transferring mgrams
			
			return (sbyte) Welrano.Client.Mgram.V26.StaticHeader.getType(m_staticHeader);
		}
		
		/// <summary>
		/// A batch keeps its batch type in the static header and records the new type in the
		/// payload instead, so getType still returns the batch code afterwards.
		/// </summary>
		public void  setType(sbyte type)
		{
			lock (this)
			{
				if (getType() != Welrano.Client.Mgram.V26.StaticHeader.MGRAM_BATCH)
				{
					unprotectStaticHeader();
					
					Welrano.Client.Mgram.V26.StaticHeader.setType((byte) type, m_staticHeader);
				}
				else
				{
					createPayload();
					
					m_payload.setType((byte) type);
				} // Ends else
			}
		} // Ends Method setType

		// synchronize all header flags
		public void  sync()
		{
			// protocol buffers sync before writing to stream
			lock (this)
			{
				// The static header is made private before the parts sync, so any flag written
				// during syncing lands in this mgram's own copy. Because memoryLength,
				// serializedLength and serialize call sync, they can also copy a shared header.
				unprotectStaticHeader();
				if (m_dynamicHeader != null)
					m_dynamicHeader.sync();
				if (m_payload != null)
					m_payload.sync();
			}
		}
		
		// packages for friends
		internal void  resetCachedPayloadMemLen()
		{
			m_payloadMemLen = - 1;
		}

		internal void  resetCachedDynamicHeaderMemLen()
		{
			m_dynamicHeaderMemLen = - 1;
		}
		
        
        
        
		/// <summary> Determines whether or not this mgram has transaction information.
		/// </summary>
		/// <returns> True if transaction is requested otherwise false.
		/// </returns>
		public bool hasTxn()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.hasTxn(m_staticHeader);
		}
		
		public int getChannel()
		{
			lock (this)
			{
				return Welrano.Client.Mgram.V26.StaticHeader.getChannel(m_staticHeader);
			}
		}
		
		public void  setChannel(int channel)
		{
			lock (this)
			{
				unprotectStaticHeader();
				Welrano.Client.Mgram.V26.StaticHeader.setChannel(channel, m_staticHeader);
			}
		}
		
		public bool hasSessionVer()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.hasSessionVer(m_staticHeader);
		}
		
		/// <summary> sets version flag and version on static header.
		/// </summary>
		/// <param name="version">The session protocol version.
		/// 
		/// </param>
		public void  setSessionVer(byte version)
		{
			lock (this)
			{
				// Keeps the field and the header flag in step. The field is what
				// writeStaticHeaderToStream emits after a session ack.
				m_sessionVer = version;
				Welrano.Client.Mgram.V26.StaticHeader.setSessionVer(version, m_staticHeader);
			}
		}
		
		
		////
		
		public bool wasDBSaved()
		{
			return m_dbSaved;
		}
		
		/// <summary>
		/// The list is created on first use, and the cid serves as both key and value, so a cid
		/// already present is not added again.
		/// </summary>
		public void  addMsgHeaderSaved(long cid)
		{
			if (m_msgHeadersSaved == null)
			{
				m_msgHeadersSaved = new IndexedList();
			} // Ends if
			
			m_msgHeadersSaved.appendNoDup(cid, cid);
		}
		
		public void  addMsgHeadersSaved(long[] cids)
		{
			//doesn't check against addMsgHeaderSaved if the cid was previously
			//added.  This will cause IndexedList to not add it again.
			for (int i = 0; i < cids.Length; ++i)
			{
				addMsgHeaderSaved(cids[i]);
			} // Ends for-next interations
		}
		
		public bool isMsgHeaderSaved(long cid)
		{
			return (m_msgHeadersSaved != null && m_msgHeadersSaved.get(cid) != null);
		}
		
		public void  clearMsgHeader(long cid)
		{
			if (m_msgHeadersSaved != null)
			{
				m_msgHeadersSaved.remove(cid);
				
				// The list is dropped once empty, so isMsgHeaderSaved returns to its initial null
				// check.
				if (m_msgHeadersSaved.count() == 0)
				{
					m_msgHeadersSaved = null;
				} // Ends if
			} // Ends if
		}
		
		/// <summary> checks whether or not the mgram is a reply.
		/// </summary>
		/// <returns> True if it is otherwise false.
		/// </returns>
		public bool isReply()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.isReply(m_staticHeader);
		}
		
		/// <summary> checks whether or not the mgram is a request.
		/// </summary>
		/// <returns> True if it is otherwise false.
		/// </returns>
		public bool isRequest()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.isRequest(m_staticHeader);
		}
		
		/// <summary> Get the priority of this mgram
		/// </summary>
		public byte getPriority()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.getPriority(m_staticHeader);
		}

		public int getRouteLimit()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.getRouteLimit(m_staticHeader);
		}

		
		public void  setRouteLimit(int routeLimit)
		{
			lock (this)
			{
				unprotectStaticHeader();
				Welrano.Client.Mgram.V26.StaticHeader.setRouteLimit(routeLimit, m_staticHeader);
			}
		}

		/// <summary> checks whether this mgram is a successor.
		/// </summary>
		/// <returns> True if this mgram is a successor. False if this mgram is the
		/// primary mgram.
		/// </returns>
		public bool isSuccessor()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.isSucessor(m_staticHeader);
		}
		
		/* JMS Specific chunk
		*/
		
		public bool isJMSPersistent()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.isJMSPersistent(m_staticHeader);
		}
		
        //BUG#:15551
        public int getReplyPriority()
        {
            lock (this)
            {
                createPayload();
                return m_payload.getReplyPriority();
            }
        } // Ends Method getReplyPriority

		public void setReplyPriority(int priority)
        {
            lock (this)
            {
                createPayload();
                m_payload.setReplyPriority(priority);
            }
        } // Ends Method setReplyPriority

		public bool isTTE()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.hasTTE(m_staticHeader);
		}
		
		/// <summary>
		/// Resolves any pending relative TTE through convertTTE before returning, so the result is
		/// absolute, in milliseconds since the Unix epoch.
		/// </summary>
		public long getTTE()
		{
			lock (this)
			{
				convertTTE();
				return m_tte;
			}
		}

		
		
		/// <summary>
		/// Reloads the TTE from the header when none is cached or when it is still relative. A
		/// relative value gets the current epoch milliseconds added and is written back; for
		/// example, a TTL of 30000 at 2,000,000 ms gives 2,030,000. Without the TTE flag nothing
		/// changes.
		/// </summary>
		private void  convertTTE()
		{
			lock (this)
			{
				bool hasTTE = Welrano.Client.Mgram.V26.StaticHeader.hasTTE(m_staticHeader);
				
				if ((hasTTE == true && m_tte == 0) || (hasTTE == true && m_isTTE_TTL))
				{
					m_tte = Welrano.Client.Mgram.V26.StaticHeader.getTTE(m_staticHeader);
					
					if (m_isTTE_TTL)
					{
						System.DateTime dt = System.DateTime.UtcNow;
						System.DateTime dt1 = new System.DateTime(1970, 1, 1);

						System.TimeSpan span = dt.Subtract(dt1);

						double totalMilliSeconds = span.TotalMilliseconds;

						m_tte += (long)totalMilliSeconds;
						m_isTTE_TTL = false;
						
						Welrano.Client.Mgram.V26.StaticHeader.setTTE(m_tte, m_staticHeader);
					} // Ends if
				} // Ends if
			}
		}
		
		/// <summary>
		/// Sets an absolute time in both the header and the cache and clears the relative marker,
		/// so convertTTE will not add the clock again.
		/// </summary>
		public void  setTTE(long time)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setTTE(time, m_staticHeader);
				
				m_tte = time;
				m_isTTE_TTL = false;
			}
		}
		
		public void  removeTTE()
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				// by convention, the static header TTE flag is
				// unset and TTE removes the actual static header
				// TTE time
				Welrano.Client.Mgram.V26.StaticHeader.enableTTE(false, m_staticHeader);
				
				// Clearing the cache means that a TTE enabled again later is reloaded from the
				// header by convertTTE.
				m_tte = 0;
			}
		}
		
		public void  setDiscardable(bool value)
		{
			lock (this)
			{
				if (value != isDiscardable())
				{
					unprotectStaticHeader();
					
					Welrano.Client.Mgram.V26.StaticHeader.setDiscardable(value, m_staticHeader);
				} // Ends if
			}
		} // Ends method setDiscardable
		
		public bool isDiscardable()
		{
			return (Welrano.Client.Mgram.V26.StaticHeader.isDiscardable(m_staticHeader));
		}

		
		public void  setJMSPersistent(bool value)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setJMSPersistent(value, m_staticHeader);
			}
		}
		
		// security methods. setting sets the dynamic header accordingly
		
		// the security byte is caller generated
		public void  setSecurityAttribute(byte value)
		{
			lock (this)
			{
				createDynamicHeader();
				
				m_dynamicHeader.setSecurityAttributeByte(value);
			}
		}
		
		/// <summary>
		/// Order matters here. createDynamicHeader refuses to parse cached bytes once the mgram is
		/// marked secure, so the header is materialized while still non-secure; only then is the
		/// flag set and the header converted to its secure form with the given protection.
		/// </summary>
		public void  setMgramSecure(IMessageProtection mp)
		{
			lock (this)
			{
				unprotectStaticHeader();

				createDynamicHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setMgramSecure(true, m_staticHeader);
				
				createDynamicHeader();
				m_dynamicHeader = m_dynamicHeader.getSecureDynamicHeader(mp);
			}
		}
		
		public void  setMessageKey(byte[] messageKey)
		{
			lock (this)
			{
				createDynamicHeader();
				m_dynamicHeader.setMessageKey(messageKey);
			}
		}
		
		// when setting mgram non secure the header casting is forceful.
		// one of the purposes of this routine is to reset dynamic headers info
		// because we cast it to something. a cast from byte[] to DefaultDynamicHeader
		// will reset the length to 0
		
		// dynamic header, security set, security flag set
		
		public void  setMgramNonSecure()
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				// createDynamicHeader must be called first to determine which dyn hdr
				// cast the header is using SecureDynamicHeader to imply the static
				// header. cascade works only if correct STATIC will not sync incorrectly
				createDynamicHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setMgramSecure(false, m_staticHeader);
				
				// The second call is a no-op once the header exists; the header is then converted
				// to its non-secure form.
				createDynamicHeader();
				m_dynamicHeader = m_dynamicHeader.getNonSecureDynamicHeader();
			}
		}
		
		//// security
		
		
		
		
		public void  setPriority(byte value)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setPriority(value, m_staticHeader);
			}
		}


		public bool hasSubject()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload.hasSubject();
			}
		}
		
		public string getSubject()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload.getSubject();
			}
		}
		
		public void  setSubject(System.String subject)
		{
			lock (this)
			{
				createPayload();
				
				m_payload.setSubject(subject);
			}
		}
		
		public bool hasBody()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload.hasBody();
			}
		}
		
		/// <summary>
		/// A null body is passed on with length 0.
		/// </summary>
		public void  setBody(byte[] body)
		{
			if (body != null)
				setBody(body, body.Length);
			else
				setBody(body, 0);
		}
		
		public void  setBody(byte[] body, int length)
		{
			lock (this)
			{
				createPayload();
				
				m_payload.setBody(body, length);
			}
		}
		
		/// <summary>
		/// Uses the parsed payload's length when present, else the raw cache length, without
		/// parsing the cache.
		/// </summary>
		public int getPayloadLength()
		{
			int length;
			
            lock (this)
            {
                if (m_payload != null)
                    length = m_payload.length();
                else
                    length = m_payloadCache.Length;
                
                return length;
            }
		}
		
		public void  setSidebandData(ISidebandData sd)
		{
			lock (this)
			{
				createPayload();
				m_payload.setSidebandData(sd);
			}
		}
		
		public ISidebandData getSidebandData()
		{
			lock (this)
			{
				createPayload();
				return m_payload.getSidebandData();
			}
		}
		
		public ISidebandData getSidebandDataReadOnly()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload.getSidebandDataReadOnly();
			}
		}
		
		public bool hasSidebandData()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload.hasSidebandData();
			}
		}
		
		public void  createSidebandDataIfNeeded()
		{
			lock (this)
			{
				createPayload();
				m_payload.createSidebandDataIfNeeded();
			}
		}
		
		public string getRouting()
		{
			string value;
			
			lock (this)
			{
				value = getRoutingHandle().getRouting();
			}
			
			return value;
		}
		
		/// <summary>
		/// True only when the routing names some other node: non-null, non-empty and different from
		/// localNodeName. Example: routing "A" with local node "B" is remote, while an empty
		/// routing never is.
		/// </summary>
		public bool forRemoteNode(System.String localNodeName)
		{
			lock (this)
			{
				string itsRouting = getRouting();
				if (itsRouting != null && (!itsRouting.Equals(localNodeName)) && !itsRouting.Equals(""))
					return true;
				else
					return false;
			}
		}
		
		public byte[] getRawBody()
		{
			byte[] value;
			
			lock (this)
			{
				createPayload();
				
				value = m_payload.getRawBodyBuffer();
			}
			
			return value;
		}
		
		public bool hasID()
		{
			return Welrano.Client.Mgram.V26.StaticHeader.hasID(m_staticHeader);
		}
		
		/// <summary>
		/// The header's ID flag and the payload's ID bytes are set together under one lock.
		/// </summary>
		public void  setID(byte[] value)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				createPayload();
				
				Welrano.Client.Mgram.V26.StaticHeader.enableID(m_staticHeader);
				
				m_payload.setID(value);
			}
		}
		
		public byte[] getID()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload.getID();
			}
		}
		
		public long getSequenceNumber()
		{
			lock (this)
			{
				return m_sequenceNumber;
			}
		}
		
		public void  setSequenceNumber(long sequence_number)
		{
			m_sequenceNumber = sequence_number;
		}
		
		public void  clearID()
		{
			lock (this)
			{
				createPayload();
				
				m_payload.clearID();
			}
		}
		
		/// <summary>
		/// Addresses are cleared in both the static header and the payload.
		/// </summary>
		public void  clearAddresses()
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				createPayload();
				Welrano.Client.Mgram.V26.StaticHeader.clearAddresses(m_staticHeader);
				m_payload.clearAddresses();
			}
		}
		
		public void  setRequestReplySend()
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setRequestReplyType(RRS_SEND, m_staticHeader);
			}
		}
		
		public void  setRequestReplyReply()
		{
			lock (this)
			{
				unprotectStaticHeader();

				Welrano.Client.Mgram.V26.StaticHeader.setRequestReplyType(RRS_REPLY, m_staticHeader);
			}
		}
		
		/// <summary>
		/// The wrong-format flag is reset before the header bit is set, so isGuarenteed afterwards
		/// reports the bit exactly as written.
		/// </summary>
		public void  setGuarenteed(long tracking)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				createPayload();
				
				m_guarFormatIncorrect = false;
				
				Welrano.Client.Mgram.V26.StaticHeader.setGuarenteed(true, m_staticHeader);
				
				m_payload.setGuarenteed(tracking);
			}
		}
		
		/// <summary>
		/// The reverse of setGuarenteed: the bit is cleared and the payload's tracking number is
		/// set to 0.
		/// </summary>
		public void  setReliable()
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				createPayload();
				
				m_guarFormatIncorrect = false;
				
				Welrano.Client.Mgram.V26.StaticHeader.setGuarenteed(false, m_staticHeader);
				
				m_payload.setGuarenteed(0);
			}
		}
		
		/// <summary>
		/// The header's transaction flag and the payload's transaction id are set together;
		/// removeTxn clears both.
		/// </summary>
		public void  setTxn(int tid)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				createPayload();
				
				Welrano.Client.Mgram.V26.StaticHeader.setTxn(true, m_staticHeader);
				
				m_payload.setTxn(tid);
			}
		}
		
		/// <summary>
		/// The header flag marks the mgram, while the ids live in fields and travel only through
		/// serialize and unserialize.
		/// </summary>
		public void  setTxnPublish(int tid, int txnseq)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setTxnPublish(true, m_staticHeader);
				
				m_txnpublish_tid = tid;
				m_txnpublish_tidseq = txnseq;
			}
		}
		
		public int getTxnId()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload.getTxnId();
			}
		}
		
		public void  removeTxn()
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				createPayload();
				
				Welrano.Client.Mgram.V26.StaticHeader.setTxn(false, m_staticHeader);
				
				m_payload.removeTxn();
			}
		}
		
		/// <summary>
		/// Builds a destination address made of the client prefix plus 4 trailing bytes holding the
		/// tracking number, narrowed to an int; getReplyTracking later reads it back from the last
		/// 4 bytes. A fixed int value is first written at offset 10, so the address must be long
		/// enough to hold it there. The header is then set to the request type.
		/// </summary>
		public void  setRequest(long tracking, byte[] clientAddrPrefix, System.String subject)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				createPayload();
				
				// set reply tracking
				byte[] daddr = new byte[clientAddrPrefix.Length + 4];
				System.Array.Copy(clientAddrPrefix, 0, daddr, 0, clientAddrPrefix.Length);
				int pos = 10;
				int INVADDR = unchecked((int) 0x92882920);
				Welrano.Client.Util.ArrayUtil.writeInt(daddr, pos, INVADDR);
				pos = clientAddrPrefix.Length;
				// tracking marker is actually the trackingnum + 1
				// on the server. this way for secure they are encrypted and are not obvious that
				// it is tracking
				Welrano.Client.Util.ArrayUtil.writeInt(daddr, pos, ((System.Int32) tracking));
				// Adds one to the first two bytes as a 16-bit big-endian value: 0x05,0xFF becomes
				// 0x06,0x00.
				if ((++daddr[1]) == 0)
					++daddr[0];
				
				m_payload.setRequest(daddr, subject);
				
				Welrano.Client.Mgram.V26.StaticHeader.setRequestReplyType(RRS_REQUEST, m_staticHeader);
			}
		}
		
		
		/* fields packaged for internal and superpackage routines */
		/* Mgram memory length and network length
		*/
		
		public int memoryLength()
		{
			// Estimates the in-memory size as base object size + 20 for the static header +
			// dynamic header + payload + child mgrams. Example: base 100, header 30, payload 200
			// and no children give 350. Dirty flags are read before sync(), and a part is measured
			// again only if it was dirty or its cached length is -1; a part held as raw bytes
			// counts its cache length.
			lock (this)
			{
				bool dChanged = false;
				bool pChanged = false;
				if (m_dynamicHeader != null)
					dChanged = m_dynamicHeader.getDirty();
				if (m_payload != null)
					pChanged = m_payload.isDirty();
				sync();
				
				if (m_dynamicHeader != null)
				{
					if (dChanged || (m_dynamicHeaderMemLen == - 1))
						m_dynamicHeaderMemLen = m_dynamicHeader.memoryLength();
				}
				else if ((m_dynamicHeaderMemLen == - 1) && (m_dynamicHeaderCache != null))
				{
					m_dynamicHeaderMemLen = m_dynamicHeaderCache.Length;
				}
				
				if (m_payload != null)
				{
					if (pChanged || (m_payloadMemLen == - 1))
						m_payloadMemLen = m_payload.memoryLength();
				}
				else if ((m_payloadMemLen == - 1) && (m_payloadCache != null))
				{
					m_payloadMemLen = m_payloadCache.Length;
				}
				
				int childLen = 0;
				
				if (supportsOperationHandle())
				{
					childLen += getOperationHandle().getMgramListMemoryLength();
				}
				
				int memLength = s_mgramMemSize + 20 + m_dynamicHeaderMemLen + m_payloadMemLen + childLen;
				return memLength;
			}
		}

		public void  saveMemory()
		{
			lock (this)
			{
				if (m_dynamicHeader != null)
					m_dynamicHeader.saveMemory();
				if (m_payload != null)
					m_payload.saveMemory();
			}
		}
		
		/// <summary>
		/// Wire size is 20 static header bytes plus the dynamic header and the payload, each taken
		/// from the parsed object or its raw cache, plus the children. Example: a header of 12 and
		/// a payload of 64 give 96.
		/// </summary>
		public int networkLength()
		{
			lock (this)
			{
				int msgLength = 20 + ((m_dynamicHeader != null)?m_dynamicHeader.length():m_dynamicHeaderCache.Length) + ((m_payload != null)?m_payload.length():m_payloadCache.Length);
				
				int childLen = 0;
				
				if (supportsOperationHandle())
				{
					childLen += getOperationHandle().getMgramListNetworkLength();
				}
				
				return (msgLength + childLen);
			}
		}
		
		// first method to run during message protection.
		public void  macMessageWithMessageKey(IMessageProtection mp)
		{
			lock (this)
			{
				// The primary mgram is MACed first, then each child of an operation or batch
				// through its operation handle.
				macPrimaryMessageWithMessageKey(mp);
				
				// top construct may have child mgrams
				if (supportsOperationHandle())
				{
					getOperationHandle().macMgramListMessagesWithMessageKey(mp);
				}
			}
		}
		
		// message lock should be held when doing this
		internal void  macPrimaryMessageWithMessageKey(IMessageProtection mp)
		{
			// The payload MAC keyed with the message key becomes the header's digest, which
			// verifyMacs checks under the message-key digest flag on the receiving side.
			lock (this)
			{
				createDynamicHeader();
				
				int hashLength = mp.getHashSize();
				byte[] messageKey = m_dynamicHeader.getMessageKey();
				
				byte[] buffer = calculateMac(messageKey, mp);
				
				m_dynamicHeader.setMessageDigest(buffer);
			}
		}
		
		// security dynamic parts
		
		// same as getReplyToAddress methods except
		// return the entire address with the prefix
		// and suffix and it should only be for sending back to owner (tracking)
		
		
		public byte[] getReplyToAddress()
		{
			byte[] value;
			
			lock (this)
			{
				createPayload();
				value = m_payload.getReplyToAddress();
			}
			
			return value;
		}
		
		public int getReplyToAddressFormat()
		{
			int value;

			lock (this)
			{
				createPayload();
				value = m_payload.getReplyToAddressFormat();
			}
			
			return value;
		}
		
		public void setReplyToAddressFormat(int type)
		{
			lock (this)
			{
				createPayload();
                m_payload.setReplyToAddressFormat(type);
			}
		}
		
		public string getReplyToAddressString()
		{
			string value;

			lock (this)
			{
				createPayload();
				value = m_payload.getReplyToAddressString();
			}
			
			return value;
		}
		
		public void setReplyToString(string value)
		{
			lock (this)
			{
				createPayload();
				m_payload.setReplyToString(value);
			}
		}
		
		// sets the daf and da
		// sets static header rr reply
		
		public void  setReply(IMgram nm)
		{
			// Turns this mgram into a reply to nm: it takes the reply type, nm's reply-to address
			// as its destination and nm's reply-to format as its destination address format.
			lock (this)
			{
				unprotectStaticHeader();
				
				createPayload();
				
				Welrano.Client.Mgram.V26.StaticHeader.setRequestReplyType(RRS_REPLY, m_staticHeader);
				m_payload.setDestinationAddress(nm.getReplyToAddress());
				Welrano.Client.Mgram.V26.StaticHeader.setDestinationAddressFormat(nm.getReplyToAddressFormat(), m_staticHeader);
			}
		}
		
		public void  setRequestReplyType(int type)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setRequestReplyType(type, m_staticHeader);
			}
		}
		
		/// <summary>
		/// Throws ENoTrackingNum unless both the header and the payload allow reply tracking. The
		/// number is the int in the last 4 bytes of the destination address, as placed by
		/// setRequest; for a 20-byte address it is read from offset 16.
		/// </summary>
		public int getReplyTracking()
		{
			int value;
			
			lock (this)
			{
				createPayload();
				
				if ((!Welrano.Client.Mgram.V26.StaticHeader.canHaveReplyTracking(m_staticHeader)) || (!m_payload.canHaveReplyTracking()))
				{
					throw new Welrano.Client.Mgram.ENoTrackingNum();
				}
				
				byte[] rda = m_payload.getDestinationAddress();
				int tpos = rda.Length - 4;
				value = ArrayUtil.readInt(rda, tpos);
			}
			
			return value;
		}
		
		/// <summary>
		/// The same 4-byte read, but taken from the reply-to address and without the tracking
		/// checks.
		/// </summary>
		public int getReplyToAddressTracking()
		{
			int value;

			lock (this)
			{
				createPayload();
				
				byte[] rda = m_payload.getReplyToAddress();
				int tpos = rda.Length - 4;
				value = ArrayUtil.readInt(rda, tpos);
			}
			
			return value;
		}
		
		// write array of bytes to stream
        
		public void  writeMgramToNetworkStream(System.IO.Stream os, SecurityContext csc, ISecureOutputStream sos, IMessageProtection mp)
		{
			writeMgramToStream(os, csc, sos, mp, true);
		}
		
		public void  writeMgramToNetworkStream(System.IO.Stream os, int channel, SecurityContext csc, ISecureOutputStream sos, IMessageProtection mp)
		{
			writeMgramToStream(os, channel, csc, sos, mp, true);
		}

		public void  writeMgramToStream(System.IO.Stream os)
		{
			writeMgramToStream(os, null, null, null, false);
		}
		
		public void  writeMgramToStream(System.IO.Stream os, bool tteTTLConvert)
		{
			writeMgramToStream(os, null, null, null, tteTTLConvert);
		}
		
		public void  writeMgramToStream(System.IO.Stream os, SecurityContext csc, ISecureOutputStream sos, IMessageProtection mp, bool tteTTLConvert)
		{
			// default -1 doesn't change channel
			writeMgramToStream(os, - 1, csc, sos, mp, tteTTLConvert);
		}
		
		/// <summary>
		/// Writes the static header, the dynamic header and the payload in that order, matching
		/// initMgramFromStream, and stops after the static header for a session ack. A channel of
		/// -1 keeps the header's own channel.
		/// </summary>
		public void  writeMgramToStream(System.IO.Stream os, int channel, SecurityContext csc, ISecureOutputStream sos, IMessageProtection mp, bool tteTTLConvert)
		{
			writeStaticHeaderToStream(os, channel, tteTTLConvert);
			
			if ((m_staticHeader != null) && (Welrano.Client.Mgram.V26.StaticHeader.getType(m_staticHeader) == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_SESSION_ACK))
				return ;
			
			writeDynamicHeaderToStream(os, csc, mp);
			
			writePayloadToStream(os, sos);
		}

        public void writeMgramToStreamNonSecure(System.IO.Stream os, bool tteTTLConvert)
        {
			// default -1 doesn't change channel
            writeMgramToStreamNonSecure(os, - 1, tteTTLConvert);
        } // Ends Method writeMgramToStreamNonSecure

        /// <summary>
        /// The dynamic header is written without protection. For a secure mgram, the in-memory pad
        /// is then reset to 0 before the payload is written.
        /// </summary>
        public void writeMgramToStreamNonSecure(System.IO.Stream os, int channel, bool tteTTLConvert)
        {
            writeStaticHeaderToStream(os, channel, tteTTLConvert);

            if ((m_staticHeader != null) &&
                (Welrano.Client.Mgram.V26.StaticHeader.getType(m_staticHeader) ==
                Welrano.Client.Mgram.V26.StaticHeader.MGRAM_SESSION_ACK))
                return;

            writeDynamicHeaderToStream(os, (SecurityContext) null, null);

            if (getSecure())
            {
                m_dynamicHeader.setMessagePad(0);
            } // Ends if

            writePayloadToStream(os, null);
        } // Ends Method writeMgramToStreamNonSecure

		public void  writeStaticHeaderToStream(System.IO.Stream os, bool tteTTLConvert)
		{
			writeStaticHeaderToStream(os, - 1, tteTTLConvert);
		}

		/// <summary>
		/// convertTTE runs first, so a pending relative TTE goes out as an absolute time. A session
		/// ack carrying the session-version flag is followed by that byte, as
		/// initStaticHeaderFromStream expects.
		/// </summary>
		public void  writeStaticHeaderToStream(System.IO.Stream os, int channel, bool tteTTLConvert)
		{
            convertTTE();
            Welrano.Client.Mgram.V26.StaticHeader.writeToStream(os, m_staticHeader, channel, tteTTLConvert);
			
			if ((getType() == Welrano.Client.Mgram.V26.StaticHeader.MGRAM_SESSION_ACK) && Welrano.Client.Mgram.V26.StaticHeader.hasSessionVer(m_staticHeader))
			{
				os.WriteByte(m_sessionVer);
			} // Ends if
		} // Ends Method writeStaticHeaderToStream
		
		/// <summary>
		/// A null security context yields no digest key; the other overload uses the key only for a
		/// session-key digest.
		/// </summary>
		public void  writeDynamicHeaderToStream(System.IO.Stream os, SecurityContext csc, IMessageProtection mp)
		{
			byte[] digestKey = csc == null ? null : csc.getDigestKey();
			
			writeDynamicHeaderToStream(os, digestKey, mp);
		}
		
		/// <summary>
		/// With a secure mgram and a protection object, a session-key digest is recomputed with
		/// digestKey, the pad is recalculated and the header is written through mp. Otherwise the
		/// current header or its raw cache is taken under the lock and written outside it.
		/// </summary>
		public void  writeDynamicHeaderToStream(System.IO.Stream os, byte[] digestKey, IMessageProtection mp)
		{
			if (getSecure() && mp != null)
			{
				createDynamicHeader();

				// create new Message Digest for this mgram
				if (Welrano.Client.Mgram.SecurityLogic.isSKeyDigest(getSecurity()))
				{
					byte[] messageDigest = calculateMac(digestKey, mp);
					m_dynamicHeader.setMessageDigest(messageDigest);
				}
				
				recalculatePad(mp);
				
				m_dynamicHeader.writeToStream(os, mp);
			}
			else
			{
                DynamicHeader tmpDynHdr;
                byte[] tmpDynHdrCache;
                
                lock (this)
                {
                    tmpDynHdr = m_dynamicHeader;
                    tmpDynHdrCache = m_dynamicHeaderCache;
                }
                
                if (tmpDynHdr != null)
                {
                    tmpDynHdr.writeToStream(os);
                }
                else
                {
                    byte[] temp = tmpDynHdrCache;
                    os.Write(temp, 0, temp.Length);
                } // Ends if
			} // Ends if/else
		} // Ends method writeDynamicHeaderToStream
		
		/// <summary>
		/// Secure mgrams always write their pre-secure data in clear to os. The rest goes through
		/// the encrypting stream, which is flushed after the write, only for session-key encryption
		/// with sos given. Non-secure mgrams write the parsed payload, or else the raw cache.
		/// </summary>
		public void  writePayloadToStream(System.IO.Stream os, ISecureOutputStream sos)
		{
			if (getSecure())
			{
				createPayload();
				
				m_payload.writePreSecureData(os);
				
				// encrypt and mac with session key
				if (Welrano.Client.Mgram.SecurityLogic.isSKeyEncryption(getSecurity()) && sos != null)
				{
					System.IO.Stream secureOutputStream = sos.getOutputStream();
					m_payload.writeToStream(secureOutputStream);
					
					secureOutputStream.Flush();
				}
				else
					// encrypt or mac is negotiated at auth it is ok to proceed here
				{
					m_payload.writeToStream(os);
				}
			}
			else
			{
                Payload tmpPayload;
                byte[] tmpPayloadCache;
                
                lock (this)
                {
                    tmpPayload = m_payload;
                    tmpPayloadCache = m_payloadCache;
                }
                
                if (tmpPayload != null)
                {
                    tmpPayload.writePreSecureData(os);
                    tmpPayload.writeToStream(os);
                }
                else
                {
                    byte[] temp = tmpPayloadCache;
                    os.Write(temp, 0, temp.Length);
                } // Ends if
			} // Ends if
		} // Ends Method writePayloadToStream
        
        /**
        *
        * serializedLength.
        *
        * CURR_VERSION byte
        * isSecure byte boolean
        *
        * if isSecure
        *     4 (+len) 
        *
        * 4 static header length + static header
        * dynamic header length + dynamic header length
        *
        * +2 
        * +6 prebody length
        * +4 bodylen
        * if secure + pad bytes
        *
        *
        * if isEncrypted
        * {
        * 8 senderid
        * 8 seqnum
        * +1 short dest address format
        * +4 int priority
        *
        * +7  uds 
        * +11  guar
        * +4 pre body length
        *
        * if secure
        * {
        * +4 individual pad length
        * }	
        * }
        *
        *
        * } // Ends if
            
        */
        public int serializedLength()
        {
            // Must match the byte count that serialize writes: a header part, then either the
            // encrypted field layout or the plain payload length plus pad, then 8 bytes for the
            // two transaction publish ints, 4 for an enqueued size and the children's serialized
            // lengths.
            lock (this)
            {
                sync();
                createDynamicHeader();
                createPayload();
                
                int result;
                
                result = calcSerializedHeaderLength();		
                
                if (isEncrypted())
                {
                    result += calcEncryptedSerializedLength();
                }
                else
                {
                    result += calcUnencryptedSerializedLength();
                } // Ends if
                
				if (getTranswelmezoPublish())
				{
					result += 8;
				}
				
                result += (getEnqueuedSizeSet() ? 4 : 0);
                
                if (supportsOperationHandle())
                {
                    result += getOperationHandle().getMgramListSerializedLength();
                } // Ends if
                
                return result;
            }
        } // Ends Method serializedLength

        /// <summary> writes in format sender,static header,dynamic header,
        /// is secure (byte), 4 bytes security padding
        /// if secure, static header, dynamic header, securitypadding (sent
        /// to aid in decryption.
        /// 
        /// if payload is encrypted, 
        /// send senderid, seqnum, channel, daf,
        /// send msg bits, (uds, pe), send encoding type, + encoding bytes,
        /// send pad length + pad bytes.
        /// 
        /// </summary>
        private int calcSerializedHeaderLength()
        {
            // 4 bytes plus the static and dynamic header lengths, and 4 more for the pad int that
            // serialize writes for secure mgrams.
            int result = 4 + m_staticHeader.Length + m_dynamicHeader.length();
            
            if (getSecure())
            {
                result += 4;
            } // Ends if
            
            return result;
        } // Ends Method calcSerializedHeaderLength

        private int calcEncryptedSerializedLength()
        {
            // The fixed 25 covers the sender ID, sequence number, reply-to format, reply priority
            // and subject flag that serialize writes first. Then come the subject, an 8-byte
            // tracking number when guaranteed, either 4 bytes for a -1 sideband marker or two
            // length-prefixed sideband copies, the length-prefixed pre-body and body, the pad
            // bytes and the routing string.
            int result = 25 + (hasSubject() ? (Welrano.Client.Util.StringUtil.lengthUTF(getSubject())) : 0) + (getGuarenteedInternal() ? 8 : 0) + (getSidebandData() == null ? 4 : (m_payload.getSidebandData().getSerializedLength() * 2 + 4 + 4)) + 4 + m_payload.getPreBodyLength() + 4 + m_payload.getBodyLength() + 4 + (m_payload.getPadBuffer() == null ? 0 : m_payload.getPadBuffer().Length) + 1 + (m_payload.getRoutingHandle().getRouting() == null ? 0 : (Welrano.Client.Util.StringUtil.lengthUTF(m_payload.getRoutingHandle().getAllRoutingString()) + 1));
            
            return result;
        } // Ends method calcEncryptedSerializedLength

        private int calcUnencryptedSerializedLength()
        {
           // The plain layout is the payload's own length, plus the pad for secure mgrams.
           int result = m_payload.length();
                
            if (getSecure())
            {
                result += getMessagePad();
            } // Ends if			

            return result;
        } // Ends Method calcUnencryptedSerializedLength
		
		
		public void  serialize(System.IO.Stream os, bool tteTTLConvert)
		{
			// Writes the local persistence format that unserialize reads back. It writes a version
			// byte, then the secure, encrypted and enqueued-size flags with the size, then the pad
			// int when secure, then the static and dynamic headers. After that come either the
			// payload fields one by one for an encrypted payload or the payload's own bytes, and
			// finally the transaction publish ids when flagged.
			lock (this)
			{
				int messageType = getType();
				createDynamicHeader();
				createPayload();
                sync();

                // must sync message in case they used the message bits to change encoding
                // this is because syncing updates the encoded bytes
                
                os.WriteByte(CURR_VERSION);
                
				StreamUtil.writeBoolean(getSecure(), os);
                StreamUtil.writeBoolean(m_payload.isEncrypted(), os);
				
				StreamUtil.writeBoolean(getEnqueuedSizeSet(), os);
				if (getEnqueuedSizeSet())
				{
					StreamUtil.writeInt(m_enqueuedSize, os);
				}
				
				int messagePad = 0;
				if (getSecure())
				{
					messagePad = getMessagePad();
					StreamUtil.writeInt(messagePad, os);
				} // Ends if
				
				// SESSION-ACKs with secure enabled will work now
				writeStaticHeaderToStream(os, tteTTLConvert);
				m_dynamicHeader.writeToStream(os, null);
				
				if (m_payload.isEncrypted())
				{
                    StreamUtil.writeLong(getSenderID(), os);
					
                    StreamUtil.writeLong(getSequenceNumber(), os);
                    StreamUtil.writeInt(getReplyToAddressFormat(), os);
					
					StreamUtil.writeInt(getReplyPriority(), os);
					StreamUtil.writeBoolean(hasSubject(), os);
					if (hasSubject())
					{
						StreamUtil.writeUTF(getSubject(), os);
					}
					if (getGuarenteedInternal())
					{
						StreamUtil.writeLong(m_payload.getGuarenteedTrackingNum(), os);
					} // Ends if
					
					// Sideband data goes out twice: a parsed copy whose length is read from its
					// first 4 bytes, then the raw buffer of the sideband's serialized length. A -1
					// length marks absence.
					ISidebandData sd = m_payload.getSidebandData();
					
					if (sd != null)
					{
						byte[] sdTmpBuffer = (sd).getNewByteArray();
						int length = ArrayUtil.readInt(sdTmpBuffer, 0);
						StreamUtil.writeInt(length, os);
						os.Write(sdTmpBuffer, 0, length);
						
						sdTmpBuffer = m_payload.getRawSidebandBuffer();
						int tmpLength = m_payload.getSidebandData().getSerializedLength();
						
						StreamUtil.writeInt(tmpLength, os);
						
						os.Write(sdTmpBuffer, 0, tmpLength);
					}
					else
					{
						StreamUtil.writeInt(- 1, os);
					} // Ends if/else
					
					byte[] tempPreBodyBuffer = m_payload.getRawPreBody();
					StreamUtil.writeInt(m_payload.getPreBodyLength(), os);
					byte[] temp = tempPreBodyBuffer;
                    os.Write(temp, 0, temp.Length);

					if (m_payload.hasBody())
					{
						byte[] tempBodyBuffer = m_payload.getRawBodyBuffer();
						StreamUtil.writeInt(m_payload.getBodyLength(), os);
                        byte[] temp2 = tempBodyBuffer;
                        os.Write(temp2, 0, temp2.Length);
					}
					else
					{
						StreamUtil.writeInt(0, os);
					} // Ends if/else
					
					// Pad bytes carry no length prefix; the reader takes their count from the pad
					// int written near the start.
					if (messagePad > 0)
					{
						os.Write(m_payload.getPadBuffer(), 0, messagePad);
					} // Ends if
                    
                    // Bit 1 of the bit field signals that a routing string follows, and bit 2
                    // carries the GSA publication flag that unserialize restores.
                    int bfs = m_payload.getBitField1();
                    
                    StreamUtil.writeInt(m_payload.getBitField1(), os);

					// routing present
					if ((bfs & 1) > 0)
                    {
                        StreamUtil.writeUTF(getRoutingHandle().getAllRoutingString(), os);
                    }
					
					if (getTranswelmezoPublish())
					{
						StreamUtil.writeInt(getTxnPublishTid(), os);
						StreamUtil.writeInt(getTxnPublishTidSeqNo(), os);
					}
				}
				else
				{
					m_payload.writeToStream(os);
					
					if (getTranswelmezoPublish())
					{
						StreamUtil.writeInt(getTxnPublishTid(), os);
						StreamUtil.writeInt(getTxnPublishTidSeqNo(), os);
					}
				}
			}
		}
		
		/// <summary> Mgram unserialization method.
		/// </summary>
		/// <param name="inputStream">Input stream object where this mgram is supposed to be unserialized from.
		/// </param>
		public static IMgram unserialize(System.IO.Stream inputStream, bool tteTTLConvert)
		{
			// The leading version byte written by serialize must already have been consumed by the
			// caller, since reading starts with the secure flag.
			Mgram mg = new Mgram(false);
            
			try
			{
				bool isSecure = StreamUtil.readBoolean(inputStream);
                bool isEncrypted = StreamUtil.readBoolean(inputStream);
				bool enqueuedSizeSet = StreamUtil.readBoolean(inputStream);
				if (enqueuedSizeSet)
				{
					mg.setEnqueuedSize(StreamUtil.readInt(inputStream));
				}
				
				int messagePad = 0;
				if (isSecure)
				{
					messagePad = StreamUtil.readInt(inputStream);
				} // Ends if
				
				// The dynamic header is built before the static header is read, using only the
				// serialized secure flag. Its pad is set directly, because getSecureDynamicHeader
				// gets no protection object here.
				DynamicHeader dh = new DefaultDynamicHeader(mg);
				if (isSecure)
				{
					dh = dh.getSecureDynamicHeader(null);
					
					// securePad is independent of dynamic header
					dh.setMessagePad(messagePad);
				} // Ends if
				
				mg.setDynamicHeader(dh);
				
				mg.initStaticHeaderFromStream(inputStream, null, tteTTLConvert);
				dh.initDynamicHeaderFromStream(inputStream);
				
				int type = mg.getType();
				Payload messagePayload = null;
				
				// The encrypted branch below casts the payload to DefaultPayload, so encrypted
				// records are readable only for types that map to the default payload class.
				switch (type)
				{
					
					case 3:
					case 14: 
					{
						messagePayload = new AckPayload(mg);
						break;
					}
					
					case StaticHeader.MGRAM_BATCH: 
					{
						messagePayload = new BatchPayload(mg);
						break;
					}
					
					case 28: 
					{
						messagePayload = new AckListPayload(mg);
						break;
					}
					
					default: 
					{
						messagePayload = new DefaultPayload(mg);
						break;
					}
					
				} // Ends switch
				
				mg.setPayload(messagePayload);
				
				if (isEncrypted)
				{
					DefaultPayload parsedPayload = (DefaultPayload) messagePayload;
					mg.setSenderID(StreamUtil.readLong(inputStream));
					
					mg.setSequenceNumber(StreamUtil.readLong(inputStream));
					mg.setReplyToAddressFormat(StreamUtil.readInt(inputStream));
					mg.setReplyPriority(StreamUtil.readInt(inputStream));
					
					bool hasSubject = StreamUtil.readBoolean(inputStream);
					if (hasSubject)
					{
						mg.setSubject(StreamUtil.readUTF(inputStream));
					}
					if (mg.getGuarenteedInternal())
					{
						mg.setGuarenteed(StreamUtil.readLong(inputStream));
					} // Ends if
					
					// -1 means no sideband data. Otherwise two length-prefixed blocks follow: the
					// first is parsed into SidebandData and the second is kept raw.
					int sdLength = StreamUtil.readInt(inputStream);
					if (sdLength != - 1)
					{
						// tags and values will be sent raw to save parsing time
						// both unparsed values and unparsed tags will be
						// used to write the mgram.
						checkReadLength(inputStream, sdLength);
						byte[] temp = new byte[sdLength];
						StreamUtil.readBytes(inputStream, temp, 0, sdLength);

						SidebandData sbd = new SidebandData();
						sbd.fromByteArray(temp, 0);
						mg.setSidebandData(sbd);
						
						sdLength = StreamUtil.readInt(inputStream);
						checkReadLength(inputStream, sdLength);
						temp = new byte[sdLength];
						StreamUtil.readBytes(inputStream, temp, 0, sdLength);

						parsedPayload.setSidebandBuffer(temp);
					}
					
					int bodyLength = StreamUtil.readInt(inputStream);
					checkReadLength(inputStream, bodyLength);
					byte[] prebodyBuffer = new byte[bodyLength];
					StreamUtil.readBytes(inputStream, prebodyBuffer, 0, bodyLength);

					parsedPayload.setPreBodyBuffer(prebodyBuffer);
					
					bodyLength = StreamUtil.readInt(inputStream);
					
					byte[] rawBody = null;
					
					// A body length of 0 or less leaves the body null, and that length is passed
					// on as it is.
					if (bodyLength > 0)
					{
						checkReadLength(inputStream, bodyLength);
						rawBody = new byte[bodyLength];
						StreamUtil.readBytes(inputStream, rawBody, 0, bodyLength);
					} // Ends if
					
					messagePayload.setBody(rawBody, bodyLength);
					
					if (messagePad > 0)
					{
						checkReadLength(inputStream, messagePad);
						byte[] tempPad = new byte[messagePad];
						StreamUtil.readBytes(inputStream, tempPad, 0, messagePad);

						parsedPayload.setPadBuffer(tempPad);
					}
					
					int bitfield = StreamUtil.readInt(inputStream);
                    bool hasRouting = ((bitfield & 1) > 0);
					bool isGSA = ((bitfield & 2) > 0);
					
					if (hasRouting)
					{
						parsedPayload.setRouting(StreamUtil.readUTF(inputStream));
					}
					
					parsedPayload.setGSAPublication(isGSA);
					
					// The pre-body is marked clean and the payload encrypted, and the status
					// becomes fully initialized.
					parsedPayload.unsetDirtyFlagInPrebody();
					parsedPayload.setEncrypted();
					
					mg.setStatus(PAYLOAD_INITIALIZED);
				}
				else
				{
					messagePayload.initPayloadFromStream(inputStream);
				}
				
				if (mg.getTranswelmezoPublish())
				{
					// C# evaluates arguments left to right, so the tid is read before the sequence
					// number, matching the order in serialize.
					mg.setTxnPublish(StreamUtil.readInt(inputStream), StreamUtil.readInt(inputStream));
				}
				
                // The TTE read here is treated as absolute from now on.
                mg.setTTE_TTL(false);
			}
			catch (EMgramVersionMismatch vme)
			{
				// Version and format errors are printed to standard error and rethrown; other
				// exceptions propagate without being logged.
				MsgSupport.WriteStackTrace(vme, System.Console.Error);
				throw;
			}
			catch (EMgramFormatError fe)
			{
				MsgSupport.WriteStackTrace(fe, System.Console.Error);
				throw;
			}
			
			return mg;
		}
		
		/// <summary>
		/// Rejects negative lengths and, on seekable streams, lengths beyond the remaining bytes,
		/// before an array of that size is allocated. Example: with Length 500 and Position 450, a
		/// length of 100 throws EndOfStreamException. Non-seekable streams get only the negative
		/// check.
		/// </summary>
		private static void checkReadLength(System.IO.Stream inputStream, int length)
		{
			if (length < 0 || (inputStream.CanSeek && length > inputStream.Length - inputStream.Position))
			{
				throw new System.IO.EndOfStreamException();
			}
		}
		
		//---- Method toByteArray
		// serialization method--here everything is prepared to be sent over the network
		/// <summary> converts mgram to byte array.
		/// </summary>
		public byte[] toByteArray()
		{
			// Concatenates the static header, the dynamic header bytes and the payload bytes into
			// one new array.
			lock (this)
			{
				createDynamicHeader();
				createPayload();
				
				byte[] sh = m_staticHeader;
				byte[] dh = m_dynamicHeader.toByteArray();
				byte[] p = m_payload.toByteArray();
				
				int sLen = sh.Length;
				int dLen = dh.Length;
				int pLen = p.Length;
				int cLen = sLen + dLen + pLen;
				byte[] ret = new byte[cLen];
				
				System.Array.Copy(sh, 0, ret, 0, sLen);
				System.Array.Copy(dh, 0, ret, sLen, dLen);
				System.Array.Copy(p, 0, ret, sLen + dLen, pLen);
				
				return ret;
			}
		} // Ends Method toByteArray
		
        // returns the protocol version
        public byte getVersion()
        {
            return Welrano.Client.Mgram.V26.StaticHeader.getVersion(m_staticHeader);
        } // Ends Method getVersion
		
		
        // BUG16436 -- for upgrades
        public void setPostV22()
        {
            Welrano.Client.Mgram.V26.StaticHeader.setPostV22(true, m_staticHeader);
        } // Ends Method setPostV22
        
		// probably only to be used by framework
		internal void  setVersion(byte version)
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setVersion(version, m_staticHeader);
			}
		}
		
		// Bug if no dynamic header exists and one was created should recalculate length
		// since this length method is what verifies header length
		
		internal void createDynamicHeader()
		{
			// Parses the raw cache into a default header on first access and then drops the cache,
			// so the cache must be present whenever the header is null. A secure mgram cannot be
			// parsed here and raises an assertion failure. An IOException during parsing is
			// written to standard error, and the header is kept with whatever it had read.
			lock (this)
			{
				if (m_dynamicHeader == null)
				{
					System.IO.MemoryStream inputStream = new System.IO.MemoryStream(m_dynamicHeaderCache);
					
					if (getSecure())
					{
						throw new Welrano.Client.Util.EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
					}
					else
					{
						m_dynamicHeader = new DefaultDynamicHeader(this);
					}
					try
					{
						m_dynamicHeader.initDynamicHeaderFromStream(inputStream);
					}
					catch (System.IO.IOException e)
					{
						MsgSupport.WriteStackTrace(e, System.Console.Error);
					}
					
					m_dynamicHeader.syncDynamicHeader();
                    m_dynamicHeaderCache = null;
				} // Ends if
			}
		}
		
		
		/// <summary>
		/// The same lazy parse for the payload. The class comes from MgramCreator by type, and
		/// format or IO errors are written to standard error rather than thrown.
		/// </summary>
		internal void createPayload()
		{
			lock (this)
			{
				if (m_payload == null)
				{
					System.IO.MemoryStream inputStream = new System.IO.MemoryStream(m_payloadCache);
					
					m_payload = getPayloadObject((byte) getType());
					try
					{
						m_payload.initPayloadFromStream(inputStream);
					}
					catch (EMgramFormatError dle)
					{
						MsgSupport.WriteStackTrace(dle, System.Console.Error);
					}
					catch (System.IO.IOException e)
					{
						MsgSupport.WriteStackTrace(e, System.Console.Error);
					}
					
					m_payload.syncPayload();
                    m_payloadCache = null;
				} // Ends if
			}
		}
		
		public void  clearTransactionPublish()
		{
			lock (this)
			{
				unprotectStaticHeader();
				
				Welrano.Client.Mgram.V26.StaticHeader.setTxnPublish(false, m_staticHeader);
			}
		}
		
		
		
		public void placeMessageKey(IMessageProtection mp, byte[] tempBuffer)
		{
			lock (this)
			{
			}
		}
		
		public void  macHeaderWithMessageKey(IMessageProtection mp)
		{
			lock (this)
			{
				// The primary header is MACed first, then the headers of any child mgrams.
				macPrimaryHeaderWithMessageKey(mp);
				
				if (supportsOperationHandle())
				{
					getOperationHandle().macMgramListHeadersWithMessageKey(mp);
				} // Ends if
			}
		} // Ends Method macHeaderWithMessageKey

		/// <summary>
		/// MACs the first PROTECTED_HEADER_LEN static header bytes with the message key and stores
		/// the result as the digest, which verifyMacs checks under the message-key header MAC flag.
		/// </summary>
		internal void  macPrimaryHeaderWithMessageKey(IMessageProtection mp)
		{
			lock (this)
			{
				createDynamicHeader();

				int hashLength = mp.getHashSize();
				
				byte[] staticHeader = m_staticHeader;
				byte[] messageKey = m_dynamicHeader.getMessageKey();
				
				byte[] buffer = macByteArray(staticHeader, PROTECTED_HEADER_LEN, messageKey, messageKey.Length, mp);
				
				m_dynamicHeader.setMessageDigest(buffer);
			}
		} // Ends method macPrimaryHeaderWithMessageKey

        /// <summary>
        /// MACs bufferLength bytes from the start of buffer into a new array of the protection's
        /// hash size.
        /// </summary>
        public byte[] macByteArray(byte[] buffer, int bufferLength, byte[] key, int keyLength, IMessageProtection mp)
		{
			lock (this)
			{
				int hashLength = mp.getHashSize();
				
				byte[] mBuf = new byte[hashLength];
				
				mp.mac(key, 0, keyLength, buffer, 0, bufferLength, mBuf, 0, hashLength);

				return (mBuf); // no need to bump
			}
		}
		
		public bool isEncrypted()
		{
			lock (this)
			{
				createPayload();
				
				return m_payload.isEncrypted();
			}
		}
		
		/// <summary>
		/// Copies the clear message key into buffer and encrypts it in place with the session key,
		/// so buffer must be at least as long as the key. decryptSecurePayload reverses this on
		/// receipt.
		/// </summary>
		public void  encryptMessageKey(byte[] buffer, IMessageProtection mp)
		{
			lock (this)
			{
				System.Array.Copy(getMessageKey(), 0, buffer, 0, getMessageKey().Length);
				
				mp.encryptWithSessionKey(buffer, 0, getMessageKey().Length, buffer, 0);
			}
		}
		
		public void  encryptMessageWithMessageKey(IMessageProtection mp)
		{
			lock (this)
			{
				createPayload();
				
				m_payload.encryptMessageWithMessageKey(mp);
			}
		}
		
		public void  decryptMessageWithMessageKey(IMessageProtection mp)
		{
			lock (this)
			{
				createPayload();
				
				m_payload.decryptMessageWithMessageKey(mp);
			}
		}
		
        public void setEnqueuedSize(int size)
        {
            lock (this)
            {
                m_enqueuedSizeSet = true;
                
                m_enqueuedSize = size;
            }
        } // Ends Method setEnqueuedSize

        public void setTrackedSize(int value)
        {
            lock (this)
            {
                m_trackedSizeSet = true;
                m_trackedSize = value;
            }
        } // Ends setTrackedSize
        
        /// <summary>
        /// Falls back to serializedLength, which syncs and parses both parts.
        /// </summary>
        public int getTrackedSize()
        {
            int result;
            
            lock (this)
            {
                if (m_trackedSizeSet)
                {
                    result = m_trackedSize;
                }
                else
                {
                    result = serializedLength();
                } // Ends if
            }
            
            return result;
        } // Ends Method getTrackedSize
		
		public bool isTrackedSizeSet()
		{
			bool result;
			
			lock (this)
			{
				result = m_trackedSizeSet;
			}
			
			return result;
		}
		
		/// <summary>
		/// Makes the header's guaranteed bit match what isGuarenteed reported while the
		/// wrong-format flag was set, then clears the flag. With makeClone, a protected clone is
		/// changed instead of this mgram. Example: a bit of false with the flag set was reported as
		/// guaranteed, so the result is made guaranteed with the number stored by setDbTracking,
		/// while a bit of true is made reliable.
		/// </summary>
		public IMgram correctGuarFormat(IMessageProtection mp, IMessageProtection decryptMp, bool makeClone)
		{
			IMgram cloned = null;
			
			if (makeClone)
			{
				try
				{
					cloned = (IMgram) protectedClone();
				} catch (System.Exception)
                {
                }
			}
			else
			{
				cloned = this;
			} // Ends if/else
			
			cloned.getBrokerHandle().setGuarFormatIncorrect(false);
			
			if (!(cloned.isGuarenteed()))
			{
				cloned.setGuarenteed(cloned.getBrokerHandle().getDbTracking());
			}
			else
			{
				cloned.setReliable();
			} // Ends if/else
			
			cloned.getSecure();
			
			return cloned;
		} // Ends Method correctGuarFormat
        
        /// <summary>
        /// Only the flag is cleared. getEnqueuedSize then computes memoryLength, and serialize
        /// stops writing the size.
        /// </summary>
        public void removeEnqueuedSize()
        {
            lock (this)
            {
                m_enqueuedSizeSet = false;
            }
        } // Ends Method removeEnqueuedSize
		
		/// <summary>
		/// Falls back to memoryLength when no enqueued size was set.
		/// </summary>
		public int getEnqueuedSize()
		{
			int result;
			
			lock (this)
			{
				if (m_enqueuedSizeSet)
				{
					result = m_enqueuedSize;
				}
				else
				{
					result = memoryLength();
				} // Ends if
			}
			
			return result;
		}

		
        /// <summary>
        /// Turns this mgram into type 12 and clears its GSA publication flag. It then copies
        /// priority, persistence, TTE, the security attribute (secure mgrams only), subject,
        /// destination and routing from the request.
        /// </summary>
        public void acknowledgeAndForward(IMessageProtection mp, IMgram ackForwardRequest)
        {
            lock (this)
            {
                setType(12);
                
                getRoutingHandle().setGSAPublication(false);
                
                setPriority(ackForwardRequest.getPriority());
                
                setJMSPersistent(ackForwardRequest.isJMSPersistent());
                
                if (ackForwardRequest.isTTE())
                {
                    setTTE(ackForwardRequest.getTTE());
                } // Ends if
                
                if (getSecure())
                {
                    setSecurityAttribute(ackForwardRequest.getSecurity());
                } // Ends if
                
                setSubject(ackForwardRequest.getSubject());
                
                setDestinationAddress(ackForwardRequest.getDestinationAddress());
                
                getRoutingHandle().setRouting(ackForwardRequest.getRoutingHandle().getRouting());
            }
        } // Ends Method acknowledgeAndForward

		/// <summary>
		/// True for an mgram equal to this one, else the payload is asked; objects that are not
		/// Mgram always give false.
		/// </summary>
		public bool contains(System.Object obj)
		{
			if (obj is Mgram)
			{
				// avoid lock if possible
				Mgram cm = (Mgram) obj;
				if (cm.Equals(this))
					return true;
				
				createPayload();
				if (m_payload.contains(cm))
					return true;
			}
			
			return false;
		}
		
		// set up for an individual broker response to an ack
		public void  acknowledgeAndForward(IMgram ackForwardRequest)
		{
			lock (this)
			{
				// Clearing the log event makes getFromLog false; the sender ID and the guaranteed
				// tracking number are then taken from the request.
				setLogEvent(null);
				
				// process gets id from top level ack -- the one acknowledging
				// the entire message
				setSenderID(ackForwardRequest.getBrokerHandle().getSenderID());
				
				setGuarenteed(ackForwardRequest.getGuarenteedTrackingNum());
			}
		}
		
		
		///
		
		public static Mgram createMgram(System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, bool tteTTLConvert)
		{
			return createMgram(inputStream, sis, mp, csc, null, null, tteTTLConvert);
		}
		
		public static Mgram createMgram(sbyte version, System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, bool tteTTLConvert)
		{
			return createMgram(version, inputStream, sis, mp, csc, null, null, tteTTLConvert);
		}

		public static Mgram createMgram(sbyte version, System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, StreamUtilCounter sc, bool tteTTLConvert)
		{
			return createMgram(version, inputStream, sis, mp, csc, null, sc, tteTTLConvert);
		}
		
		public static Mgram createMgram(System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, IMgramStatusListener listener, StreamUtilCounter sc, bool tteTTLConvert)
		{
			// Each factory builds an empty mgram and attaches the listener before parsing, so
			// status changes during the static header read reach it.
			Mgram mg = new Mgram(false);
			mg.setStatusListener(listener);
			mg.initMgramFromStream(inputStream, sis, mp, csc, tteTTLConvert, sc);
			
			return mg;
		}

		public static Mgram createMgram(sbyte version, System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, IMgramStatusListener listener, StreamUtilCounter sc, bool tteTTLConvert)
		{
			Mgram mg = new Mgram(false);
			mg.setStatusListener(listener);
			mg.initMgramFromStream(version, inputStream, sis, mp, csc, tteTTLConvert, sc);
			
			return mg;
		}

        /// <summary>
        /// Passes no security objects, so payloads are read without decryption or MAC checks.
        /// </summary>
        public static Mgram createMgramNonSecure(System.IO.Stream inputStream, IMgramStatusListener listener, StreamUtilCounter sc, bool tteTTLConvert)
        {
            Mgram mg = new Mgram(false);
            mg.setStatusListener(listener);
            mg.initMgramFromStream(inputStream, null, null, null, tteTTLConvert, sc);

            return mg;
        } // Ends Method createMgramNonSecure

        public static Mgram createMgramNonSecure(sbyte version, System.IO.Stream inputStream, IMgramStatusListener listener, StreamUtilCounter sc, bool tteTTLConvert)
        {
            Mgram mg = new Mgram(false);
            mg.setStatusListener(listener);
            mg.initMgramFromStream(version, inputStream, null, null, null, tteTTLConvert, sc);

            return mg;
        } // Ends Method createMgramNonSecure
		
		// debugging
		public  void dump()
		{
			// Writes a readable dump to the configured log under the log's lock. Session acks stop
			// after the static header, and any exception is written to the log instead of thrown.
			System.IO.TextWriter tw = MgramConfig.getLog();

			try
			{
				lock (tw)
				{
					tw.WriteLine("==========");
					tw.WriteLine("Mgram Dump");
					tw.WriteLine("==========");
					
					Welrano.Client.Mgram.V26.StaticHeader.dump(m_staticHeader);
					
					if (getType() != StaticHeader.MGRAM_SESSION_ACK)
					{
						createDynamicHeader();
						
						m_dynamicHeader.dump();
						
						createPayload();
						
						m_payload.dump();
						
						if (m_isTTE_TTL)
						{
							tw.WriteLine("TTE value is TTL");
						}
						else
						{
							tw.WriteLine("TTE value is TTE");
						} // Ends if/else
					} // Ends if
					
					tw.WriteLine("==========");
				}
			}
			catch (System.Exception ex)
			{
				tw.WriteLine("Error dumping mgram: " + ex.ToString());
			}
		}
		
		
	////
        
        
        public ISonicDataInput getPayloadInputStreamHandle()
        {
			lock (this)
			{
                createPayload();
                return m_payload.getPayloadInputStreamHandle();
			}
        } // Ends Method getPayloadInputStreamHandle
        
        public ISonicDataOutput getPayloadOutputStreamHandle()
        {
			lock (this)
			{
                createPayload();
                return m_payload.getPayloadOutputStreamHandle();
			}
        } // Ends Method getPayloadOutputStreamHandle
		
		/// <summary> Operation and Batch stuff
		/// </summary>
        public IOperationHandle getOperationHandle()
        {
			// The type is asserted first, so an mgram that is neither an operation nor a batch
			// throws before its payload is parsed.
			lock (this)
			{
                checkSupportsSubMgrams();
                createPayload();
                return m_payload.getOperationHandle();
			}
        } // Ends Method getOperationHandle
        
        public IBatchHandle getBatchHandle()
        {
			lock (this)
			{
                createPayload();
                return m_payload.getBatchHandle();
			}
        } // Ends Method getBatchHandle
        
        internal void checkSupportsSubMgrams()
        {
            if (getType() != Welrano.Client.Mgram.V26.StaticHeader.MGRAM_OPERATION && getType() != Welrano.Client.Mgram.V26.StaticHeader.MGRAM_BATCH)
            {
                throw new Welrano.Client.Util.EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
            }
        }

	        ////
        
        public ISaverOpHandle getSaverOpHandle()
        {
            createPayload();
            return m_payload.getSaverOpHandle();
        } // Ends Method getSaverOpHandle
        
		
		/// <summary>
		/// Computes the base object size once per process for memoryLength.
		/// </summary>
		static Mgram()
        {
			s_mgramMemSize = MemoryUtil.estimateBaseSize(typeof(Mgram));
		}
	}
}
