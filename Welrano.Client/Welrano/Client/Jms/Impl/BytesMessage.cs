using System;
using System.IO;
using Welrano.Jms;
using Welrano.Client.Util;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	/// The body is one big-endian byte buffer. m_count marks the valid bytes and m_readCounter the
	/// next byte to read. A message stays in write mode until reset() is called or it is built from
	/// a received mgram.
	/// </summary>
	public class BytesMessage : Message, Welrano.Jms.BytesMessage
	{
		
		private byte[] m_buf = null;
		private int m_readCounter = 0;
		private int m_count = 0;	// number of valid bytes in m_buf	

		private static readonly int BUF_SIZE = 1024;

		private static readonly int BYTE_SIZE  = 1;
		private static readonly int SHORT_SIZE = 2;
		private static readonly int INT_SIZE   = 4;
		private static readonly int LONG_SIZE  = 8;
		private static readonly int CHAR_SIZE  = 2;
		private static readonly int BOOL_SIZE  = 1;

		public BytesMessage():base((short) 2)
		{
			m_buf = null;
			m_count = 0;
			m_readCounter = 0;
		}
		
		/// <summary>
		/// Wraps a received mgram. Its raw body becomes the buffer, and only the first
		/// getBodyLength() bytes of it count as data.
		/// </summary>
		public BytesMessage(IMgram m):
			base((short) 2,m)
		{
			if (m == null)
			{
				throw new System.NullReferenceException("Mgram is NULL");
			}
			
			// for receive side( consumer's received message )
			
			m_buf = m.getRawBody();
			m_count = m.getBodyLength();
			// A received body starts read-only: reads are allowed and every write call throws
			// MessageNotWriteableException.
			m_bodyReadOnly = true;
			
		}
		
		internal byte[] getByteBuffer()
		{
			return m_buf;
		}
		
		
		//overide methods
		/// <summary> convert me to mgram ready for transmition.
		/// 
		/// </summary>
		/// <param name="mgram">mgram to be filled.
		/// </param>
		public new void  convertToMgram(IMgram mgram)
		{
			if (mgram == null)
			{
				throw new System.NullReferenceException("Mgram is NULL");
			}
			
			base.convertToMgram(mgram);
			
			// Only the first m_count bytes are sent, because the buffer is usually larger than the
			// data written into it.
			mgram.setBody(m_buf, m_count);
			
		}
		
		//
		// private helper matheods
		//
		
		
		private void  checkSpaceAndResize(int len)
		{
			if (m_buf == null)
				m_buf = new byte[BUF_SIZE];
			
			int inSize = m_buf.Length;
			int requiredSize = m_count + len;
			
			if (inSize < requiredSize)
			{
				byte[] tmp = m_buf;

				int nwet = (inSize * 2);
				if (nwet < requiredSize)
				{
					nwet = requiredSize;
				}
				m_buf = new byte[nwet];
				System.Array.Copy(tmp, 0, m_buf, 0, m_count);
			}
		}
		
		private void  write(byte val)
		{
			checkSpaceAndResize(BYTE_SIZE);
			m_buf[m_count++] = (byte) (val & 255);
		}
		
		private void  write(byte[] buf, int index, int length)
		{
			checkSpaceAndResize(length);
			Array.Copy(buf, index, m_buf, m_count, length);
			m_count += length;
		}
		
		/// <summary>
		/// Writes most significant byte first. For example, 0x1234 is stored as 0x12 then 0x34,
		/// which is the order readShort expects.
		/// </summary>
		private void  write(short val)
		{
			checkSpaceAndResize(SHORT_SIZE);
			m_buf[m_count++] = (byte) ((val >> 8) & 255);
			m_buf[m_count++] = (byte) ((val >> 0) & 255);
		}
		
		private void  write(short[] valArray)
		{
			checkSpaceAndResize(SHORT_SIZE * valArray.Length);
			
			for (int i = 0; i < valArray.Length; i++)
			{
				m_buf[m_count++] = (byte) ((valArray[i] >> 8) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 0) & 255);
			}
		}
		
		private void  write(int val)
		{
			checkSpaceAndResize(INT_SIZE);
			m_buf[m_count++] = (byte) ((val >> 24) & 255);
			m_buf[m_count++] = (byte) ((val >> 16) & 255);
			m_buf[m_count++] = (byte) ((val >> 8) & 255);
			m_buf[m_count++] = (byte) ((val >> 0) & 255);
		}
		
		private void  write(int[] valArray)
		{
			checkSpaceAndResize(INT_SIZE * valArray.Length);
			
			for (int i = 0; i < valArray.Length; i++)
			{
				m_buf[m_count++] = (byte) ((valArray[i] >> 24) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 16) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 8) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 0) & 255);
			}
		}
		
		private void  write(long val)
		{
			checkSpaceAndResize(LONG_SIZE);
			
			// The cast to byte keeps only the low eight bits of each shifted value, so each line
			// yields one byte of the big-endian form.
			m_buf[m_count++] = (byte) (UtilSupport.URShift(val, 56));
			m_buf[m_count++] = (byte) (UtilSupport.URShift(val, 48));
			m_buf[m_count++] = (byte) (UtilSupport.URShift(val, 40));
			m_buf[m_count++] = (byte) (UtilSupport.URShift(val, 32));
			m_buf[m_count++] = (byte) (UtilSupport.URShift(val, 24));
			m_buf[m_count++] = (byte) (UtilSupport.URShift(val, 16));
			m_buf[m_count++] = (byte) (UtilSupport.URShift(val, 8));
			m_buf[m_count++] = (byte) ((val >> 0) & 255);
		}
		
		private void  write(long[] valArray)
		{
			checkSpaceAndResize(LONG_SIZE * valArray.Length);
			
			for (int i = 0; i < valArray.Length; i++)
			{
				m_buf[m_count++] = (byte) ((valArray[i] >> 56) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 48) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 40) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 32) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 24) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 16) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 8) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 0) & 255);
			}
		}
		
		private void  write(char val)
		{
			checkSpaceAndResize(CHAR_SIZE);
			m_buf[m_count++] = (byte) ((val >> 8) & 255);
			m_buf[m_count++] = (byte) ((val >> 0) & 255);
		}
		
		private void  write(char[] valArray)
		{
			checkSpaceAndResize(CHAR_SIZE * valArray.Length);
			
			for (int i = 0; i < valArray.Length; i++)
			{
				m_buf[m_count++] = (byte) ((valArray[i] >> 8) & 255);
				m_buf[m_count++] = (byte) ((valArray[i] >> 0) & 255);
			}
		}
		
		/// <summary>
		/// GetBytes and ToInt32 both use machine byte order, so the int holds the IEEE bit pattern
		/// unchanged. write(int) then stores it big-endian. readFloat reverses the same two steps.
		/// </summary>
		private void  write(System.Single val)
		{
			byte[] bytes = BitConverter.GetBytes(val);
			int v = BitConverter.ToInt32(bytes, 0);
			write(v);
		}
		
		/// <summary>
		/// Goes through write(int) element by element, so the buffer may grow more than once for
		/// one array.
		/// </summary>
		private void  write(float[] valArray)
		{
			for (int i = 0; i < valArray.Length; i++)
			{
				byte[] bytes = BitConverter.GetBytes(valArray[i]);
				int v = BitConverter.ToInt32(bytes, 0);
				write(v);
			}
		}
		
		private void  write(System.Double val)
		{
			long v = BitConverter.DoubleToInt64Bits(val);
			write(v);
		}
		
		private void  write(double[] valArray)
		{
			for (int i = 0; i < valArray.Length; i++)
			{
				long v = BitConverter.DoubleToInt64Bits(valArray[i]);
				write(v);
			}
		}
		
		
		/// <summary>Writes a string to the underlying output stream using
		/// UTF-8 encoding in a
		/// machine-independent manner.
		/// <p>
		/// First, four bytes are written to the output
		/// stream as if by the <code>writeInt</code> method
		/// giving the number of bytes to follow.
		/// This value is the number of bytes actually written.
		/// </summary>
		public void  writeUTFInternal(System.String str)
		{
			int strlen = str.Length;
			int utflen = 0;
			int c;
			
			for (int i = 0; i < strlen; i++)
			{
				c = (int) str[i];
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
			
			if (utflen > System.Int32.MaxValue)
			{
				throw new System.ArgumentException("UTF LEN greater than max");
			}
			
			
			// Space for the prefix and the whole encoding is reserved once, so the loops below can
			// index m_buf without further checks.
			checkSpaceAndResize(utflen + INT_SIZE);
			
			// write LEN
			m_buf[m_count++] = (byte) (255 & (utflen >> 24));
			m_buf[m_count++] = (byte) (255 & (utflen >> 16));
			m_buf[m_count++] = (byte) (255 & (utflen >> 8));
			m_buf[m_count++] = (byte) (255 & utflen);
			
			// write DATA
			for (int i = 0; i < strlen; i++)
			{
				c = (int) str[i];
				if ((c >= 0x0001) && (c <= 0x007F))
				{
					m_buf[m_count++] = (byte) c;
				}
				else if (c > 0x07FF)
				{
					m_buf[m_count++] = (byte) (0xE0 | ((c >> 12) & 0x0F));
					m_buf[m_count++] = (byte) (0x80 | ((c >> 6) & 0x3F));
					m_buf[m_count++] = (byte) (0x80 | ((c) & 0x3F));
				}
				else
				{
					m_buf[m_count++] = (byte) (0xC0 | ((c >> 6) & 0x1F));
					m_buf[m_count++] = (byte) (0x80 | ((c) & 0x3F));
				}
			}
		}
		
		/// <summary>
		/// Reads the 4-byte length prefix and decodes that many bytes. The read position is already
		/// past any bytes consumed when a format error is thrown.
		/// </summary>
		private System.String readUTFInternal()
		{
			System.String str = null;
			
			int utflen = 0;
			
			utflen = readInt();
			
			if (utflen < 0)
			{
				throw new System.FormatException("UTF DATA FORMAT EXCEPTION");
			}
			
			// The length is checked against the remaining body before allocating, so a corrupt
			// prefix cannot request a huge array.
			if (utflen > (m_count - m_readCounter))
			{
				throw new MessageEOFException("UTF LEN greater than remaining body");
			}
			
			// Every character takes at least one byte, so utflen characters is always enough room.
			char[] strarr = new char[utflen];
			
			int c, char2, char3;
			
			int strlen = 0;
			int count = 0;
			
			while (count < utflen)
			{
				c = ((int) readByte())&255;
				// The high nibble of the lead byte gives the sequence length: 0 to 7 mean one
				// byte, 12 and 13 mean two, and 14 means three. A lone continuation byte (8 to 11)
				// and a 1111 lead byte are rejected.
				switch (c >> 4)
				{
					
					case 0: 
					
					case 1: 
					
					case 2: 
					
					case 3: 
					
					case 4: 
					
					case 5: 
					
					case 6: 
					
					case 7: 
						// 0xxxxxxx
						count++;
						strarr[strlen++] = (char) c;
						break;
					
					
					case 12: 
					
					case 13: 
						// 110x xxxx   10xx xxxx
						count += 2;
						// The count is checked before reading continuation bytes, so a sequence
						// can never run past the declared length.
						if (count > utflen)
							throw new System.FormatException("UTF DATA FORMAT EXCEPTION");
						char2 = ((int) readByte())&255;
						if ((char2 & 0xC0) != 0x80)
							throw new System.FormatException("UTF DATA FORMAT EXCEPTION");
						strarr[strlen++] = (char) (((c & 0x1F) << 6) | (char2 & 0x3F));
						break;
					
					
					case 14: 
						// 1110 xxxx  10xx xxxx  10xx xxxx
						count += 3;
						if (count > utflen)
							throw new System.FormatException("UTF DATA FORMAT EXCEPTION");
						char2 = ((int) readByte())&255;
						char3 = ((int) readByte())&255;
						if (((char2 & 0xC0) != 0x80) || ((char3 & 0xC0) != 0x80))
							throw new System.FormatException("UTF DATA FORMAT EXCEPTION");
						strarr[strlen++] = (char) (((c & 0x0F) << 12) | ((char2 & 0x3F) << 6) | ((char3 & 0x3F) << 0));
						break;
					
					
					default: 
						// 10xx xxxx,   1111 xxxx
						throw new System.FormatException("UTF DATA FORMAT EXCEPTION");
					
				}
			}
			
			// strlen can be less than utflen, so only the filled characters are used.
			str = new System.String(strarr, 0, strlen);
			
			return str;
		}
		
		private void  write(System.String val)
		{
			writeUTFInternal(val);
		}
		
		/// <summary>This function determines the number of bytes in the
		/// message body.
		/// </summary>
		public long getBodyLength()
		{
			// Returns the number of data bytes, not the buffer capacity. It is only allowed in
			// read mode.
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("MSG_BODY_WRITE_ONLY");
			}
			return (long) m_count;
		}
		
		/// <summary>This function reads a boolean value.
		/// 
		/// </summary>
		/// <returns>the boolean value read
		/// </returns>
		public bool readBoolean()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("MSG_BODY_WRITE_ONLY");
			}
			
			try
			{
				ensureReadAt(m_readCounter, BOOL_SIZE);
			}
			catch (System.IO.IOException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			
			// Any byte other than 1 reads as false.
			int i = m_buf[m_readCounter++];
			
			if (i == 0x01)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>This function reads an int value.
		/// 
		/// </summary>
		/// <returns>an int value from the byte message body
		/// </returns>
		public int readInt()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("MSG_BODY_WRITE_ONLY");
			}
			
			try
			{
				ensureReadAt(m_readCounter, INT_SIZE);
			}
			catch (System.IO.IOException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			
			// C# evaluates operands left to right, so the four increments consume the bytes in
			// order. The first byte shifted by 24 lands in the sign bit, so FF FF FF FE reads as
			// -2.
			int r = (m_buf[m_readCounter++] << 24) +
				((m_buf[m_readCounter++] & 255) << 16) +
				((m_buf[m_readCounter++] & 255) << 8) +
				((m_buf[m_readCounter++] & 255) << 0);
			
			return r;
		}
		
		/// <summary>
		/// Throws EndOfStreamException, which is an IOException, so callers that catch IOException
		/// also see the end-of-body case.
		/// </summary>
		protected void  ensureReadAt(int pos, int len)
		{
			if ((pos + len) > m_count)
			{
				throw new EndOfStreamException();
			}
		}
		
		/// <summary>This function reads in a byte value.
		/// 
		/// </summary>
		/// <returns>byte value read
		/// </returns>
		public byte readByte()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("MSG_BODY_WRITE_ONLY");
			}
			
			try
			{
				ensureReadAt(m_readCounter, BYTE_SIZE);
			}
			catch (System.IO.IOException e)
			{
				// Running out of bytes here becomes MessageEOFException, while readBoolean and
				// readInt wrap the same condition through createJMSException.
				throw new MessageEOFException(e.Message);
			}
			
			return m_buf[m_readCounter++];
		}
		
		/// <summary>This function reads in an unsigned byte value.
		/// 
		/// </summary>
		/// <returns>the unsigned byte value read
		/// </returns>
		public int readUnsignedByte()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			return readByte() & 255;
		}
		
		public short readShort()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			
			try
			{
				ensureReadAt(m_readCounter, SHORT_SIZE);
			}
			catch (System.IO.IOException e)
			{
				throw new MessageEOFException(e.Message);
			}
			
			// For example, FF FE gives 65534, and the cast to short turns it into -2.
			return (short) ((m_buf[m_readCounter++] << 8) + (m_buf[m_readCounter++] & 255));
		}
		
		/// <summary>This function read an unsigned short value.
		/// 
		/// </summary>
		/// <returns>an unsigned short value.
		/// </returns>
		public int readUnsignedShort()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			// Masking restores the 0 to 65535 range that the signed read lost.
			return readShort() & 0xFFFF;
		}
		
		/// <summary>This function reads in a Unicode
		/// character value.
		/// </summary>
		/// <returns>a Unicode character from the bytesmessage
		/// </returns>
		public char readChar()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			
			try
			{
				ensureReadAt(m_readCounter, CHAR_SIZE);
			}
			catch (System.IO.EndOfStreamException e)
			{
				throw new MessageEOFException(e.Message);
			}
			catch (System.IO.IOException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			
			return (char) ((m_buf[m_readCounter++] << 8) + (m_buf[m_readCounter++] & 255));
		}
		
		/// <summary>This function reads in a long value.
		/// 
		/// </summary>
		/// <returns>the long value read
		/// </returns>
		public long readLong()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			
			try
			{
				ensureReadAt(m_readCounter, LONG_SIZE);
			}
			catch (System.IO.EndOfStreamException e)
			{
				throw new MessageEOFException(e.Message);
			}
			catch (System.IO.IOException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			
			long r = 0;
			r = ((long) (m_buf[m_readCounter++] & 255) << 56) +
				((long) (m_buf[m_readCounter++] & 255) << 48) +
				((long) (m_buf[m_readCounter++] & 255) << 40) +
				((long) (m_buf[m_readCounter++] & 255) << 32) +
				((long) (m_buf[m_readCounter++] & 255) << 24) +
				((long) (m_buf[m_readCounter++] & 255) << 16) +
				((long) (m_buf[m_readCounter++] & 255) << 8) +
				((long) (m_buf[m_readCounter++] & 255) << 0);
			
			return r;
		}
		
		public float readFloat()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			
			int i = readInt();
			byte[] bytes = BitConverter.GetBytes(i);
			float value = BitConverter.ToSingle(bytes, 0);
			return value;
		}	
		
		public double readDouble()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			
			long j = readLong();
			double value = BitConverter.Int64BitsToDouble(j);
			return value;
		}	
		
		public System.String readUTF()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			
			System.String str = readUTFInternal();
			
			return str;
		}
		
		public int readBytes(byte[] readValue)
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			return read(readValue, 0, readValue.Length);
		}	
		
		/// <summary>
		/// Returns -1 when no bytes remain. Otherwise it copies what is available and advances the
		/// read position by that amount.
		/// </summary>
		private int read(byte[] b, int offset, int len)
		{
			if (m_readCounter >= m_count)
			{
				return -1;
			}
			
			int count = readAt(m_readCounter, b, offset, len);
			
			m_readCounter += count;
			
			return count;
		}
		
		/// <summary>
		/// Copies the smallest of the remaining bytes, b.Length and len. For example, with 10 bytes
		/// left, a 4-byte array and len 8, it copies 4.
		/// </summary>
		private int readAt(int pos, byte[] b, int offset, int len)
		{
			int count = m_count - pos;
			
			if (count > b.Length)
			{
				count = b.Length;
			}
			
			if (count > len)
			{
				count = len;
			}
			
			Array.Copy(m_buf, pos, b, offset, count);
			
			return count;
		}
		
		public int readBytes(byte[] readValue, int length)
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			return read(readValue, 0, length);
		}
		
		/// <summary>This function takes in a boolean value and writes
		/// it to this byte message.  A boolean is written as
		/// a byte value 0 for false and 1 for true.
		/// 
		/// </summary>
		/// <param name="writeValue">boolean value to write to this byte message.
		/// </param>
		public void  writeBoolean(bool writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			
			if (writeValue == true)
			{
				write((byte) 0x01);
			}
			else
			{
				write((byte) 0x00);
			}
		}
		
		/// <summary>This function takes in a byte value and writes it to this
		/// byte message.
		/// 
		/// </summary>
		/// <param name="writeValue">byte value to write to this byte message.
		/// </param>
		public void  writeByte(byte writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			
			write(writeValue);
		}
		
		public void  writeShort(short writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			
			write(writeValue);
		}
		
		/// <summary>This function takes in a character value and writes it
		/// to this byte message.
		/// </summary>
		/// <param name="writeValue">character value to write to this bytemessage.
		/// </param>
		public void  writeChar(char writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			
			write(writeValue);
		}
		
		/// <summary>This function takes in a int value and writes it
		/// to this byte message.
		/// </summary>
		/// <param name="writeValue">int to store to this bytemessage.
		/// </param>
		public void  writeInt(int writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			
			write(writeValue);
		}
		
		/// <summary>This function takes in a long value and writes it
		/// to this byte message.
		/// </summary>
		/// <param name="writeValue">long value to write to the bytemessage.
		/// </param>
		public void  writeLong(long writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			
			write(writeValue);
		}	
		
		public void  writeFloat(float writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			
			write(writeValue);
		}
		
		public void  writeDouble(double writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			
			write(writeValue);
		}
		
		public void  writeUTF(System.String writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			if (writeValue == null)
			{
				throw new System.NullReferenceException("writeValue is NULL");
			}
			write(writeValue);
		}
		
		public void  writeBytes(byte[] writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			if (writeValue == null)
			{
				throw new System.NullReferenceException("writeValue is NULL");
			}
			write(writeValue, 0, writeValue.Length);
		}
		
		/// <summary>This function takes in a byte array and writes the
		/// given portion of it to this byte message.
		/// </summary>
		public void  writeBytes(byte[] writeValue, int offset, int length)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			if (writeValue == null)
			{
				throw new System.NullReferenceException("writeValue is NULL");
			}
			write(writeValue, offset, length);
		}
		
		/// <summary>
		/// Only the boxed types listed are accepted. A bool is written as one byte (1 or 0) and a
		/// string with its 4-byte length prefix. A null reference fails every `is` test and reaches
		/// the else branch.
		/// </summary>
		public void  writeObject(System.Object obj)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("MSG_BODY_READ_ONLY");
			}
			
			if (obj is System.Boolean)
			{
				bool b = (System.Boolean) obj;
				if (b == true)
				{
					write((byte) 0x01);
				}
				else
				{
					write((byte) 0x00);
				}
			}
			else if (obj is Int16)
				write((System.Int16) obj);
			else if (obj is Int32)
				write((System.Int32) obj);
			else if (obj is Int64)
				write((System.Int64) obj);
			else if (obj is System.Byte)
				write((System.Byte) obj);
			else if (obj is System.Char)
				write((System.Char) obj);
			else if (obj is System.Single)
				write((System.Single) obj);
			else if (obj is System.Double)
				write((System.Double) obj);
			else if (obj is System.String)
				write((System.String) obj);
			else
			{
				if (obj == null)
				{
					throw new System.NullReferenceException("obj is null");
				}
				else
				{
					throw new MessageFormatException("INVALID_OBJECT_TYPE");
				}
			}
		}
		
		/// <summary>This function resets the ByteMessage to
		/// read-only mode and repositions it at the beginning.
		/// </summary>
		public void  reset()
		{
			m_bodyReadOnly = true;
			m_readCounter = 0;
		}
		
		// getting the body size, overriding the default
		
		/*
		* Get the serialized body size of the message
		*
		* @return The size of the body in bytes.
		*/
		
		public override int getBodySize()
		{
			if (m_bodySizeNotSet)
			{
				IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
				convertToMgram(mgram);
				m_bodySize = mgram.getRawBody().Length;
				m_bodySizeNotSet = false;
			}
			return m_bodySize;
		}

		/// <summary>
		/// The next write allocates a fresh 1024-byte buffer.
		/// </summary>
		public override void clearBody()
		{
			base.clearBody();
			m_buf = null;
			m_count = 0;
		}

		}
}
