/*
 * Reads typed values from an MGram payload's raw body buffer, captured once at construction. Each
 * value type has an "At" form that reads at an absolute offset without moving anything, and a
 * sequential form that calls it at the cursor m_cRead and then advances the cursor by the bytes
 * consumed. Multi-byte numbers are big-endian, strings carry a four- or two-byte byte-count prefix
 * before their encoded bytes, and objects are deserialized with BinaryFormatter over a
 * MemoryStream on the same buffer. Bounds are checked against m_count; most reads past it throw
 * EndOfStreamException, while Read() returns -1 and the bulk Read clamps.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;

namespace Welrano.Client.Mgram.V26
{
	/// <summary>
	/// DefaultPayloadInputWrapper wrap the payload of an MGram. All data are accessed directly
	/// to improve the efficiency, therefore, it not only needs the knowledge of payload
	/// object structure, it is also tied closely with the Message (input MGram).
    /// <p>
	/// A warning is that, since this is returned by Message.getPayload, programmers are
	/// expected to not change the position, mark, or length of the DefaultPayloadInputWrapper's
	/// buffer in any way.
    /// </p>
	/// </summary>
    public class DefaultPayloadInputWrapper : ISonicDataInput
	{
        private DefaultPayload m_pay;
        private System.IO.MemoryStream m_bais;
        private System.IO.BinaryReader m_ois;
		private System.IO.BinaryReader m_dis;
		/// <summary>
		/// Body buffer taken from the payload at construction; it may be null, and every read goes
		/// straight to it.
		/// </summary>
		private byte[] m_data;
		/// <summary>
		/// Length of m_data, or 0 when there is no buffer; every bounds check compares against it.
		/// </summary>
		private int m_count;
		/// <summary>
		/// Moved only by the sequential reads, gotoByte and skip; the At reads never change it.
		/// </summary>
		private int m_cRead;          /* current read */
        /// <summary>
        /// Built lazily over m_data by the object-reading methods and kept for later calls.
        /// </summary>
        [field:NonSerialized]
		private System.IO.MemoryStream bistream;
        [field:NonSerialized]
		private System.IO.BinaryReader oistream;
        
		public DefaultPayloadInputWrapper(DefaultPayload pay) 
        {
			m_pay = pay;
			m_data = null;
			m_count = 0;
			m_cRead = 0;

			// With a null buffer m_count stays 0, so every checked read throws
			// EndOfStreamException and Read() returns -1.
			m_data = m_pay.getRawBodyBuffer();
			if (m_data != null)
				m_count = m_data.Length;
		}


		public void ReadFully(byte[] b) 
        {
			ReadFullyAt(m_cRead, b);
			// The cursor moves only after the copy succeeds, so a failed read leaves it where it
			// was.
			m_cRead += b.Length;
		}


		public virtual void ReadFullyAt(int pos, byte[] b)
        {
			// ensureReadAt compares the end of the range against m_count: with m_count 10, reading
			// 4 bytes at 8 needs 12 and throws.
			ensureReadAt(pos, b.Length);
			Array.Copy(m_data, pos, b, 0, b.Length);
		}


		/// <exception cref="System.NullReferenceException"></exception>
		/// <exception cref="System.IndexOutOfRangeException"></exception>
		public void ReadFully(byte[] b, int off, int len)
        {
			ReadFullyAt(m_cRead, b, off, len);
			m_cRead += len;
		}


		/// <exception cref="System.NullReferenceException"></exception>
		/// <exception cref="System.IndexOutOfRangeException"></exception>
		public virtual void ReadFullyAt(int pos, byte[] b, int off, int len) 
        {
			// Destination checks come before the buffer bounds check, so a bad destination fails
			// without reading anything.
			if (b == null)
            {
				throw new System.NullReferenceException();
            }
			if (off < 0 || len < 0 || off + len > b.Length)
            {
				throw new System.IndexOutOfRangeException();
            }

            ensureReadAt(pos, len);
            Array.Copy(m_data, pos, b, off, len);
		}


		/// <summary>
		/// Similar to java.io.RandomAccessFile#seek. Locate to the arbitrary byte of the buffer
		/// from beginning.
		/// </summary>
		/// <exception cref="System.IO.EndOfStreamException">
		/// if goes beyond the length of the buffer.
		/// </exception>
		public virtual void gotoByte(int offset) 
        {
			// Valid offsets run from 0 to cap() - 1; with a 16-byte buffer, 16 throws even though
			// it is the end position.
			if (offset >= 0 && offset < this.cap()) 
            {
				m_cRead = offset;
			} 
            else 
            {
				throw new System.IO.EndOfStreamException("" + this.cap());
			}
		}


		public virtual bool ReadBoolean() 
        {
			bool result = ReadBooleanAt(m_cRead);
			m_cRead++;
			return result;
		}


		public virtual bool ReadBooleanAt(int pos) 
        {
			ensureReadAt(pos, 1);
			byte ch = m_data[pos];
            // Only the byte 0x01 reads as true; 0x00, 0x02 or any other value reads as false.
            if (ch != 0x01)
                return false;
            
            return true;
		}


		public virtual byte ReadByte()
        {
			ensureRead(1);
			return m_data[m_cRead ++];
		}


		public virtual byte ReadByteAt(int pos)
        {
			ensureReadAt(pos, 1);
			return m_data[pos];
		}


		/// <summary>
		/// The unsigned equivalents of ReadByte.
		/// </summary>
		public virtual byte ReadUnsignedByte()
        {
			return (byte)((int) ReadByte() & 0xff);
		}


		public virtual int ReadUnsignedByteAt(int pos)
        {
			// Returns the byte as an int in the range 0 to 255.
			return (int) ReadByteAt(pos) & 0xff;
		}


		public virtual short ReadInt16()
        {
			short v = ReadShortAt(m_cRead);
			m_cRead += 2;
			return v;
		}


		public virtual short ReadShortAt(int pos)
        {
			ensureReadAt(pos, 2);
			// Big-endian: bytes 0x12 0x34 give 0x1234.
			return (short)((m_data[pos++] << 8)
					| (m_data[pos++] & 0xff));
		}

		public virtual ushort ReadUInt16()
        {
            // Reinterprets the signed value: bytes 0xFF 0xFE read as -2 and come back as 65534.
            return ((ushort)((int)ReadInt16() & 0xffff));
		}


		public virtual int ReadUnsignedShortAt(int pos)
        {
            return ((int)ReadShortAt(pos) & 0xffff);
        }

		public virtual char ReadChar()
        {
			char result = ReadCharAt(m_cRead);
			m_cRead += 2;
			return result;
		}


		public virtual char ReadCharAt(int pos)
        {
			ensureReadAt(pos, 2);
			return (char)((m_data[pos++] << 8)
					| (m_data[pos++] & 0xff));
		}


		public virtual int ReadInt32()
        {
			int v = ReadIntAt(m_cRead);
			m_cRead += 4;
			return v;
		}


		public virtual int ReadIntAt(int pos)
        {
			ensureReadAt(pos, 4);
			// Big-endian: bytes 00 00 01 02 give 258; the first byte lands in the sign bit, so a
			// leading 0xFF gives a negative number.
			return (m_data[pos++] << 24) + ((m_data[pos++] & 0xff) << 16) +
					((m_data[pos++] & 0xff) << 8) + (m_data[pos++] & 0xff);
		}


		public virtual long ReadInt64()
        {
			long v = ReadLongAt(m_cRead);
			m_cRead += 8;
			return v;
		}


		public virtual long ReadLongAt(int pos)
        {
			ensureReadAt(pos, 8);
			// Eight bytes, most significant first; each is widened to long before shifting so no
			// shift wraps at 32 bits.
			return (((m_data[pos++] & 0xffL) << 56) | ((m_data[pos++] & 0xffL) << 48) | ((m_data[pos++] & 0xffL) << 40) | ((m_data[pos++] & 0xffL) << 32) | ((m_data[pos++] & 0xffL) << 24) | ((m_data[pos++] & 0xffL) << 16) | ((m_data[pos++] & 0xffL) << 8) | (m_data[pos++] & 0xffL));
		}

		public virtual float ReadSingle()
        {
			int v = ReadInt32();
            // GetBytes and ToSingle both use the machine's byte order, so the bit pattern passes
            // through unchanged: 0x3F800000 gives 1.0f.
            byte[] bytes = BitConverter.GetBytes(v);
            float value = BitConverter.ToSingle(bytes, 0);
			return value;
		}


		public virtual float ReadFloatAt(int pos)
        {
			int v = ReadIntAt(pos);
            byte[] bytes = BitConverter.GetBytes(v);
            float value = BitConverter.ToSingle(bytes, 0);
			return value;
		}


		public virtual double ReadDouble()
        {
			long v = ReadInt64();
            // Reinterprets the 64 bits as an IEEE double: 0x3FF0000000000000 gives 1.0.
            double value = BitConverter.Int64BitsToDouble(v);
			return value;
		}


		public virtual double ReadDoubleAt(int pos)
        {
			long v = ReadLongAt(pos);
            double value = BitConverter.Int64BitsToDouble(v);
			return value;
		}


		public string  ReadUTF() 
        {
			string result = ReadUTFAt(m_cRead);
			// The prefix counts encoded bytes, not characters, and is reread at the old cursor:
			// "héllo" has prefix 6, so the cursor moves 10 while the string has 5 chars.
			m_cRead += this.lengthUTFAt(m_cRead) + 4;
			return result;
		}


		public virtual string ReadShortUTF() 
        {
			string result = ReadShortUTFAt(m_cRead);
			m_cRead += this.lengthShortUTFAt(m_cRead) + 2;
			return result;
		}


		public virtual byte ReadUTFToByte()
        {
			// Parses the text as a decimal byte; text that isn't a number from 0 to 255 throws
			// before the cursor moves.
			byte v = System.Byte.Parse(ReadUTFAt(m_cRead));
			m_cRead += this.lengthUTFAt(m_cRead) + 4;
			return v;
		}


		public virtual string ReadUTFAt(int pos) 
        {
			return ReadUTFAt(pos, false);
		}


		private string ReadShortUTFAt(int pos) 
        {
			return ReadUTFAt(pos, true);
		}


        /// <summary>
        /// Decodes the numbytes bytes after the prefix as one-, two- or three-byte sequences; the
        /// char array is sized to numbytes because each char uses at least one byte.
        /// </summary>
        private string ReadUTFAt(int pos, bool shortString)
        {
            int numbytes = 0;

            if (shortString)
                numbytes = ReadShortAt(pos);
            else            
                numbytes = ReadIntAt(pos);

            pos += shortString ? 2 : 4;
            char[] chars = new char[numbytes];
            int chararr_count = 0, c, char2, char3;

            int count = 0;
            while (count < numbytes)
            {
                c = ((int)ReadByteAt(pos++) & 0xff);
                // Lead bytes whose top four bits are 8 to 11 or 15 fall to the default case and
                // throw IOException, as do continuation bytes not shaped 10xxxxxx.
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
                        chars[chararr_count++] = (char)c;
                        break;
                    case 12:
                    case 13:
                        // 110x xxxx   10xx xxxx
                        count += 2;
                        // A sequence that would run past numbytes throws before its trailing bytes
                        // are read.
                        if (count > numbytes)
                            throw new System.IO.IOException();
                        char2 = (int)ReadByteAt(pos++) & 0xff;
                        if ((char2 & 0xC0) != 0x80)
                            throw new System.IO.IOException();
                        // Example: 0xC3 0xA9 gives (0x03 << 6) | 0x29 = 0xE9, which is é.
                        chars[chararr_count++] = (char)(((c & 0x1F) << 6) | (char2 & 0x3F));
                        break;
                    case 14:
                        // 1110 xxxx  10xx xxxx  10xx xxxx
                        count += 3;
                        if (count > numbytes)
                            throw new System.IO.IOException();
                        char2 = (int)ReadByteAt(pos++) & 0xff;
                        char3 = (int)ReadByteAt(pos++) & 0xff;
                        if (((char2 & 0xC0) != 0x80) || ((char3 & 0xC0) != 0x80))
                            throw new System.IO.IOException();
                        chars[chararr_count++] = (char)(((c & 0x0F) << 12) | ((char2 & 0x3F) << 6) |
                                                        (char3 & 0x3F));
                        break;
                    default:
                        throw new System.IO.IOException();
                }
            }
            // The number of chars produced may be less than utflen
            return new string(chars, 0, chararr_count);
        }


		public virtual int lengthUTF()
        {
			return lengthUTFAt(m_cRead);
		}


		/// <summary>
		/// Returns the prefix, the encoded byte count, without reading the text.
		/// </summary>
		public virtual int lengthUTFAt(int pos)
        {
			return ReadIntAt(pos);
		}


		public virtual short lengthShortUTFAt(int pos)
        {
			return ReadShortAt(pos);
		}


		private int ReadAt(int pos)
        {
			if (m_data == null || pos >= m_count)
            {
				return - 1;
            }

            return m_data[pos];
		}


		public virtual int Read()
        {
			// At the end this returns -1 rather than throwing; otherwise the byte as 0 to 255.
			if (countUnread() < 1) 
            {
				return - 1;
			}

            return ReadByte();
		}


		/// <exception cref="System.NullReferenceException"></exception>
		public int Read(byte[] b, int offset, int len)
        {
			int result = ReadAt(m_cRead, b, offset, len);
			// The cursor moves by the count actually copied, which may be less than len.
			m_cRead += result;
			return result;
		}


		/// <exception cref="System.NullReferenceException"></exception>
		public virtual int ReadAt(int pos, byte[] b, int offset, int len)
        {
			// bulk read version
			int count = m_count - pos;
			// The count is the smallest of the bytes left, b.Length and len: with m_count 20, pos
			// 15, b.Length 8 and len 10, five bytes are copied.
			if (count > b.Length) 
            {
				count = b.Length;
            }
            if (count > len)
            {
				count = len;
            }

            Array.Copy(m_data, pos, b, offset, count);
			return count;
		}


		/// <summary>
		/// Read an Object from the input stream. This object is serialized to
		/// its byte-equivalent and is stored in the message. When read, this method
		/// expects it to be in the same object format as it started.
		/// </summary>
		/// <returns>
		/// A object representation of the stored byte array
		/// </returns>
		public object ReadObject() 
        {
			int num_bytes = 0;
			// The first call wraps m_data up to m_count and creates the reader; later calls reuse
			// both and reposition to the cursor.
			if (bistream == null && m_data != null) 
            {
				bistream = new MemoryStream(m_data, 0, m_count);
				bistream.Position = ByteArrayInputManager.manager.ResetMark(bistream);
                bistream.Seek(m_cRead, SeekOrigin.Current);

				long remaining_bytes = bistream.Length - bistream.Position;

				num_bytes = (int)remaining_bytes;
				oistream = new BinaryReader(bistream);
			} 
            else if (bistream != null && m_data != null) 
            {
                bistream.Position = ByteArrayInputManager.manager.ResetMark(bistream);
                bistream.Seek(m_cRead, SeekOrigin.Begin);

				long remaining_bytes = bistream.Length - bistream.Position;

				num_bytes = (int)remaining_bytes;
            }

            Object o = null;
            // With no buffer no reader exists, so null comes back and the cursor stays put.
            if (oistream != null)
            {
                o = Deserialize(oistream);

                long count = bistream.Length - bistream.Position;

                // The cursor advances by the bytes the formatter consumed: 100 bytes left before
                // and 70 after moves it by 30.
                m_cRead += num_bytes - (int)count;
            }

            return o;

		}


		/// <summary>
		/// Works like ReadObject, but creates a new reader on every call and measures consumption
		/// the same way.
		/// </summary>
		public virtual object ReadObjectMessage()
        {
			int num_bytes = 0;

			if (bistream == null) 
            {
				bistream = new MemoryStream(m_data);
            }

            object res = null;
            try 
            {
                bistream.Position = ByteArrayInputManager.manager.ResetMark(bistream);
                bistream.Seek(m_cRead, SeekOrigin.Begin);

                long remaining_bytes = bistream.Length - bistream.Position;

				num_bytes = (int)remaining_bytes;

                oistream = new BinaryReader(bistream);
				res = Deserialize(oistream);
			} 
            catch (Exception ce) 
            {
				throw ce;
			} 

            long count = bistream.Length - bistream.Position;

			m_cRead += num_bytes - (int)count;

			return res;
		}


		public long skip(long amount)
        {
			// A move that stays within 0 and m_count is taken as asked; a forward overshoot clamps
			// to the end and returns the distance moved, so with m_count 10 and cursor 8, skip(5)
			// lands at 10 and returns 2.
			if (m_cRead + amount <= m_count && m_cRead + amount >= 0)
            {
				m_cRead = (int) (m_cRead + amount);
			}
			else if (amount != 0)
            {
				amount = m_count - m_cRead;
				m_cRead = m_count;
			}

            return amount;
		}


		public virtual void Flush()
        {
		}

        private Object Deserialize(System.IO.BinaryReader binaryReader)
        {
            Object returnObject = null;
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                // The formatter reads from the reader's underlying stream and leaves its position
                // just after the object, which the callers use to measure what was consumed.
                returnObject = formatter.Deserialize(binaryReader.BaseStream);
            }
            catch (Exception e)
            {
                throw e;
            }
            return returnObject;
        }

        public int Read(byte[] data)
        {
            // The whole length is checked first, so the array is either filled completely or left
            // untouched with an exception.
            ensureRead(data.Length);
            int i;
            for (i = 0; i < data.Length; i++)
            {
                data[i] = m_data[m_cRead++];
            }
            return i;
        }

        public void Read(char[] data)
        {
            // Two bytes per char, most significant first, with the total checked up front.
            ensureRead(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (char)((m_data[m_cRead++] << 8)
                        | (m_data[m_cRead++] & 0xff));
            }
        }

        public void Read(short[] data)
        {
            ensureRead(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (short)((m_data[m_cRead++] << 8)
                        | (m_data[m_cRead++] & 0xff));
            }
        }

        public void Read(int[] data)
        {
            // Four bytes per element, big-endian as in ReadIntAt.
            ensureRead(data.Length * 4);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (m_data[m_cRead++] << 24)
                    + ((m_data[m_cRead++] & 0xff) << 16)
                    + ((m_data[m_cRead++] & 0xff) << 8)
                    + (m_data[m_cRead++] & 0xff);
            }
        }

        public void Read(long[] data)
        {
            // Eight bytes per element, big-endian as in ReadLongAt.
            ensureRead(data.Length * 8);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = ((m_data[m_cRead++] & 0xffL) << 56)
                    | ((m_data[m_cRead++] & 0xffL) << 48)
                    | ((m_data[m_cRead++] & 0xffL) << 40)
                    | ((m_data[m_cRead++] & 0xffL) << 32)
                    | ((m_data[m_cRead++] & 0xffL) << 24)
                    | ((m_data[m_cRead++] & 0xffL) << 16)
                    | ((m_data[m_cRead++] & 0xffL) << 8)
                    | (m_data[m_cRead++] & 0xffL);
            }
        }

		protected internal virtual void ensureRead(int len) 
        {
			// Checks against the bytes left after the cursor.
			if (countUnread() < len) 
            {
				throw new System.IO.EndOfStreamException();
			}
		}


		protected internal virtual void ensureReadAt(int pos, int len) 
        {
			// Checks an absolute range against m_count, ignoring the cursor.
			if (pos + len > m_count) 
            {
				throw new System.IO.EndOfStreamException();
			}
		}


		public virtual int cap() 
        {
			// cap and length both report the buffer size, 0 when there is none; gotoByte bounds
			// itself by cap.
			if (m_data == null) 
            {
				return 0;
			}
			return m_data.Length;
		}


		/// <summary>
		/// Similar to method of StringBuffer, disregarding position.
		/// </summary>
		/// <returns>
		/// a int.(Data length)
		/// </returns>
		public virtual int length() 
        {
			if (m_data == null) 
            {
				return 0;
			}
			return m_data.Length;
		}


		public virtual int count() 
        {
			return m_count;
		}


		public virtual int countUnread() 
        {
            // Bytes left after the cursor; available returns the same value.
            return (m_count - m_cRead);
        }
		
        public int available() 
        {
			return (countUnread());
        }

        public virtual string ReadString() 
        {
			// Same as ReadUTF, so strings read here use the four-byte prefix.
			return ReadUTF();
		}
	}
}
