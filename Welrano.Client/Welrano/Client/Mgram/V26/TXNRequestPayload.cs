/*
 * Serializes and parses a transaction request payload whose first short packs a chained bit, a
 * four-bit subtype and an xonce bit. initPayloadFromStream runs the base setup and then
 * initRemainingPayload. That method reads the fixed fields and then, depending on the subtype just
 * decoded, a transaction id with lifespan and a channel id with state. syncPayload writes the same
 * fields in the same order, does nothing while m_syncd is true, and then calls sync. opStr, typStr
 * and summaryString turn the subtype and fields into readable text.
 */
using System;

namespace Welrano.Client.Mgram.V26
{
	internal sealed class TXNRequestPayload:DefaultPayload, ITXNRequestHandle
	{
		public bool getChained()
		{
			return ((m_flags & TX_REQUEST_MASK_CHAINED) == TX_REQUEST_MASK_CHAINED);
		}
		public void  setChained(bool val)
		{
			if (val)
			{
				m_flags |= (short) TX_REQUEST_MASK_CHAINED;
			}
			else
			{
				// Negating the mask clears only the chained bit and keeps the subtype and xonce
				// bits.
				m_flags &= (short) ~ TX_REQUEST_MASK_CHAINED;
			}
		}
		public bool getXonce()
		{
			return ((m_flags & TX_REQUEST_MASK_XONCE) == TX_REQUEST_MASK_XONCE);
		}
		public void  setXonce(bool val)
		{
			if (val)
			{
				m_flags |= (short) TX_REQUEST_MASK_XONCE;
			}
			else
			{
				m_flags &= (short) ~ TX_REQUEST_MASK_XONCE;
			}
		}
		public int getReplyTracking()
		{
			return m_replyTracking;
		}
		public void  setReplyTracking(int val)
		{
			m_replyTracking = val;
		}
		public int getTID()
		{
			return m_tid;
		}
		public void  setTID(int val)
		{
			m_tid = val;
		}
		public long getClientId()
		{
			return m_clientId;
		}
		public void  setClientId(long val)
		{
			m_clientId = val;
		}
		public System.String getTransactionId()
		{
			return m_transactionId;
		}
		public void  setTransactionId(System.String val)
		{
			m_transactionId = val;
		}
		public long getLifespan()
		{
			return m_lifespan;
		}
		public void setLifespan(long val)
		{
			m_lifespan = val;
		}
		public System.String getChannelID()
		{
			return m_channelID;
		}
		public void setChannelID(System.String val)
		{
			m_channelID = val;
		}
		public int getChannelState()
		{
			return m_channelState;
		}
		public void setChannelState(int val)
		{
			m_channelState = val;
		}

		/// <summary>
		/// Once true, syncPayload writes nothing; the setters do not clear it, so later field
		/// changes are not written by that method.
		/// </summary>
		internal bool m_syncd = false;
		/// <summary>
		/// Bit layout of m_flags: bit 0 is chained (0x0001), bits 1 to 4 hold the subtype (0x001E,
		/// shifted by 1), and bit 5 is xonce (0x0020). For example, flags 0x0027 mean chained,
		/// subtype 3 and xonce.
		/// </summary>
		private static short TX_REQUEST_MASK_CHAINED = 0x0001;
		private static short TX_REQUEST_MASK_SUBTYPE = 0x001E;
		private static short TX_REQUEST_SHIFT_SUBTYPE = 1;
		private static short TX_REQUEST_MASK_XONCE = 0x0020;
		private short m_flags;
		private int m_replyTracking = 0;
		/// <summary>
		/// The -1 defaults for tid and channel state stay in place until they are set or read from
		/// a stream.
		/// </summary>
		private int m_tid = - 1;
		private long m_clientId;
		private long m_lifespan = 0;
		private System.String m_transactionId;
		private System.String m_channelID;
		private int m_channelState = - 1;
		
		public TXNRequestPayload(Mgram m):base(m)
		{
		}
		
		protected internal override void  initPayloadFromStream(System.IO.Stream inputStream, StreamUtilCounter sc)
		{
			base.initPayloadFromStream(inputStream, sc);
			
			initRemainingPayload();
		}
		
		public override void  initRemainingPayload()
		{
			ISonicDataInput dis = getPayloadInputStreamHandle();
			m_flags = dis.ReadInt16();
			m_replyTracking = dis.ReadInt32();
			m_tid = dis.ReadInt32();
			m_clientId = dis.ReadInt64();
			
			// The subtype comes from the flags read just above, so that short must be read first;
			// subtypes 3 to 6 add a transaction id and a lifespan.
			int stype = getType();
			if (stype == MgramConstants.TX_REQUEST_COMMIT_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_COMMIT_CHANNEL_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_UPDATE_CHANNEL_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_DELETE_CHANNEL_NO_DUP_SUBTYPE)
			{
				m_transactionId = dis.ReadShortUTF();
				m_lifespan = dis.ReadInt64();
			}
			
			// Only the three channel subtypes, 4 to 6, add a channel id and state after the
			// lifespan.
			if (stype == MgramConstants.TX_REQUEST_COMMIT_CHANNEL_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_UPDATE_CHANNEL_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_DELETE_CHANNEL_NO_DUP_SUBTYPE)
			{
				m_channelID = dis.ReadString();
				m_channelState = dis.ReadInt32();
			}
		}
		
		protected internal override void  syncPayload()
		{
			if (m_syncd == true)
				return ;
			
			try
			{
				ISonicDataOutput dos = getPayloadOutputStreamHandle();
				
				dos.WriteShort(m_flags);
				dos.WriteInt(m_replyTracking);
				dos.WriteInt(m_tid);
				dos.WriteLong(m_clientId);
				
				// The write order mirrors initRemainingPayload field by field, so a change to
				// either method must be made in both.
				int stype = getType();
				if (stype == MgramConstants.TX_REQUEST_COMMIT_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_COMMIT_CHANNEL_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_UPDATE_CHANNEL_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_DELETE_CHANNEL_NO_DUP_SUBTYPE)
				{
					byte[] txn = Welrano.Client.Util.StringUtil.stringToUTF(m_transactionId);
					dos.Write(txn);
					dos.WriteLong(m_lifespan);
				}
				
				if (stype == MgramConstants.TX_REQUEST_COMMIT_CHANNEL_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_UPDATE_CHANNEL_NO_DUP_SUBTYPE || stype == MgramConstants.TX_REQUEST_DELETE_CHANNEL_NO_DUP_SUBTYPE)
				{
					dos.WriteUTF(m_channelID);
					dos.Write(m_channelState);
				}
			}
			catch (System.IO.IOException e)
			{
				MsgSupport.WriteStackTrace(e, System.Console.Error);
			}
			// Set even after a caught IOException, so a failed write is not retried by later
			// calls.
			m_syncd = true;
			
			sync();
		}
		
		public int getType()
		{
			// Masks bits 1 to 4 and shifts right by one without sign extension: flags 0x0027 give
			// 0x0006, which becomes 3.
			return (int) MsgSupport.URShift(( (System.Int32) (m_flags & TX_REQUEST_MASK_SUBTYPE)), TX_REQUEST_SHIFT_SUBTYPE);
		}
		public void  setType(int typ)
		{
			// Clears the old subtype before or-ing in the new one. typ must lie in 0 to 15, since
			// 16 shifted by one sets the xonce bit 0x0020.
			m_flags &= (short) ~ TX_REQUEST_MASK_SUBTYPE;
			m_flags |= (short) (typ << TX_REQUEST_SHIFT_SUBTYPE);
		}
		
		public System.String opStr()
		{
			int stype = getType();
			
			if (stype == MgramConstants.TX_REQUEST_ABORT_SUBTYPE)
				return "abort";
			if (stype == MgramConstants.TX_REQUEST_BEGIN_SUBTYPE)
				return "begin";
			if (stype == MgramConstants.TX_REQUEST_COMMIT_CHANNEL_NO_DUP_SUBTYPE)
				return "commitchannodup";
			if (stype == MgramConstants.TX_REQUEST_DELETE_CHANNEL_NO_DUP_SUBTYPE)
				return "deletechannodup";
			if (stype == MgramConstants.TX_REQUEST_UPDATE_CHANNEL_NO_DUP_SUBTYPE)
				return "updatechannodup";
			if (stype == MgramConstants.TX_REQUEST_COMMIT_NO_DUP_SUBTYPE)
				return "commitnodup";
			
			// Subtype 0, and any value without a branch, such as 7 through 15, reads as commit.
			return "commit";
		}
		
		private System.String typStr()
		{
			int stype = getType();
			
			if (stype == MgramConstants.TX_REQUEST_ABORT_SUBTYPE)
				return "abort";
			if (stype == MgramConstants.TX_REQUEST_BEGIN_SUBTYPE)
				return "begin";
			if (stype == MgramConstants.TX_REQUEST_COMMIT_CHANNEL_NO_DUP_SUBTYPE)
				return "commit chan nodup," + m_transactionId + "," + m_lifespan + "," + m_channelID + "," + m_channelState;
			if (stype == MgramConstants.TX_REQUEST_DELETE_CHANNEL_NO_DUP_SUBTYPE)
				return "delete chan nodup," + m_transactionId + "," + m_channelID;
			if (stype == MgramConstants.TX_REQUEST_UPDATE_CHANNEL_NO_DUP_SUBTYPE)
				return "update chan nodup," + m_transactionId + "," + m_lifespan + "," + m_channelID + "," + m_channelState;
			if (stype == MgramConstants.TX_REQUEST_COMMIT_NO_DUP_SUBTYPE)
				return "commit nodup," + m_transactionId + "," + m_lifespan;
			
			return "commit";
		}
		
		public override ITXNRequestHandle getTXNRequestHandle()
		{
			return this;
		}
		
		public System.String summaryString()
		{
			System.String F = ",chained";
			if (getChained() == false)
				F = "";
			System.String C = ",xo";
			if (getXonce() == false)
				C = "";
			
			// Masking with 0xFFFFFFFFL prints replyTracking as unsigned, so -1 shows as
			// 4294967295.
			return "tid=" + m_tid + ",cid=" + m_clientId + ",replyTracking=" + (m_replyTracking & 0xFFFFFFFFL) + ",flags=" + m_flags + "(" + typStr() + F + C + ")";
		}
	}
}
