/*
 * Builds and serializes batch payloads, client security contexts and connection sync records.
 * BatchPayload keeps child mgrams in the base list and an envelope mgram, m_mgram. setFirstMgram
 * seeds the envelope from the first child, and addMgram widens it with each later child: highest
 * priority, persistent if any child is, and the latest TTE while every child has one. Before the
 * envelope is encrypted or MACed, shared header fields and security fields flow the other way,
 * from the envelope into the children, and a flag byte plus an optional tid is written ahead of
 * the secure data. ClientSecurityContext and ConnectionSyncData write and read fixed field orders,
 * and ConnectionSyncPayload reads ConnectionSyncData records into a channel-indexed vector until
 * the input ends and writes them back once when synced.
 */
using static Welrano.Client.MsgSupport;
using Welrano.Client.Security.Cs;
using Welrano.Client.Util;
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Welrano.Client.Mgram.V26
{
    /// <summary>
    /// Payload of a batch mgram: the children live in the base list, while m_mgram is the batch
    /// envelope whose priority, persistence and TTE summarize the children and whose shared and
    /// security fields are pushed down into them before protection is applied.
    /// </summary>
    public class BatchPayload : DefaultPayload, IBatchHandle, IOperationHandle
    {
        /// <summary>
        /// Bit in m_batchBitField set by setAtomic(true); the whole bit field is written as one
        /// byte ahead of the secure data, so these masks must stay within that byte.
        /// </summary>
        internal const int ATOMIC_MASK = 0x1;

        /// <summary>
        /// Set once any child added through setFirstMgram or addMgram has a TTE; neither method
        /// clears it, even when the envelope's own TTE is later removed.
        /// </summary>
        internal const int HAS_ANY_TTE_MASK = 0x2;

        /// <summary>
        /// Set by setTid; when present, writePreSecureData follows the bit-field byte with the
        /// four-byte tid and readPreSecureData expects it there.
        /// </summary>
        internal const int HAS_TID_MASK = 0x4;

        /// <summary>
        /// Children whose client handle reports per-message encryption; created on the first such
        /// child and later given the batch protection by syncPerMsgEnc.
        /// </summary>
        private System.Collections.ArrayList m_perMsgEncList = null;
        /// <summary>
        /// Stays -1 until setTid is called; it is only written or read when HAS_TID_MASK is set.
        /// </summary>
        private int m_tid = -1;

        /// <summary>
        /// Returns null rather than an empty enumerator when there is no list, so callers must
        /// check before calling MoveNext.
        /// </summary>
        public virtual IEnumerator getBatchIterator()
        {
            ListCollectionSupport l1 = base.getMgramListInternal();

            if (l1 != null)
            {
                return l1.GetEnumerator();
            }

            return null;
        }
        /// <summary>
        /// Gives zero both when the list is absent and when it is empty.
        /// </summary>
        public virtual int getBatchSize()
        {
            ListCollectionSupport l1 = base.getMgramListInternal();

            if (l1 == null)
            {
                return 0;
            }

            return l1.Count;
        }
        public virtual object Clone()
        {
            return null;
        }

        /// <summary>
        /// Seeds the envelope from the first child. It copies shared and security fields from the
        /// child into m_mgram, which is the reverse of the sync methods. It also takes the child's
        /// TTE, priority, persistence and route limit outright, and picks the batch operation type
        /// from the child's PTP or pub-sub mode. The call goes straight to base.addMgram, so the
        /// merging done by the addMgram override is not applied to this child.
        /// </summary>
        internal virtual void setFirstMgram(IMgram val)
        {
            //need to set shared fields here also.
            setSharedFields(val, m_mgram);
            setSecurityFields(val, m_mgram);

            // Only a child with a TTE changes the envelope's TTE here; otherwise the envelope
            // keeps what it had.
            if (val.isTTE())
            {
                m_mgram.setTTE(val.getTTE());
                setHasAnyTTE(true);
            }

            m_mgram.setPriority(val.getPriority());
            m_mgram.setJMSPersistent(val.isJMSPersistent());
            m_mgram.setRouteLimit(val.getRouteLimit());

            // A child that is neither PTP nor pub-sub leaves the operation type unchanged.
            if (val.isPTP())
            {
                m_mgram.getOperationHandle().setOperationType(IBatchHandle_Fields.QUEUE_NORMAL_BATCH);
            }
            else if (val.isPubSub())
            {
                m_mgram.getOperationHandle().setOperationType(IBatchHandle_Fields.NORMAL_BATCH);
            }
            if (val.getJMSClientHandle().isPerMsgEncrypted())
            {
                if (m_perMsgEncList == null)
                {
                    m_perMsgEncList = new ArrayList();
                }

                m_perMsgEncList.Add(val);
            }

            base.addMgram(val);
        }

        /// <summary>
        /// Sums each child's tracked size from its broker handle, and an absent or empty list gives
        /// 0. For example, three children tracked at 100, 250 and 50 bytes give 400.
        /// </summary>
        public virtual int getDurableBatchSerializedLength()
        {
            if (getMgramListInternal() == null ||
                getMgramListInternal().Count == 0)
            {
                return 0;
            }

            int length = 0;

            System.Collections.IEnumerator e = getMgramListInternal().GetEnumerator();

            while (e.MoveNext())
            {
                IMgram m = (IMgram)e.Current;

                int len = m.getBrokerHandle().getTrackedSize();

                m.getBrokerHandle().setTrackedSize(len);

                length += len;
            }

            return length;
        }

        /// <summary>
        /// The mask leaves only a non-negative value, so the signed byte does not affect the &gt; 0
        /// test.
        /// </summary>
        public virtual bool isAtomic()
        {
            return (m_batchBitField & ATOMIC_MASK) > 0;
        }

        public virtual void setAtomic(bool val)
        {
            if (val)
            {
                m_batchBitField |= ATOMIC_MASK;
            }
            else
            {
                m_batchBitField &= ~ATOMIC_MASK;
            }
        }

        private void setHasAnyTTE(bool val)
        {
            if (val)
            {
                m_batchBitField |= HAS_ANY_TTE_MASK;
            }
            else
            {
                m_batchBitField &= ~HAS_ANY_TTE_MASK;
            }
        }

        /// <summary>
        /// Holds the ATOMIC_MASK, HAS_ANY_TTE_MASK and HAS_TID_MASK flags; writePreSecureData and
        /// readPreSecureData carry it as a single byte.
        /// </summary>
        private sbyte m_batchBitField = 0;

        public BatchPayload(Mgram m) : base(m)
        {
        }

        /// <summary>
        /// Copy constructor used by the clone methods: it copies the flags and tid and shares the
        /// same per-message-encryption list reference with the source.
        /// </summary>
        public BatchPayload(BatchPayload bp, Mgram
 m) : base(bp, m)
        {
            m_perMsgEncList = bp.m_perMsgEncList;
            m_batchBitField = bp.m_batchBitField;
            m_tid = bp.m_tid;
        }

        /// <summary>
        /// The three clone methods differ only in which base helper copies the internal data:
        /// cloneInternalData, shallowCloneInternalData, or protectedCloneInternalData after
        /// protectAll.
        /// </summary>
        public override object Clone(Mgram m)
        {
            BatchPayload p = new BatchPayload(this, m);
            cloneInternalData(p);

            if (m_perMsgEncList != null)
            {
                m_perMsgEncList = (System.Collections.ArrayList)m_perMsgEncList.Clone();
            }

            return p;
        }

        public override object shallowClone(Mgram m)
        {
            BatchPayload p = new BatchPayload(this, m);

            shallowCloneInternalData(p);

            if (m_perMsgEncList != null)
            {
                m_perMsgEncList = (System.Collections.ArrayList)m_perMsgEncList.Clone();
            }

            return p;
        }

        public override object protectedClone(Mgram m)
        {
            // protectAll runs on this payload before the copy is built, so the copy constructor
            // and protectedCloneInternalData see the protected state.
            protectAll();

            BatchPayload p = new BatchPayload(this, m);

            protectedCloneInternalData(p);

            if (m_perMsgEncList != null)
            {
                m_perMsgEncList = (System.Collections.ArrayList)m_perMsgEncList.Clone();
            }

            return p;
        }

        /// <summary>
        /// Batch direction comes from the operation type set by setFirstMgram or setType, not from
        /// any child.
        /// </summary>
        public override bool isPubSub()
        {
            return getOperationType() == IBatchHandle_Fields.NORMAL_BATCH;
        }

        public override bool isPTP()
        {
            return getOperationType() == IBatchHandle_Fields.QUEUE_NORMAL_BATCH;
        }

        public override ListCollectionSupport getMgramList()
        {
            return base.getMgramListInternal();
        }

        public virtual void syncBatch()
        {
            syncSharedFields();
            syncSecurityFields();
        }

        /// <summary>
        /// Folds a later child into the envelope: persistence becomes true if any child is
        /// persistent, and priority becomes the maximum. The TTE becomes the latest one only while
        /// every child has one. Example: with an envelope TTE of 500, a child with TTE 800 raises
        /// it to 800. A following child with no TTE then removes it, and because isTTE is false
        /// from then on, no later child can restore it here.
        /// </summary>
        public override void addMgram(IMgram m)
        {
            if (m.isJMSPersistent() && !m_mgram.isJMSPersistent())
            {
                m_mgram.setJMSPersistent(true);
            }

            if (m.getPriority() > m_mgram.getPriority())
            {
                m_mgram.setPriority(m.getPriority());
            }

            // This flag records that some child had a TTE even when the envelope's own TTE is
            // removed below.
            if (m.isTTE())
            {
                setHasAnyTTE(true);
            }

            if (m.isTTE() && m_mgram.isTTE())
            {
                long currTTE = m.getTTE();

                if (m_mgram.getTTE() < currTTE)
                {
                    m_mgram.setTTE(currTTE);
                }
            }
            else if (m_mgram.isTTE() && !m.isTTE())
            {
                m_mgram.removeTTE();
            }

            // Per-message encrypted children are also tracked so syncPerMsgEnc can later give them
            // the batch protection.
            if (m.getJMSClientHandle().isPerMsgEncrypted())
            {
                if (m_perMsgEncList == null)
                {
                    m_perMsgEncList = new ArrayList();
                }

                m_perMsgEncList.Add(m);
            }

            base.addMgram(m);
        }

        /// <summary>
        /// Children are brought in line with the envelope's security and shared fields before the
        /// base encrypts, so each child carries the batch key and routing at that point; the two
        /// MAC overrides below do the same.
        /// </summary>
        public override byte[] encryptMessageWithMessageKey(IMessageProtection mp)
        {
            syncSecurityFields();

            syncSharedFields();

            return base.encryptMessageWithMessageKey(mp);
        }

        public override void macMgramListMessagesWithMessageKey(IMessageProtection mp)
        {
            syncSecurityFields();

            syncSharedFields();

            base.macMgramListMessagesWithMessageKey(mp);
        }

        public override void macMgramListHeadersWithMessageKey(IMessageProtection mp)
        {
            syncSecurityFields();

            syncSharedFields();

            base.macMgramListHeadersWithMessageKey(mp);
        }

        internal override bool supportsOperationHandle()
        {
            return true;
        }

        /// <summary>
        /// Only type codes 12 and 2 are handled, mapping to the queue and normal batch operation
        /// types, and each also pushes the type onto every child. Any other code leaves both the
        /// envelope and the children unchanged.
        /// </summary>
        internal override void setType(byte type)
        {
            switch ((sbyte)type)
            {
                case 12:
                    {
                        m_mgram.getOperationHandle().setOperationType(IBatchHandle_Fields.QUEUE_NORMAL_BATCH);
                        syncTypeFields(type);
                        break;
                    }

                case 2:
                    {
                        m_mgram.getOperationHandle().setOperationType(IBatchHandle_Fields.NORMAL_BATCH);
                        syncTypeFields(type);
                        break;
                    }
            }
        }

        /// <summary>
        /// Copies the envelope's protection, security attribute and message key into each child
        /// that is not per-message encrypted, so those children keep their own security. Nothing is
        /// copied when the envelope is not secure, since setSecurityFields checks that first.
        /// </summary>
        private void syncSecurityFields()
        {
            ListCollectionSupport l1 = getMgramListInternal();

            if (l1 != null && l1.Count > 0)
            {
                System.Collections.IEnumerator it = l1.GetEnumerator();

                while (it.MoveNext())
                {
                    Mgram m = (Mgram)it.Current;
                    //skip per message encrypted headers
                    if (!m.isPerMsgEncrypted())
                    {
                        setSecurityFields(m_mgram, m);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the envelope's transaction, sender, routing, destination and channel fields into
        /// every child, except a child that is secure and already encrypted, which setSharedFields
        /// leaves untouched.
        /// </summary>
        private void syncSharedFields()
        {
            ListCollectionSupport l1 = getMgramListInternal();

            if (l1 != null && l1.Count > 0)
            {
                System.Collections.IEnumerator it = l1.GetEnumerator();

                while (it.MoveNext())
                {
                    Mgram m = (Mgram)it.Current;
                    setSharedFields(m_mgram, m);
                }
            }
        }

        /// <summary>
        /// Children are cast to the concrete Mgram here and in the other sync loops, so the list is
        /// expected to hold only that type.
        /// </summary>
        private void syncTypeFields(byte type)
        {
            ListCollectionSupport l1 = getMgramListInternal();

            if (l1 != null && l1.Count > 0)
            {
                System.Collections.IEnumerator it = l1.GetEnumerator();
                while (it.MoveNext())
                {
                    Mgram m = (Mgram)it.Current;

                    m.setType((sbyte)type);
                }
            }
        }

        /// <summary>
        /// Copies header fields from origMgram to targetMgram, and the early return leaves a target
        /// whose broker handle is already encrypted as it is. Transaction id and transactional
        /// publish data are copied only when the source has them. Sender, remote-broker flag,
        /// subject, destination, routing, channel, route limit and successor flag are copied
        /// unconditionally.
        /// </summary>
        private void setSharedFields(IMgram origMgram, IMgram targetMgram)
        {
            if (targetMgram.getSecure() && targetMgram.getBrokerHandle().isEncrypted())
            {
                return;
            }

            if (origMgram.hasTxn())
            {
                targetMgram.setTxn(origMgram.getTxnId());
            }

            if (origMgram.getBrokerHandle().getTranswelmezoPublish())
            {
                // *** CNTR-2325: Transaction Broker ID not set in PTP TXN logged messages
                if (origMgram.getBrokerHandle().getTxnPublishFromLog())
                {
                    // The from-log flag is only ever set here, never cleared, so a target that
                    // already has it keeps it.
                    targetMgram.getBrokerHandle().setTxnPublishFromLog(true);
                }
                targetMgram.getBrokerHandle().setTxnPublish(origMgram.getBrokerHandle().getTxnPublishTid(),
                    origMgram.getBrokerHandle().getTxnPublishTidSeqNo());
            }

            targetMgram.getBrokerHandle().setSenderID(origMgram.getBrokerHandle().getSenderID());

            // *** CNTR-2112: jms header rra redelivery tracking
            targetMgram.getBrokerHandle().setFromRemoteBroker(origMgram.getBrokerHandle().getFromRemoteBroker());

            targetMgram.setSubject(origMgram.getSubject());
            targetMgram.setDestinationAddress(origMgram.getDestinationAddress());
            targetMgram.setDestinationAddressFormat(origMgram.getDestinationAddressFormat());

            targetMgram.getRoutingHandle().setRouting(origMgram.getRoutingHandle().getAllRoutingString());
            targetMgram.getRoutingHandle().setGSAPublication(origMgram.getRoutingHandle().getGSAPublication());

            targetMgram.setChannel(origMgram.getChannel());
            targetMgram.setRouteLimit(origMgram.getRouteLimit());
            targetMgram.setSuccessor(origMgram.isSuccessor());
        }

        /// <summary>
        /// Does nothing when the source is not secure, so an unsecured source never clears security
        /// already on the target.
        /// </summary>
        private void setSecurityFields(IMgram origMgram, IMgram targetMgram)
        {
            if (origMgram.getSecure())
            {
                targetMgram.setMgramSecure(origMgram.getMessageProtection());
                targetMgram.setSecurityAttribute(origMgram.getSecurity());

                // *** CNTR-1247: handle channel/mgram level key
                targetMgram.setMessageKey(origMgram.getMessageKey());
            }
        }

        public override void writeToStream(Stream os)
        {
            base.writeToStream(os);
        }

        protected internal override void writeToStream(Stream os, StreamUtilCounter sc)
        {
            base.writeToStream(os, sc);
        }

        /// <summary>
        /// Writes the bit-field byte and, only when HAS_TID_MASK is set, the four-byte tid;
        /// readPreSecureData reads them in this same order.
        /// </summary>
        public override void writePreSecureData(Stream os)
        {
            StreamUtil.writeByte((byte)m_batchBitField, os);

            if ((m_batchBitField & HAS_TID_MASK) > 0)
            {
                StreamUtil.writeInt(m_tid, os);
            }
        }

        /// <summary>
        /// Reads the bit-field byte, then the tid if flagged, and finally checks that the message
        /// length from the envelope's dynamic header is available. Each check throws
        /// EMgramUnknownBufferSizeException instead of reading a short buffer; for example, a flag
        /// byte of 0x4 with only two bytes left fails at the tid step.
        /// </summary>
        public override void readPreSecureData(Stream  inputStream)
        {
            if (MgramUtil.checkIfAvailable(inputStream, 1))
            {
                m_batchBitField = (sbyte)StreamUtil.readByte(inputStream);
            }
            else
            {
                throw new EMgramUnknownBufferSizeException("unknown buffer size");
            }

            if ((m_batchBitField & HAS_TID_MASK) > 0)
            {
                if (MgramUtil.checkIfAvailable(inputStream, 4))
                {
                    m_tid = StreamUtil.readInt(inputStream);
                }
                else
                {
                    throw new EMgramUnknownBufferSizeException("unknown buffer size");
                }
            }

            // This last check covers the rest of the message body, sized from the envelope's
            // dynamic header, before any of it is read.
            if (!MgramUtil.checkIfAvailable(inputStream,
                m_mgram.getInternalDynamicHeader().getMessageLength()))
            {
                throw new EMgramUnknownBufferSizeException("unknown buffer size");
            }
        }

        /// <summary>
        /// Marks each per-message encrypted child as secured by mp, using one attribute byte
        /// computed once by SecurityLogic.AttribsFromPublic; it does nothing when no such child was
        /// added.
        /// </summary>
        public virtual void syncPerMsgEnc(IMessageProtection mp)
        {
            if (m_perMsgEncList != null && m_perMsgEncList.Count > 0)
            {
                byte attribs = SecurityLogic.AttribsFromPublic((byte)1,
                    (byte)SecurityLogic.PRIVACY);

                for (int i = 0; i < m_perMsgEncList.Count; i++)
                {
                    IMgram m = (IMgram)m_perMsgEncList[i];

                    m.setMgramSecure(mp);

                    m.setSecurityAttribute(attribs);
                }
            }
        }

        public virtual bool hasAnyTTE()
        {
            return (m_batchBitField & HAS_ANY_TTE_MASK) > 0;
        }

        public override IBatchHandle getBatchHandle()
        {
            return this;
        }

        /// <summary>
        /// This only sets the flag; it is cleared only when readPreSecureData replaces the whole
        /// bit field.
        /// </summary>
        public virtual void setTid(int tid)
        {
            m_batchBitField |= HAS_TID_MASK;
            m_tid = tid;
        }

        public virtual bool hasTid()
        {
            return (m_batchBitField & HAS_TID_MASK) > 0;
        }

        public virtual int getTid()
        {
            return m_tid;
        }

        /// <summary>
        /// Applies the envelope's own security by testing the attribute in order. Message-key
        /// encryption first MACs the primary message and then encrypts it, header MAC only MACs the
        /// header, and digest only MACs the message. An unsecured envelope, or an attribute
        /// matching none of these, is left as it is.
        /// </summary>
        public virtual void secureHeader(IMessageProtection mp)
        {
            if (m_mgram.getSecure())
            {
                byte attribs = m_mgram.getSecurity();

                if (SecurityLogic.isMKeyEncryption(attribs))
                {
                    m_mgram.macPrimaryMessageWithMessageKey(mp);
                    encryptPrimaryMgramWithMessageKey(mp);
                }
                else if (SecurityLogic.isMKeyMacHeader(attribs))
                {
                    m_mgram.macPrimaryHeaderWithMessageKey(mp);
                }
                else if (SecurityLogic.isMKeyDigest(attribs))
                {
                    m_mgram.macPrimaryMessageWithMessageKey(mp);
                }
            }
        }

        /// <summary>
        /// Unlike syncBatch, this pushes only the security fields and not the shared header fields.
        /// </summary>
        public virtual void syncBatchSecurity()
        {
            syncSecurityFields();
        }
    }

    public class CallbackConstants
    {
        public const int MgramConverter24_MGRAM_UNSERIALIZED = 0;
    }

    /// <summary>
    /// Per-client security state: identity, client and parent ids, directed address,
    /// fault-tolerance settings and the digest and session keys. Instances come from the public
    /// constructor or from the create factories, which fill the fields from one of three stream
    /// formats.
    /// </summary>
    public sealed class ClientSecurityContext : System.ICloneable
    {
        /// <summary>no supplied version
        /// </summary>
        private const byte NO_VERSION = 0;

        /// <summary>the current version
        /// </summary>
        private const byte CURRENT_VERSION = 1;

        public const long NO_PARENT = - 1L;

        private string m_uid;

        private string m_appid;

        private long m_clientId;

        private byte[] m_directedAddr;

        private string m_directedAddrString;

        private long m_parentID;

        private long m_faultTolerantReconnectTimeout;

        /// <summary>
        /// Kept as an empty string when unset; getClientIPAddress and setClientIPAddress map
        /// between empty and null.
        /// </summary>
        private string m_clientIPAddress = "";

        private bool m_isFaultTolerant = false;

        private bool m_isAnonymous = false;

        private bool m_isSecurityEnabled;

        private bool m_isQopSecurityEnabled;

        private byte[] m_digestKey;

        private byte[] m_sessionKey;

        public string getUid()
        {
            return m_uid;
        }

        public string getAppid()
        {
            return m_appid;
        }

        public void  setAppid(string val)
        {
            m_appid = val;
        }

        public long getClientId()
        {
            return m_clientId;
        }
        public bool getAnonymous()
        {
            return m_isAnonymous;
        }

        public bool getSecurityEnabled()
        {
            return m_isSecurityEnabled;
        }

        public bool getQopSecurityEnabled()
        {
            return m_isQopSecurityEnabled;
        }

        public byte[] getSessionKey()
        {
            return m_sessionKey;
        }

        public void  setSessionKey(byte[] val)
        {
            m_sessionKey = val;
        }

        public byte[] getDigestKey()
        {
            return m_digestKey;
        }

        public void  setDigestKey(byte[] val)
        {
            m_digestKey = val;
        }

        public long getParentId()
        {
            return m_parentID;
        }

        public void setParentId(long val)
        {
            m_parentID = val;
        }

        public byte[] getDirectedAddr()
        {
            return m_directedAddr;
        }

        public void setDirectedAddr(byte[] val)
        {
            m_directedAddr = val;
        }

        public string getDirectedAddrString()
        {
            return m_directedAddrString;
        }

        public void setDirectedAddrString(string val)
        {
            m_directedAddrString = val;
        }

        public bool getFaultTolerant()
        {
            return m_isFaultTolerant;
        }

        public void  setFaultTolerant(bool val)
        {
            m_isFaultTolerant = val;
        }

        public long getFaultTolerantReconnectTimeout()
        {
            return m_faultTolerantReconnectTimeout;
        }

        public void  setFaultTolerantReconnectTimeout(long val)
        {
            m_faultTolerantReconnectTimeout = val;
        }

        /// <summary>
        /// The default empty value is reported as null, so callers see null both when nothing was
        /// set and when null was set.
        /// </summary>
        public string getClientIPAddress()
        {
            if (m_clientIPAddress != null && m_clientIPAddress.Length == 0)
            {
                return null;
            }
            return m_clientIPAddress;
        }

        public void setClientIPAddress(string val)
        {
            m_clientIPAddress = (val == null) ? "" : val;
        }

        bool DEBUG = false;
        bool DEBUG_SECURITY = false;

        internal void debug(string s)
        {
            Console.Out.WriteLine(s);
        }

        /// <summary>
        /// Leaves all fields at their defaults; the create factories use it and then fill the
        /// serialized fields from a stream.
        /// </summary>
        protected internal ClientSecurityContext()
        {
        }

        /// <summary>
        /// The directed address, its string form, client IP and fault-tolerance settings are not
        /// set here, so m_directedAddr stays null until setDirectedAddr or a stream read, and the
        /// writeToStream methods read its length.
        /// </summary>
        public ClientSecurityContext(string uid, string appid, long clientId,
            bool isSecurityEnabled, bool isQopSecurityEnabled,
            byte[] digestKey, byte[] sessionKey, long parentID)
        {
            m_uid = uid;
            m_appid = appid;
            m_clientId = clientId;

            m_isSecurityEnabled = isSecurityEnabled;
            m_isQopSecurityEnabled = isQopSecurityEnabled;

            m_digestKey = digestKey;
            m_sessionKey = sessionKey;

            m_parentID = parentID;
        }

        public void setUidAppid(string uid, string appid)
        {
            m_uid = uid;
            m_appid = appid;
        }

        /// <summary>
        /// Drops both keys but keeps the identity and address fields.
        /// </summary>
        public void reset()
        {
            m_digestKey = null;
            m_sessionKey = null;
        }

        /// <summary>
        /// MemberwiseClone copies references, so the key arrays and directed address are shared
        /// with the clone; any exception is rethrown as EAssertFailure.
        /// </summary>
        public System.Object Clone()
        {
            try
            {
                return MemberwiseClone();
            }
            catch (System.Exception e)
            {
                throw new EAssertFailure(e.ToString(), e);
            }
        }

        #region WTX_USE_OLD_READ_FROM_STREAM
        public int length()
        {
            return StringUtil.lengthUTF(m_uid) + StringUtil.lengthUTF(m_appid) +
                1 + 1 + 1 +
                8 +
                8 + // parentID
                StringUtil.lengthUTF(m_clientIPAddress);
        }

        /// <summary>
        /// Field order: uid, app id, client id, address length as a short, address bytes, address
        /// string, parent id and three flags; the readFromStream overloads read this same order.
        /// Client IP address, fault-tolerance settings and keys are not part of the record, and the
        /// version argument is not used.
        /// </summary>
        public void writeToStream(BinaryWriter stream, short version)
        {
            // uid (utf)
            byte[] utfuid = StringUtil.stringToUTF(m_uid);
            stream.Write(utfuid);
            // appid (utf)
            byte[] utfappid = StringUtil.stringToUTF(m_appid);
            stream.Write(utfappid);
            // csc clientId (long)
            stream.Write(m_clientId);
            // ip length (short)
            stream.Write(((short)m_directedAddr.Length));
            // ip (byte[])
            stream.Write(m_directedAddr, 0, m_directedAddr.Length);
            // dnsname (utf)
            byte[] utfdnsname = StringUtil.stringToUTF
                    (m_directedAddrString);
            stream.Write(utfdnsname);
            // parentID (long)
            stream.Write(m_parentID);
            // isAnonymous (boolean)
            stream.Write(m_isAnonymous);
            // isSecurityEnabled (boolean)
            stream.Write(m_isSecurityEnabled);
            // isQopSecurityEnabled (boolean)
            stream.Write(m_isQopSecurityEnabled);
        }

        /// <summary>
        /// Reads up to count bytes into a temporary buffer of target's length at offset start, then
        /// copies them into target at the same offsets. Returns 0 without reading when target is
        /// empty, -1 when the stream yields no bytes, and otherwise the number read, which may be
        /// less than count.
        /// </summary>
        public static int ReadInput(System.IO.Stream sourceStream, ref byte[] target, int start, int count)
        {
            // Returns 0 bytes if not enough space in target
            if (target.Length == 0) return 0;

            byte[] receiver = new byte[target.Length];
            int bytesRead = sourceStream.Read(receiver, start, count);

            // Returns -1 if EOF
            if (bytesRead == 0) return -1;

            for (int i = start; i < start + bytesRead; i++)
                target[i] = receiver[i];

            return bytesRead;
        }

        /// <summary>
        /// Reads through the reader's underlying stream with StreamUtil; the version argument is
        /// not consulted.
        /// </summary>
        public void readFromStream(BinaryReader binaryReader, short version)
        {
            Stream stream = binaryReader.BaseStream;
            m_uid = StreamUtil.readUTF(stream);
            m_appid = StreamUtil.readUTF(stream);
            m_clientId = StreamUtil.readLong(stream);
            short len = StreamUtil.readShort(stream);
            m_directedAddr = new byte[len];
            ReadInput(stream, ref m_directedAddr, 0, m_directedAddr.Length);
            m_directedAddrString = StreamUtil.readUTF(stream);
            m_parentID = StreamUtil.readLong(stream);

            m_isAnonymous = StreamUtil.readBoolean(stream);
            m_isSecurityEnabled = StreamUtil.readBoolean(stream);
            m_isQopSecurityEnabled = StreamUtil.readBoolean(stream);
        }

        /// <summary>
        /// Reads the same field order as writeToStream, using the data input's UTF reader for the
        /// strings.
        /// </summary>
        public void readFromStream(ISonicDataInput datainput)
        {
            m_uid = datainput.ReadUTF();
            m_appid = datainput.ReadUTF();
            m_clientId = datainput.ReadInt64();
            short sz = datainput.ReadInt16();
            m_directedAddr = new byte[sz];
            datainput.Read(m_directedAddr, 0, m_directedAddr.Length);
            m_directedAddrString = datainput.ReadUTF();
            m_parentID = datainput.ReadInt64();

            m_isAnonymous = datainput.ReadBoolean();
            m_isSecurityEnabled = datainput.ReadBoolean();
            m_isQopSecurityEnabled = datainput.ReadBoolean();
        }

        /// <summary>
        /// Same layout as the previous overload but with short-form UTF strings, and the flag's
        /// value is never examined. Any exception is written to the console and swallowed, so the
        /// context keeps whatever fields were read before the failure.
        /// </summary>
        public void readFromStream(ISonicDataInput datainput, bool shortUTF)
        {
            try
            {
                m_uid = datainput.ReadShortUTF();
                m_appid = datainput.ReadShortUTF();
                m_clientId = datainput.ReadInt64();
                short sz = datainput.ReadInt16();
                m_directedAddr = new byte[sz];
                datainput.Read(m_directedAddr, 0, m_directedAddr.Length);
                m_directedAddrString = datainput.ReadShortUTF();
                m_parentID = datainput.ReadInt64();

                m_isAnonymous = datainput.ReadBoolean();
                m_isSecurityEnabled = datainput.ReadBoolean();
                m_isQopSecurityEnabled = datainput.ReadBoolean();
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR = " + e.Message);
            }
        }

        /// <summary>
        /// Writes the same field order as the BinaryWriter overload, and m_directedAddr must be set
        /// before calling it.
        /// </summary>
        public void writeToStream(ISonicDataOutput dataoutput)
        {
            // uid (utf)
            byte[] utfuid = StringUtil.stringToUTF(m_uid);
            dataoutput.Write(utfuid);
            // appid (utf)
            byte[] utfappid = StringUtil.stringToUTF(m_appid);
            dataoutput.Write(utfappid);
            // csc clientId (long)
            dataoutput.Write(m_clientId);
            // ip length (short)
            dataoutput.Write(((short)m_directedAddr.Length));
            // ip (byte[])
            dataoutput.Write(m_directedAddr, 0, m_directedAddr.Length);
            // dnsname (utf)
            byte[] utfdnsname = StringUtil.stringToUTF(m_directedAddrString);
            dataoutput.Write(utfdnsname);
            // parentID (long)
            dataoutput.Write(m_parentID);
            // isAnonymous (boolean)
            dataoutput.Write(m_isAnonymous);
            // isSecurityEnabled (boolean)
            dataoutput.Write(m_isSecurityEnabled);
            // isQopSecurityEnabled (boolean)
            dataoutput.Write(m_isQopSecurityEnabled);
        }

        /// <summary>
        /// Each factory builds an empty context and fills it with the matching readFromStream
        /// overload.
        /// </summary>
        public static ClientSecurityContext create(
            BinaryReader stream, short version)
        {
            ClientSecurityContext rv = new ClientSecurityContext();
            rv.readFromStream(stream, version);
            return rv;
        }

        public static ClientSecurityContext create(ISonicDataInput dataInput)
        {
            ClientSecurityContext rv = new ClientSecurityContext();
            rv.readFromStream(dataInput);
            return rv;
        }

        /// <summary>
        /// ConnectionSyncData.deserialize uses this overload, so read errors there are printed
        /// rather than thrown.
        /// </summary>
        public static ClientSecurityContext create(ISonicDataInput dataInput, bool shortUTF)
        {
            ClientSecurityContext rv = new ClientSecurityContext();
            rv.readFromStream(dataInput, shortUTF);
            return rv;
        }
        #endregion
    }

    /// <summary>
    /// Snapshot of one connection's channel, client id, state, delivery flag, ack mode and optional
    /// security context, with a binary form that ConnectionSyncPayload reads and writes.
    /// </summary>
    public class ConnectionSyncData
    {
        private static byte CURRENT_VERSION = 0;

        private int m_state;

        private long m_clientId;

        private int m_channel;

        private bool m_deliveryStarted;

        private ClientSecurityContext m_csc;

        private short m_ackMode;

        public ConnectionSyncData()
        {
        }

        public ConnectionSyncData(int channel, long clientId, int state, bool deliveryStarted, ClientSecurityContext csc, short ackMode)
        {
            m_channel = channel;
            m_clientId = clientId;
            m_state = state;
            m_deliveryStarted = deliveryStarted;
            m_csc = csc;
            m_ackMode = ackMode;
        }

        public int getChannel()
        {
            return m_channel;
        }

        public long getClientId()
        {
            return m_clientId;
        }

        public ClientSecurityContext getClientSecurityContext()
        {
            return m_csc;
        }

        public int getState()
        {
            return m_state;
        }

        public bool getDeliveryStarted()
        {
            return m_deliveryStarted;
        }

        public short getAckMode()
        {
            return m_ackMode;
        }

        public void setChannel(int channel)
        {
            m_channel = channel;
        }

        public void setClientId(long clientId)
        {
            m_clientId = clientId;
        }

        public void setClientSecurityContext(ClientSecurityContext csc)
        {
            m_csc = csc;
        }

        public void setState(int state)
        {
            m_state = state;
        }

        public void setDeliveryStarted(bool deliveryStarted)
        {
            m_deliveryStarted = deliveryStarted;
        }

        public void setAckMode(short ackMode)
        {
            m_ackMode = ackMode;
        }

        /// <summary>
        /// Layout: version byte, client id (8 bytes), channel (4), state (4), delivery flag, ack
        /// mode (2), then a presence flag and, only when that flag is true, the security context.
        /// </summary>
        public void serialize(ISonicDataOutput output)
        {
            output.WriteByte(CURRENT_VERSION);

            output.WriteLong(m_clientId);
            output.WriteInt(m_channel);
            output.WriteInt(m_state);
            output.WriteBoolean(m_deliveryStarted);
            output.WriteShort(m_ackMode);

            if (m_csc != null)
            {
                output.WriteBoolean(true);

                m_csc.writeToStream(output);
            }
            else
            {
                output.WriteBoolean(false);
            }
        }

        /// <summary>
        /// Reads the fields in the order serialize writes them, reading the version byte and
        /// discarding it. An exception from these reads propagates to the caller, which
        /// ConnectionSyncPayload uses to end its loop.
        /// </summary>
        public static ConnectionSyncData deserialize(ISonicDataInput input)
        {
            ConnectionSyncData datum = new ConnectionSyncData();

            input.ReadByte();

            datum.m_clientId = input.ReadInt64();
            datum.m_channel = input.ReadInt32();
            datum.m_state = input.ReadInt32();
            datum.m_deliveryStarted = input.ReadBoolean();
            datum.m_ackMode = input.ReadInt16();

            bool hasCSC = input.ReadBoolean();

            if (hasCSC)
            {
                datum.m_csc = ClientSecurityContext.create(input, true);
            }

            return datum;
        }

        /// <summary>
        /// Leaves the security context out of the text.
        /// </summary>
        public string toString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("Channel=" + m_channel);
            sb.Append(",ClientId=" + m_clientId);
            sb.Append(",State=" + m_state);
            sb.Append(",deliveryStarted=" + m_deliveryStarted);
            sb.Append(",ackmode=" + m_ackMode);

            return sb.ToString();
        }
    }

    /// <summary>
    /// Payload carrying ConnectionSyncData records in an AutoVec indexed by channel.
    /// initPayloadFromStream fills the vector from the payload input; syncPayload writes the
    /// non-null entries back once and then calls sync.
    /// </summary>
    sealed class ConnectionSyncPayload : DefaultPayload, IConnectionSyncHandle
    {
        /// <summary>
        /// Set once syncPayload has serialized the records, after which later calls return early,
        /// so changes to m_syncData made after that point are not written.
        /// </summary>
        internal bool m_syncd = false;

        private AutoVec m_syncData;

        public AutoVec getConnectionSyncData()
        {
            return m_syncData;
        }
        public void setConnectionSyncData(AutoVec val)
        {
            m_syncData = val;
        }

        public ConnectionSyncPayload(Mgram m) : base(m)
        {
        }

        /// <summary>
        /// Shares the source's vector and keeps its synced flag; unlike BatchPayload's copy
        /// constructor, it passes only m to the base.
        /// </summary>
        public ConnectionSyncPayload(ConnectionSyncPayload csp, Mgram m) : base(m)
        {
            m_syncData = csp.m_syncData;
            m_syncd = csp.m_syncd;
        }

        public override object Clone(Mgram m)
        {
            ConnectionSyncPayload c = new ConnectionSyncPayload(this, m);
            cloneInternalData(c);

            return c;
        }

        public override object shallowClone(Mgram m)
        {
            ConnectionSyncPayload c = new ConnectionSyncPayload(this, m);

            shallowCloneInternalData(c);

            return c;
        }

        public override object protectedClone(Mgram m)
        {
            protectAll();

            ConnectionSyncPayload c = new ConnectionSyncPayload(this, m);

            protectedCloneInternalData(c);

            return c;
        }

        /// <summary>
        /// Deserializes records until EndOfStreamException or any other exception, storing each at
        /// the index equal to its channel, so a later record with the same channel goes to the same
        /// slot. Other errors are printed and end the loop, keeping the records read so far.
        /// </summary>
        protected internal override void initPayloadFromStream(Stream inputStream, StreamUtilCounter
             sc)
        {
            base.initPayloadFromStream(inputStream, sc);

            ISonicDataInput datainput = getPayloadInputStreamHandle();

            m_syncData = new AutoVec();

            while (true)
            {
                ConnectionSyncData d = null;

                try
                {
                    d = ConnectionSyncData.deserialize(datainput);
                    m_syncData.setElementAt(d, d.getChannel());
                }
                catch (System.IO.EndOfStreamException)
                {
                    break;
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERROR = " + e.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Serializes entries in index order, skipping empty slots. An IOException stops writing
        /// without being reported, and the flag is set and sync runs either way.
        /// </summary>
        protected internal override void syncPayload()
        {
            if (m_syncd)
            {
                return;
            }

            ISonicDataOutput output = getPayloadOutputStreamHandle();

            try
            {
                for (int i = 0; i < m_syncData.size(); i++)
                {
                    ConnectionSyncData d = (ConnectionSyncData)m_syncData.elementAt(i);

                    if (d != null)
                    {
                        d.serialize(output);
                    }
                }
            }
            catch (System.IO.IOException)
            {
            }

            m_syncd = true;

            sync();
        }

        public override IConnectionSyncHandle getConnectionSyncHandle()
        {
            return this;
        }

        /// <summary>
        /// Joins the non-null entries with commas, and string concatenation calls ToString on each
        /// entry, not the lowercase toString defined by ConnectionSyncData.
        /// </summary>
        public string summaryString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            bool started = false;

            for (int i = 0; i < m_syncData.size(); i++)
            {
                if (m_syncData.elementAt(i) != null)
                {
                    sb.Append((started ? "," : "") + m_syncData.elementAt(i));
                    started = true;
                }
            }

            return sb.ToString();
        }
    }
}
