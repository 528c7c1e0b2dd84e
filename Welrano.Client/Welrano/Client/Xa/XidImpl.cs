/*
 * Holds a transaction identifier made of an integer format ID, a global transaction ID (gtrid) and
 * a branch qualifier (bqual), and converts it to and from binary. Every constructor and read
 * method stores the byte arrays through private setters. The setters copy the arrays, turn null
 * into an empty array and cut off bytes past the XidFlags maximums. A format ID of -1 marks an
 * empty identifier. The writebody and readbody overloads all use the same order: format ID, gtrid
 * length, gtrid bytes, bqual length, bqual bytes.
 */
using System;
using System.Text;
using System.IO;


using Welrano.Jms;
using Welrano.Jms.Xa;
using Welrano.Client.Mgram;
using Welrano.Client.Util;


namespace Welrano.Client.Xa
{
	[Serializable]
	public class XidImpl : Welrano.Jms.Xa.Xid {
	
		internal const long serialVersionUID = -5363901495878210611L;
	
		/// <summary>
		/// -1 marks an empty identifier; Equals and GetHashCode both test for it.
		/// </summary>
		private int m_formatID = -1;
		private byte[] m_gtrid;
		private int m_gtridLength;
		private byte[] m_bqual;
		private int m_bqualLength;
		private static ASCIIEncoding m_asciiEncoding = null;

		public  virtual int getFormatId()
		{
			return m_formatID;
		}
	
		public  virtual int getMemorySize()
		{
			// Matches what writebody emits: 4 bytes for the format ID, 4 for each length, plus the
			// bytes. For example, a 10-byte gtrid and a 5-byte bqual give 8 + 10 + 4 + 5 = 27.
			return (8 + m_gtridLength + 4 + m_bqualLength);
		}
	
		public XidImpl() : this(-1, null, null)
		{
		}
	
		public XidImpl(int formatID, byte[] globalTxnID, byte[] branchID)
		{
			m_formatID = formatID;
			setGlobalTransactionId(globalTxnID);
			setBranchQualifier(branchID);
		}

		static XidImpl()
		{
			m_asciiEncoding = new ASCIIEncoding();
		}
	
		public XidImpl(Xid from)
		{
			// A null source, or one with format ID -1, gives an empty identifier with zero-length
			// arrays, and the source's byte arrays are not read.
			if (from == null || from.getFormatId() == -1)
			{
				m_formatID = -1;
				setGlobalTransactionId(null);
				setBranchQualifier(null);
				return;
			}
		
			m_formatID = from.getFormatId();
			setGlobalTransactionId(from.getGlobalTransactionId());
			setBranchQualifier(from.getBranchQualifier());
		}
	
		/// <summary>
		/// Uses format ID 99 and the ASCII bytes of the two strings. For example, "tx1" and "b"
		/// give a 3-byte gtrid and a 1-byte bqual.
		/// </summary>
		public XidImpl(System.String globalTxnId, System.String branchId)
            : this(99, m_asciiEncoding.GetBytes(globalTxnId), m_asciiEncoding.GetBytes(branchId))
		{
		}
	
		public override bool Equals(System.Object o)
		{
			if (!(o is Xid))
				return false;
			
			Xid xid = (Xid) o;
			// Two identifiers with format ID -1 count as equal before any bytes are compared.
			if (m_formatID == -1 && xid.getFormatId() == -1)
				return true;
			if (m_formatID != xid.getFormatId())
				return false;
			if (m_gtridLength != xid.getGlobalTransactionId().Length)
				return false;
			if (m_bqualLength != xid.getBranchQualifier().Length)
				return false;
			
			return isEqualGtrid(xid) && isEqualBranchQualifier(xid.getBranchQualifier());
		}
		
		public override int GetHashCode()
		{
			// Uses only the format ID and the two lengths, so equal instances of this class hash
			// alike. For example, format 99, gtrid 3 and bqual 1 give 101.
			if (m_formatID == -1)
				return -1;
			else
				return (int) (m_formatID + m_gtridLength - m_bqualLength);
		}
	
		public override System.String ToString()
		{
			String gtrid = System.Convert.ToString(getGlobalTransactionId());
			String bqual = System.Convert.ToString(getBranchQualifier());
			return new System.Text.StringBuilder("{Xid: formatID=" + m_formatID + ", gtrid[" + m_gtridLength + "]=" + gtrid + ", brid[" + m_bqualLength + "]=" + bqual + "}").ToString();
		}
		
		public  virtual byte[] getGlobalTransactionId()
		{
			return m_gtrid;
		}
	
		public  virtual byte[] getBranchQualifier()
		{
			return m_bqual;
		}
	
		private void  setBranchQualifier(byte[] branchID)
		{
			if (branchID == null)
			{
				m_bqualLength = 0;
				m_bqual = new byte[m_bqualLength];
				return ;
			}
			
			// Longer qualifiers are cut to XidFlags.MAXBQUALSIZE, and only the kept bytes are
			// copied into a new array, so later changes to the caller's array do not reach this
			// object.
			m_bqualLength = branchID.Length > XidFlags.MAXBQUALSIZE?XidFlags.MAXBQUALSIZE:branchID.Length;
			m_bqual = new byte[m_bqualLength];
			Array.Copy(branchID, 0, m_bqual, 0, m_bqualLength);
		}
	
		private void  setGlobalTransactionId(byte[] globalTxnID)
		{
			if (globalTxnID == null)
			{
				m_gtridLength = 0;
				m_gtrid = new byte[m_gtridLength];
				return ;
			}
			
			// Same copy and truncation rule, capped at XidFlags.MAXGTRIDSIZE.
			m_gtridLength = globalTxnID.Length > XidFlags.MAXGTRIDSIZE?XidFlags.MAXGTRIDSIZE:globalTxnID.Length;
			m_gtrid = new byte[m_gtridLength];
			Array.Copy(globalTxnID, 0, m_gtrid, 0, m_gtridLength);
		}
		
		private bool isEqualGtrid(Xid xid)
		{
			byte[] otherGTrid = xid.getGlobalTransactionId();
			
			if (getGlobalTransactionId() == null && otherGTrid == null)
				return true;
			if (getGlobalTransactionId() == null)
				return false;
			if (otherGTrid == null)
				return false;
			if (m_gtridLength != otherGTrid.Length)
				return false;
			
			for (int i = 0; i < m_gtridLength; i++)
			{
				if (m_gtrid[i] != otherGTrid[i])
					return false;
			}
			return true;
		}
		
		private bool isEqualBranchQualifier(byte[] data)
		{
			// The other qualifier's length is capped at the same maximum before the compare, so
			// only the first m_bqualLength bytes are checked.
			int dsize = data.Length > XidFlags.MAXBQUALSIZE?XidFlags.MAXBQUALSIZE:data.Length;
			if (dsize != m_bqualLength)
				return false;
			
			for (int i = 0; i < m_bqualLength; i++)
			{
				if (data[i] != m_bqual[i])
					return false;
			}
			return true;
		}
	
		private static int checkLength(int length, int max)
		{
			// Negative or oversized lengths throw here, before readbody allocates a buffer of that
			// size.
			if (length < 0 || length > max)
				throw new IOException("Invalid Xid length: " + length);
			return length;
		}
	
		public  virtual void  writebody(Stream output)
		{
			StreamUtil.writeInt(m_formatID, output);
			StreamUtil.writeInt(m_gtridLength, output);
			output.Write(getGlobalTransactionId(), 0, m_gtridLength);
			StreamUtil.writeInt(m_bqualLength, output);
			output.Write(getBranchQualifier(), 0, m_bqualLength);
		}
	
		public  virtual void  writebody(ISonicDataOutput output)
		{
			output.WriteInt(m_formatID);
			output.WriteInt(m_gtridLength);
			output.Write(getGlobalTransactionId(), 0, m_gtridLength);
			output.WriteInt(m_bqualLength);
			output.Write(getBranchQualifier(), 0, m_bqualLength);
		}
	
		public  virtual int writebody(byte[] output, int off)
		{
			// Each step advances off past the bytes just written. The returned offset points just
			// past the Xid, and the array needs getMemorySize() free bytes from off.
			ArrayUtil.writeInt(output, off, m_formatID); off += 4;
			ArrayUtil.writeInt(output, off, m_gtridLength); off += 4;
			Array.Copy(getGlobalTransactionId(), 0, output, off, m_gtridLength); off += m_gtridLength;
			ArrayUtil.writeInt(output, off, m_bqualLength); off += 4;
			Array.Copy(getBranchQualifier(), 0, output, off, m_bqualLength); off += m_bqualLength;
			return off;
		}
	
		public  virtual void  readbody(Stream input)
		{
			m_formatID = StreamUtil.readInt(input);
			int l = checkLength(StreamUtil.readInt(input), XidFlags.MAXGTRIDSIZE);
			byte[] b = new byte[l];
			StreamUtil.readBytes(input, b, 0, l);
			int l2 = checkLength(StreamUtil.readInt(input), XidFlags.MAXBQUALSIZE);
			byte[] b2 = new byte[l2];
			StreamUtil.readBytes(input, b2, 0, l2);
			
			// If a length check throws, the format ID has already been replaced but both byte
			// arrays are unchanged.
			setGlobalTransactionId(b);
			setBranchQualifier(b2);
		}

		public  virtual int readbody(byte[] input, int off)
		{
			m_formatID = ArrayUtil.readInt(input, off); off += 4;
			int l = checkLength(ArrayUtil.readInt(input, off), XidFlags.MAXGTRIDSIZE); off += 4;
			byte[] b = new byte[l];
			Array.Copy(input, off, b, 0, l); off += l;
			int l2 = checkLength(ArrayUtil.readInt(input, off), XidFlags.MAXBQUALSIZE); off += 4;
			byte[] b2 = new byte[l2];
			Array.Copy(input, off, b2, 0, l2); off += l2;
			setGlobalTransactionId(b);
			setBranchQualifier(b2);
			return off;
		}
	
		public  virtual void  readbody(ISonicDataInput input)
		{
			// Same layout and length checks as the Stream overload, read through ISonicDataInput.
			m_formatID = input.ReadInt32();
			int l = checkLength(input.ReadInt32(), XidFlags.MAXGTRIDSIZE);
			byte[] b = new byte[l];
			input.Read(b, 0, l);
			int l2 = checkLength(input.ReadInt32(), XidFlags.MAXBQUALSIZE);
			byte[] b2 = new byte[l2];
			input.Read(b2, 0, l2);
			setGlobalTransactionId(b);
			setBranchQualifier(b2);
		}
	}
}
