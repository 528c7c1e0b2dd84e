/*
 * Holds a batch of acknowledgements split into a point-to-point list and a publish/subscribe list,
 * and converts them to and from a compact binary form. Callers fill the lists through the addAck
 * and addQAck overloads, which record per-entry flags and keep running size totals. writeToStream
 * and initPayloadFromStream use the same layout: an optional 6-byte guaranteed tracking number and
 * a 4-byte transaction id, each present only when the owning mgram has that flag, then the ptp
 * list, then the pub/sub list. getPtpList and getPubSubList turn the stored entries back into
 * standalone ack mgrams.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
namespace Welrano.Client.Mgram.V26
{
	
	using MemoryUtil = Welrano.Client.Util.MemoryUtil;
	using StreamUtil = Welrano.Client.Util.StreamUtil;
	/// <summary>
	/// Acts as its own IAckListHandle, which getAckListHandle returns.
	/// </summary>
	public class AckListPayload:Payload, IAckListHandle
	{
		/// <summary>
		/// The stored value is written by writeToStream only when the owning mgram is guaranteed,
		/// so it should be set before serializing such a message.
		/// </summary>
		public override void  setGuarenteed(long val)
		{
			m_guarTracking = val;
		}
		
		public override long getGuarenteedTrackingNum()
		{
			return m_guarTracking;
		}
		
		/// <summary>
		/// Rebuilds each stored pub/sub entry as its own mgram through MgramCreator.buildAck. It
		/// returns null rather than an empty list when nothing was added or read.
		/// </summary>
		public virtual ArrayList getPubSubList()
		{
			ArrayList retVal = null;
			if (m_pubSubList != null && m_pubSubList.Count > 0)
			{
				retVal = new ArrayList(m_pubSubList.Count);
				for (int i = 0; i < m_pubSubList.Count; i++)
				{
					Ack a = (Ack) (m_pubSubList[i]);
					retVal.Add(MgramCreator.buildAck(a.m_msgTracking, a.m_clientID, (short) 0, a.getGuaranteed(), a.m_ackTracking, a.getTxn(), a.m_tid, a.m_channel));
				}
			}
			return retVal;
		}
		
		/// <summary>
		/// Same conversion as getPubSubList but for point-to-point entries, built through
		/// MgramCreator.buildQAck.
		/// </summary>
		public virtual ArrayList getPtpList()
		{
			ArrayList retVal = null;
			if (m_ptpList != null && m_ptpList.Count > 0)
			{
				retVal = new ArrayList(m_ptpList.Count);
				for (int i = 0; i < m_ptpList.Count; i++)
				{
					Ack a = (Ack) (m_ptpList[i]);
					retVal.Add(MgramCreator.buildQAck(a.m_msgTracking, a.m_clientID, 0, a.getGuaranteed(), a.m_ackTracking, a.getTxn(), a.m_tid, a.m_channel));
				}
			}
			return retVal;
		}
		/// <summary>
		/// Initial capacity used when a list is first created lazily.
		/// </summary>
		internal const int DEFAULT_SIZE = 50;
		/// <summary>
		/// Flag bits stored in each Ack.m_bitField: bit 0 marks a client id, bit 1 a guaranteed ack
		/// tracking number, bit 2 a transaction id.
		/// </summary>
		private const byte HAS_CLIENTID_MASK = (byte) (0x0001);
		private const byte HAS_IS_GUAR_MASK = (byte) (0x0002);
		private const byte HAS_IS_TXN_MASK = (byte) (0x0004);
		/// <summary>
		/// Estimated base size of this object, computed once in the static constructor and added to
		/// the per-Ack totals by memoryLength.
		/// </summary>
		internal static readonly int s_ackListMemSize;
		
		private ArrayList m_pubSubList;
		/// <summary>
		/// Running totals that grow only through addAckToList.
		/// </summary>
		private int m_pubSubSerializedSize;
		private int m_pubSubMemorySize;
		
		private ArrayList m_ptpList;
		private int m_ptpSerializedSize;
		private int m_ptpMemorySize;
		
		/// <summary>
		/// Remains -1 until setGuarenteed or initPayloadFromStream assigns it.
		/// </summary>
		private long m_guarTracking = - 1;
		
		private int m_txnId;
		
		public AckListPayload(Mgram m):base(m)
		{
		}
		
		public override void  setPayloadProperties(System.Collections.Hashtable map)
		{
		}
		
		public override System.Collections.Hashtable getPayloadProperties()
		{
			return new System.Collections.Hashtable();
		}
		
		public override void  dump()
		{
		}
		
		public override int memoryLength()
		{
			return s_ackListMemSize + m_ptpMemorySize + m_pubSubMemorySize;
		}
		
		/// <summary>
		/// Sum of the per-Ack serializedSize values accumulated as entries are added.
		/// </summary>
		public override int length()
		{
			return m_pubSubSerializedSize + m_ptpSerializedSize;
		}
		
		/// <summary>
		/// An IOException is printed to standard error rather than rethrown, and whatever bytes
		/// were written up to that point are returned.
		/// </summary>
		public override byte[] toByteArray()
		{
			MemoryStream baos = new MemoryStream();
			try
			{
				writeToStream(baos);
			}
			catch (System.IO.IOException ex)
			{
				MsgSupport.WriteStackTrace(ex, System.Console.Error);
			}
			return baos.ToArray();
		}
		
		/// <summary>
		/// Always false, so Payload.sync never calls syncPayload for this type.
		/// </summary>
		public override bool isDirty()
		{
			return false;
		}
		
		protected internal override void  syncPayload()
		{
		}
			
		/// <summary>For debugging purpose. Give a brief summary of the contents of the message
		/// </summary>
		public virtual string summaryString()
		{
			// Example with one guaranteed ack and no transaction: "GUAR=5,ptp:acked=10,guar=3".
			StringBuilder retVal = new StringBuilder();
			if (m_mgram.isGuarenteed())
			{
				retVal.Append("GUAR=" + m_mgram.getGuarenteedTrackingNum());
			}
			if (m_mgram.hasTxn())
			{
				if (retVal.Length != 0)
				{
					retVal.Append(",");
				}
				retVal.Append("TX=" + m_mgram.getTxnId());
			}
			if (m_ptpList != null)
			{
				if (retVal.Length != 0)
				{
					retVal.Append(",");
				}
				retVal.Append("ptp:");
				writeListToStringBuffer(m_ptpList, retVal);
			}
			if (m_pubSubList != null)
			{
				if (retVal.Length != 0)
				{
					retVal.Append(",");
				}
				retVal.Append("pub/sub:");
				writeListToStringBuffer(m_pubSubList, retVal);
			}
			return retVal.ToString();
		}

		/// <summary>
		/// The ptp list must be written before the pub/sub list because initPayloadFromStream reads
		/// them in that order.
		/// </summary>
		public override void  writeToStream(System.IO.Stream os)
		{
			if (m_mgram.isGuarenteed())
			{
				StreamUtil.write6ByteLong(m_guarTracking, os);
			}
			if (m_mgram.hasTxn())
			{
				StreamUtil.writeInt(m_txnId, os);
			}
			writeListToStream(m_ptpList, os);
			writeListToStream(m_pubSubList, os);
		}
		
		/// <summary>
		/// The header fields are read only under the same mgram flags that controlled writing, so
		/// the flags must already be set on m_mgram.
		/// </summary>
		protected internal override void  initPayloadFromStream(System.IO.Stream inputStream, StreamUtilCounter sc)
		{
			if (m_mgram.isGuarenteed())
			{
				m_guarTracking = StreamUtil.read6ByteLong(inputStream);
			}
			if (m_mgram.hasTxn())
			{
				m_txnId = StreamUtil.readInt(inputStream);
			}
			m_ptpList = readListFromStream(inputStream);
			m_pubSubList = readListFromStream(inputStream);
		}
		
		/// <summary>
		/// Per entry: flag byte, 6-byte message tracking, 4-byte channel, then the optional ack
		/// tracking, transaction id and client id in that order. A null list is written as a count
		/// of 0.
		/// </summary>
		private void  writeListToStream(ArrayList list, System.IO.Stream os)
		{
			if (list != null)
			{
				int siz = list.Count;
				StreamUtil.writeInt(siz, os);
				for (int i = 0; i < siz; i++)
				{
					Ack a = (Ack) (list[i]);
					StreamUtil.writeByte(a.m_bitField, os);
					StreamUtil.write6ByteLong(a.m_msgTracking, os);
					StreamUtil.writeInt(a.m_channel, os);
					if (a.getGuaranteed())
					{
						StreamUtil.write6ByteLong(a.m_ackTracking, os);
					}
					if (a.getTxn())
					{
						StreamUtil.writeInt(a.m_tid, os);
					}
					if (a.hasClientID())
					{
						StreamUtil.writeLong(a.m_clientID, os);
					}
				}
			}
			else
			{
				StreamUtil.writeInt(0, os);
			}
		}
		
		private void  writeListToStringBuffer(ArrayList list, StringBuilder sb)
		{
			int siz = list.Count;
			for (int i = 0; i < siz; i++)
			{
				Ack a = (Ack) (list[i]);
				if (i != 0)
				{
					sb.Append(";");
				}
				sb.Append(a.summaryString());
			}
		}
		
		/// <summary>
		/// A count of zero or less yields null, so an empty list written by writeListToStream reads
		/// back as null.
		/// </summary>
		private ArrayList readListFromStream(System.IO.Stream inputStream)
		{
			int numOfItems = StreamUtil.readInt(inputStream);
			ArrayList l = null;
			if (numOfItems > 0)
			{
				l = new System.Collections.ArrayList();
				for (int i = 0; i < numOfItems; i++)
				{
					Ack a = new Ack();
					a.m_bitField = StreamUtil.readByte(inputStream);
					a.m_msgTracking = StreamUtil.read6ByteLong(inputStream);
					a.m_channel = StreamUtil.readInt(inputStream);
					// pick optional value based on flags
					if ((a.m_bitField & HAS_IS_GUAR_MASK) > 0)
					{
						a.m_ackTracking = StreamUtil.read6ByteLong(inputStream);
					}
					if ((a.m_bitField & HAS_IS_TXN_MASK) > 0)
					{
						a.m_tid = StreamUtil.readInt(inputStream);
					}
					if ((a.m_bitField & HAS_CLIENTID_MASK) > 0)
					{
						a.m_clientID = StreamUtil.readLong(inputStream);
					}
					else
					{
						// Restores the -1 "no client id" value that addAckToList treats as absent.
						a.m_clientID = - 1;
					}
					
					l.Add(a);
				}
			}
			return l;
		}
		
		public override int getTxnId()
		{
			return m_txnId;
		}
		
		/// <summary>
		/// Does nothing; the transaction id field keeps its value.
		/// </summary>
		public override void  removeTxn()
		{
		}
		
		public override void  setTxn(int tid)
		{
			m_txnId = tid;
		}
		
		/// <summary>
		/// Passing -1 as the clientID means no client id. These overloads default to not guaranteed
		/// and no transaction.
		/// </summary>
		public virtual void  addAck(long tracking, long clientID, int channel)
		{
			addAck(tracking, clientID, false, (long) 0, false, 0, channel);
		}
		
		public virtual void  addAck(long tracking, int channel)
		{
			addAck(tracking, - 1, channel);
		}
		
		public virtual void  addAck(long msgTracking, bool guaranteed, long ackTracking, bool txn, int tid, int channel)
		{
			addAck(msgTracking, - 1, guaranteed, ackTracking, txn, tid, channel);
		}
		
		public virtual void  addAck(long msgTracking, long clientID, bool guaranteed, long ackTracking, bool txn, int tid, int channel)
		{
			addAckToList(true, msgTracking, clientID, guaranteed, ackTracking, txn, tid, channel);
		}
		
		public virtual void  addQAck(long msgTracking, int channel)
		{
			addQAck(msgTracking, - 1, false, (long) 0, false, 0, channel);
		}
		
		public virtual void  addQAck(long msgTracking, long clientID, bool guaranteed, long ackTracking, bool txn, int tid, int channel)
		{
			addAckToList(false, msgTracking, clientID, guaranteed, ackTracking, txn, tid, channel);
		}
		
		/// <summary>
		/// isPubSub selects the list, which is created on first use. The flag byte is built from
		/// the arguments so the optional fields are serialized only when set.
		/// </summary>
		private void  addAckToList(bool isPubSub, long msgTracking, long clientID, bool guaranteed, long ackTracking, bool txn, int tid, int channel)
		{
			ArrayList list = null;
			if (isPubSub)
			{
				if (m_pubSubList == null)
				{
					m_pubSubList = new System.Collections.ArrayList(DEFAULT_SIZE);
				}
				list = m_pubSubList;
			}
			else
			{
				if (m_ptpList == null)
				{
					m_ptpList = new System.Collections.ArrayList(DEFAULT_SIZE);
				}
				list = m_ptpList;
			}
			Ack a = new Ack();
			a.m_msgTracking = msgTracking;
			a.m_clientID = clientID;
			a.m_ackTracking = ackTracking;
			a.m_tid = tid;
			a.m_channel = channel;
			
			if (guaranteed)
			{
				a.m_bitField |= HAS_IS_GUAR_MASK;
			}
			if (txn)
			{
				a.m_bitField |= HAS_IS_TXN_MASK;
			}
			
			// -1 is the value meaning no client id, so it never sets HAS_CLIENTID_MASK.
			if (clientID != - 1)
			{
				a.m_bitField |= HAS_CLIENTID_MASK;
			}
			list.Add(a);
			if (isPubSub)
			{
				m_pubSubSerializedSize += a.serializedSize();
				m_pubSubMemorySize += a.memoryLength();
			}
			else
			{
				m_ptpSerializedSize += a.serializedSize();
				m_ptpMemorySize += a.memoryLength();
			}
		}
		
		/// <summary>
		/// Overrides the base method, which throws.
		/// </summary>
		internal override IAckListHandle getAckListHandle()
		{
			return this;
		}
		static AckListPayload()
		{
			
			s_ackListMemSize = MemoryUtil.estimateBaseSize(typeof(AckListPayload));

		}

		
		/// <summary>
		/// One acknowledgement entry. Its flag byte decides which optional fields are present on
		/// the wire.
		/// </summary>
		internal class Ack
		{
			public virtual bool getGuaranteed()
			{
				return (m_bitField & HAS_IS_GUAR_MASK) > 0;
			}
			
			public virtual bool getTxn()
			{
				return (m_bitField & HAS_IS_TXN_MASK) > 0;
			}
			internal static readonly int s_ackMemSize;
			internal byte m_bitField;
			internal long m_msgTracking;
			internal long m_clientID;
			internal long m_ackTracking;
			internal int m_tid;
			internal int m_channel;

			
			public virtual int serializedSize()
			{
				// 11 = 1 flag byte + 6 tracking bytes + 4 channel bytes. For example, a guaranteed
				// entry with a client id gives 11 + 8 + 6 = 25.
				int srzSiz = 11 // long msg tracking + channel + bit field
					+ (hasClientID()?8:0) // client id
					+ (getGuaranteed()?6:0) // guaranteed
					+ (getTxn()?4:0); // txnID
				return srzSiz;
			}
			
			/// <summary>
			/// Every Ack reports the same estimate, computed once in the static constructor.
			/// </summary>
			public virtual int memoryLength()
			{
				return s_ackMemSize;
			}
			
			public virtual bool hasClientID()
			{
				return (m_bitField & HAS_CLIENTID_MASK) > 0;
			}
			
			/// <summary>
			/// Example output with a transaction and a client id: "acked=10,tid=4,cid=7".
			/// </summary>
			public virtual string summaryString()
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("acked=" + m_msgTracking);
				if (getTxn())
				{
					sb.Append(",tid=" + m_tid);
				}
				if (hasClientID())
				{
					sb.Append(",cid=" + m_clientID);
				}
				if (getGuaranteed())
				{
					sb.Append(",guar=" + m_ackTracking);
				}
				return sb.ToString();
			}
			static Ack()
			{
				
				s_ackMemSize = MemoryUtil.estimateBaseSize(typeof(Ack));
			}
		}
	}
}
