namespace Welrano.Client.Mgram.V26
{
	using System;
	using System.IO;
	using Welrano.Client;
	using Welrano.Client.Util;
	using Welrano.Client.Xa;

	/// <summary>
	/// Extended TX Request payload class
	/// </summary>
	internal sealed class ExtendedTXNRequestPayload : DefaultPayload , IExtendedTXNRequestHandle
	{
		/// <summary>
		/// Chained flag mask
		/// </summary>
		private static short EXTENDED_TX_REQUEST_MASK_CHAINED = 0x0001;
		/// <summary>
		/// XOnce flag mask
		/// </summary>
		private static short EXTENDED_TX_REQUEST_MASK_XONCE =  0x0002;
		/// <summary>
		/// Bit 0 is chained and bit 1 is XOnce; each setter changes only its own bit.
		/// </summary>
		private short m_flags;
		private int m_op;
		internal bool m_syncd = false;
		private int m_replyTracking = 0;
		private int m_tid = -1;
		private XidImpl m_xid;
		private long m_clientId;

		/// <summary>
		/// Gets the Operation property from the ExtendedTXNRequestPayload
		/// </summary>
		public int getOp() 
		{
			return m_op;
		}

		/// <summary>
		/// Sets the Operation property of an ExtendedTXNRequestPayload
		/// </summary>
		public void setOp(int val) 
		{
			m_op = val;
		}
 
		/// <summary>
		/// Gets the chained property from an ExtendedTXNRequestPayload
		/// </summary>
		public bool getChained() 
		{
			return ((m_flags & EXTENDED_TX_REQUEST_MASK_CHAINED) == EXTENDED_TX_REQUEST_MASK_CHAINED);
		}

		/// <summary>
		/// Sets the chained flag of an ExtendedTXNRequestPayload
		/// </summary>
		public void setChained(bool val) 
		{
			if (val) 
			{
				m_flags |= EXTENDED_TX_REQUEST_MASK_CHAINED;
			} 
			else 
			{
				m_flags &= (short)~EXTENDED_TX_REQUEST_MASK_CHAINED;
			}
		}

		/// <summary>
		/// Gets the XOnce property from an ExtendedTXNRequestPayload
		/// </summary>
		public bool getXonce() 
		{
			return ((m_flags & EXTENDED_TX_REQUEST_MASK_XONCE) == EXTENDED_TX_REQUEST_MASK_XONCE);
		}

		/// <summary>
		/// Sets the XOnce flag in an ExtendedTXNRequestPayload
		/// </summary>
		public void setXonce(bool val) 
		{
			if (val) 
			{
				m_flags |= EXTENDED_TX_REQUEST_MASK_XONCE;
			} 
			else 
			{
				m_flags &= (short)~EXTENDED_TX_REQUEST_MASK_XONCE;
			}
		}
	
		/// <summary>
		/// Gets the Reply Tracking property from an ExtendedTrnxRequestPayload
		/// </summary>
		public int getReplyTracking() 
		{
			return m_replyTracking;
		}

		/// <summary>
		/// Sets the Reply Tracking property in an ExtendedTrnxRequestPayload
		/// </summary>
		public void setReplyTracking(int val) 
		{
			m_replyTracking = val;
		}

		/// <summary>
		/// Gets the TID property from an ExtendedTrnxRequestPayload
		/// </summary>
		public int getTID() 
		{
			return m_tid;
		}

		/// <summary>
		/// Sets the TID property in an ExtendedTrnxRequestPayload
		/// </summary>
		public void setTID(int val) 
		{
			m_tid = val;
		}

		/// <summary>
		/// Gets the ClientId property from an ExtendedTrnxRequestPayload
		/// </summary>
		public long getClientId() 
		{
			return m_clientId;
		}

		/// <summary>
		/// Sets the ClientId property in an ExtendedTrnxRequestPayload
		/// </summary>
		public void setClientId(long val) 
		{
			m_clientId = val;
		}

		public XidImpl getXid() 
		{
			return m_xid;
		}

		public void setXid(Welrano.Client.Xa.XidImpl val) 
		{
			m_xid = val;
		}

		public ExtendedTXNRequestPayload(Mgram m) : base(m) 
		{
		}

		protected internal override void initPayloadFromStream(Stream Is, StreamUtilCounter sc) 
		{
			base.initPayloadFromStream(Is, sc);
			initRemainingPayload();
		}
		
		public override void initRemainingPayload()  
		{
			ISonicDataInput Is = getPayloadInputStreamHandle();
			// Field order must match syncPayload: int, short, int, int, long, then the xid body,
			// so 22 bytes come before the xid.
			m_op = Is.ReadInt32();
			m_flags = Is.ReadInt16();
			m_replyTracking = Is.ReadInt32();
			m_tid = Is.ReadInt32();
			m_clientId = Is.ReadInt64();
			m_xid = new XidImpl();
			m_xid.readbody(Is);
		}
		
		/// <summary>
		/// Fields are written only once; after m_syncd is set, later setter calls are not written
		/// again. An IOException is logged and the payload is still marked synced, while a null
		/// m_xid throws before m_syncd is set.
		/// </summary>
		protected internal override void syncPayload() 
		{
			if (m_syncd) 
			{
				return;
			}

			try 
			{
				ISonicDataOutput os = getPayloadOutputStreamHandle();
				os.Write(m_op);
				os.Write(m_flags);
				os.Write(m_replyTracking);
				os.Write(m_tid);
				os.Write(m_clientId);
				m_xid.writebody(os);
			} 
			catch (System.IO.IOException exc) 
			{
				MsgSupport.WriteStackTrace(exc, System.Console.Error);
			}

			m_syncd = true;
			base.syncPayload();
		}


		/// <summary>
		/// Unknown codes return a marker string instead of throwing.
		/// </summary>
		public string opStr() 
		{
			switch (m_op) 
			{
				case 0 :
					return "start";
                case 1 :
					return "end";
                case 2 :
					return "prepare";
                case 3 :
					return "commit";
                case 4 :
					return "join";
                case 5 :
					return "resume";
                case 6 :
					return "suspend";
                case 7 :
					return "abort";
                default :
					return "??? " + m_op + " ???";
			}
		}

		public override IExtendedTXNRequestHandle getExtendedTXNRequestHandle()
		{
			return this;
		}

		public string summaryString() 
		{
			string chained = ",chained";
			if (!getChained()) 
			{
				chained = "";
			}
			string xo = ",xo";
			if (!getXonce()) 
			{
				xo = "";
			}
			// Example: op 3 with both flags set ends in ",flags=3(commit,chained,xo)".
			return "tid=" + m_tid + ",cid=" + m_clientId + 
				",replyTracking=" + (MsgSupport.Identity(0xFFFFFFFFL) & (long)m_replyTracking) + ",flags=" + m_flags +
				"(" + opStr() + chained + xo + ")";
		}
	}
}
