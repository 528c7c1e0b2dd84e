/*
 * Serializes primitive values, arrays, strings and serialized objects into a growable byte buffer,
 * and copies that buffer into a DefaultPayload after every write. Each writer reserves space
 * through ensureWrite. That method first copies the array if protect() has marked it, then grows
 * it. Bytes are appended at m_count, and the payload body is then reset to the current array and
 * count. Numeric and char writers put the most significant byte first, and WriteUTF writes a
 * four-byte length before the encoded characters.
 */
namespace Welrano.Client.Mgram.V26
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using System.IO;
	using Welrano.Client.Util;
	using System.Runtime.Serialization.Formatters.Binary;

	/// <summary>
	/// Used to encapsulate DefaultPayloads via the ISonicDataOutput interface.
	/// </summary>
	public class DefaultPayloadOutputWrapper : BinaryWriter, ISonicDataOutput
	{
		/// <summary>
		/// Backing array, null until the first write; ensureWrite and unprotectData may replace it,
		/// so an outside reference to it can go stale.
		/// </summary>
		protected internal byte[] m_data;
		/// <summary>
		/// Growth step in bytes; the constructor sets it to 0, which makes ensureWrite double the
		/// array instead.
		/// </summary>
		protected internal int m_capInc;
		/// <summary>
		/// Number of valid bytes in m_data and the index where the next byte goes.
		/// </summary>
		protected internal int m_count;
		private DefaultPayload m_pay;

		public DefaultPayloadOutputWrapper(DefaultPayload pay) 
		{
			m_pay = pay;
			m_capInc = 0;
			m_count = 0;
			m_data = null;
		}

		private const int INITIAL_CAPACITY = 1024;

		/// <summary>
		/// Guarantees room for len more bytes at m_count. The first call allocates 1024 bytes. When
		/// the array is full, the new size is the capacity plus m_capInc, or double the capacity
		/// when m_capInc is 0, raised to the exact requirement if still short, and only the m_count
		/// used bytes are copied. Example: capacity 1024, count 1020 and len 8 need 1028 bytes, so
		/// the array becomes 2048.
		/// </summary>
		protected internal virtual void ensureWrite(int len) 
		{
			unprotectData();
			if (m_data == null) 
			{
				m_data = new byte[INITIAL_CAPACITY];
			}
			int cap = m_data.Length;
			int reqlen = m_count + len;
			if (cap < reqlen) 
			{
				byte[] tmp = m_data;
				int newLen;
				if (m_capInc > 0)
				{
					newLen = cap + m_capInc;
				}
				else
				{
					newLen = cap * 2;
				}
				if (newLen < reqlen)
				{
					newLen = reqlen;
				}
				m_data = new byte[newLen];
				Array.Copy(tmp, 0, m_data, 0, m_count);
			}
		}

		private bool m_dataProtected = false;

		/// <summary>
		/// Copy-on-write: after protect(), the next write first copies the whole array at the same
		/// length, so the bytes in the array held before protect() stay unchanged.
		/// </summary>
		private void unprotectData() 
		{
			if (m_dataProtected) 
			{
				if (m_data != null) 
				{
					byte[] old = m_data;
					m_data = new byte[old.Length];
					old.CopyTo(m_data, 0);
				}
				m_dataProtected = false;
			}
		}

		public virtual void protect() 
		{
			m_dataProtected = true;
		}

		/// <summary>
		/// Writes four bytes, most significant first, so 0x01020304 becomes 01 02 03 04; the uint
		/// cast makes the shifts logical.
		/// </summary>
		public virtual void Write(int data) 
		{
			ensureWrite(4);
			m_data[m_count++] = (byte)(((int)((uint)data >> 24)) & 0xFF);
			m_data[m_count++] = (byte)(((int)((uint)data >> 16)) & 0xFF);
			m_data[m_count++] = (byte)(((int)((uint)data >>  8)) & 0xFF);
			m_data[m_count++] = (byte)(((int)((uint)data >>  0)) & 0xFF);
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void Write(byte[] data) 
		{
			ensureWrite(data.Length);
			for (int i=0; i<data.Length; i++)
			{
				m_data[m_count++] = data[i];
			}
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void Write(byte[] b, int off, int len) 
		{
			// Argument checks throw before any space is reserved, so a rejected call leaves
			// m_count unchanged.
			if (b is null)
				throw new System.NullReferenceException();
            if ((off < 0) || (len < 0) || ((off + len) > b.Length))
				throw new IndexOutOfRangeException();
			ensureWrite(len);
			for (int ii=0; ii<len; ii++) 
				m_data[m_count++] = b[off + ii];
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void WriteBoolean(bool v) 
		{
			if (v)
			{
				Write((byte)1);
			}
			else
			{
				Write((byte)0);
			}
			// Like most public writers, this resyncs after delegating, so one call may pass the
			// same array to the payload more than once; it adds no bytes.
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void WriteByte(byte v) 
		{
			Write((byte)v);
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void WriteByte(int v) 
		{
			Write((byte)v);
			synchronizeDefaultPayloadBuffer();
		}
		
		public void WriteShort(short v) 
		{
			Write((short)v);
			synchronizeDefaultPayloadBuffer();
		}
		
		public void WriteShort(int v) 
		{
			Write((short)v);
			synchronizeDefaultPayloadBuffer();
		}

		public void WriteChar(int v) 
		{
			Write((char)v);
			synchronizeDefaultPayloadBuffer();
		}

		public void WriteChar(char v) 
		{
			Write((char)v);
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void WriteInt(int v) 
		{
			Write((int)v);
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void WriteLong(long v) 
		{
			Write((long)v);
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void WriteFloat(float v) 
		{
			Write((float)v);
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void WriteDouble(double v) 
		{
			Write((double)v);
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Writes one byte per character, keeping only its low eight bits, with no length prefix,
		/// unlike WriteChars, which writes two bytes per character.
		/// </summary>
		public void WriteBytes(string s) 
		{
			int len = s.Length;
			for (int i = 0 ; i < len ; i++) 
			{
				Write((byte)s[i]);
			}
			synchronizeDefaultPayloadBuffer();
		}

		public void WriteChars(string s) 
		{
			Write(s);
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Writes a four-byte big-endian byte count, then each character in one, two or three
		/// bytes. Character 0 falls outside the one-byte range and becomes the two bytes C0 80.
		/// Each half of a surrogate pair is encoded on its own in three bytes.
		/// </summary>
		public void WriteUTF(string str) 
		{
			int strlen = str.Length;
			int utflen = 0;
			int i, c;

			// This first pass only sizes the output so ensureWrite can reserve everything at once;
			// for example, "Aé€" sums to 1 + 2 + 3 = 6.
			for (i = 0; i < strlen; i++) 
			{
				c = str[i];
				if ((c >= 0x0001) && (c <= 0x007F)) 
				{
					utflen++;
				} 
				else if (c > 0x07FF) 
				{
					utflen += 3;
				} 
				else 
				{
					utflen += 2;
				}
			}
	
			if (utflen > int.MaxValue)
				throw new System.FormatException("UTF data format exception");

			ensureWrite(utflen + 4);
			// Not part of the primitive payload, use the Big-Endian approach
			m_data[m_count++] = (byte) ((0xFF & (utflen >> 24)));
			m_data[m_count++] = (byte) ((0xFF & (utflen >> 16)));
			m_data[m_count++] = (byte) ((0xFF & (utflen >>  8)));
			m_data[m_count++] = (byte) ((0xFF & (utflen >>  0)));
	
			for (i = 0; i < strlen; i++) 
			{
				c = str[i]; 
				if ((c >= 0x0001) && (c <= 0x007F)) 
				{
					m_data[m_count++] = (byte) c;
				} 
				else if (c > 0x07FF) 
				{
					// Three-byte form: U+20AC gives E2 82 AC.
					m_data[m_count++] = (byte) (0xE0 | ((c >> 12) & 0x0F));
					m_data[m_count++] = (byte) (0x80 | ((c >>  6) & 0x3F));
					m_data[m_count++] = (byte) (0x80 | ((c >>  0) & 0x3F));
				} 
				else 
				{
					// Two-byte form: U+00E9 gives C3 A9.
					m_data[m_count++] = (byte) (0xC0 | ((c >>  6) & 0x1F));
					m_data[m_count++] = (byte) (0x80 | ((c >>  0) & 0x3F));
				}
			}
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a boolean to the buffer
		/// </summary>
		public virtual void Write(bool v) 
		{
			WriteBoolean(v);
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a byte to the buffer
		/// </summary>
		public virtual void Write(byte data) 
		{
			ensureWrite(1);
			m_data[m_count++] = data;
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a character (16 bits) to the buffer
		/// </summary>
		public virtual void Write(char data) 
		{
			ensureWrite(2);
			m_data[m_count++] = (byte)(((char)((char)data >> 8)) & 0xFF);
			m_data[m_count++] = (byte)(((char)((char)data >> 0)) & 0xFF);
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a character array to the buffer
		/// </summary>
		public virtual void Write(char[] data) 
		{
			ensureWrite(data.Length * 2); 
			for (int i=0; i<data.Length; i++) 
			{
				m_data[m_count++] = (byte)(((int)((int)data[i] >> 8)) & 0xFF);
				m_data[m_count++] = (byte)(((int)((int)data[i] >> 0)) & 0xFF);
			}
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a short (16 bits) to the buffer
		/// </summary>
		public virtual void Write(short data) 
		{
			ensureWrite(2);
			// The arithmetic shift of a negative short copies the sign bit, but the 0xFF mask
			// keeps only the wanted byte, so -2 becomes FF FE.
			m_data[m_count++] = (byte)(((short)((short)data >> 8)) & 0xFF);
			m_data[m_count++] = (byte)(((short)((short)data >> 0)) & 0xFF);
			synchronizeDefaultPayloadBuffer();
		}
		
		/// <summary>
		/// Write a short array (16 bits) to the buffer
		/// </summary>
		public virtual void Write(short[] data) 
		{
			ensureWrite(data.Length * 2);
			for (int i=0; i<data.Length; i++) 
			{
				m_data[m_count++] = (byte)(((int)((int)data[i] >> 8)) & 0xFF);
				m_data[m_count++] = (byte)(((int)((int)data[i] >> 0)) & 0xFF);
			}
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a integer (32 bits) to the buffer
		/// </summary>
		public virtual void Write(int[] data) 
		{
			ensureWrite(data.Length * 4);
			for (int i=0; i<data.Length; i++) 
			{
				m_data[m_count++] = (byte)(((int)((uint)data[i] >> 24)) & 0xFF);
				m_data[m_count++] = (byte)(((int)((uint)data[i] >> 16)) & 0xFF);
				m_data[m_count++] = (byte)(((int)((uint)data[i] >>  8)) & 0xFF);
				m_data[m_count++] = (byte)(((int)((uint)data[i] >>  0)) & 0xFF);
			}
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a long (64 bits) to the buffer
		/// </summary>
		public virtual void Write(long data) 
		{
			ensureWrite(8);
			m_data[m_count++] = (byte)(((long)((ulong)data >> 56)) & 0xFF);
			m_data[m_count++] = (byte)(((long)((ulong)data >> 48)) & 0xFF);
			m_data[m_count++] = (byte)(((long)((ulong)data >> 40)) & 0xFF);
			m_data[m_count++] = (byte)(((long)((ulong)data >> 32)) & 0xFF);
			m_data[m_count++] = (byte)(((long)((ulong)data >> 24)) & 0xFF);
			m_data[m_count++] = (byte)(((long)((ulong)data >> 16)) & 0xFF);
			m_data[m_count++] = (byte)(((long)((ulong)data >>  8)) & 0xFF);
			m_data[m_count++] = (byte)(((long)((ulong)data >>  0)) & 0xFF);
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a long array to the buffer
		/// </summary>
		public virtual void Write(long[] data) 
		{
			ensureWrite(data.Length * 8);
			for (int i=0; i<data.Length; i++) 
			{
				m_data[m_count++] = (byte)(((long)((ulong)data[i] >> 56)) & 0xFF);
				m_data[m_count++] = (byte)(((long)((ulong)data[i] >> 48)) & 0xFF);
				m_data[m_count++] = (byte)(((long)((ulong)data[i] >> 40)) & 0xFF);
				m_data[m_count++] = (byte)(((long)((ulong)data[i] >> 32)) & 0xFF);
				m_data[m_count++] = (byte)(((long)((ulong)data[i] >> 24)) & 0xFF);
				m_data[m_count++] = (byte)(((long)((ulong)data[i] >> 16)) & 0xFF);
				m_data[m_count++] = (byte)(((long)((ulong)data[i] >>  8)) & 0xFF);
				m_data[m_count++] = (byte)(((long)((ulong)data[i] >>  0)) & 0xFF);
			}
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a float (IEEE 754/IEC 559 single precision 32 bits) 
		/// to the buffer
		/// </summary>
		public virtual void Write(float data) 
		{
			// Reading the float's bytes back as an int in the same machine order recovers its IEEE
			// bit pattern, and Write(int) then emits it big-endian, so 1.0f is written as 3F 80 00
			// 00.
			byte[] fb = BitConverter.GetBytes((float)data);
			int itt = BitConverter.ToInt32(fb, 0);
			Write(itt);
			synchronizeDefaultPayloadBuffer();
		}

		public virtual void Write(float[] data) 
		{
			for (int i=0; i<data.Length; i++) 
			{
				Write(data[i]);
			}
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a double (IEEE 754/IEC 559 double precision 64 bits) 
		/// to the buffer
		/// </summary>
		public virtual void Write(double data) 
		{
			// The raw 64-bit pattern goes out through Write(long), so 1.0 becomes 3F F0 00 00 00
			// 00 00 00.
			long ltt = BitConverter.DoubleToInt64Bits(data);
			Write(ltt);
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a double array (IEEE 754/IEC 559 double precision 64 bits) 
		/// to the buffer
		/// </summary>
		public virtual void Write(double[] data) 
		{
			for (int i=0; i<data.Length; i++) 
			{
				Write(data[i]);
			}
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Write a string to the buffer
		/// </summary>
		public virtual void Write(string data) 
		{
			int len = data.Length;
			// Two bytes per UTF-16 code unit, high byte first, with no length prefix.
			ensureWrite(len * 2);
			for (int i=0; i<len; i++) 
			{
				char c = data[i];
				m_data[m_count++] = (byte)(((char)((char)c >> 8)) & 0xFF);
				m_data[m_count++] = (byte)(((char)((char)c >> 0)) & 0xFF);
			}
			synchronizeDefaultPayloadBuffer();
		}

		/// <summary>
		/// Get the buffer capacity
		/// </summary>
		public virtual int cap() 
		{
			if (m_data is null)
				return 0;
			return m_data.Length;
		}

		public virtual int length() 
		{
			// Reports the allocated array size, the same as cap(), rather than the number of bytes
			// written.
			if (m_data is null)
				return 0;
			return m_data.Length;
		}

		/// <summary>
		/// Get the capacity incrementation
		/// </summary>
		public virtual int capInc()
		{
			return m_capInc;
		}

		/// <summary>
		/// Get the number of bytes written to the buffer
		/// </summary>
		public virtual int count()
		{
			return m_count;
		}

		/// <summary>
		/// Created on the first WriteObject and kept for later calls, so serialized objects
		/// accumulate in one stream.
		/// </summary>
		[NonSerialized]
		private MemoryStream bostream;
		[NonSerialized]
		private BinaryWriter oostream;

		private void Serialize(Stream stream, Object objectToSend)
		{
            BinaryFormatter formatter = new BinaryFormatter();

            formatter.Serialize(stream, objectToSend);
		}
		/// <summary>
		/// Write a serializable object to the stream
		/// </summary>
		public void WriteObject(object obj) 
		{
			// Bytes already in bostream were appended by earlier calls, so offset skips them and
			// only the new object's bytes are written. The finally block appends whatever the
			// stream holds past offset even if serialization throws, and the exception then
			// continues.
			int offset = 0;
			if (bostream is null) 
			{
				bostream = new MemoryStream();
				oostream = new BinaryWriter(bostream);
			} 
			else 
			{
				offset = (int)bostream.Length;
			}
			try 
			{
				Serialize(bostream, obj);
				oostream.Flush();
			} 
			finally 
			{
				byte[] b = bostream.ToArray();
				Write(b, offset, b.Length - offset);
			}
		}

		/// <summary>
		/// Called after every write because ensureWrite or unprotectData may have replaced m_data,
		/// so the payload receives the current array and count each time.
		/// </summary>
		public virtual void synchronizeDefaultPayloadBuffer() 
		{
			m_pay.setBody(m_data, m_count);
		}
	}
}
