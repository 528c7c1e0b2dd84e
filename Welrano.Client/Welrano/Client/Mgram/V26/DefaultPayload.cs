/*
 * Converts the body-carrying part of a mgram between its parsed fields and its wire form. The wire
 * form is a pre-body (ID, addresses, request/reply data, tracking number, transaction ID, routing
 * bit field and text, operation type, and for some types a flag byte with subject), then an
 * optional sideband block, then a body. initPayloadFromStream fills the fields from a stream,
 * setters mark the pre-body dirty, and syncPreBodyBuffer re-serializes it into m_prebodyBuffer
 * before it is measured, written, MACed or encrypted. Clones may share buffers under per-section
 * copy-on-write flags, and each mutator copies the shared arrays before it writes. Encryption
 * works over the pre-body, sideband and body segments and makes the payload read-only until
 * decryption parses the pre-body again.
 */
using System;
using System.IO;
using Welrano.Client.Security;
using Welrano.Client.Security.Cs;
using Welrano.Client.Util;

namespace Welrano.Client.Mgram.V26
{
  /// <summary>
  /// Serves as its own IOperationHandle and IRoutingHandle: getOperationHandle and getRoutingHandle
  /// return this, so the nested-mgram list and the routing path live in this object's fields.
  /// </summary>
  public class DefaultPayload : Payload, IOperationHandle, IRoutingHandle, IDefaultPayloadHandle
  {
    private new const bool DEBUG_TRACE_DATA = false;

    /// <summary>
    /// Values of m_mgram.getRequestReplyFieldType() that the request/reply readers and writers
    /// switch on. Only RRS_REQUEST adds bytes to the pre-body, and reading any value other than
    /// these three is a format error.
    /// </summary>
    private const int RRS_SEND    = 0;
    private const int RRS_REQUEST = 2;
    private const int RRS_REPLY   = 3;

    /// <summary>
    /// Bits of the flag byte that follows the pre-body fields. A payload with a subject and a body
    /// but no sideband writes 1|2 = 3. initPayloadFromStream reads the parts that are present in
    /// the order subject, sideband, body, whatever the bit values.
    /// </summary>
    private const byte SUBJECT_MASK  = 1;
    private const byte BODY_MASK  = 2;
    private const byte SIDEBAND_MASK = 4;

    /// <summary>
    /// Bits of m_bitField1, the int written in every pre-body. Bit 0 says a routing string follows
    /// and bit 1 records GSA publication, so a value of 3 means both.
    /// </summary>
    internal const int ROUTING_MASK = 1;
    internal const int GSA_MASK = 1<<1;

    /// <summary>
    /// chunkWrite writes body bytes in slices of this size and flushes after each full slice; the
    /// static constructor sets it to 65536.
    /// </summary>
    private static int PAYLOAD_CHUNK_SIZE;

    /// <summary>
    /// Serialized pre-body, current only while m_preBodyDirty is false. Once a field changes the
    /// flag goes true, and syncPreBodyBuffer rebuilds the buffer from the fields. m_preBodyLength
    /// is the count of valid bytes in it.
    /// </summary>
    byte[] m_prebodyBuffer = null;
    int m_preBodyLength = 0;
    bool m_preBodyDirty = true;

    /// <summary>
    /// Body bytes. Only the first m_bodyBufferLength are used, because setBody accepts an array
    /// longer than the length it is given.
    /// </summary>
    byte[] m_bodyBuffer = null;
    int m_bodyBufferLength = 0;
    bool m_hasBody = false;

    /// <summary>
    /// Message ID as two longs; getID lays them out as 16 bytes with the high half first.
    /// </summary>
    bool m_hasID = false;
    long m_idHigh = 0L;
    long m_idLow = 0L;

    bool m_hasSideband = false;

    /// <summary>
    /// Addresses are stored in wire form: a SAF_VAR address keeps its two length bytes at index 0
    /// and 1, so its length can be recomputed from the array alone. The reply address is written
    /// only for RRS_REQUEST, with m_raf as its format and m_replyPrio as a 4-bit priority.
    /// </summary>
    byte[] m_destinationAddress = null;
    byte[] m_sourceAddress = null;
    byte[] m_replyAddress = null;
    int m_replyPrio;
    int m_raf;
    /// <summary>
    /// Security byte of the mgram, recorded while parsing when the mgram is secure and the
    /// request/reply field is a request or a reply.
    /// </summary>
    byte m_requestProtection;
    string m_replyString = null;

    bool m_hasSubject = false;
    string m_subject = null;
    byte[] m_subjectUTF = null;

    /// <summary>
    /// Routing path text and its UTF wire bytes. Either one may be filled first, and the readers
    /// decode m_routingUTF into m_routing on demand.
    /// </summary>
    bool m_hasRouting = false;
    string m_routing = null;
    byte[] m_routingUTF;
    bool m_isGSAPublication = false;
    /// <summary>
    /// Raw routing/GSA int from the pre-body. Its ROUTING_MASK bit decides whether m_routingUTF is
    /// read and written.
    /// </summary>
    int m_bitField1;

    int m_txnId = 0;
    long m_trackingNum = 0L;

    /// <summary>
    /// Byte-counting reader used only while parsing. Its Counter gives the offset reached, which
    /// sets m_preBodyLength and bounds the body. initPayloadFromStream sets it back to null when it
    /// finishes.
    /// </summary>
    StreamUtilCounter m_utilCounter = null;

    /// <summary>
    /// The sideband is held either parsed (m_sidebandData) or as raw serialized bytes
    /// (m_sidebandDataCache, which starts with its 4-byte length). createSidebandDataFromCache
    /// turns the raw form into the parsed form and drops the cache.
    /// </summary>
    ISidebandData m_sidebandData = null;
    byte[] m_sidebandDataCache = null;
    bool m_sidebandDataCacheLenDirty = false;

    /// <summary>
    /// Pad bytes: the array returned by IMessageProtection.encrypt. They are written after the body
    /// while the payload is encrypted and cleared on decryption.
    /// </summary>
    byte[] m_padArray = null;

    /// <summary>
    /// Copy-on-write flags, one per section. While a flag is true, that section's arrays may be
    /// shared with another payload, and the matching unprotect method copies them before any write.
    /// m_isReadOnly is set on encryption and makes every mutator throw through checkReadOnly.
    /// </summary>
    bool m_preBodyProtected = false;
    bool m_sidebandProtected = false;
    bool m_bodyProtected = false;
    bool m_isReadOnly = false;
    bool m_isEncrypted=false;

    /// <summary>
    /// Estimated memory footprint. -1 means not yet computed, which also makes isDirty return true,
    /// so the next syncPayloadInternal computes it.
    /// </summary>
    int m_cachedMemoryLength = -1;

    /// <summary>
    /// Operation type and nested mgrams. They are read, written and cloned only when
    /// supportsOperationHandle() is true, that is, for mgram type 25.
    /// </summary>
    int m_operationType = -1;
    MsgSupport.ListCollectionSupport m_operationMgramLinkedList = null;

    /// <summary>
    /// Base object size estimated by MemoryUtil; it is the starting term of the
    /// m_cachedMemoryLength sum.
    /// </summary>
    internal static readonly int s_dpMemSize;

    public DefaultPayload(Mgram m)
      : base(m)
    {

    }

    // dp is the original to clone
    protected internal DefaultPayload(DefaultPayload dp, Mgram m)
      : base(dp, m)
    {
      // Copies every field by reference, so arrays, the sideband object and the operation list are
      // shared with dp. Clone, shallowClone and protectedClone then replace whatever their kind of
      // clone must not share.
      m_prebodyBuffer = dp.m_prebodyBuffer;
      m_preBodyLength = dp.m_preBodyLength;
      m_preBodyDirty = dp.m_preBodyDirty;
      m_bodyBuffer = dp.m_bodyBuffer;
      m_bodyBufferLength = dp.m_bodyBufferLength;
      m_hasBody = dp.m_hasBody;

      m_hasID = dp.m_hasID;
      m_idHigh = dp.m_idHigh;
      m_idLow = dp.m_idLow;

      m_hasSideband = dp.m_hasSideband;

      m_destinationAddress = dp.m_destinationAddress;
      m_sourceAddress = dp.m_sourceAddress;
      m_replyAddress = dp.m_replyAddress;
      m_replyPrio = dp.m_replyPrio;
      m_raf = dp.m_raf;
      m_requestProtection = dp.m_requestProtection;
      m_replyString = dp.m_replyString;

      m_subject = dp.m_subject;
      m_subjectUTF = dp.m_subjectUTF;
      m_hasSubject = dp.m_hasSubject;

      m_routing = dp.m_routing;
      m_routingUTF = dp.m_routingUTF;
      m_hasRouting = dp.m_hasRouting;
      m_isGSAPublication = dp.m_isGSAPublication;

      m_txnId = dp.m_txnId;
      m_trackingNum = dp.m_trackingNum;

      m_utilCounter = dp.m_utilCounter;

      m_sidebandData = dp.m_sidebandData;
      m_sidebandDataCache = dp.m_sidebandDataCache;
      m_sidebandDataCacheLenDirty = dp.m_sidebandDataCacheLenDirty;

      m_padArray = dp.m_padArray;

      m_preBodyProtected = dp.m_preBodyProtected;
      m_sidebandProtected = dp.m_sidebandProtected;
      m_bodyProtected = dp.m_bodyProtected;
      m_isReadOnly = dp.m_isReadOnly;
      m_isEncrypted = dp.m_isEncrypted;

      m_cachedMemoryLength = dp.m_cachedMemoryLength;

      m_operationType = dp.m_operationType;
      m_operationMgramLinkedList = dp.m_operationMgramLinkedList;
      m_bitField1 = dp.m_bitField1;
    }

    /// <summary>
    /// Installs an already serialized pre-body and marks it clean, so syncPreBodyBuffer will not
    /// rebuild it from the fields. The fields themselves are not updated, and a null array throws
    /// on val.Length.
    /// </summary>
    virtual internal void setPreBodyBuffer(byte[] val)
    {
      checkReadOnly();
      m_prebodyBuffer = val;
      m_preBodyDirty = false;
      m_preBodyLength = val.Length;
    }

    /// <summary>
    /// If a parsed sideband exists the bytes go to it. Otherwise they become the raw cache, and the
    /// length-dirty flag forces the next syncPayloadInternal to recompute the memory estimate.
    /// </summary>
    virtual internal void setSidebandBuffer(byte[] val)
    {
      checkReadOnly();
      if (m_sidebandData != null)
      {
        m_sidebandData.setSidebandBuffer(val);
      }
      else
      {
        m_sidebandDataCache = val;
        m_sidebandDataCacheLenDirty = true;
      }
    }

    internal override byte[] getID()
    {
      // A new 16-byte array is built on each call, so callers may change it without touching the
      // payload's ID.
      byte[] id = new byte[16];
      ArrayUtil.writeLong(id, 0, m_idHigh);
      ArrayUtil.writeLong(id, 8, m_idLow);
      return id;
    }

    internal override void setID(byte[] val)
    {
      // Reads 16 bytes from val in the layout getID writes. setPreBodyDirty runs before
      // unprotectPreBody, so a shared pre-body buffer is not copied, since it is about to be
      // rebuilt. Whether the ID is written at all depends on m_mgram.hasID(), not on m_hasID.
      checkReadOnly();
      setPreBodyDirty();
      unprotectPreBody();
      m_idHigh = ArrayUtil.readLong(val, 0);
      m_idLow = ArrayUtil.readLong(val, 8);
    }

    internal override byte[] getRawPreBody()
    {
      // Rebuilds the pre-body first if a field changed, so the returned array reflects the current
      // fields. The array itself is returned without copying.
      syncPreBodyBuffer();
      return m_prebodyBuffer;
    }

    override public void setGuarenteed(long val)
    {
      // The tracking number goes into the 6-byte field that the pre-body carries only when
      // m_mgram.getGuarenteedInternal() is true.
      checkReadOnly();
      setPreBodyDirty();
      unprotectPreBody();
      m_trackingNum = val;
    }

    internal override void setReplyToString(string val)
    {
      checkReadOnly();
      // Marks the pre-body dirty only on a real change: a non-null value that differs from the
      // current one, or null replacing a non-null value. Setting an equal string, or null over
      // null, keeps the cached pre-body.
      if (val != null)
      {
        if (!val.Equals(m_replyString))
        {
          setPreBodyDirty();
          unprotectPreBody();
        }
      }
      else if (m_replyString != null)
      {
        setPreBodyDirty();
        unprotectPreBody();
      }
      m_replyString = val;
    }

    internal override byte[] getReplyToAddress()
    {
      return m_replyAddress;
    }

    internal override int getReplyToAddressFormat()
    {
      return m_raf;
    }

    internal override void setReplyToAddressFormat(int val)
    {
      // Compares before marking dirty, so a repeated set keeps the cached pre-body.
      checkReadOnly();
      if (m_raf != val)
      {
        m_raf = val;
        setPreBodyDirty();
        unprotectPreBody();
      }
    }

    internal override string getReplyToAddressString()
    {
      // Unlike the other getters here, this one runs checkReadOnly, so it throws on a read-only
      // (encrypted) payload.
      checkReadOnly();
      return m_replyString;
    }

    internal override byte[] getDestinationAddress()
    {
      return m_destinationAddress;
    }

    internal override void setDestinationAddress(byte[] val)
    {
      // Stores the caller's array by reference. Its first bytes must match the mgram's destination
      // address format (for example, the two length bytes of SAF_VAR), because
      // calculateAddressLength and writeAddressToArray read them.
      checkReadOnly();
      setPreBodyDirty();
      unprotectPreBody();
      m_destinationAddress = val;
    }

    internal override byte[] getRawSidebandBuffer()
    {
      // When a parsed sideband exists it takes precedence over the raw cache.
      if (m_sidebandData != null)
      {
        return m_sidebandData.getRawSidebandBuffer();
      }
      return m_sidebandDataCache;
    }

    internal override byte[] getRawBodyBuffer()
    {
      return m_bodyBuffer;
    }

    internal override int getReplyPriority()
    {
      return m_replyPrio;
    }

    internal override void setReplyPriority(int val)
    {
      checkReadOnly();
      if (val != m_replyPrio)
      {
        m_replyPrio = val;
        setPreBodyDirty();
        unprotectPreBody();
      }
    }

    internal override ISidebandData getSidebandData()
    {
      // Unlike getSidebandDataReadOnly, this first replaces a protected, shared sideband with a
      // clone, so the caller may modify the returned object. Both methods then parse any raw cache
      // into a SidebandData.
      unprotectSideBand();
      createSidebandDataFromCache();
      return m_sidebandData;
    }

    internal override void setSidebandData(ISidebandData val)
    {
      checkReadOnly();
      // A non-null value replaces both sideband forms and is owned by this payload without
      // copy-on-write. Passing null only clears m_hasSideband: the object stays in m_sidebandData
      // but is no longer counted or written.
      if (val != null)
      {
        m_sidebandData = val;
        m_sidebandDataCache = null;
        m_sidebandDataCacheLenDirty = false;
        m_hasSideband = true;
        m_sidebandProtected = false;
      }
      else
      {
        m_hasSideband = false;
      }
    }

    internal override ISidebandData getSidebandDataReadOnly()
    {
      // No unprotect step runs here, so the returned object may be shared with a protected clone
      // and must not be modified through this call.
      createSidebandDataFromCache();
      return m_sidebandData;
    }

    internal override string getSubject()
    {
      // Decodes the subject lazily from its UTF bytes and caches the string. A decode failure is
      // logged to standard error and null is returned; the next call tries again.
      if (m_subject == null && m_subjectUTF != null)
      {
        try
        {
          m_subject = StringUtil.UTFToString(m_subjectUTF, 0);
        }
        catch (System.IO.IOException iox)
        {
          MsgSupport.WriteStackTrace(iox, Console.Error);
        }
      }
      return m_subject;
    }

    internal override void setSubject(string val)
    {
      checkReadOnly();
      // Marks the pre-body dirty even when the subject is unchanged; an equal string returns early
      // only to skip re-encoding. Null clears m_hasSubject but keeps m_subjectUTF, which is then
      // not written because the writers check hasSubject(). An encoding failure becomes
      // EAssertFailure.
      if (val != null)
      {
        setPreBodyDirty();
        unprotectPreBody();
        m_hasSubject = true;
        if (val.Equals(m_subject))
        {
          return;
        }
        m_subject = val;
        try
        {
          m_subjectUTF = StringUtil.stringToUTF(val);
        }
        catch (System.IO.IOException)
        {
          throw new EAssertFailure("UTF Format Exception in given subject");
        }
      }
      else
      {
        setPreBodyDirty();
        unprotectPreBody();
        m_hasSubject = false;
      }
    }

    override public long getGuarenteedTrackingNum()
    {
      return m_trackingNum;
    }

    internal override int getBodyLength()
    {
      // Count of body bytes in use, which may be less than m_bodyBuffer.Length.
      return m_bodyBufferLength;
    }

    internal override int getPreBodyLength()
    {
      // Syncs first so the length matches the current field values.
      syncPreBodyBuffer();
      return m_preBodyLength;
    }

    override public ISonicDataInput getPayloadInputStreamHandle()
    {
      return new DefaultPayloadInputWrapper(this);
    }

    override public ISonicDataOutput getPayloadOutputStreamHandle()
    {
      return new DefaultPayloadOutputWrapper(this);
    }

    protected internal virtual MsgSupport.ListCollectionSupport getMgramListInternal()
    {
      return m_operationMgramLinkedList;
    }

    override public bool isPubSub()
    {
      // Mgram type 2 counts as pub/sub and type 12 as point-to-point.
      return m_mgram.getType() == 2;
    }

    override public bool isPTP()
    {
      return m_mgram.getType() == 12;
    }

    override public Object Clone(Mgram m)
    {
      // Deep clone: the copy constructor shares everything, then cloneInternalData gives the clone
      // its own copies of the buffers.
      DefaultPayload dp = new DefaultPayload(this, m);
      cloneInternalData(dp);
      return dp;
    }

    // calls deep clone
    // dp is the clone
    protected internal virtual void cloneInternalData(DefaultPayload dp)
    {
      // Only a clean pre-body is copied, trimmed to m_preBodyLength. A dirty one is rebuilt from
      // the fields at the clone's next sync.
      if ((!m_preBodyDirty) && (m_prebodyBuffer != null))
      {
        dp.m_prebodyBuffer = new byte[m_preBodyLength];
        Array.Copy(m_prebodyBuffer, 0, dp.m_prebodyBuffer, 0, m_preBodyLength);
      }

      if (m_sidebandData != null)
      {
        dp.m_sidebandData = (ISidebandData)m_sidebandData.Clone();
      }

      if (m_sidebandDataCache != null)
      {
        dp.m_sidebandDataCache = new byte[m_sidebandDataCache.Length];
        Array.Copy(m_sidebandDataCache, 0, dp.m_sidebandDataCache, 0, m_sidebandDataCache.Length);
      }

      if (m_bodyBuffer != null)
      {
        // The body copy is sized to m_bodyBufferLength, which drops any unused tail of a longer
        // array passed to setBody.
        dp.m_bodyBuffer = new byte[m_bodyBufferLength];
        Array.Copy(m_bodyBuffer, 0, dp.m_bodyBuffer, 0, m_bodyBufferLength);
      }

      // The clone owns its copied buffers, so its copy-on-write flags are cleared; the source
      // keeps its own flags.
      dp.m_preBodyProtected = false;
      dp.m_sidebandProtected = false;
      dp.m_bodyProtected = false;

      // Each nested mgram is deep-cloned, so the clone's operation list shares no mgram object
      // with the source.
      if (supportsOperationHandle())
      {
        if (m_operationMgramLinkedList != null)
        {
          dp.m_operationMgramLinkedList = new MsgSupport.ListCollectionSupport();
          System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
          while (iter.MoveNext())
          {
            IMgram templateMgram = (IMgram)iter.Current;
            dp.m_operationMgramLinkedList.Add(templateMgram.Clone());
          }
        }
      }
    }

    // calls shallow clone
    // dp is the clone
    override public Object shallowClone(Mgram m)
    {
      DefaultPayload dp = new DefaultPayload(this, m);
      shallowCloneInternalData(dp);
      return dp;
    }

    protected internal virtual void shallowCloneInternalData(DefaultPayload dp)
    {
      // Shallow clone: the buffers stay shared through the copy constructor. Only the sideband
      // object and each nested mgram get their own shallow copies, and the sideband copy is cast
      // to the concrete SidebandData type.
      if (m_sidebandData != null)
      {
        dp.m_sidebandData = (SidebandData)m_sidebandData.shallowClone();
      }

      if (supportsOperationHandle())
      {
        if (m_operationMgramLinkedList != null)
        {
          dp.m_operationMgramLinkedList = new MsgSupport.ListCollectionSupport();
          System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
          while (iter.MoveNext())
          {
            IMgram templateMgram = (IMgram)iter.Current;
            dp.m_operationMgramLinkedList.Add(templateMgram.shallowClone());
          }
        }
      }

    }

    // creates a clone that is marked for copy on write
    // dp is the clone
    override public Object protectedClone(Mgram m)
    {
      // protectAll runs before the copy constructor, so both this payload and the clone start with
      // every section marked protected and share all arrays. Whichever one changes a section first
      // copies that section's arrays through unprotectPreBody, unprotectSideBand or unprotectBody,
      // leaving the other untouched.
      protectAll();
      DefaultPayload dp = new DefaultPayload(this, m);
      protectedCloneInternalData(dp);
      return dp;
    }

    protected internal virtual void protectAll()
    {
      m_preBodyProtected = true;
      m_sidebandProtected = true;
      m_bodyProtected = true;
    }

    protected internal virtual void protectedCloneInternalData(DefaultPayload dp)
    {
      if (supportsOperationHandle())
      {
        if (m_operationMgramLinkedList != null)
        {
          dp.m_operationMgramLinkedList = new MsgSupport.ListCollectionSupport();
          System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
          while (iter.MoveNext())
          {
            IMgram templateMgram = (IMgram)iter.Current;
            dp.m_operationMgramLinkedList.Add(templateMgram.protectedClone());
          }
        }
      }

    }

    override public bool isDirty()
    {
      // Three triggers: the pre-body changed, the parsed sideband reports a change, or the memory
      // length was never computed (-1). A raw sideband cache alone is not counted as dirty here.
      if ((m_preBodyDirty) ||
        ((m_sidebandData != null ? m_sidebandData.getDirty() : false)) ||
        (m_cachedMemoryLength == -1))
        return true;
      else
        return false;
    }

    override public void protect()
    {
      m_preBodyProtected = true;
      m_sidebandProtected = true;
      m_bodyProtected = true;
    }

    private void unprotectPreBody()
    {
      // Copy-on-write for the pre-body. It copies the pre-body buffer only when it is clean (a
      // dirty one is about to be replaced), plus each address array and the subject UTF, then
      // clears the flag. It throws if read-only. m_routingUTF stays shared; the routing setters
      // assign a newly encoded array instead of writing into it.
      if (m_preBodyProtected == true)
      {
        checkReadOnly();
        if (m_prebodyBuffer != null && m_preBodyDirty == false)
        {
          m_prebodyBuffer = copyByteArray(m_prebodyBuffer);
        }
        if (m_destinationAddress != null)
        {
          m_destinationAddress = copyByteArray(m_destinationAddress);
        }
        if (m_sourceAddress != null)
        {
          m_sourceAddress = copyByteArray(m_sourceAddress);
        }
        if (m_replyAddress != null)
        {
          m_replyAddress = copyByteArray(m_replyAddress);
        }
        if (m_subjectUTF != null)
        {
          m_subjectUTF = copyByteArray(m_subjectUTF);
        }
        m_preBodyProtected = false;
      }
    }

    private void unprotectSideBand()
    {
      // Unlike the other unprotect methods, this does nothing on a read-only payload rather than
      // throwing. getSidebandData therefore still works after encryption and returns the object as
      // it stands.
      if (m_sidebandProtected == true && m_isReadOnly == false)
      {
        checkReadOnly();
        if (m_sidebandData != null)
        {
          m_sidebandData = (ISidebandData)m_sidebandData.Clone();
        }
        if (m_sidebandDataCache != null)
        {
          byte[] copy = new byte[m_sidebandDataCache.Length];
          Array.Copy(m_sidebandDataCache, 0, copy, 0, m_sidebandDataCache.Length);
          m_sidebandDataCache = copy;
        }
        m_sidebandProtected = false;
      }
    }

    public virtual void checkReadOnly()
    {
      if (m_isReadOnly == true)
      {
        throw new EAssertFailure("Payload is read only");
      }
    }

    private void unprotectBody()
    {
      // Copies the body and the pad array before either is changed, then clears the body's
      // protected flag; throws if read-only.
      if (m_bodyProtected == true)
      {
        checkReadOnly();
        if (m_bodyBuffer != null)
        {
          m_bodyBuffer = copyByteArray(m_bodyBuffer);
        }
        if (m_padArray != null)
        {
          m_padArray = copyByteArray(m_padArray);
        }
        m_bodyProtected = false;
      }
    }

    private byte[] copyByteArray(byte[] src)
    {
      // Full-length copy; every caller checks for null before passing an array.
      byte[] copy = new byte[src.Length];
      Array.Copy(src, 0, copy, 0, copy.Length);
      return copy;
    }

    protected internal override void initPayloadFromStream(System.IO.Stream iS, StreamUtilCounter sc)
    {
      // Parses the payload that follows the mgram header. The pre-body fields come first, then,
      // depending on the type, either the flag byte with subject, sideband and body, or a plain
      // body filling the rest of the message. The counter's running total marks where each section
      // ends. m_preBodyLength is updated after the flag byte and the subject, so those bytes count
      // as pre-body.
      checkReadOnly();
      m_utilCounter = sc;
      if (m_utilCounter == null)
      {
        m_utilCounter = new StreamUtilCounter(false);
      }
      readPreBodyFromStream(iS);

      if (supportsSidebandSubjectBody())
      {
        // sideband
        byte sdio = m_utilCounter.readByte(iS);
        m_preBodyLength = m_utilCounter.Counter;

        if ((sdio & SUBJECT_MASK) != 0)
        {
          m_hasSubject = true;
          m_subjectUTF = m_utilCounter.readUTFString(iS);
          m_subject = null;
          m_preBodyLength = m_utilCounter.Counter;
        }

        if ((sdio & SIDEBAND_MASK) != 0)
        {
          m_hasSideband = true;
          m_sidebandData = null;
          // Read the first int off, then stream the rest off the stream.
          int sidebandLength = m_utilCounter.readInt(iS);
          if (sidebandLength < 4 ||
            sidebandLength - 4 > m_mgram.getMessageLength() - m_utilCounter.Counter)
          {
            throw new EMgramFormatError("mgram format error");
          }
          m_sidebandDataCache = new byte[sidebandLength];
          m_utilCounter.readBytes(iS, m_sidebandDataCache, 4, sidebandLength - 4);

          // so the cache can be used to reconstruct the sideband
          ArrayUtil.writeInt(m_sidebandDataCache, 0, sidebandLength);
          m_sidebandDataCacheLenDirty = true;
        }

        if ((sdio & BODY_MASK) != 0)
        {
          m_hasBody = true;
          // The body takes every byte left in the message: a message length of 500 with 120 bytes
          // counted gives a 380-byte body. The pad skipped below therefore lies outside
          // getMessageLength(). A negative remainder means the header's length is shorter than
          // what was already read.
          int nbytes = m_mgram.getMessageLength() - m_utilCounter.Counter;
          if (nbytes < 0)
          {
            throw new EMgramFormatError("mgram format error");
          }
          m_bodyBuffer = new byte[nbytes];
          m_bodyBufferLength = nbytes;
          m_utilCounter.readBytes(iS, m_bodyBuffer, 0, nbytes);
        }
      }
      else if (supportsSimpleBody())
      {
        int nbytes = m_mgram.getMessageLength() - m_utilCounter.Counter;
        // Zero remaining bytes leave m_hasBody false rather than creating an empty body.
        if (nbytes > 0)
        {
          m_bodyBuffer = new byte[nbytes];
          m_bodyBufferLength = nbytes;
          m_utilCounter.readBytes(iS, m_bodyBuffer, 0, nbytes);

          m_hasBody = true;
        }
        else
        {
          m_hasBody = false;
        }
      }
      else
      {
        // A type in neither list cannot be parsed.
        throw new EMgramFormatError("mgram format error");
      }

      // A secure mgram is followed by getMessagePad() pad bytes; they are consumed so the stream
      // ends positioned after this payload.
      if (m_mgram.getSecure() == true)
      {
        // skip pad
        m_utilCounter.skip(iS, m_mgram.getMessagePad());
      }

      m_mgram.setStatus(3);
      m_utilCounter = null;
    }

    virtual internal void setPadBuffer(byte[] pad)
    {
      checkReadOnly();
      m_padArray = pad;
    }
    override internal byte[] getPadBuffer()
    {
      return m_padArray;
    }

    /// <summary>
    /// Reads the pre-body fields in wire order: an optional 16-byte ID, the destination address in
    /// the mgram's format, the source address in format 0, the request/reply bytes, an optional
    /// 6-byte tracking number, an optional transaction ID, the bit field, routing text if flagged,
    /// and the operation type for type 25. Any change to this order must be matched in
    /// calculatePreBodyLength, writePreBodyToArray and writePreBodyToStream.
    /// </summary>
    private void readPreBodyFromStream(System.IO.Stream iS)
    {
      // The bytes read are not kept as the pre-body buffer, so the pre-body is marked dirty and
      // will be rebuilt from the parsed fields at the next sync. decryptMessageWithMessageKey
      // relies on the same behaviour when it parses a decrypted buffer.
      m_preBodyDirty = true;

      if (m_mgram.hasID() == true)
      {
        m_idHigh = m_utilCounter.readLong(iS);
        m_idLow = m_utilCounter.readLong(iS);
        m_hasID = true;
      }

      m_destinationAddress = readAddress(iS, m_mgram.getDestinationAddressFormat());
      m_sourceAddress = readAddress(iS, 0);

      readRequestReplyBytes(iS);

      if (m_mgram.getGuarenteedInternal() == true)
      {
        m_trackingNum = m_utilCounter.read6ByteLong(iS);
      }
      if (m_mgram.hasTxn() == true)
        m_txnId = m_utilCounter.readInt(iS);

      readBitFields(iS);
      if (m_hasRouting)
      {
        m_routingUTF = m_utilCounter.readUTFString(iS);
      }

      if (supportsOperationHandle() == true)
      {
        m_operationType = m_utilCounter.readInt(iS);
      }

      // The counter total at this point is the pre-body length so far; initPayloadFromStream
      // extends it past the flag byte and the subject.
      m_preBodyLength = m_utilCounter.Counter;
    }

    private void readBitFields(System.IO.Stream iS)
    {
      // The bit field is read before the routing text because its ROUTING_MASK bit says whether
      // that text is present.
      m_bitField1 = m_utilCounter.readInt(iS);
      m_hasRouting = ((m_bitField1 & ROUTING_MASK) > 0);
      m_isGSAPublication = ((m_bitField1 & GSA_MASK) > 0);
    }

    private byte[] readAddress(System.IO.Stream iS, int format)
    {
      // Returns one address in the form it was read. For SAF_VAR, the two length bytes give
      // (first<<10)|(second<<2), which is always a multiple of 4. For example, first 0 and second
      // 5 give 20 data bytes, stored after the length bytes in a 22-byte array. A zero length
      // yields null. SAF_FIXED is 4 bytes, SAF_STRING a UTF string, SAF_NONE null, and any other
      // format throws.
      int addrLen;
      byte[] address = null;
      byte first, second;

      switch (format)
      {
        case DestinationAddressFormat.SAF_VAR:
          first = m_utilCounter.readByte(iS);
          second = m_utilCounter.readByte(iS);
          addrLen = ((first & 0xff) << 10) | ((second & 0xff) << 2);
          if (addrLen > 0)
          {
            address = new byte[addrLen + 2];
            m_utilCounter.readBytes(iS, address, 2, addrLen);
            address[0] = first;
            address[1] = second;
          }
          break;
        case DestinationAddressFormat.SAF_FIXED:
          address = new byte[4];
          m_utilCounter.readBytes(iS, address, 0, 4);
          break;
        case DestinationAddressFormat.SAF_STRING:
          address = m_utilCounter.readUTFString(iS);
          break;
        case DestinationAddressFormat.SAF_NONE:
          break;
        default:
          throw new EMgramFormatError("mgram format error");
      }
      return address;
    }

    private int calculateAddressLength(byte[] address, int format)
    {
      // Number of bytes the address takes on the wire, matching writeAddressToArray. For SAF_VAR
      // it is recomputed from the stored length bytes plus 2, not taken from the array length.
      // SAF_NONE and unknown formats count 0.
      int len = 0;
      switch (format)
      {
        case DestinationAddressFormat.SAF_VAR:
          len = ((address[0] & 0xff) << 10) | ((address[1] & 0xff) << 2);
          len += 2;
          break;
        case DestinationAddressFormat.SAF_STRING:
        case DestinationAddressFormat.SAF_FIXED:
          len += address.Length;
          break;
        case DestinationAddressFormat.SAF_NONE:
          break;
        default:
          break;
      }
      return len;
    }

    /*
     * Returns num bytes written to array
     */
    private int writeAddressToArray(byte[] preBody, int offset, byte[] address, int format)
    {
      // Copies the address into preBody at offset and returns the byte count, which equals
      // calculateAddressLength for the same address and format.
      int len;
      int initialOffset = offset;
      switch (format)
      {
        case DestinationAddressFormat.SAF_VAR:
          len = ((address[0] & 0xff) << 10) | ((address[1] & 0xff) << 2);
          len += 2;
          Array.Copy(address, 0, preBody, offset, len);
          offset += len;
          break;
        case DestinationAddressFormat.SAF_STRING:
        case DestinationAddressFormat.SAF_FIXED:
          Array.Copy(address, 0, preBody, offset, address.Length);
          offset += address.Length;
          break;
        case DestinationAddressFormat.SAF_NONE:
          break;
        default:
          break;
      }
      return offset - initialOffset;
    }

    private void writeAddress(System.IO.Stream oS, byte[] address, int format)
    {
      // Stream counterpart of writeAddressToArray; it writes the same bytes.
      int len;
      switch (format)
      {
        case DestinationAddressFormat.SAF_VAR:
          len = ((address[0] & 0xff) << 10) | ((address[1] & 0xff) << 2);

          len += 2;
          oS.Write(address, 0, len);
          break;
        case DestinationAddressFormat.SAF_STRING:
        case DestinationAddressFormat.SAF_FIXED:
          oS.Write(address, 0, address.Length);
          break;
        case DestinationAddressFormat.SAF_NONE:
          break;
        default:
          break;
      }
    }

    private void readRequestReplyBytes(System.IO.Stream iS)
    {
      // For a request, one byte packs the priority into the low nibble and the reply address
      // format into the high nibble, so 0x35 gives priority 5 and format 3. The reply address
      // follows in that format, then a UTF reply string except for mgram types 0, 4 and 7.
      // Requests and replies on a secure mgram record its security byte.
      switch (m_mgram.getRequestReplyFieldType())
      {
        case RRS_REQUEST:
          // raf and priority
          int rrp = m_utilCounter.readByte(iS);
          m_replyPrio = (rrp & 0x0f);
          m_raf = ((rrp & 0xf0) >> 4);

          //RAF
          m_replyAddress = readAddress(iS, (rrp & 0xf0) >> 4);

          //RST
          switch (m_mgram.getType())
          {
            case 0:
            case 7:
              break;
            default:
            {
              if (m_mgram.getType() != 4)
              {
                byte[] utf = m_utilCounter.readUTFString(iS);
                m_replyString = StringUtil.UTFToString(utf, 0);
              }
              break;
            }
          }

          if (m_mgram.getSecure() == true)
          {
            m_requestProtection = m_mgram.getSecurity();
          }
          break;

        case RRS_REPLY:
          if (m_mgram.getSecure() == true)
          {
            m_requestProtection = m_mgram.getSecurity();
          }
          break;

        default:
          throw new EMgramFormatError("mgram format error");

        case RRS_SEND:
          break;
      }
    }

    private int calculateRequestReplyBytesLength()
    {
      // Mirrors writeRequestReplyBytesToArray: 1 packed byte, then the reply address, then the UTF
      // length of the reply string. If encoding the string fails it adds 0 bytes, and the array
      // writer then writes none either, so the computed and written sizes stay equal.
      int bytes = 0;

      switch (m_mgram.getRequestReplyFieldType())
      {
        case RRS_REQUEST:
          // raf and priority
          byte rrp = (byte) (m_replyPrio & 0x0f);
          rrp = (byte) (rrp | (byte)((m_raf & 0x0f) << 4));

          bytes = bytes + 1;

          //RAF
          bytes = bytes + calculateAddressLength(m_replyAddress, m_raf);

          //RST
          switch (m_mgram.getType())
          {
            case 0:
            case 7:
              break;
            default:
            {
              if (m_mgram.getType() != 4)
              {
                try
                {
                  int subjSize = StringUtil.stringToUTF(m_replyString).Length;
                  bytes = bytes + subjSize;
                }
                catch (System.IO.IOException)
                {
                }
              }
              break;
            }
          }
          break;

        default:
          break;

        case RRS_SEND:
          break;

        case RRS_REPLY:
          break;
      }
      return bytes;
    }

    private int writeRequestReplyBytesToArray(byte[] preBody, int offset)
    {
      // Both nibbles are masked to 4 bits, so a priority of 18 is written as 2 and reads back as
      // 2.
      int wroteTo = offset;
      switch (m_mgram.getRequestReplyFieldType())
      {
        case RRS_REQUEST:
          // raf and priority
          byte rrp = (byte) (m_replyPrio & 0x0f);
          rrp = (byte) (rrp | (byte)((m_raf & 0x0f) << 4));
          preBody[offset] = (byte) (rrp & 0xff);
          offset++;
          //RAF
          offset += writeAddressToArray(preBody, offset, m_replyAddress, m_raf);

          //RST
          switch (m_mgram.getType())
          {
            case 0:
            case 7:
              break;
            default:
            {
              if (m_mgram.getType() != 4)
              {
                try
                {
                  byte[] utf = StringUtil.stringToUTF(m_replyString);
                  Array.Copy(utf, 0, preBody, offset, utf.Length);
                  offset = offset + utf.Length;
                }
                catch (System.IO.IOException)
                {
                }
              }
              break;
            }
          }
          break;

        case RRS_REPLY:
          break;

        default:
          break;

        case RRS_SEND:
          break;
      }
      return offset - wroteTo;
    }

    private void writeRequestReplyBytes(System.IO.Stream oS)
    {
      // Writes to a stream the same byte sequence as writeRequestReplyBytesToArray. Here a failure
      // to encode the reply string propagates to the caller.
      int rrp;
      byte[] utf;
      switch (m_mgram.getRequestReplyFieldType())
      {
        case RRS_REQUEST:
          // raf and priority
          rrp = (byte) (m_replyPrio & 0x0f);
          rrp = (byte) (rrp | (byte)((m_raf & 0x0f) << 4));
          oS.WriteByte((byte) rrp);
          //RAF
          writeAddress(oS, m_replyAddress, m_raf);

          //RST
          switch (m_mgram.getType())
          {
            case 0:
            case 7:
              break;
            default:
            {
              if (m_mgram.getType() != 4)
              {
                utf = StringUtil.stringToUTF(m_replyString);
                oS.Write(utf, 0, utf.Length);
              }
              break;
            }
          }

          break;

        case RRS_REPLY:
          break;

        default:
          break;

        case RRS_SEND:
          break;
      }
    }
    internal override bool hasID()
    {
      return m_hasID;
    }

    override public bool isEncrypted()
    {
      return m_isEncrypted;
    }

    virtual internal void setEncrypted()
    {
      // Makes the payload and its parsed sideband read-only, so every mutator throws until
      // disableReadOnly. It then flags the payload as encrypted, which stops syncPreBodyBuffer and
      // writePreBodyToStream from rebuilding the pre-body from the fields.
      m_isReadOnly = true;
      if (m_sidebandData != null)
      {
        m_sidebandData.setReadOnly();
      }
      m_isEncrypted = true;
    }

    virtual internal void unsetDirtyFlagInPrebody()
    {
      // Marks the cached pre-body buffer as current without rebuilding it from the fields.
      if (m_preBodyDirty == true)
        m_preBodyDirty = false;
    }
    virtual internal void setDecrypted()
    {
      m_isEncrypted = false;
    }

    virtual internal void disableReadOnly()
    {
      // Lifts read-only from the payload and its parsed sideband; the encrypted flag is left as it
      // is.
      m_isReadOnly = false;
      if (m_sidebandData != null)
      {
        m_sidebandData.disableReadOnly();
      }
    }

    override public void setTxn(int tid)
    {
      // The transaction ID is written as 4 bytes only when m_mgram.hasTxn() is true. removeTxn
      // stores 0 without changing that flag.
      checkReadOnly();
      setPreBodyDirty();
      unprotectPreBody();
      m_txnId = tid;
    }

    override public void removeTxn()
    {
      setTxn(0);
    }

    override public int getTxnId()
    {
      return m_txnId;
    }

    private void setPreBodyDirty()
    {
      // Each dirty marking goes through here, so marking a read-only payload dirty throws before
      // any field changes.
      checkReadOnly();
      m_preBodyDirty = true;
    }

    internal override void clearID()
    {
      checkReadOnly();
      // The pre-body is marked dirty only if an ID was actually set.
      if (m_idHigh != 0 || m_idLow != 0 || m_hasID == true)
      {
        setPreBodyDirty();
        unprotectPreBody();
      }
      m_idHigh = 0;
      m_idLow = 0;
      m_hasID = false;
    }

    internal override void clearAddresses()
    {
      checkReadOnly();
      // Only references are replaced here, so no shared array content is written and no
      // copy-on-write copy is needed. The source address is kept.
      if (m_raf != 0 || m_destinationAddress != null || m_replyAddress != null)
      {
        setPreBodyDirty();
      }
      m_raf = 0;
      m_destinationAddress = m_replyAddress = null;
    }

    internal override void setRequest(byte[] replyToAddress, string replySubject)
    {
      // Stores the reply address by reference and fixes its format at SAF_VAR, so replyToAddress
      // must start with the two SAF_VAR length bytes. The reply priority is unchanged. Whether
      // these values are written depends on the mgram's request/reply field type.
      checkReadOnly();
      setPreBodyDirty();
      unprotectPreBody();
      m_replyAddress = replyToAddress;
      m_replyString = replySubject;
      m_raf = DestinationAddressFormat.SAF_VAR;
    }

    override internal bool canHaveReplyTracking()
    {
      // A null destination, or one shorter than 4 bytes, returns false.
      return m_destinationAddress != null &&
        m_destinationAddress.Length >= 4;
    }

    override public byte[] toByteArray()
    {
      // Builds pre-body, sideband and body into one new array after sync; no pad is appended, even
      // on a secure mgram. The length step calls getSidebandData(), which may turn a raw cache
      // into a parsed sideband before the copy step reads it.
      sync();
      int length = 0;
      int idx = 0;
      length += m_preBodyLength;

      if (m_hasSideband)
      {
        if (m_sidebandData != null)
        {
          length += getSidebandData().getSerializedLength();
        }
        else
        {
          length += m_sidebandDataCache.Length;
        }
      }

      byte[] body = getRawBodyBuffer();
      if (body != null)
      {
        length += getBodyLength();
      }

      byte[] array = new byte[length];

      // When no pre-body buffer exists, nothing is copied for it.
      if (m_prebodyBuffer != null)
      {
        Array.Copy(m_prebodyBuffer, 0, array, idx, m_preBodyLength);
        idx += m_preBodyLength;
      }

      if (m_hasSideband)
      {
        byte[] sidebandArr;
        int sidebandLen;
        if (m_sidebandData != null)
        {
          sidebandArr = m_sidebandData.getRawSidebandBuffer();
          sidebandLen = m_sidebandData.getSerializedLength();
        }
        else
        {
          sidebandArr = m_sidebandDataCache;
          sidebandLen = sidebandArr.Length;
        }

        Array.Copy(sidebandArr, 0, array, idx, sidebandLen);
        idx += sidebandLen;
      }

      if (m_hasBody)
      {
        Array.Copy(m_bodyBuffer, 0, array, idx, m_bodyBufferLength);
        idx += m_bodyBufferLength;
      }
      return array;
    }

    virtual internal void syncSidebandBuffer()
    {
      // Re-serializes a parsed sideband that reports changes. On a writable payload, a protected
      // sideband is cloned first so the shared original keeps its bytes. A raw cache needs no
      // sync.
      if (m_hasSideband == true && m_sidebandData != null && m_sidebandData.getDirty() == true)
      {
        if (m_isReadOnly == false)
        {
          unprotectSideBand();
        }
        if (m_sidebandData != null)
        {
          m_sidebandData.sync();
        }
      }
    }

    private void syncPreBodyBuffer()
    {
      // When the pre-body is dirty, this computes its exact length, allocates a new array and
      // writes the fields into it. It is skipped while the payload is encrypted, so a ciphertext
      // buffer is never replaced by bytes rebuilt from the fields. It throws on a read-only
      // payload whose pre-body is dirty.
      if (m_preBodyDirty == true && (isEncrypted()==false))
      {
        checkReadOnly();
        unprotectPreBody();
        m_preBodyLength = calculatePreBodyLength();
        m_prebodyBuffer = new byte[m_preBodyLength];
        writePreBodyToArray(m_prebodyBuffer);
        m_preBodyDirty = false;
      }
    }

    private int calculatePreBodyLength()
    {
      int length = 0;
      // Adds up the same pieces writePreBodyToArray writes: 16 for the ID, both addresses, the
      // request/reply bytes, 6 for tracking, 4 for the transaction, 1 flag byte plus the subject
      // UTF for sideband-capable types, 4 for the bit field, the routing UTF if flagged, and 4 for
      // the operation type. A clean or encrypted pre-body returns the existing buffer's length
      // instead.
      if (m_preBodyDirty == true && (isEncrypted()==false))
      {
        if (m_mgram.hasID() == true)
        {
          length = length + 16;
        }

        length = length + calculateAddressLength(m_destinationAddress, m_mgram.getDestinationAddressFormat());
        length = length + calculateAddressLength(m_sourceAddress, 0);
        length = length + calculateRequestReplyBytesLength();

        if (m_mgram.getGuarenteedInternal() == true)
        {
          length = length + 6; // Long
        }

        if (m_mgram.hasTxn() == true)
        {
          length = length + 4;
        }

        if (supportsSidebandSubjectBody())
        {
          length = length + 1; // for Subject and Attach
          if (hasSubject())
          {
            length = length + m_subjectUTF.Length;
          }
        }

        length = length + 4; // the routing and GSA bit field

        if (m_hasRouting)
        {
          length = length + m_routingUTF.Length;
        }

        if (supportsOperationHandle()) length += 4;

        return length;
      }
      else
      {
        return m_prebodyBuffer.Length;
      }
    }

    private void writePreBodyToArray(byte[] preBody)
    {
      // Writes in the order readPreBodyFromStream reads, then appends the flag byte and the
      // subject. This matches initPayloadFromStream, which reads the flag byte after the pre-body
      // fields. The flag bits reflect hasSubject(), m_hasSideband and m_hasBody at the moment of
      // writing.
      int offset = 0;

      if (m_mgram.hasID() == true)
      {
        ArrayUtil.writeLong(preBody, offset, m_idHigh);
        offset = offset + 8;
        ArrayUtil.writeLong(preBody, offset, m_idLow);
        offset = offset + 8;
      }

      offset += writeAddressToArray(preBody, offset, m_destinationAddress, m_mgram.getDestinationAddressFormat());
      offset += writeAddressToArray(preBody, offset, m_sourceAddress, 0);

      offset += writeRequestReplyBytesToArray(preBody, offset);

      if (m_mgram.getGuarenteedInternal() == true)
      {
        ArrayUtil.write6ByteLong(preBody, offset, m_trackingNum);
        offset = offset + 6; // Long
      }

      if (m_mgram.hasTxn() == true)
      {
        ArrayUtil.writeInt(preBody, offset, m_txnId);
        offset = offset + 4;
      }

      ArrayUtil.writeInt(preBody, offset, m_bitField1);
      offset = offset + 4;

      if (m_hasRouting)
      {
        Array.Copy(m_routingUTF, 0, preBody, offset, m_routingUTF.Length);
        offset = offset + m_routingUTF.Length;
      }

      if (supportsOperationHandle() == true)
      {
        ArrayUtil.writeInt(preBody, offset, m_operationType);
        offset = offset + 4;
      }

      if (supportsSidebandSubjectBody())
      {
        byte sdio = 0;
        if (hasSubject())
        {
          sdio |= SUBJECT_MASK;
        }
        if (m_hasSideband)
        {
          sdio |= SIDEBAND_MASK;
        }
        if (m_hasBody)
        {
          sdio |= BODY_MASK;
        }
        preBody[offset] = (byte)sdio;
        offset++;
        if (hasSubject())
        {
          Array.Copy(m_subjectUTF, 0, preBody, offset, m_subjectUTF.Length);
        }
      }
    }

    private void writePreBodyToStream(System.IO.Stream oS)
    {
      // When the pre-body is dirty and not encrypted, its fields are written straight to the
      // stream in the same order as writePreBodyToArray, without updating m_prebodyBuffer.
      // Otherwise the cached bytes are written.
      if (m_preBodyDirty == true && (isEncrypted()==false))
      {
        if (m_mgram.hasID() == true)
        {
          StreamUtil.writeLong(m_idHigh, oS);
          StreamUtil.writeLong(m_idLow, oS);
        }

        writeAddress(oS, m_destinationAddress, m_mgram.getDestinationAddressFormat());
        writeAddress(oS, m_sourceAddress, 0);
        writeRequestReplyBytes(oS);

        if (m_mgram.getGuarenteedInternal() == true)
        {
          StreamUtil.write6ByteLong(m_trackingNum, oS);
        }

        if (m_mgram.hasTxn() == true)
        {
          StreamUtil.writeInt(m_txnId, oS);
        }

        StreamUtil.writeInt(m_bitField1, oS);

        if (m_hasRouting)
        {
          oS.Write(m_routingUTF, 0, m_routingUTF.Length);
        }

        if (supportsOperationHandle())
        {
          StreamUtil.writeInt(m_operationType, oS);
        }

        if (supportsSidebandSubjectBody())
        {
          int sdio = 0;
          if (hasSubject())
          {
            sdio |= SUBJECT_MASK;
          }
          if (m_hasSideband)
          {
            sdio |= SIDEBAND_MASK;
          }
          if (m_hasBody)
          {
            sdio |= BODY_MASK;
          }
          oS.WriteByte((byte)sdio);

          if (hasSubject())
          {
            byte[] utf = m_subjectUTF;
            oS.Write(utf, 0, utf.Length);
          }
        }

      }
      else
      {
        oS.Write(m_prebodyBuffer, 0, m_preBodyLength);
      }
    }

    override public void writeToStream(System.IO.Stream oS)
    {
      // Wire order is pre-body, then the sideband (only for sideband-capable types), then the body
      // in chunks, then the pad for secure mgrams. The sideband is written from the parsed object
      // if there is one, otherwise from the raw cache.
      writePreBodyToStream(oS);

      if (supportsSidebandSubjectBody() == true && m_hasSideband == true)
      {
        if (m_sidebandData != null)
        {
          m_sidebandData.writeToStream(oS);
        }
        else
        {
          byte[] sidebandBuffer = m_sidebandDataCache;
          oS.Write(sidebandBuffer, 0, sidebandBuffer.Length);
        }
      }

      // Body write
      if (supportsSidebandSubjectBody() || supportsSimpleBody())
      {
        if (m_hasBody)
        {
          chunkWrite(oS, m_bodyBuffer, 0, m_bodyBufferLength, PAYLOAD_CHUNK_SIZE);
        }
      }

      if (m_mgram.getSecure() == true)
      {
        // An unencrypted secure payload writes getMessagePad() zero bytes unless the stream is an
        // ISecureOutputStream whose protection reports no padding is needed. It then calls doFinal
        // on such a stream. An encrypted payload instead writes the pad array kept from
        // encryption.
        if (isEncrypted()==false)
        {
          bool needs_explicit_padding = true;
          ISecureOutputStream so = null;
          // The stream has secure support.. so it may be able to handle the padding for us
          if (oS is ISecureOutputStream)
          {
            so = (ISecureOutputStream) oS;
            if (so.getMessageProtection().needsPadding() == false)
              needs_explicit_padding = false;
          }
          if (needs_explicit_padding == true)
          {
            int pad = m_mgram.getMessagePad();
            byte[] padArray = new byte[pad];
            oS.Write(padArray, 0, padArray.Length);
          }
          // Flush the stream to ensure everything is down
          if (so != null)
            so.doFinal();
        }
        else
        { 
          
          if (m_padArray != null)
          {
            byte[] pad = m_padArray;
            oS.Write(pad, 0, pad.Length);      
          }
        }
      }
    }

    private bool supportsSidebandSubjectBody()
    {
      // Mgram types whose payload has the flag byte with an optional subject, sideband and body.
      // These codes do not overlap with the ones in supportsSimpleBody.
      switch (m_mgram.getType())
      {
        case 2:
        case 11:
        case 12:
        case 13:
        case 25:
        case 27:
        case 30:
        case 31:
        case 32:
        case 34:
          return true;
        default:
          return false;
      }
    }

    private bool supportsSimpleBody()
    {
      // Types whose payload is just a body filling the rest of the message. A type in neither list
      // fails to parse, and writeToStream writes no body for it.
      switch (m_mgram.getType())
      {
        case -3:
        case -2:
        case -1:
        case 0:
        case 1:
        case 3:
        case 4:
        case 5:
        case 6:
        case 7:
        case 8:
        case 14:
        case 16:
        case 17:
        case 18:
        case 19:
        case 20:
        case 21:
        case 22:
        case 23:
        case 26:
        case 33:
          return true;
        default:
          return false;
      }
    }

    private void chunkWrite(System.IO.Stream oS, byte[] data, int offset, int dataLength, int chunkSize)
    {
      // For 150000 bytes with a 65536 chunk size, two full chunks are written, each followed by a
      // flush. The remaining 18928 bytes are then written from offset+131072 without a flush. Data
      // shorter than one chunk is written in a single call with no flush.
      int remainder = dataLength % chunkSize;
      int numChunks = dataLength / chunkSize;

      if (numChunks != 0)
      {
        int currentPos = offset;
        for (int i = 0; i < numChunks; i++)
        {
          oS.Write(data, currentPos, chunkSize);
          currentPos = currentPos + chunkSize;
          oS.Flush();
        }
        if (remainder != 0)
        {
          oS.Write(data, dataLength - remainder + offset, remainder);
        }
      }
      else
      {
        oS.Write(data, offset, dataLength);
      }
    }

    internal override bool hasSubject()
    {
      return m_hasSubject;
    }

    internal override bool hasSidebandData()
    {
      return m_hasSideband;
    }

    internal override void createSidebandDataIfNeeded()
    {
      // With neither sideband form present, this creates an empty SidebandData owned by this
      // payload and marks the pre-body dirty, because the flag byte's sideband bit changes.
      // Otherwise it only parses an existing raw cache.
      if (m_sidebandData == null && m_sidebandDataCache == null)
      {
        checkReadOnly();
        m_hasSideband = true;
        m_sidebandData = new SidebandData();
        m_sidebandProtected = false;
        setPreBodyDirty();
      }
      else
      {
        createSidebandDataFromCache();
      }
    }
    private void createSidebandDataFromCache()
    {
      // Parses the raw cache into a new SidebandData and drops the cache; it does nothing if there
      // is no cache.
      if (m_sidebandDataCache != null)
      {
        m_sidebandData = new SidebandData();
        m_sidebandData.fromByteArray(m_sidebandDataCache, 0);
        m_sidebandDataCache = null;
        m_sidebandDataCacheLenDirty = false;
      }
    }

    internal override bool hasBody()
    {
      return m_hasBody;
    }

    internal override void setBody(byte[] body, int length)
    {
      // Keeps the caller's array by reference, without copying, and owns it without copy-on-write.
      // A null array, or a length of 0 or less, clears the body.
      checkReadOnly();
      if (body != null && length > 0)
      {
        m_bodyBuffer = body;
        m_bodyBufferLength = length;

        m_hasBody = true;
        m_bodyProtected = false;
      }
      else
      {
        m_hasBody = false;
        m_bodyBuffer = null;
        m_bodyBufferLength = 0;
        m_bodyProtected = false;
      }
    }

    override public int length()
    {
      // Wire length of the payload after syncing: sideband plus pre-body plus used body bytes. Pad
      // bytes are not counted.
      syncSidebandBuffer();
      syncPreBodyBuffer();

      int len = 0;

      if (m_hasSideband == true)
      {
        if (m_sidebandData != null)
        {
          len = len + m_sidebandData.getSerializedLength();
        }
        else
        {
          len = len + m_sidebandDataCache.Length;
        }
      }

      len = len + m_preBodyLength;

      if (m_hasBody)
      {
        len = len + m_bodyBufferLength;
      }

      return len;
    }
    override public int memoryLength()
    {
      // Syncs first, so the estimate is recomputed if anything changed since the last sync.
      sync();
      return m_cachedMemoryLength;
    }

    protected internal override void saveMemory()
    {
      // Drops data that can be rebuilt: the serialized pre-body, marked dirty so the next sync
      // rebuilds it from the fields, and the decoded subject string, which getSubject decodes
      // again. The pre-body step is skipped on a read-only payload, where setPreBodyDirty would
      // throw. Nested mgrams are asked to do the same.
      if (m_isReadOnly == false)
      {
        setPreBodyDirty();
        m_prebodyBuffer = null;
        if (supportsOperationHandle() &&
          m_operationMgramLinkedList != null &&
          m_operationMgramLinkedList.Count > 0)
        {
          System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
          while (iter.MoveNext())
          {
            IMgram templateMgram = (IMgram)iter.Current;
            templateMgram.saveMemory();
          }
        }
      }
      m_subject = null;
    }

    protected internal override void syncPayload()
    {
      syncPayloadInternal();
    }
    private void syncPayloadInternal()
    {
      // The dirty state is captured before syncing, because both sync steps clear the flags that
      // signal a change. The estimate adds the base size to each buffer's length; the reply string
      // counts characters, not bytes. Nested mgrams are synced afterwards.
      bool allprivates_could_be_dirty = m_sidebandDataCacheLenDirty || isDirty();
      syncSidebandBuffer();
      syncPreBodyBuffer();
      if (allprivates_could_be_dirty == true)
      {
        m_cachedMemoryLength = s_dpMemSize +
          (m_bodyBuffer == null ? 0 : m_bodyBuffer.Length) +
          (m_prebodyBuffer == null ? 0 : m_prebodyBuffer.Length) +
          (m_sidebandData == null ? 0 : m_sidebandData.memoryLength()) +
          (m_sidebandDataCache == null ? 0 : m_sidebandDataCache.Length) +
          (m_destinationAddress == null ? 0 : m_destinationAddress.Length) +
          (m_padArray == null ? 0 : m_padArray.Length) +
          (m_replyAddress == null ? 0 : m_replyAddress.Length) +
          (m_replyString == null ? 0 : m_replyString.Length) +
          (m_sourceAddress == null ? 0 : m_sourceAddress.Length) +
          (m_subjectUTF == null ? 0 : m_subjectUTF.Length);
      }
      if (supportsOperationHandle() &&
        m_operationMgramLinkedList != null &&
        m_operationMgramLinkedList.Count > 0)
      {
        System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
        while (iter.MoveNext())
        {
          IMgram templateMgram = (IMgram)iter.Current;
          templateMgram.sync();
        }
      }
    }

    virtual protected internal byte[] encryptPrimaryMgramWithMessageKey(IMessageProtection mp)
    {
      // All three sections are unprotected first, so the encryption pass over the buffers cannot
      // reach arrays shared with a clone. The protection receives a copy of the message key, not
      // the mgram's own array, and the segment list from createEncInfoLinkedList. The returned pad
      // is kept for writeToStream and also returned. Afterwards the payload is read-only.
      checkReadOnly();
      unprotectPreBody();
      unprotectSideBand();
      unprotectBody();
      sync();
      int messagekeylen = m_mgram.getMessageKey().Length;
      byte[] messagekeycopy = new byte[messagekeylen];
      Array.Copy(m_mgram.getMessageKey(), 0, messagekeycopy, 0, messagekeylen);
      CryptoInfoLinkedList list = createEncInfoLinkedList(mp);
      m_padArray = mp.encrypt(messagekeycopy, list);
      setEncrypted();
      return m_padArray;
    }
    // also encrypts all the mgrams embedded into an operation
    override public byte[] encryptMessageWithMessageKey(IMessageProtection mp)
    {
      // Nested mgrams are encrypted through their own broker handles after this payload; the value
      // returned is this payload's pad.
      byte[] mac = encryptPrimaryMgramWithMessageKey(mp);
      if (m_operationMgramLinkedList != null && m_operationMgramLinkedList.Count > 0)
      {
        System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
        while (iter.MoveNext())
        {
          IMgram templateMgram = (IMgram)iter.Current;
          templateMgram.getBrokerHandle().encryptMessageWithMessageKey(mp);
        }
      }
      return mac;
    }
    internal override void decryptMessageWithMessageKey(IMessageProtection mp)
    {
      // Does nothing if the payload is not encrypted. Read-only is lifted first so the unprotect
      // steps can copy shared arrays. sync runs while the encrypted flag is still set, so no
      // pre-body is rebuilt over the ciphertext.
      if (isEncrypted() == false)
      {
        return; // fail silently
      }

      disableReadOnly();
      unprotectPreBody();
      unprotectSideBand();
      unprotectBody();
      sync();
      int messagekeylen = m_mgram.getMessageKey().Length;
      byte[] messagekeycopy = new byte[messagekeylen];
      Array.Copy(m_mgram.getMessageKey(), 0, messagekeycopy, 0, messagekeylen);
      CryptoInfoLinkedList list = createEncInfoLinkedList(mp);
      mp.decrypt(messagekeycopy, list);
      m_padArray = null;
      setDecrypted();

      // Repopulate the prebody
      try
      {
        // After decryption the pre-body buffer holds plaintext again, so it is parsed once more to
        // refill the fields. Parse errors are written to standard error rather than thrown. Nested
        // mgrams are decrypted afterwards.
        m_utilCounter = new StreamUtilCounter(false);
        MemoryStream pBais = new MemoryStream(m_prebodyBuffer);
        readPreBodyFromStream(pBais);
        m_utilCounter.resetCounter();
      }
      catch (System.IO.IOException iox)
      {
        MsgSupport.WriteStackTrace(iox, Console.Error);
      }
      catch (EMgramFormatError mfex)
      {
        MsgSupport.WriteStackTrace(mfex, Console.Error);
      }

      if (m_operationMgramLinkedList != null && m_operationMgramLinkedList.Count > 0)
      {
        System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
        while (iter.MoveNext())
        {
          IMgram templateMgram = (IMgram)iter.Current;
          templateMgram.getBrokerHandle().decryptMessageWithMessageKey(mp);
        }
      }
    }

    internal override CryptoInfoLinkedList createMacInfoLinkedList()
    {
      // Segment list for the MAC: pre-body, sideband at its serialized length, then body, with no
      // pad. The raw cache is parsed first so the sideband buffer and its serialized length come
      // from the same SidebandData.
      sync();
      createSidebandDataFromCache();
      CryptoInfoLinkedList list = new CryptoInfoLinkedList();
      list.addLast(new CryptoInfo(m_prebodyBuffer, 0, m_preBodyLength));

      byte[] sidebandBuf = getRawSidebandBuffer();
      if (sidebandBuf != null)
      {
        list.addLast(new CryptoInfo(sidebandBuf, 0, m_sidebandData.getSerializedLength()));
      }

      if (m_bodyBuffer != null)
      {
        list.addLast(new CryptoInfo(m_bodyBuffer, 0, m_bodyBufferLength));
      }

      return list;
    }
    internal virtual CryptoInfoLinkedList createEncInfoLinkedList(IMessageProtection mp)
    {
      sync();
      createSidebandDataFromCache();
      // What if the message was read in, we need this traversal to be ok
      m_mgram.recalculatePad(mp);
      int p = m_mgram.getMessagePad();
      CryptoInfoLinkedList list = new CryptoInfoLinkedList();

      // An empty pre-body contributes no segment, so the last segment may be the sideband or the
      // body.
      if (m_preBodyLength > 0)
      {
        list.addLast(new CryptoInfo(m_prebodyBuffer, 0, m_preBodyLength));
      }

      byte[] sidebandBuf = getRawSidebandBuffer();
      if (sidebandBuf != null)
      {
        list.addLast(new CryptoInfo(sidebandBuf, 0, m_sidebandData.getSerializedLength()));
      }

      if (m_bodyBuffer != null)
      {
        list.addLast(new CryptoInfo(m_bodyBuffer, 0, m_bodyBufferLength));
      }

      // Unencrypted: the last segment carries the pad count p. Encrypted: the stored pad array is
      // added as its own final segment with a pad of 0, so the pad bytes are covered by the
      // segment list.
      if (isEncrypted() == false)
      {
        // Require padding at the very end of the stream
        CryptoInfo lastInfo = list.getLast();
        lastInfo.setPad(p);
      }
      else
      {
        if (m_padArray != null)
        {
          // Add the pad to the last field
          list.addLast(new CryptoInfo(m_padArray, 0, m_padArray.Length));
        }
        // Dont need pad anymore
        CryptoInfo lastInfo = list.getLast();
        lastInfo.setPad(0);
      }

      return list;
    }

    override public void dump()
    {
      // Prints the pre-body fields and the subject under the log writer's lock, which the helper
      // methods take again on the same thread.
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        printMgramMessageID();
        printMgramDestinationAddress();
        printMgramReplyAddressFormat();
        printMgramReplyPriority();
        printMgramReplyAddress();
        printMgramGuaranteedTrackingNumber();
        printMgramTransactionID();

        if (hasSubject())
        {
          logger.WriteLine("Subject: " + getSubject());
        }
      }
    }

    private void printMgramMessageID()
    {
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        logger.Write("Message ID: ");
        if (hasID())
        {
          // Each byte is printed in hex without zero padding, so the bytes 0x05 and 0x1a print as
          // "51a".
          byte[] id = getID();
          for (int i = 0; i < id.Length; i++)
          {
            logger.Write(Convert.ToString(id[i], 16));
          }
          logger.WriteLine();
        }
        else
        {
          logger.WriteLine("NONE");
        }
      }
    }

    private void printMgramDestinationAddress()
    {
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        logger.Write("Destination Address: ");
        printAddress(m_mgram.getDestinationAddressFormat(), getDestinationAddress());
      }
    }

    private void printAddress(int format,
     byte[] address)
    {
      // Prints the address according to its format: SAF_FIXED as the int read at offset 0, SAF_VAR
      // through SubjectUtil. An unknown format prints nothing, not even a line end.
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        switch (format)
        {
          case DestinationAddressFormat.SAF_NONE:
            logger.WriteLine("NONE");
            break;
          case DestinationAddressFormat.SAF_STRING:
            logger.WriteLine(ArrayUtil.getString(address, 0));
            break;
          case DestinationAddressFormat.SAF_FIXED:
            logger.WriteLine(ArrayUtil.readInt(address, 0));
            break;
          case DestinationAddressFormat.SAF_VAR:
            logger.WriteLine(SubjectUtil.crackDestAddr(address, 0));
            break;
          default:
            break;
        }
      }
    }

    private void printMgramReplyAddressFormat()
    {
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        logger.Write("Reply Address Format: ");
        if (m_mgram.isRequest())
        {
          printAddressFormat(getReplyToAddressFormat());
        }
        else
        {
          logger.WriteLine("NONE");
        }
      }
    }

    private void printAddressFormat(int format)
    {
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        switch (format)
        {
          case DestinationAddressFormat.SAF_NONE:
            logger.WriteLine("NONE");
            break;
          case DestinationAddressFormat.SAF_STRING:
            logger.WriteLine("AF_STRING");
            break;
          case DestinationAddressFormat.SAF_FIXED:
            logger.WriteLine("AF_FIXED");
            break;
          case DestinationAddressFormat.SAF_VAR:
            logger.WriteLine("AF_VAR");
            break;
          default:
            logger.WriteLine("UNKNOWN");
            break;
        }
      }
    }

    private void printMgramReplyPriority()
    {
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        logger.Write("Reply Priority: ");
        if (m_mgram.isRequest())
        {
          logger.WriteLine(getReplyPriority());
        }
        else
        {
          logger.WriteLine("NONE");
        }
      }
    }

    private void printMgramReplyAddress()
    {
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        logger.Write("Reply Address: ");
        if (m_mgram.isRequest())
        {
          printAddress(m_mgram.getReplyToAddressFormat(), getReplyToAddress());
        }
        else
        {
          logger.WriteLine("NONE");
        }
      }
    }

    private void printMgramGuaranteedTrackingNumber()
    {
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        logger.Write("Guaranteed Tracking #: ");
        if (m_mgram.getGuarenteedInternal())
        {
          logger.WriteLine(m_trackingNum);
        }
        else
        {
          logger.WriteLine("NONE");
        }
      }
    }

    virtual public void printMgramTransactionID()
    {
      System.IO.TextWriter logger = Welrano.Client.Mgram.MgramConfig.getLog();
      lock (logger)
      {
        logger.Write("Transaction ID: ");
        if (m_mgram.hasTxn() == true)
        {
          logger.WriteLine(getTxnId());
        }
        else
        {
          logger.WriteLine("NONE");
        }
      }
    }

    /////////////// **OPERATION**
    internal override IOperationHandle getOperationHandle()
    {
      // Fails through checkSupportsSubMgrams for mgram types that cannot hold nested mgrams.
      m_mgram.checkSupportsSubMgrams();
      return this;
    }

    virtual public void setOperationType(int operationType)
    {
      m_mgram.checkSupportsSubMgrams();
      checkReadOnly();
      setPreBodyDirty();
      unprotectPreBody();
      m_operationType = operationType;
    }

    virtual public int getOperationType()
    {
      m_mgram.checkSupportsSubMgrams();
      return m_operationType;
    }

    virtual public void addMgram(IMgram m)
    {
      m_mgram.checkSupportsSubMgrams();
      // The list is created on the first add. The mgram is added by reference, not cloned, so
      // later changes to it show up in this operation.
      if (m_operationMgramLinkedList == null)
      {
        m_operationMgramLinkedList = new MsgSupport.ListCollectionSupport();
      }
      m_operationMgramLinkedList.Add(m);
    }

    virtual public MsgSupport.ListCollectionSupport getMgramList()
    {
      m_mgram.checkSupportsSubMgrams();
      return getMgramListInternal();
    }

    virtual public int getMgramListNetworkLength()
    {
      // Sums networkLength() over the nested mgrams; with no list, or an empty one, the sum is 0.
      if (m_operationMgramLinkedList == null ||
        m_operationMgramLinkedList.Count == 0)
      {
        return 0;
      }
      int mgramArrayNetworkLength = 0;
      System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
      while (iter.MoveNext())
      {
        IMgram templateMgram = (IMgram)iter.Current;
        mgramArrayNetworkLength = mgramArrayNetworkLength + templateMgram.networkLength();
      }
      return mgramArrayNetworkLength;
    }

    virtual public int getMgramListSerializedLength()
    {
      if (m_operationMgramLinkedList == null ||
        m_operationMgramLinkedList.Count == 0)
      {
        return 0;
      }
      int mgramArraySerializedLength = 0;
      System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
      while (iter.MoveNext())
      {
        IMgram templateMgram = (IMgram)iter.Current;
        mgramArraySerializedLength = mgramArraySerializedLength + templateMgram.serializedLength();
      }
      return mgramArraySerializedLength;
    }

    virtual public int getMgramListMemoryLength()
    {
      if (m_operationMgramLinkedList == null ||
        m_operationMgramLinkedList.Count == 0)
      {
        return 0;
      }
      int mgramArrayMemoryLength = 0;
      System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
      while (iter.MoveNext())
      {
        IMgram templateMgram = (IMgram)iter.Current;
        mgramArrayMemoryLength = mgramArrayMemoryLength + templateMgram.memoryLength();
      }
      return mgramArrayMemoryLength;
    }

    virtual public void macMgramListMessagesWithMessageKey(IMessageProtection mp)
    {
      // MACs each nested mgram with the message key; this payload itself is not MACed here.
      if (m_operationMgramLinkedList == null ||
        m_operationMgramLinkedList.Count == 0)
      {
        return;
      }
      System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
      while (iter.MoveNext())
      {
        IMgram templateMgram = (IMgram)iter.Current;
        templateMgram.getBrokerHandle().macMessageWithMessageKey(mp);
      }
    }

    virtual public void macMgramListHeadersWithMessageKey(IMessageProtection mp)
    {
      if (m_operationMgramLinkedList == null ||
        m_operationMgramLinkedList.Count == 0)
      {
        return;
      }
      System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
      while (iter.MoveNext())
      {
        IMgram templateMgram = (IMgram)iter.Current;
        templateMgram.getBrokerHandle().macHeaderWithMessageKey(mp);
      }
    }

    // IBrokerHandle interface implementation
    internal override IRoutingHandle getRoutingHandle()
    {
      return this;
    }

    internal override bool supportsRouting()
    {
      return true;
    }

    internal override bool supportsOperationHandle()
    {
      // Only mgram type 25 carries an operation type and nested mgrams.
      return m_mgram.getType() == 25;
    }

    /// <summary>
    /// Returns the next node of the routing path.
    /// </summary>
    public virtual string getRouting()
    {
      // Returns the first node: the text before the first "::" if present, otherwise before the
      // first "$$", otherwise the whole path. "a$$b$$c" gives "a" and "x::y$$z" gives "x". The UTF
      // bytes are decoded lazily; if decoding fails the result is null.
      lock (m_mgram)
      {
        if (m_routing == null && m_routingUTF != null)
        {
          try
          {
            m_routing = StringUtil.UTFToString(m_routingUTF, 0);
          }
          catch (IOException)
          {
          }
        }
        if (m_routing == null)
        {
          return null;
        }
        int idx = m_routing.IndexOf("::");
        if (idx != -1)
        {
          return m_routing.Substring(0, idx);
        }
        idx = m_routing.IndexOf("$$");
        if (idx != -1)
        {
          return m_routing.Substring(0, idx);
        }
        return m_routing;
      }
    }

    public virtual void setRouting(string val)
    {
      lock (m_mgram)
      {
        // Replaces the whole path and sets or clears ROUTING_MASK in m_bitField1, so the pre-body
        // reader knows whether routing UTF follows.
        checkReadOnly();
        setPreBodyDirty();
        unprotectPreBody();
        if (val == null)
        {
          m_hasRouting = false;
          m_routing = null;
          m_routingUTF = null;
          m_bitField1 = m_bitField1 & ~ROUTING_MASK;
          return;
        }
        m_routing = val;
        try
        {
          m_routingUTF = StringUtil.stringToUTF(m_routing);
        }
        catch (IOException)
        {
        }
        m_hasRouting = true;
        m_bitField1 = m_bitField1 | ROUTING_MASK;
      }
    }

    public virtual System.Collections.ArrayList getAllRouting()
    {
      // Splits on "$$" if present, otherwise on "::". "a::b::c" gives [a, b, c], and "a$$b::c"
      // gives [a, b::c]. A trailing delimiter adds no empty node: "a$$" gives [a].
      lock (m_mgram)
      {
        System.Collections.ArrayList nodes = new System.Collections.ArrayList(10);
        if (m_routing == null && m_routingUTF != null)
        {
          try
          {
            m_routing = StringUtil.UTFToString(m_routingUTF, 0);
          }
          catch (IOException)
          {
          }
        }
        if (m_routing != null)
        {
          string pathDelimiter = "$$";
          string multiHopDelimiter = "::";
          string delimiter = null;
          if (m_routing.IndexOf(pathDelimiter) != -1)
          {
            delimiter = pathDelimiter;
          }
          else if (m_routing.IndexOf(multiHopDelimiter) != -1)
          {
            delimiter = multiHopDelimiter;
          }

          if (delimiter == null)
          {
            nodes.Add(m_routing);
          }
          else
          {
            string rest = m_routing;
            while (rest != null && rest.Length > 0)
            {
              int idx = rest.IndexOf(delimiter);
              if (idx != -1)
              {
                nodes.Add(rest.Substring(0, idx));
                rest = rest.Substring(idx + delimiter.Length);
              }
              else
              {
                nodes.Add(rest);
                rest = null;
              }
            }
          }
        }
        return nodes;
      }
    }

    public virtual string getAllRoutingString()
    {
      lock (m_mgram)
      {
        // getRouting is called only for its side effect of decoding m_routingUTF into m_routing.
        getRouting();
        return m_routing;
      }
    }

    public virtual bool getMultiHopRouting()
    {
      lock (m_mgram)
      {
        // True when the path uses the "::" delimiter anywhere.
        getRouting();
        return m_routing != null && m_routing.IndexOf("::") != -1;
      }
    }

    public virtual string getSourceRoutingNode()
    {
      lock (m_mgram)
      {
        if (m_routing == null && m_routingUTF != null)
        {
          try
          {
            m_routing = StringUtil.UTFToString(m_routingUTF, 0);
          }
          catch (IOException)
          {
          }
        }
        if (m_routing == null)
        {
          return null;
        }
        // Returns the text after the last "$$", so "a$$b$$c" gives "c". A path without "$$" gives
        // null.
        int idx = m_routing.LastIndexOf("$$");
        if (idx == -1)
        {
          return null;
        }
        return m_routing.Substring(2 + idx);
      }
    }

    public virtual bool getGSAPublication()
    {
      lock (m_mgram)
      {
        return m_isGSAPublication;
      }
    }

    public virtual void setGSAPublication(bool val)
    {
      lock (m_mgram)
      {
        // The GSA bit is cleared and then set if val is true, so ROUTING_MASK in the same int is
        // never disturbed.
        checkReadOnly();
        setPreBodyDirty();
        unprotectPreBody();
        m_isGSAPublication = val;
        m_bitField1 = m_bitField1 & ~GSA_MASK;
        if (val)
        {
          m_bitField1 = m_bitField1 | GSA_MASK;
        }
      }
    }

    internal override int getBitField1()
    {
      return m_bitField1;
    }

    /// <summary>
    /// Add the node to the front of the routing path.
    /// </summary>
    public virtual void addNodeToPath(string node)
    {

      lock (m_mgram)
      {
        // Prepends node with "$$": path "a$$b" plus "x" becomes "x$$a$$b". A node equal to the
        // current first node is not added again, so "a$$b" plus "a" stays unchanged. With no path,
        // the node becomes the path, and a null or empty result clears the routing and its bit.
        checkReadOnly();
        setPreBodyDirty();
        unprotectPreBody();
        string prevRouting = getRouting();
        if (prevRouting == null || prevRouting.Equals(""))
        {
          m_routing = node;
        }
        else
        {
          // Paths are delimited by $$.
          if (node != null && !node.Equals("") && !node.Equals(prevRouting))
          {
            m_routing = node + "$$" + m_routing;
          }
        }
        if (m_routing != null && !m_routing.Equals(""))
        {
          try
          {
            m_routingUTF = StringUtil.stringToUTF(m_routing);
          }
          catch (IOException)
          {
          }
          m_hasRouting = true;
          m_bitField1 = m_bitField1 | ROUTING_MASK;
        }
        else
        {
          m_hasRouting = false;
          m_routing = null;
          m_routingUTF = null;
          m_bitField1 = m_bitField1 & ~ROUTING_MASK;
        }
      }
    }


    public virtual bool isNodeInPath(string targetNode)
    {

      lock (m_mgram)
      {
        // Exact match against the nodes from getAllRouting; a null or empty target returns false.
        if (targetNode == null || targetNode.Equals(""))
        {
          return false;
        }
        System.Collections.ArrayList nodes = getAllRouting();
        if (nodes != null && (nodes.Contains(targetNode) == true))
        {
          return true;
        }
        return (false);
      }
    }


    public virtual void removeNextRouting(string targetNode)
    {
      lock (m_mgram)
      {
        // The pre-body is marked dirty before the checks, so it is rebuilt even when nothing is
        // removed.
        checkReadOnly();
        setPreBodyDirty();
        unprotectPreBody();

        if (targetNode == null || targetNode.Length == 0)
        {
          return;
        }

        // Removes the first node only if it equals targetNode. The cut skips the node plus one
        // two-character delimiter, so "a$$b$$c" minus "a" leaves "b$$c". A path consisting of only
        // that node is shorter than the cut, so the routing and its bit are cleared.
        string nextRouting = getRouting();
        if (nextRouting != null && nextRouting.Length > 0 && !nextRouting.Equals(targetNode))
        {
          return;
        }
        if (nextRouting == null)
        {
          return;
        }

        int cut = "$$".Length + nextRouting.Length;
        string subRouting = cut < m_routing.Length ? m_routing.Substring(cut) : null;
        m_routing = subRouting;
        if (m_routing != null && !m_routing.Equals(""))
        {
          try
          {
            m_routingUTF = StringUtil.stringToUTF(m_routing);
          }
          catch (IOException)
          {
          }
        }
        else
        {
          m_hasRouting = false;
          m_routing = null;
          m_routingUTF = null;
          m_bitField1 = m_bitField1 & ~ROUTING_MASK;
        }
      }
    }

    /// <summary>
    /// m is checked to see if it is in the operation list
    /// </summary>
    override public bool contains(Mgram m)
    {
      // Asks each nested mgram whether it contains m; with no list, or an empty one, the answer is
      // false. The owning mgram is not compared with m here.
      if (m_operationMgramLinkedList == null || m_operationMgramLinkedList.Count == 0)
      {
        return false;
      }
      System.Collections.IEnumerator iter = m_operationMgramLinkedList.GetEnumerator();
      while (iter.MoveNext())
      {
        IMgram templateMgram = (IMgram)iter.Current;
        if (templateMgram.contains(m) == true)
        {
          return true;
        }
      }
      return false;
    }

    override public System.Collections.Hashtable getPayloadProperties()
    {
      // Snapshot of the payload's fields under IDefaultPayloadHandle_Fields keys. Arrays and
      // objects go in by reference, not copied.
      System.Collections.Hashtable map = new System.Collections.Hashtable();

      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_BODY_BUFFER, m_bodyBuffer);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_BODY_BUFFER_LENGTH, m_bodyBufferLength);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_BODY_PROTECTED, m_bodyProtected);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_CACHED_MEMORY_LENGTH, m_cachedMemoryLength);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_DESTINATION_ADDRESS, m_destinationAddress);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_HAS_BODY, m_hasBody);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_HAS_ID, m_hasID);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_HAS_SIDEBAND, m_hasSideband);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_HAS_SUBJECT, m_hasSubject);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_ID_HIGH, m_idHigh);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_ID_LOW, m_idLow);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_IS_ENCRYPTED, m_isEncrypted);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_IS_READ_ONLY, m_isReadOnly);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_OPERATION_LINKED_LIST, m_operationMgramLinkedList);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_OPERATION_TYPE, m_operationType);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_PAD_ARRAY, m_padArray);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_PRE_BODY_BUFFER, m_prebodyBuffer);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_PRE_BODY_LENGTH, m_preBodyLength);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_PRE_BODY_PROTECTED, m_preBodyProtected);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_RAF, m_raf);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_REPLY_ADDRESS, m_replyAddress);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_REPLY_PRIO, m_replyPrio);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_REPLY_STRING, m_replyString);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_REQUEST_PROTECTION, m_requestProtection);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_SIDEBAND_DATA, m_sidebandData);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_SIDEBAND_DATA_CACHE, m_sidebandDataCache);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_SIDEBAND_DATA_CACHE_LEN_DIRTY, m_sidebandDataCacheLenDirty);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_SIDEBAND_PROTECTED, m_sidebandProtected);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_SOURCE_ADDRESS, m_sourceAddress);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_SUBJECT, m_subject);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_SUBJECT_UTF, m_subjectUTF);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_TRACKING_NUMBER, m_trackingNum);
      MsgSupport.PutElement(map, IDefaultPayloadHandle_Fields.DP_TXN_ID, m_txnId);


      return map;

    }
    override public void setPayloadProperties(System.Collections.Hashtable map)
    {
      // Each key must be present with the exact boxed type, because the unboxing casts throw
      // otherwise. Afterwards the pre-body is marked dirty and the payload is synced, which
      // rebuilds the pre-body from the restored fields and recomputes the memory estimate.
      m_bodyBuffer = (byte[])map[IDefaultPayloadHandle_Fields.DP_BODY_BUFFER];
      m_bodyBufferLength = (int)map[IDefaultPayloadHandle_Fields.DP_BODY_BUFFER_LENGTH];
      m_bodyProtected = (bool)map[IDefaultPayloadHandle_Fields.DP_BODY_PROTECTED];
      m_cachedMemoryLength = (int)map[IDefaultPayloadHandle_Fields.DP_CACHED_MEMORY_LENGTH];
      m_destinationAddress = (byte[])map[IDefaultPayloadHandle_Fields.DP_DESTINATION_ADDRESS];
      m_hasBody = (bool)map[IDefaultPayloadHandle_Fields.DP_HAS_BODY];
      m_hasID = (bool)map[IDefaultPayloadHandle_Fields.DP_HAS_ID];
      m_hasSideband = (bool)map[IDefaultPayloadHandle_Fields.DP_HAS_SIDEBAND];
      m_hasSubject = (bool)map[IDefaultPayloadHandle_Fields.DP_HAS_SUBJECT];
      m_idHigh = (long)map[IDefaultPayloadHandle_Fields.DP_ID_HIGH];
      m_idLow = (long)map[IDefaultPayloadHandle_Fields.DP_ID_LOW];
      m_isEncrypted = (bool)map[IDefaultPayloadHandle_Fields.DP_IS_ENCRYPTED];
      m_isReadOnly = (bool)map[IDefaultPayloadHandle_Fields.DP_IS_READ_ONLY];
      m_operationMgramLinkedList = (MsgSupport.ListCollectionSupport)map[IDefaultPayloadHandle_Fields.DP_OPERATION_LINKED_LIST];
      m_operationType = (int)map[IDefaultPayloadHandle_Fields.DP_OPERATION_TYPE];
      m_padArray = (byte[])map[IDefaultPayloadHandle_Fields.DP_PAD_ARRAY];
      m_raf = (int)map[IDefaultPayloadHandle_Fields.DP_RAF];
      m_replyAddress = (byte[])map[IDefaultPayloadHandle_Fields.DP_REPLY_ADDRESS];
      m_replyPrio = (int)map[IDefaultPayloadHandle_Fields.DP_REPLY_PRIO];
      m_replyString = (string)map[IDefaultPayloadHandle_Fields.DP_REPLY_STRING];
      m_requestProtection = (byte)map[IDefaultPayloadHandle_Fields.DP_REQUEST_PROTECTION];
      m_sidebandData = (ISidebandData)map[IDefaultPayloadHandle_Fields.DP_SIDEBAND_DATA];
      m_sidebandDataCache = (byte[])map[IDefaultPayloadHandle_Fields.DP_SIDEBAND_DATA_CACHE];
      m_sidebandProtected = (bool)map[IDefaultPayloadHandle_Fields.DP_SIDEBAND_PROTECTED];
      m_sourceAddress = (byte[])map[IDefaultPayloadHandle_Fields.DP_SOURCE_ADDRESS];
      m_subject = (string)map[IDefaultPayloadHandle_Fields.DP_SUBJECT];
      m_subjectUTF = (byte[])map[IDefaultPayloadHandle_Fields.DP_SUBJECT_UTF];
      m_trackingNum = (long)map[IDefaultPayloadHandle_Fields.DP_TRACKING_NUMBER];
      m_txnId = (int)map[IDefaultPayloadHandle_Fields.DP_TXN_ID];

      m_preBodyDirty = true;
      syncPayloadInternal();
      return;
    }
    static DefaultPayload()
    {
      // Sets the body write chunk size and the base size used by every memory estimate.
      PAYLOAD_CHUNK_SIZE = 65536;
      s_dpMemSize = MemoryUtil.estimateBaseSize(typeof(DefaultPayload));
    }

  }
}
