/*
 * Holds an acknowledgement payload for an Mgram. It has a fixed 16-byte body (a 6-byte tracking
 * number, a 2-byte error code and an 8-byte long field) and an optional pre-body before it: a
 * 6-byte guaranteed tracking number, then a 4-byte transaction id, each written only when the
 * owning Mgram reports that flag. Body values live both in members and in m_bodyBuffer, and each
 * setter writes both. Pre-body changes only mark the buffer dirty; syncPayload later re-serialises
 * it from the members, and toByteArray, length and memoryLength call sync() before reading it. One
 * instance serves as both ack handle and window ack handle, with the long field read as the client
 * id or the storage tracking number.
 */
using System;
using System.IO;
using System.Collections;

using Welrano.Client.Util;

namespace Welrano.Client.Mgram.V26 {

	public sealed class AckPayload : Payload, IAckHandle, IWindowAckHandle {
		/// <summary>
		/// Equals the 6 + 2 + 8 bytes laid out by the offsets set in the static constructor.
		/// </summary>
		internal const byte  ACK_PAYLOAD_LENGTH = 16;
		
		/// <summary>
		/// Base object size estimate for this type; memoryLength adds the serialized length() to
		/// it.
		/// </summary>
		internal static readonly int s_ackMemSize;
		
		private static int s_trackingPos;
		private static int s_errPos;
		private static int s_clientIdPos;

		private long  m_trackingNum;
		private short  m_err;
		private long  m_longField; // clientID or Storage Tracking Number
		
		/// <summary>
		/// True while the members hold pre-body values not yet serialised into m_preBodyBuffer;
		/// while set, writePreBodyToStream writes from the members instead of the buffer.
		/// </summary>
		private bool m_preBodyDirty = false;
		private byte[] m_preBodyBuffer = null;
		
		private byte[] m_bodyBuffer;

		private long m_guarTrackingNum = - 1;
		/// <summary>
		/// These flags record that the last sync wrote that section into m_preBodyBuffer, which
		/// lets the setters patch the buffer in place.
		/// </summary>
		private bool m_isGuarenteedInit = false;
		private bool m_hasTxnIdInit = false;
		private int m_txnId;

		public override void  setGuarenteed(long val)
		{
			// The value is patched at offset 0 only when the buffer is clean and already holds the
			// guaranteed section; otherwise the whole pre-body is rebuilt on the next sync.
			if (m_isGuarenteedInit && ! m_preBodyDirty)
			{
				ArrayUtil.write6ByteLong(m_preBodyBuffer, 0, val);
			}
			else
			{
				m_preBodyDirty = true;
			}
			m_guarTrackingNum = val;
		}
		
		public override long getGuarenteedTrackingNum()
		{
			return m_guarTrackingNum;
		}
		
		public AckPayload(Mgram m):base(m)
		{
			m_bodyBuffer = new byte[ACK_PAYLOAD_LENGTH];
		}
		
		/// <summary>
		/// Copies array references as they are; Clone then replaces both buffers with its own
		/// copies.
		/// </summary>
		private AckPayload(AckPayload ap, Mgram m):base((Payload) ap, m)
		{
			this.m_bodyBuffer = ap.m_bodyBuffer;
			this.m_longField = ap.m_longField;
			this.m_err = ap.m_err;
			this.m_guarTrackingNum = ap.m_guarTrackingNum;
			this.m_hasTxnIdInit = ap.m_hasTxnIdInit;
			this.m_isGuarenteedInit = ap.m_isGuarenteedInit;
			this.m_preBodyBuffer = ap.m_preBodyBuffer;
			this.m_preBodyDirty = ap.m_preBodyDirty;
			this.m_trackingNum = ap.m_trackingNum;
			this.m_txnId = ap.m_txnId;
		}
		
		public override bool isDirty()
		{
			return m_preBodyDirty;
		}

		public override System.Object Clone(Mgram m)
		{
			AckPayload ap = new AckPayload(this, m);
			ap.m_mgram = m;
			// A dirty pre-body is not copied; the clone inherits the dirty flag and the member
			// values, so its own sync rebuilds the buffer.
			if (m_preBodyBuffer != null && !m_preBodyDirty)
			{
				ap.m_preBodyBuffer = new byte[m_preBodyBuffer.Length];
				System.Array.Copy(m_preBodyBuffer, 0, ap.m_preBodyBuffer, 0, m_preBodyBuffer.Length);
			}
			else
			{
				ap.m_preBodyBuffer = null;
			}
			ap.m_bodyBuffer = new byte[m_bodyBuffer.Length];
			System.Array.Copy(m_bodyBuffer, 0, ap.m_bodyBuffer, 0, m_bodyBuffer.Length);
			
			return ap;
		}

		/// <summary>
		/// The read order (guaranteed number, transaction id, then the 16-byte body) must match
		/// writePreBodyToStream. Sections read here are stored only in members, so the flag is set
		/// to dirty to build m_preBodyBuffer later.
		/// </summary>
		protected internal override void  initPayloadFromStream(System.IO.Stream inputStream, StreamUtilCounter sc)
		{
			if (m_mgram.isGuarenteed())
			{
				m_guarTrackingNum = StreamUtil.read6ByteLong(inputStream);
				m_preBodyDirty = true;
			}
			if (m_mgram.hasTxn())
			{
				m_txnId = StreamUtil.readInt(inputStream);
				m_preBodyDirty = true;
			}
			StreamUtil.readBytes(inputStream, m_bodyBuffer, 0, ACK_PAYLOAD_LENGTH);
			
			m_trackingNum = ArrayUtil.read6ByteLong(m_bodyBuffer, s_trackingPos);
			m_err = ArrayUtil.readShort(m_bodyBuffer, s_errPos);
			m_longField = ArrayUtil.readLong(m_bodyBuffer, s_clientIdPos);
			
			m_mgram.setStatus(3);

		}
		
		/// <summary>
		/// With both pre-body sections present, the result is 6 + 4 + 16 = 26 bytes: the pre-body
		/// followed by the body.
		/// </summary>
		public override byte[] toByteArray()
		{
			int over = 0;
			int prefix = 0;
			
			sync();
			
			if (m_preBodyBuffer != null)
				prefix += m_preBodyBuffer.Length;
			
			
			byte[] buffer = new byte[ACK_PAYLOAD_LENGTH + prefix];
			
			if (prefix > 0)
			{
				System.Array.Copy(m_preBodyBuffer, 0, buffer, 0, prefix);
				over += prefix;
			}

			
			Array.Copy(m_bodyBuffer, 0, buffer, over, ACK_PAYLOAD_LENGTH);
			
			
			return buffer;
		}

		/// <summary>
		/// Builds a complete serialized payload without an instance, moving every body offset by
		/// prelen. Example with guaranteed and txn both true: prelen is 10, the tid goes at 6, the
		/// tracking number at 10, the error at 16, the long field at 18, and the total is 26 bytes.
		/// </summary>
		internal static byte[] createPayload(long msgTracking, long clientID, short err, bool guaranteed, long ackTracking, bool txn, int tid)
		{
			int prelen = 0;
			if (guaranteed)
			{
				prelen += 6;
			}
			if (txn)
			{
				prelen += 4;
			}
			
			byte[] buffer = new byte[ACK_PAYLOAD_LENGTH+prelen];
			
			if (guaranteed)
			{
				ArrayUtil.write6ByteLong(buffer, 0, ackTracking);
			}
			if (txn)
			{
				// prelen - 4 places the tid right after the 6-byte number when guaranteed, or at 0
				// when not.
				ArrayUtil.writeInt(buffer, prelen - 4, tid);
			}
			
			setLongField(clientID, buffer, prelen);
			setErr(err, buffer, prelen);
			setTrackingNumber(msgTracking, buffer, prelen);
			
			return buffer;
		}

		/// <summary>
		/// A window ack uses the same layout: the receipt tracking number fills the tracking slot
		/// and the storage tracking number fills the long field.
		/// </summary>
		internal static byte[] createWindowAckPayload(long receiptTracking, long storageTracking,  short err, bool guaranteed, long ackTracking, bool txn, int tid)
		{	
			return createPayload(receiptTracking, storageTracking, err, guaranteed, ackTracking, txn, tid);
		}
		
		protected internal override void  syncPayload()
		{
			if (m_preBodyDirty)
			{
				// If writing fails, the error is logged and the buffer still takes whatever bytes
				// reached the stream.
				MemoryStream bos = new MemoryStream();
				try
				{
					writePreBodyToStream(bos);
				}
				catch (System.IO.IOException ioe)
				{
					MsgSupport.WriteStackTrace(ioe, System.Console.Error);
				}
				
				m_preBodyBuffer = bos.ToArray();
				
				// Each init flag is set only for a section the Mgram currently carries.
				if (m_mgram.isGuarenteed())
					m_isGuarenteedInit = true;
				if (m_mgram.hasTxn())
					m_hasTxnIdInit = true;
				
				m_preBodyDirty = false;
			}
		}

		private void  writePreBodyToStream(System.IO.Stream os)
		{
			if (m_preBodyDirty)
			{
				bool guar = m_mgram.isGuarenteed();
				bool txn = m_mgram.hasTxn();
				
				if (guar)
				{
					StreamUtil.write6ByteLong(m_guarTrackingNum, os);
				}
				if (txn)
				{
					StreamUtil.writeInt(m_txnId, os);
				}
			}
			else if (m_preBodyBuffer != null)
			{
				byte[] buffer = m_preBodyBuffer;
				os.Write(buffer, 0, buffer.Length);
			}
		}
		
		
		/// <summary>
		/// Does not call sync(); a dirty pre-body is written straight from the members, so the
		/// stream output matches toByteArray without changing state.
		/// </summary>
		public override void  writeToStream(System.IO.Stream os)
		{
			writePreBodyToStream(os);
			byte[] buffer = m_bodyBuffer;
			os.Write(buffer, 0, buffer.Length);
		}

		public override void  setTxn(int tid)
		{
			// The transaction id sits at offset 6 after a guaranteed number, or at 0 without one.
			if (m_hasTxnIdInit && !m_preBodyDirty)
			{
				if (m_isGuarenteedInit)
				{
					ArrayUtil.writeInt(m_preBodyBuffer, 6, tid);
				}
				else
				{
					ArrayUtil.writeInt(m_preBodyBuffer, 0, tid);
				}
			}
			else
			{
				m_preBodyDirty = true;
			}
			m_txnId = tid;
		}
		/// <summary>
		/// Marks the pre-body dirty and clears the init flag, so no in-place patch can happen
		/// before the next rebuild, which follows the Mgram's flags.
		/// </summary>
		public override void  removeTxn()
		{
			m_preBodyDirty = true;
			m_hasTxnIdInit = false;
			m_txnId = 0;
		}
		public override int getTxnId()
		{
			return m_txnId;
		}
		
		/// <summary>
		/// The pre-body buffer is null until the first sync that finds it dirty, and then it counts
		/// as zero bytes.
		/// </summary>
		public override int length()
		{
			sync();
			int prelen = 0;
			if (m_preBodyBuffer != null)
				prelen += m_preBodyBuffer.Length;
			
			return prelen + (int) ACK_PAYLOAD_LENGTH;
		}
		
		public override int memoryLength()
		{
			sync();
			return s_ackMemSize + length();
		}


		/**
		 * gets the client id, used in connection management
		 *
		 * @return the unique client id.  This is either produced by Sonic Client,
		 * or by the Server and returned in a Connection Acknowledgement.
		 */
		public long getClientID()
		{
			return m_longField;
		}
		
		/**
		 * sets the client id, used in connection management
		 *
		 * @param id the unique client id
		 */
		public void  setClientID(long id)
		{
			// The body offset is 0 here because m_bodyBuffer holds no pre-body.
			m_longField = id;
			setLongField(id, m_bodyBuffer, 0);
		}

		private static void  setLongField(long id, byte[] buffer, int offset)
		{
			// LongField
			ArrayUtil.writeLong(buffer, offset + s_clientIdPos, id);
		}

		/**
		 * gets the error code for the acknowledgement message
		 *
		 * @return the error code
		 */
		public short getErr()
		{
			return m_err;
		}
		
		/**
		 * sets the error code for the acknowledgement message
		 *
		 * @param err the unique error code.
		 */
		public void  setErr(short err)
		{
			m_err = err;
			
			setErr(err, m_bodyBuffer, 0);
		}
		
		private static void  setErr(short err, byte[] buffer, int offset)
		{
			ArrayUtil.writeShort(buffer, offset + s_errPos, err);
		}

		/**
		 * gets the message tracking number
		 *
		 * @return the message tracking number
		 */
		public long getTrackingNumber()
		{
			return m_trackingNum;
		}
		
		public override bool isEncrypted()
		{
			return false;
		}
		
		/**
		 * sets the message tracking number, the sequencing identified for messages
		 * responding to the DeliveryACK frame.
		 *
		 * @param number
		 */
		public void  setTrackingNumber(long number)
		{
			m_trackingNum = number;
			setTrackingNumber(number, m_bodyBuffer, 0);
		}

		/// <summary>
		/// m_bodyBuffer and m_preBodyBuffer go into the table by reference, so changes made through
		/// the table reach this payload.
		/// </summary>
		public override Hashtable getPayloadProperties()
		{
			Hashtable ht = new Hashtable();
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_BODY_BUFFER, m_bodyBuffer);
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_CLIENT_ID, m_longField);
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_ERR, m_err);
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_GUAR_TRACKING_NUMBER, m_guarTrackingNum);
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_HAS_TXN_ID, m_hasTxnIdInit);
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_IS_GUAR_INIT, m_isGuarenteedInit);
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_PRE_BODY_BUFFER, m_preBodyBuffer);
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_PRE_BODY_DIRTY, m_preBodyDirty);
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_TRACKING_NUMBER, m_trackingNum);
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_TXN_ID, m_txnId);
			return ht;
		}

		/// <summary>
		/// Every key must be present and hold exactly the boxed type cast here; a missing
		/// value-type entry or another boxed type makes the cast throw.
		/// </summary>
		public override void setPayloadProperties(Hashtable map)
		{
			m_bodyBuffer = (byte[])(map[IAckHandle_Fields.ACK_BODY_BUFFER]);
			m_longField = (long)(map[IAckHandle_Fields.ACK_CLIENT_ID]);
			m_err = (short)(map[IAckHandle_Fields.ACK_ERR]);
			m_guarTrackingNum = (long)(map[IAckHandle_Fields.ACK_GUAR_TRACKING_NUMBER]);
			m_hasTxnIdInit = (bool)(map[IAckHandle_Fields.ACK_HAS_TXN_ID]);
			m_isGuarenteedInit = (bool)(map[IAckHandle_Fields.ACK_IS_GUAR_INIT]);
			m_preBodyBuffer = (byte[])(map[IAckHandle_Fields.ACK_PRE_BODY_BUFFER]);
			m_preBodyDirty = (bool)(map[IAckHandle_Fields.ACK_PRE_BODY_DIRTY]);
			m_trackingNum = (long)(map[IAckHandle_Fields.ACK_TRACKING_NUMBER]);
			m_txnId = (int)(map[IAckHandle_Fields.ACK_TXN_ID]);
		}

		internal static void  setTrackingNumber(long number, byte[] buffer, int offset)
		{
			ArrayUtil.write6ByteLong(buffer, offset + s_trackingPos, number);
		}

		/// <summary>
		/// Receipt tracking is the same field as the message tracking number.
		/// </summary>
		public long getReceiptTrackingNumber()
		{
			return getTrackingNumber();
		}
		
		public void  setReceiptTrackingNumber(long number)
		{
			this.setTrackingNumber(number);
		}
		
		/// <summary>
		/// Shares m_longField with the client id, so setting one overwrites the other.
		/// </summary>
		public long getStorageTrackingNumber()
		{
			return m_longField;
		}
		
		public void  setStorageTrackingNumber(long number)
		{
			m_longField = number;
			setLongField(number, m_bodyBuffer, 0);
		}

		public override IWindowAckHandle getWindowAckHandle()
		{
			return this;
		}
		
		public override IAckHandle getAckHandle()
		{
			return this;
		}
		
		public override void  dump()
		{
			System.IO.TextWriter output = MgramConfig.getLog();
			// Locks the shared log writer so these lines stay together when other code locking the
			// same writer writes at the same time.
			lock (output)
			{
				output.Write("Guaranteed Tracking Number: ");
				if (m_mgram.isGuarenteed())
				{
					output.WriteLine(getGuarenteedTrackingNum());
				}
				else
				{
					output.WriteLine("NONE");
				}
				
				output.WriteLine("Acknowledged Message Tracking Number: " + getTrackingNumber());
				output.WriteLine("Error Code: " + getErr());
				output.WriteLine("Client ID: " + getClientID());	
			}
		}

		public string windowAckSummaryString()
		{
			return "received=" + getReceiptTrackingNumber() +
			",stored=" + getStorageTrackingNumber() +
			",txn=" + getTxnId() + ",err=" + getErr();
		}

		/// <summary>
		/// Fixes the body layout at tracking 0, error 6 and long field 8; setters and readers use
		/// these offsets.
		/// </summary>
		static AckPayload()
		{
			s_trackingPos = 0;
			s_ackMemSize = MemoryUtil.estimateBaseSize(typeof(AckPayload));
			s_errPos = (int) (s_trackingPos + 6);
			s_clientIdPos = (int) (s_errPos + 2);
		}
	}
}
