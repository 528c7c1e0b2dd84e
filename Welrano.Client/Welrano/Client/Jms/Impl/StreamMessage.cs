/*
 * Stores a JMS stream message body as a single growable byte buffer, holding a sequence of tagged
 * primitive values. Each value is one type-tag byte followed by its payload: numbers are
 * big-endian, and strings and byte arrays carry a 4-byte length prefix. The write methods check
 * that the body is writable, append a tag and payload at m_count, and grow the buffer when needed.
 * The read methods need the body to be read-only (after reset or when built from received bytes).
 * They consume the tag through getType, then decode the payload at m_readCounter, and some
 * accessors convert other stored types to the requested one. The cached tag in m_type lets a
 * failed string conversion or a format mismatch leave the same value ready for another read
 * attempt.
 */
using System;
using Welrano.Jms;
using Welrano.Client;
using Welrano.Client.Util;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl
{

	/// <summary>
	/// The body is either being written (m_bodyReadOnly false) or being read (true), and every
	/// public read or write method checks this flag first.
	/// </summary>
	public class StreamMessage : Message, Welrano.Jms.StreamMessage
	{
		/// <summary>
		/// Type tags written as the first byte of each value. Readers switch on them to choose how
		/// to decode the payload that follows.
		/// </summary>
		private const int TYPE_BOOLEAN = 0;
		private const int TYPE_BYTE = 1;
		private const int TYPE_SHORT = 2;
		private const int TYPE_CHAR = 3;
		private const int TYPE_INT = 4;
		private const int TYPE_LONG = 5;
		private const int TYPE_FLOAT = 6;
		private const int TYPE_DOUBLE = 7;
		private const int TYPE_STRING = 8;
		private const int TYPE_BYTES = 9;
		private const int TYPE_NULL = 10;
		/// <summary>
		/// Initial capacity of a new or cleared body. checkSpaceAndResize grows it on demand.
		/// </summary>
		private const int BUF_SIZE = 512;
		private const int BYTE_SIZE = 1;
		private const int SHORT_SIZE = 2;
		private const int INT_SIZE = 4;
		private const int LONG_SIZE = 8;
		private const int CHAR_SIZE = 2;

		/// <summary>
		/// Returns the backing array itself, which can be longer than the written data. Only the
		/// first m_count bytes are meaningful.
		/// </summary>
		public byte[] getByteBuffer()
		{
			return m_buf;
		}


		/// <summary>
		/// Backing store. Bytes [0, m_count) hold encoded values, and any bytes past that are spare
		/// capacity.
		/// </summary>
		internal byte[] m_buf = null;
		/// <summary>
		/// Count of valid bytes. Writers append here, and ensureReadAt treats it as the end of
		/// readable data.
		/// </summary>
		private int m_count = 0;
		/// <summary>
		/// Position of the next byte to read. reset sets it back to 0.
		/// </summary>
		private int m_readCounter = 0;
		/// <summary>
		/// Tag of the value currently being read, or -1 when the next byte still has to be taken as
		/// a tag.
		/// </summary>
		private int m_type = -1;

		/// <summary>
		/// Creates an empty writable body with a BUF_SIZE buffer and m_count 0.
		/// </summary>
		public StreamMessage() : base(5)
		{
			m_buf = new byte[BUF_SIZE];
		}

		/// <summary>
		/// Wraps the given array as the body without copying it in this code, takes its full length
		/// as data, and makes the body read-only so it can be read at once.
		/// </summary>
		public StreamMessage(byte[] buf) : base(5)
		{
			m_buf = buf;
			m_count = m_buf.Length;
			m_bodyReadOnly = true;
		}

		/// <summary>
		/// A null raw body leaves m_count at 0, so any later read fails with an end-of-stream
		/// exception.
		/// </summary>
		public StreamMessage(IMgram m) : base(5, m)
		{
			//Construct Message from packet read off socket.
			m_buf = m.getRawBody();
			if (m_buf != null)
			{
				m_count = m_buf.Length;
			}
			m_bodyReadOnly = true;
			return;
		}

		/// <summary>
		/// The base class fills the common message fields first, and then only the first m_count
		/// bytes of the buffer are passed as the body.
		/// </summary>
		public void convertToMgram(IMgram mgram)
		{
			if (mgram == null)
			{
				throw new NullReferenceException("Mgram is NULL");
			}
			base.convertToMgram(mgram);
			mgram.setBody(m_buf, m_count);
		}

		/// <summary>
		/// Throws when fewer than len bytes remain before m_count, for example m_count 10, pos 8,
		/// len 4 gives 12 &gt; 10.
		/// </summary>
		protected void ensureReadAt(int pos, int len)
		{
			if ((pos + len) > m_count)
			{
				throw new System.IO.EndOfStreamException();
			}
		}

		/// <summary>
		/// Reads and consumes the tag byte only when no tag is cached. A read that fails with a
		/// format error therefore leaves the tag cached, and the next accessor decodes the same
		/// value. Running out of data becomes a MessageEOFException.
		/// </summary>
		private int getType()
		{
			if (m_type == -1)
			{
				try
				{
					ensureReadAt(m_readCounter, 1);
				}
				catch (System.IO.EndOfStreamException e)
				{
					throw new MessageEOFException(e.Message);
				}
				// The tag byte is consumed here, so the value readers that follow start at the
				// payload.
				m_type = m_buf[m_readCounter++];
			}
			return m_type;
		}

		private void clearType()
		{
			m_type = -1;
			return;
		}

		/// <summary>
		/// Only a stored byte of exactly 1 reads as true, and any other byte value reads as false.
		/// </summary>
		private bool readBooleanInternal()
		{
			try
			{
				ensureReadAt(m_readCounter, 1);
			}
			catch (System.IO.EndOfStreamException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			var readValue = (m_buf[m_readCounter++] == 1) ? true : false;
			clearType();
			return readValue;
		}

		/**
		* Read a boolean from the streamMessage
		* @return Boolean value from stream
		* @throws JMSException 
		*/
		public bool readBoolean()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			// A string payload is converted with Convert.ToBoolean. Any other tag is a
			// MessageFormatException, with the tag left cached.
			switch (getType())
			{
				case TYPE_BOOLEAN:
					return readBooleanInternal();
				case TYPE_STRING:
					string s = null;
					int sLen = -1;

					try
					{
						// The length is peeked here so that a failed conversion can rewind
						// exactly. The position is then moved back 4 bytes so readUTF reads the
						// length again.
						sLen = readIntInternal();
					}
					catch (System.IO.EndOfStreamException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					m_readCounter -= INT_SIZE;//reset for reads again.
					try
					{
						s = readUTF();
					}
					catch (System.IO.IOException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					bool retVal = false;
					try
					{
						// On failure the position moves back over the string's bytes plus its
						// 4-byte length, and the tag is restored to TYPE_STRING. The value stays
						// unread, so a different accessor such as readString can still retrieve
						// it.
						retVal = Convert.ToBoolean(s);
					}
					catch (System.Exception e)
					{
						m_readCounter -= sLen + 4;
						m_type = TYPE_STRING;
						throw JMSExceptionUtil.createJMSException(e);
					}
					clearType();
					return retVal;
				default:
					throw new MessageFormatException("");
			}
		}


		/// <summary>
		/// EndOfStreamException is an IOException, so a short buffer surfaces here as
		/// MessageEOFException.
		/// </summary>
		private byte readByteInternal()
		{
			try
			{
				ensureReadAt(m_readCounter, 1);

			}
			catch (System.IO.IOException)
			{
				throw new MessageEOFException("end of stream");
			}
			var readValue = (byte)(m_buf[m_readCounter++]);
			clearType();
			return readValue;
		}

		/**
		* Read a byte from the streamMessage
		* @return byte value from stream
		* @throws JMSException 
		*/
		public byte readByte()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("MSG_BODY_WRITE_ONLY");
			}
			// Besides a stored byte, a numeric string such as "42" is accepted through
			// Convert.ToByte. Text out of range or not numeric takes the rewind path.
			switch (getType())
			{
				case TYPE_BYTE:
					return readByteInternal();
				case TYPE_STRING:
					string s = null;
					int sLen = -1;

					try
					{
						sLen = readIntInternal();
					}
					catch (System.IO.EndOfStreamException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					m_readCounter -= INT_SIZE;//reset for reads again.
					try
					{
						s = readUTF();
					}
					catch (System.IO.IOException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					byte retVal = 0;
					try
					{
						retVal = Convert.ToByte(s);
					}
					catch (System.Exception e)
					{
						m_readCounter -= sLen + 4;
						m_type = TYPE_STRING;
						throw JMSExceptionUtil.createJMSException(e);
					}
					clearType();
					return retVal;
				default:
					throw new MessageFormatException("");
			}
		}

		/**
		* Read a byte array from the streamMessage
		* @param readValue the buffer into which the data is read
		* @return int total number of bytes read into the buffer, or <code>Zero</code>
		*         if there is no more data.
		* @throws JMSException 
		*/
		public int readBytes(byte[] readValue)
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			// A TYPE_NULL entry is consumed and reported as 0 bytes read.
			switch (getType())
			{
				case TYPE_BYTES:
					// Copies at most readValue.Length bytes and skips the rest of the array. For
					// example, a stored length of 10 with a 4-byte buffer copies 4 bytes and then
					// advances the position 6 more, which lands it on the next tag.
					int len = readIntInternal();
					int length = len < readValue.Length ? len : readValue.Length;
					int r = read(readValue, 0, length);
					m_readCounter += len - length;
					return r;
				case TYPE_NULL:
					clearType();
					return 0;
				default:
					throw new MessageFormatException("");
			}
		}


		/// <summary>
		/// Copies from the current position and advances it by the number of bytes actually copied.
		/// </summary>
		private int read(byte[] b, int offset, int len)
		{
			int c = readAt(m_readCounter, b, offset, len);
			m_readCounter += c;
			return c;
		}

		/// <summary>
		/// The count copied is the smallest of: bytes left before m_count, the destination length,
		/// and len.
		/// </summary>
		private int readAt(int pos, byte[] b, int offset, int len)
		{
			int bytesAvail = m_count - pos;
			if (bytesAvail > b.Length)
			{
				bytesAvail = b.Length;
			}
			if (bytesAvail > len)
			{
				bytesAvail = len;
			}

			Array.Copy(m_buf, pos, b, offset, bytesAvail);
			return bytesAvail;
		}

		private short readShortInternal()
		{
			try
			{
				ensureReadAt(m_readCounter, SHORT_SIZE);
			}
			catch (System.IO.IOException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			// Combines two bytes high-first. The result is cast to short, so bytes 0xFF 0xFE give
			// -2.
			var readValue = (short)((m_buf[m_readCounter++] << 8) | (m_buf[m_readCounter++] & 0xFF));

			clearType();

			return readValue;
		}

		/**
		* Read a short from the streamMessage
		* @return short value from stream
		* @throws JMSException 
		*/
		public short readShort()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			// Widening is allowed from a stored byte and from a numeric string. Other tags are
			// rejected.
			switch (getType())
			{
				case TYPE_SHORT:
					return readShortInternal();
				case TYPE_BYTE:
					return readByteInternal();
				case TYPE_STRING:
					string s = null;
					int sLen = -1;

					try
					{
						sLen = readIntInternal();
					}
					catch (System.IO.EndOfStreamException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					m_readCounter -= INT_SIZE;//reset for reads again.
					try
					{
						s = readUTF();
					}
					catch (System.IO.IOException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					short retVal = 0;
					try
					{
						retVal = Convert.ToInt16(s);
					}
					catch (System.Exception e)
					{
						m_readCounter -= sLen + 4;
						m_type = TYPE_STRING;
						throw JMSExceptionUtil.createJMSException(e);
					}
					clearType();
					return retVal;
				default:
					throw new MessageFormatException("");
			}
		}

		private char readCharInternal()
		{
			try
			{
				ensureReadAt(m_readCounter, CHAR_SIZE);
			}
			catch (System.IO.IOException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			var readValue = (char)((m_buf[m_readCounter++] << 8) | (m_buf[m_readCounter++] & 0xFF));

			clearType();
			return readValue;
		}

		/**
		* Read a unicode character value from the streamMessage.
		* @return (char) value from stream.
		* @throws JMSException 
		*/
		public char readChar()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			// A stored null is consumed and then reported by throwing NullReferenceException
			// instead of returning a char.
			switch (getType())
			{
				case TYPE_CHAR:
					return readCharInternal();
				case TYPE_NULL:
					clearType();
					throw new NullReferenceException("");
				default:
					throw new MessageFormatException("");
			}
		}

		/// <summary>
		/// Reads a 2-byte big-endian length, for example 0x01 0x02 gives 258.
		/// </summary>
		private int readUTFStringLen()
		{
			int utflen = 0;

			utflen = (m_buf[m_readCounter++] & 0xFF) << 8;
			utflen = utflen | m_buf[m_readCounter++] & 0xFF;

			return utflen;
		}

		private int readIntInternal()
		{
			try
			{
				ensureReadAt(m_readCounter, INT_SIZE);
			}
			catch (System.IO.IOException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			// Assembles four bytes high-first. The & 0xFF masks keep each byte in 0..255 before
			// shifting.
			var readValue = (((m_buf[m_readCounter++] & 0xFF) << 24) | ((m_buf[m_readCounter++] & 0xFF) << 16) |
							   ((m_buf[m_readCounter++] & 0xFF) << 8) | (m_buf[m_readCounter++] & 0xFF));

			clearType();
			return readValue;
		}

		/// <summary>
		/// Encodes with 1, 2 or 3 bytes per UTF-16 code unit. Character 0 falls into the 2-byte
		/// branch (0xC0 0x80), so the encoding never contains a zero byte. Surrogate halves are
		/// encoded one by one as 3-byte units.
		/// </summary>
		public void writeUTF(string str)
		{
			int strlen = str.Length;
			int utflen = 0;

			// The first pass only measures the encoded length, so the 4-byte prefix can be written
			// before the characters.
			for (int i = 0; i < strlen; i++)
			{
				int charAt = str[i];
				if (charAt >= 0x0001 && charAt <= 0x007F)
				{
					utflen++;
				}
				else if (charAt > 0x07FF)
				{
					utflen += 3;
				}
				else
				{
					utflen += 2;
				}
			}

			if (utflen > Int32.MaxValue)
			{
				throw new ArgumentException("UTF LEN greater than max");
			}

			// Space is reserved for the prefix plus all character bytes in one step. The type tag
			// is written earlier by the caller through write(byte).
			checkSpaceAndResize(utflen + INT_SIZE);

			// For example, "A€" measures 1 + 3 = 4 and is stored as 00 00 00 04 41 E2 82 AC.
			m_buf[m_count++] = (byte)((utflen >> 24) & 0xFF);
			m_buf[m_count++] = (byte)((utflen >> 16) & 0xFF);
			m_buf[m_count++] = (byte)((utflen >> 8) & 0xFF);
			m_buf[m_count++] = (byte)((utflen & 0xFF));
			for (int i = 0; i < strlen; i++)
			{
				int charAt = str[i];
				if (charAt >= 0x0001 && charAt <= 0x007F) //these chars are ascii, 1 byte uft
				{
					m_buf[m_count++] = (byte)(charAt);
				}
				else if (charAt > 0x07FF) //these chars [2048, MAX] take 3 bytes utf
				{
					// For example, U+20AC gives 0xE0|0x2 = 0xE2, 0x80|0x02 = 0x82 and 0x80|0x2C =
					// 0xAC.
					m_buf[m_count++] = (byte)(0xE0 | ((charAt >> 12) & 0x0F));
					m_buf[m_count++] = (byte)(0x80 | ((charAt >> 6) & 0x3F));
					m_buf[m_count++] = (byte)(0x80 | (charAt & 0x3F));
				}
				else //these chars [128-2048] take 2 bytes utf
				{
					// For example, U+00E9 gives 0xC0|0x3 = 0xC3 and 0x80|0x29 = 0xA9.
					m_buf[m_count++] = (byte)(0xC0 | ((charAt >> 6) & 0x1F));
					m_buf[m_count++] = (byte)(0x80 | (charAt & 0x3F));
				}

			}

		}

		// read from message buffer
		private string readUTF()
		{
			int utflen = 0;
			utflen = readIntInternal();
			// The length is checked against the bytes left before any allocation. A negative or
			// too-long length is an end-of-stream error.
			if (utflen < 0 || utflen > m_count - m_readCounter)
			{
				throw new MessageEOFException("end of stream");
			}

			// Each character takes at least one byte, so utflen characters is enough room. The
			// string is cut to chararr_count at the end.
			char[] chararr = new char[utflen];
			int count = 0, chararr_count = 0;
			// count tracks encoded bytes consumed against utflen, and chararr_count tracks
			// characters produced.
			while (count < utflen)
			{

				int c = readByteInternal() & 0xFF;

				// The high nibble of the lead byte sets the sequence length: 0-7 is one byte,
				// 12-13 is two bytes, and 14 is three bytes. Continuation bytes (8-11) or nibble
				// 15 in the lead position are rejected.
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
						/* 0xxxxxxx*/
						{
							count++;
							chararr[chararr_count++] = (char)c;
							break;
						}

					case 12:
					case 13: //* 110x xxxx 10xx xxxx */ 
						{
							count += 2;
							if (count > utflen)
							{
								throw new FormatException("UTF DATA FORMAT EXCEPTION");
							}
							int c2 = readByteInternal() & 0xFF;
							if ((c2 & 0xC0) != 0x80)
							{
								throw new FormatException("UTF DATA FORMAT EXCEPTION");
							}
							// For example, C3 A9 gives (0x03 << 6) | 0x29 = 0xE9.
							chararr[chararr_count++] = (char)(((c & 0x1F) << 6) | (c2 & 0x3F));
							break;
						}

					case 14:
						// * 1110 xxxx 10xx xxxx 10xx xxxx */
						{
							count += 3;
							if (count > utflen)
							{
								throw new FormatException("UTF DATA FORMAT EXCEPTION");
							}
							int c2 = readByteInternal() & 0xFF;
							int c3 = readByteInternal() & 0xFF;
							if (((c2 & 0xC0) != 0x80) || ((c3 & 0xC0) != 0x80))
							{
								throw new FormatException("UTF DATA FORMAT EXCEPTION");
							}
							// For example, E2 82 AC gives (0x2 << 12) | (0x02 << 6) | 0x2C =
							// 0x20AC.
							chararr[chararr_count++] = (char)(((c & 0x0F) << 12) | ((c2 & 0x3F) << 6) | ((c3 & 0x3F) << 0));
							break;
						}
					default:
						/**
						 * 10xx xxxx, 1111 xxxx
						 */
						throw new FormatException("UTF DATA FORMAT EXCEPTION");
				}
			}

			return new string(chararr, 0, chararr_count);
		}

		/**
		* Read a int from the streamMessage
		* @return int value from stream
		* @throws JMSException 
		*/
		public int readInt()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("MSG_BODY_WRITE_ONLY");
			}
			// Byte and short tags are widened to int. A numeric string goes through
			// Convert.ToInt32 and takes the same rewind-on-failure path as the other accessors.
			switch (getType())
			{
				case TYPE_INT:
					return readIntInternal();
				case TYPE_BYTE:
					return readByteInternal();
				case TYPE_SHORT:
					return readShortInternal();
				case TYPE_STRING:
					string s = null;
					int sLen = -1;

					try
					{
						sLen = readIntInternal();
					}
					catch (System.IO.EndOfStreamException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					m_readCounter -= INT_SIZE;//reset for reads again.
					try
					{
						s = readUTF();
					}
					catch (System.IO.IOException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					int retVal = 0;
					try
					{
						retVal = Convert.ToInt32(s);
					}
					catch (System.Exception e)
					{
						m_readCounter -= sLen + 4;
						m_type = TYPE_STRING;
						throw JMSExceptionUtil.createJMSException(e);
					}
					clearType();
					return retVal;
				default:
					throw new MessageFormatException("");
			}
		}

		private long readLongInternal()
		{
			try
			{
				ensureReadAt(m_readCounter, LONG_SIZE);
			}
			catch (System.IO.IOException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			long readValue = 0;
			// Each byte is masked and widened to long before shifting, so the shifts up to 56 act
			// on a 64-bit value.
			readValue |= (long)(m_buf[m_readCounter++] & 0xFF) << 56;
			readValue |= (long)(m_buf[m_readCounter++] & 0xFF) << 48;
			readValue |= (long)(m_buf[m_readCounter++] & 0xFF) << 40;
			readValue |= (long)(m_buf[m_readCounter++] & 0xFF) << 32;
			readValue |= (long)(m_buf[m_readCounter++] & 0xFF) << 24;
			readValue |= (long)(m_buf[m_readCounter++] & 0xFF) << 16;
			readValue |= (long)(m_buf[m_readCounter++] & 0xFF) << 8;
			readValue |= (long)(m_buf[m_readCounter++] & 0xFF);

			clearType();
			return readValue;
		}

		/**
		* Read a long from the streamMessage.
		* @return long value from stream.
		* @throws JMSException 
		*/
		public long readLong()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			// Accepts any narrower integer tag or a numeric string, but not float or double.
			switch (getType())
			{
				case TYPE_LONG:
					return readLongInternal();
				case TYPE_BYTE:
					return readByteInternal();
				case TYPE_SHORT:
					return readShortInternal();
				case TYPE_INT:
					return readIntInternal();

				case TYPE_STRING:
					string s = null;
					int sLen = -1;
					try
					{
						sLen = readIntInternal();
					}
					catch (System.IO.EndOfStreamException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					m_readCounter -= 4;	/* reset for reads again*/

					try
					{
						s = readUTF();
					}
					catch (System.IO.IOException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}
					long retVal = 0;
					try
					{
						retVal = Convert.ToInt64(s);
					}
					catch (System.Exception e)
					{
						m_readCounter -= sLen + 4;
						m_type = TYPE_STRING;
						throw JMSExceptionUtil.createJMSException(e);
					}
					clearType();
					return retVal;
				default:
					throw new MessageFormatException("");
			}
		}

		private float readFloatInternal()
		{
			// The four stored bytes are the float's IEEE bit pattern. GetBytes and ToSingle use
			// the same machine byte order, so the int is reinterpreted without any change of
			// value.
			var readValueInt = readIntInternal();
			byte[] barr = BitConverter.GetBytes(readValueInt);
			var readValue = BitConverter.ToSingle(barr, 0);
			clearType();
			return readValue;
		}

		/**
		* Read a float from the streamMessage.
		* @return float value from stream.
		* @throws JMSException 
		*/
		public float readFloat()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			switch (getType())
			{
				case TYPE_FLOAT:
					return readFloatInternal();
				case TYPE_STRING:
					// Same peek, read and rewind scheme as the integer accessors, with the length
					// kept in utflen for the rewind.
					string s = null;
					int utflen = -1;
					try
					{
						utflen = readIntInternal();
					}
					catch (System.IO.EndOfStreamException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}

					m_readCounter -= INT_SIZE;/* reset for reads again*/

					try
					{
						s = readUTF();
					}
					catch (System.IO.IOException e)
					{

						throw JMSExceptionUtil.createJMSException(e);
					}

					float retVal = 0;
					try
					{
						retVal = Convert.ToSingle(s);
					}
					catch (System.Exception e)
					{
						m_readCounter -= utflen + INT_SIZE;
						m_type = TYPE_STRING;
						throw JMSExceptionUtil.createJMSException(e);
					}
					clearType();
					return retVal;

				default:
					throw new MessageFormatException("");
			}
		}

		private double readDoubleInternal()
		{
			// The stored 8 bytes are the double's bit pattern, turned back into a double by
			// Int64BitsToDouble.
			var readValue = BitConverter.Int64BitsToDouble(readLongInternal());
			clearType();
			return readValue;
		}

		/**
		* Read a double from the streamMessage.
		* @return double value from stream.
		* @throws JMSException 
		*/
		public double readDouble()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			// A stored float is widened to double, while integer tags are rejected here.
			switch (getType())
			{
				case TYPE_DOUBLE:
					return readDoubleInternal();
				case TYPE_FLOAT:
					return readFloatInternal();
				case TYPE_STRING:
					string s = null;
					int utflen = -1;
					try
					{
						utflen = readIntInternal();
					}
					catch (System.IO.EndOfStreamException e)
					{
						throw JMSExceptionUtil.createJMSException(e);
					}

					m_readCounter -= INT_SIZE;/* reset for reads again*/

					try
					{
						s = readUTF();
					}
					catch (System.IO.IOException e)
					{

						throw JMSExceptionUtil.createJMSException(e);
					}

					double retVal = 0;
					try
					{
						retVal = Convert.ToDouble(s);
					}
					catch (System.Exception e)
					{
						m_readCounter -= utflen + INT_SIZE;
						m_type = TYPE_STRING;
						throw JMSExceptionUtil.createJMSException(e);
					}
					clearType();
					return retVal;
				default:
					throw new MessageFormatException("");
			}
		}

		/**This method reads all types of data and converts it to a String value.
		* @return String value representation of the stored data.
		* @throws JMSException 
		*/
		public string readString()
		{
			// Every stored type is accepted and formatted with Convert.ToString, and a stored null
			// returns null.
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			switch (getType())
			{
				case TYPE_STRING:
					{
						var st = readUTF();
						clearType();
						return st;
					}

				case TYPE_BOOLEAN:
					// The tag has already been consumed by getType, so clearing it before the
					// internal read only resets the cache. The payload read still starts at the
					// right position.
					clearType();
					var readValueBool = readBooleanInternal();
					var strbool = Convert.ToString(readValueBool);
					return strbool;

				case TYPE_BYTE:
					clearType();
					var b = readByteInternal();
					var strbyte = Convert.ToString(b);
					return strbyte;

				case TYPE_CHAR:
					clearType();
					var c = readCharInternal();
					var strchar = Convert.ToString(c);
					return strchar;

				case TYPE_DOUBLE:
					clearType();
					var d = readDoubleInternal();
					var strdouble = Convert.ToString(d);
					return strdouble;

				case TYPE_FLOAT:
					clearType();
					var f = readFloatInternal();
					var strfloat = Convert.ToString(f);
					return strfloat;

				case TYPE_INT:
					clearType();
					var i = readIntInternal();
					var strint = Convert.ToString(i);
					return strint;

				case TYPE_LONG:
					clearType();
					var l = readLongInternal();
					var strlong = Convert.ToString(l);
					return strlong;

				case TYPE_SHORT:
					clearType();
					var s = readShortInternal();
					var strshort = Convert.ToString(s);
					return strshort;

				case TYPE_NULL:
					clearType();
					return null;

				default:
					throw new MessageFormatException("");

			}
		}

		/**
		* This method reads all types of data and converts it to an Object.
		* @return Object representation of the stored data.
		* @throws JMSException 
		*/
		public Object readObject()
		{
			if (!m_bodyReadOnly)
			{
				throw new MessageNotReadableException("");
			}
			// Returns the stored value boxed as its own type. Byte arrays come back as a new
			// array, and a stored null returns null.
			switch (getType())
			{
				case TYPE_BOOLEAN:
					clearType();
					var b = readBooleanInternal();
					return b;
				case TYPE_BYTE:
					clearType();
					var by = readByteInternal();
					return by;

				case TYPE_BYTES:
				// byte[] msg
					clearType();
					// The array length is checked against the bytes left before allocating, so a
					// corrupt length fails as end of stream.
					var value = readIntInternal();
					if (value < 0 || value > m_count - m_readCounter)
					{
						throw new MessageEOFException("end of stream");
					}
					byte[] arr = new byte[value];
					read(arr, 0, value);
					return arr;

				case TYPE_CHAR:
					clearType();
					var c = readCharInternal();
					return c;

				case TYPE_DOUBLE:
					clearType();
					var d = readDoubleInternal();
					return d;

				case TYPE_FLOAT:
					clearType();
					var f = readFloatInternal();
					return f;

				case TYPE_INT:
					clearType();
					var i = readIntInternal();
					return i;

				case TYPE_LONG:
					clearType();
					var l = readLongInternal();
					return l;

				case TYPE_SHORT:
					clearType();
					var s = readShortInternal();
					return s;

				case TYPE_STRING:
					clearType();
					var st = readUTF();
					return st;

				case TYPE_NULL:
					clearType();
					return null;
				default:
					// Unlike the typed readers, an unknown tag here is reported as an IOException.
					throw new System.IO.IOException("Unexpected type code found in stream");

			}
		}

		/// <summary>
		/// Grows the buffer to twice its size, or to the exact need if that is larger, and keeps
		/// the first m_count bytes. For example, with 512 bytes and m_count 500, a need of 20 grows
		/// it to 1024, while a need of 2000 grows it to 2500.
		/// </summary>
		private void checkSpaceAndResize(int len)
		{
			int currlen = m_buf.Length;
			int reqlen = m_count + len;
			if (currlen < reqlen)
			{
				byte[] old = m_buf;
				int newlen = currlen * 2;
				if (newlen < reqlen)
				{
					newlen = reqlen;
				}
				m_buf = new byte[newlen];
				Array.Copy(old, 0, m_buf, 0, m_count);
			}
		}

		private void write(byte val)
		{
			checkSpaceAndResize(BYTE_SIZE);

			m_buf[m_count++] = val;
		}

		private void write(byte[] buf, int index, int length)
		{
			checkSpaceAndResize(length);

			// Copies buf[index, index + length) after reserving room for all of it.
			for (int i = index; i < index + length; i++)
			{
				m_buf[m_count++] = buf[i];
			}
		}

		private void write(short val)
		{
			checkSpaceAndResize(SHORT_SIZE);

			// Writes high byte first, matching readShortInternal.
			m_buf[m_count++] = (byte)((val >> 8) & 0xFF);
			m_buf[m_count++] = (byte)((val) & 0xFF);
		}

		private void write(short[] valArray)
		{
			checkSpaceAndResize(SHORT_SIZE * valArray.Length);

			for (int i = 0; i < valArray.Length; i++)
			{
				m_buf[m_count++] = (byte)((valArray[i] >> 8) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i]) & 0xFF);
			}
		}

		private void write(int val)
		{
			checkSpaceAndResize(INT_SIZE);

			// Big-endian order, matching readIntInternal, so 258 becomes 00 00 01 02.
			m_buf[m_count++] = (byte)((val >> 24) & 0xFF);
			m_buf[m_count++] = (byte)((val >> 16) & 0xFF);
			m_buf[m_count++] = (byte)((val >> 8) & 0xFF);
			m_buf[m_count++] = (byte)((val) & 0xFF);
		}

		private void write(int[] valArray)
		{
			checkSpaceAndResize(INT_SIZE * valArray.Length);

			for (int i = 0; i < valArray.Length; i++)
			{
				m_buf[m_count++] = (byte)((valArray[i] >> 24) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i] >> 16) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i] >> 8) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i]) & 0xFF);
			}
		}

		private void write(long val)
		{
			checkSpaceAndResize(LONG_SIZE);

			// Eight bytes, most significant first, matching readLongInternal.
			m_buf[m_count++] = (byte)UtilSupport.URShift(val, 56);
			m_buf[m_count++] = (byte)UtilSupport.URShift(val, 48);
			m_buf[m_count++] = (byte)UtilSupport.URShift(val, 40);
			m_buf[m_count++] = (byte)UtilSupport.URShift(val, 32);
			m_buf[m_count++] = (byte)UtilSupport.URShift(val, 24);
			m_buf[m_count++] = (byte)UtilSupport.URShift(val, 16);
			m_buf[m_count++] = (byte)UtilSupport.URShift(val, 8);
			m_buf[m_count++] = (byte)((val) & 0xFF);
		}

		private void write(long[] valArray)
		{
			checkSpaceAndResize(LONG_SIZE * valArray.Length);

			for (int i = 0; i < valArray.Length; i++)
			{
				m_buf[m_count++] = (byte)((valArray[i] >> 56) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i] >> 48) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i] >> 40) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i] >> 32) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i] >> 24) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i] >> 16) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i] >> 8) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i]) & 0xFF);
			}
		}

		private void write(char val)
		{
			checkSpaceAndResize(CHAR_SIZE);
			m_buf[m_count++] = (byte)((val >> 8) & 0xFF);
			m_buf[m_count++] = (byte)((val) & 0xFF);
		}

		private void write(char[] valArray)
		{
			checkSpaceAndResize(CHAR_SIZE * valArray.Length);

			for (int i = 0; i < valArray.Length; i++)
			{
				m_buf[m_count++] = (byte)((valArray[i] >> 8) & 0xFF);
				m_buf[m_count++] = (byte)((valArray[i]) & 0xFF);
			}
		}

		/// <summary>
		/// Stores the float's IEEE bit pattern as a big-endian int, which readFloatInternal
		/// reverses.
		/// </summary>
		private void write(float val)
		{
			byte[] barr = BitConverter.GetBytes(val);
			var convert = BitConverter.ToInt32(barr, 0);
			write(convert);
		}

		/// <summary>
		/// Each element goes through write(int), which reserves its own space.
		/// </summary>
		private void write(float[] valArray)
		{
			for (int i = 0; i < valArray.Length; i++)
			{
				byte[] barr = BitConverter.GetBytes(valArray[i]);
				var convert = BitConverter.ToInt32(barr, 0);
				write(convert);
			}
		}

		private void write(double val)
		{
			// Stores the double's bit pattern through write(long).
			long convert = BitConverter.DoubleToInt64Bits((double)val);
			write(convert);
		}

		private void write(double[] valArray)
		{
			for (int i = 0; i < valArray.Length; i++)
			{
				long convert = BitConverter.DoubleToInt64Bits(valArray[i]);
				write(convert);
			}
		}

		/// <summary>
		/// Appends the bytes returned by StringUtil.stringToUTF at m_count.
		/// </summary>
		private void write(string val)
		{
			byte[] buff = StringUtil.stringToUTF(val);
			for (int i = 0; i < buff.Length; i++)
			{
				m_buf[m_count++] = buff[i];
			}
		}

		/**
			* Write a boolen to the stream message/
			* The value is written onto the stream as a boolean.
			* @param bool writeValue 
			* @throws JMSException 
			*/
		public void writeBoolean(bool writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			// Every value is a tag byte followed by its payload, and the boolean payload is one
			// byte, 1 or 0.
			write((byte)TYPE_BOOLEAN);
			if (writeValue)
			{
				write((byte)1);
			}
			else
			{
				write((byte)0);
			}
		}

		/**
		* Writes a byte value to the stream message.
		* The value is written as a byte.
		* @param byte Value to be written.
		* @throws JMSException
		*/
		public void writeByte(byte byteValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			write((byte)TYPE_BYTE);
			write(byteValue);
		}

		/**
		* Writes a short to the StreamMessage
		* The value is written onto the stream as a short.
		* @param short shortValue
		* @throws JMSException
		*/
		public void writeShort(short shortValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			write((byte)TYPE_SHORT);
			write(shortValue);
		}

		/**
		* Writes a char to the stream message.
		* The value is written onto the stream as a char.
		* @param char charValue
		* @throws JMSException
		*/
		public void writeChar(char charValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			write((byte)TYPE_CHAR);
			write(charValue);
		}

		/**
		* Writes a int to the stream message.
		* The value is written onto the stream as a int.
		* @param int value to be written
		* @throws JMSException
		*/
		public void writeInt(int intValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			write((byte)TYPE_INT);
			write(intValue);
		}

		/**
		* Writes a long to the stream message.
		* The value is written onto the stream as a long.
		* @param long value to be written
		* @throws JMSException
		*/
		public void writeLong(long longValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			write((byte)TYPE_LONG);
			write(longValue);
		}

		/**
		* Writes a float to the Stream message.
		* The value is written onto the stream as a float.
		* @param float value to be written
		* @throws JMSException
		*/
		public void writeFloat(float floatValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			write((byte)TYPE_FLOAT);
			write(floatValue);
		}

		/**
		* Write a double to the Stream message.
		* The value is written onto the stream as a double
		* @param double valued 
		* @throws JMSException
		*/
		public void writeDouble(double doubleValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			write((byte)TYPE_DOUBLE);
			write(doubleValue);
		}

		/**
		* Write a string to the StreamMessage.
		* The value is written onto the stream as a string
		* @param String value
		* @throws JMSException
		*/
		public void writeString(string strValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			// A null string is stored as a lone TYPE_NULL tag, through writeObject, not as an
			// empty string.
			if (strValue != null)
			{
				write((byte)TYPE_STRING);
				writeUTF(strValue);
			}
			else
			{
				writeObject(strValue);
			}
		}

		/**
		* Write a Byte[] to the StreamMessage.
		* The value is written onto the stream as a byte array.
		* @param Byte[]

		* @throws JMSException
		*/
		public void writeBytes(byte[] byteArrayValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			// Stored as the tag, a 4-byte length, and the raw bytes. A null array becomes a
			// TYPE_NULL tag.
			if (byteArrayValue != null)
			{
				write((byte)TYPE_BYTES);
				write(byteArrayValue.Length);
				write(byteArrayValue, 0, byteArrayValue.Length);
			}
			else
			{
				writeObject(byteArrayValue);
			}
		}

		/**
		* Write a Byte[] to the StreamMessage
		* The value is written onto the stream as a byte arry.
		* @param Byte[] buffer for storing the byte value
		* @param int the inital offset within the value
		* @param int the number of bytes to be used
		* @throws JMSException
		*/
		public void writeBytes(byte[] byteArrayValue, int offset, int length)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			if (byteArrayValue != null)
			{
				write((byte)TYPE_BYTES);
				// The length prefix is the slice length, so a reader gets only the bytes from
				// offset to offset plus length.
				write(length);
				write(byteArrayValue, offset, length);
			}
			else
			{
				writeObject(byteArrayValue);
			}
		}

		/**
		* Write an object to the Stream Message
		* @param Object writeValue
		* @throws JMSException
		*/
		public void writeObject(Object writeValue)
		{
			if (m_bodyReadOnly)
			{
				throw new MessageNotWriteableException("");
			}
			// Dispatches on the boxed runtime type to the matching typed writer. Types not listed,
			// such as decimal, raise MessageFormatException, and null writes a TYPE_NULL tag.
			if (writeValue != null)
			{
				if (writeValue is bool)
				{
					writeBoolean((bool)writeValue);
				}
				else if (writeValue is byte)
				{
					writeByte((byte)writeValue);
				}
				else if (writeValue is byte[])
				{
					writeBytes((byte[])writeValue);
				}
				else if (writeValue is char)
				{
					writeChar((char)writeValue);
				}
				else if (writeValue is double)
				{
					writeDouble((double)writeValue);
				}
				else if (writeValue is float)
				{
					writeFloat((float)writeValue);
				}
				else if (writeValue is int)
				{
					writeInt((int)writeValue);
				}
				else if (writeValue is long)
				{
					writeLong((long)writeValue);
				}
				else if (writeValue is short)
				{
					writeShort((short)writeValue);
				}
				else if (writeValue is string)
				{
					writeString((string)writeValue);
				}
				else
				{
					throw new MessageFormatException("");
				}
			}
			else
			{
				writeNull();
			}
		}

		/// <summary>
		/// Writes only the tag, because a null value has no payload.
		/// </summary>
		private void writeNull()
		{
			write((byte)TYPE_NULL);
		}

		/**
		* Puts the message body in read-only mode and repositions the stream to the beginning.
		*/

		public void reset()
		{
			// Switches the message to reading: writes are refused from now on, and reading starts
			// again from the first tag.
			m_bodyReadOnly = true;
			m_propertiesReadOnly = true;

			m_readCounter = 0;
			return;
		}

		/// <summary>
		/// Measures the body by encoding the message into a fresh Mgram and taking its raw body
		/// length. The result is cached until the base class flag is set again.
		/// </summary>
		public override int getBodySize()
		{
			if (m_bodySizeNotSet)
			{
				//Needed to calculate bodySize

				IMgram msg = MgramFactory.getMgramFactory().createMgram(true);

				convertToMgram(msg);

				m_bodySize = msg.getRawBody().Length;
				m_bodySizeNotSet = false;
			}
			return m_bodySize;
		}

		/// <summary>
		/// Replaces the data with a fresh empty BUF_SIZE buffer after the base class clears its
		/// part.
		/// </summary>
		public override void clearBody()
		{
			base.clearBody();
			m_buf = null;
			m_buf = new byte[BUF_SIZE];
			m_count = 0;
		}
	}


}
