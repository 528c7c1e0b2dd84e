/*
 * Decodes a stream of typed values from an ISonicDataInput, each value being a one-byte type code
 * followed by its payload, in the layout StreamMessageOutputStream writes. getType reads a value's
 * code once and caches it in m_type. Each read method then either consumes the payload and calls
 * clearType, or throws with the code still cached, so a different read method can try the same
 * value. Byte-array fields can be read in pieces through readBytes, which tracks its progress in
 * m_inBytes, m_bytesLength and m_bytesRead, and several other readers refuse to run while such a
 * field is part-read. Readers widen narrower numeric codes and parse string payloads where that
 * conversion is allowed.
 */
using System;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl
{
    public class StreamMessageInputStream
    {
        /// <summary>
        /// The input is kept for the life of the object and read on demand; nothing is read at
        /// construction.
        /// </summary>
        public StreamMessageInputStream(ISonicDataInput input)
        {
            m_datain = input;
        }

        /// <summary>
        /// Accepts a boolean code or a string payload; any other code throws MessageFormatException
        /// with the code still cached, so the value stays unread.
        /// </summary>
        public virtual bool readBoolean()
        {
            switch (getType())
            {
                
                case TYPE_BOOLEAN :
                    clearType();
                    return m_datain.ReadBoolean();
                
                
                case TYPE_STRING :
                    clearType();
                    // Text that Boolean.Parse rejects throws FormatException after clearType, by
                    // which point the string payload has already been consumed.
                    return Boolean.Parse(m_datain.ReadUTF());
                
                
                default :
                    throw new Welrano.Jms.MessageFormatException("");
                
                
            }
        }

        public virtual byte readByte()
        {
            // Refuses while a byte-array field is part-read, because the next bytes in the stream
            // belong to that field and not to a new type code.
            if (m_inBytes)
            {
                throw new Welrano.Jms.MessageFormatException("");
            }
            switch (getType())
            {
                
                
                case TYPE_BYTE :
                    clearType();
                    return m_datain.ReadByte();
                
                
                case TYPE_STRING :
                    byte a = m_datain.ReadUTFToByte();
                    clearType();
                    return a;
                
                
                default :
                    throw new Welrano.Jms.MessageFormatException("");
                
                
            }
        }

        /// <summary>
        /// Copies a byte-array field into value in pieces and returns the count copied, or -1 once
        /// the field is exhausted or the value is null. The first call reads the type code and the
        /// field length. Example with a 25-byte field and a 10-byte buffer: calls return 10, 10,
        /// then 5, and the short read resets state so the next call starts a new field. With a
        /// 20-byte field the calls return 10, 10, then -1, because m_bytesRead equals
        /// m_bytesLength.
        /// </summary>
        public virtual int readBytes(byte[] value)
        {
            // This is reached only when the previous chunk exactly filled the buffer, since a
            // short chunk has already reset m_bytesLength to -1.
            if ((m_bytesLength == m_bytesRead) && (m_bytesLength != - 1))
            {
                clearInBytes();
                return -1;
            }
            
            if (!m_inBytes)
            {
                // Set before the header is read so the in-bytes guards in other readers apply;
                // each failing branch below resets it with clearInBytes.
                m_inBytes = true;
                switch (getType())
                {
                    
                    
                    case TYPE_BYTES :
                        clearType();
                        m_bytesLength = m_datain.ReadInt32();
                        if (m_bytesLength < 0)
                        {
                            clearInBytes();
                            throw new Welrano.Jms.MessageFormatException("");
                        }
                        // Copies at most the field length, so a zero-length field with a non-empty
                        // buffer copies 0 bytes and resets state at once.
                        int bytesToCopy = value.Length > m_bytesLength?m_bytesLength:value.Length;
                        if (bytesToCopy < value.Length)
                        {
                            // Looks like this is the last read, so let's
                            // set the state back appropriately for next
                            // time
                            clearInBytes();
                        }
						m_datain.ReadFully(value, 0, bytesToCopy);
                        m_bytesRead = bytesToCopy;
                        return m_bytesRead;
                    
                    
                    case TYPE_NULL :
                        clearType();
                        clearInBytes();
                        return -1;
                    
                    
                    default :
                        clearInBytes();
                        throw new Welrano.Jms.MessageFormatException("");
                    
                    
                }
            }
            
            // Continuation: copies the smaller of the buffer size and the bytes still left in the
            // field.
            int bytesToCopy2 = value.Length > (m_bytesLength - m_bytesRead)?(m_bytesLength - m_bytesRead):value.Length;
            if (bytesToCopy2 < value.Length)
            {
                // Looks like this is the last read, so let's
                // set the state back appropriately for next
                // time
                clearInBytes();
            }
			m_datain.ReadFully(value, 0, bytesToCopy2);
            m_bytesRead += bytesToCopy2;
            return bytesToCopy2;
        }
        
        /// <summary>
        /// Reads exactly length bytes for readObject. Up to 8192 bytes go into a single array;
        /// larger lengths are read in 8192-byte chunks into a MemoryStream, so memory grows with
        /// the bytes actually read rather than with the declared length. For example, 20000 bytes
        /// arrive as 8192, 8192 and 3616.
        /// </summary>
        private byte[] readByteArray(int length)
        {
            const int chunkSize = 8192;
            if (length <= chunkSize)
            {
                byte[] data = new byte[length];
                m_datain.ReadFully(data);
                return data;
            }
            System.IO.MemoryStream buffer = new System.IO.MemoryStream(chunkSize);
            byte[] chunk = new byte[chunkSize];
            int remaining = length;
            while (remaining > 0)
            {
                int count = remaining < chunkSize ? remaining : chunkSize;
                m_datain.ReadFully(chunk, 0, count);
                buffer.Write(chunk, 0, count);
                remaining -= count;
            }
            return buffer.ToArray();
        }

        /// <summary>
        /// Returns to the between-fields state; a value of -1 in m_bytesLength means no field is in
        /// progress, which the exhausted check in readBytes relies on.
        /// </summary>
        private void  clearInBytes()
        {
            m_inBytes = false;
            m_bytesRead = 0;
            m_bytesLength = - 1;
        }

        /// <summary>
        /// Only a char code is accepted: a null code throws NullReferenceException and any other
        /// code throws MessageFormatException.
        /// </summary>
        public virtual char readChar()
        {
            switch (getType())
            {
                
                
                case TYPE_CHAR :
                    clearType();
                    return m_datain.ReadChar();
                
                
                case TYPE_NULL :
                    throw new System.NullReferenceException();
                
                
                default :
                    throw new Welrano.Jms.MessageFormatException("");
                
                
            }
        }

        /// <summary>
        /// Accepts a double, a float widened to double, or a string parsed with Double.Parse.
        /// </summary>
        public virtual double readDouble()
        {
            switch (getType())
            {
                
                
                case TYPE_DOUBLE :
                    clearType();
                    return m_datain.ReadDouble();
                
                
                case TYPE_FLOAT :
                    clearType();
                    return m_datain.ReadSingle();
                
                
                case TYPE_STRING :
                    clearType();
                    return Double.Parse(m_datain.ReadUTF());
                
                
                default :
                    throw new Welrano.Jms.MessageFormatException("");
                
                
            }
        }

        /// <summary>
        /// Accepts only a float code or a string payload; a double code is rejected, because
        /// narrowing is not allowed.
        /// </summary>
        public virtual float readFloat()
        {
            switch (getType())
            {
                
                
                case TYPE_FLOAT :
                    clearType();
                    return m_datain.ReadSingle();
                
                
                case TYPE_STRING :
                    clearType();
                    return (float) Single.Parse(m_datain.ReadUTF());
                
                
                default :
                    throw new Welrano.Jms.MessageFormatException("");
                
                
            }
        }

        /// <summary>
        /// Accepts int, byte or short codes widened to int, or a string parsed with Int32.Parse.
        /// </summary>
        public virtual int readInt()
        {
            switch (getType())
            {
                
                
                case TYPE_INT :
                    clearType();
                    return m_datain.ReadInt32();
                
                
                case TYPE_BYTE :
                    clearType();
                    return m_datain.ReadByte();
                
                
                case TYPE_SHORT :
                    clearType();
                    return m_datain.ReadInt16();
                
                
                case TYPE_STRING :
                    clearType();
                    return Int32.Parse(m_datain.ReadUTF());
                
                
                default :
                    throw new Welrano.Jms.MessageFormatException("");
                
                
            }
        }

        /// <summary>
        /// Accepts long and every narrower integer code, plus string payloads, and refuses while a
        /// byte-array field is part-read.
        /// </summary>
        public virtual long readLong()
        {
            if (m_inBytes)
            {
                throw new Welrano.Jms.MessageFormatException("");
            }
            switch (getType())
            {
                
                
                case TYPE_LONG :
                    clearType();
                    return m_datain.ReadInt64();
                
                
                case TYPE_BYTE :
                    clearType();
                    return m_datain.ReadByte();
                
                
                case TYPE_SHORT :
                    clearType();
                    return m_datain.ReadInt16();
                
                
                case TYPE_INT :
                    clearType();
                    return m_datain.ReadInt32();
                
                
                case TYPE_STRING :
                    clearType();
                    return Int64.Parse(m_datain.ReadUTF());
                
                
                default :
                    throw new Welrano.Jms.MessageFormatException("");
                
                
            }
        }

        /// <summary>
        /// Returns the value boxed in its written type, or null for a null code. Byte arrays are
        /// returned whole through readByteArray rather than in pieces. A negative length or an
        /// unknown code throws IOException rather than MessageFormatException.
        /// </summary>
        public virtual System.Object readObject()
        {
            switch (getType())
            {
                
                
                case TYPE_BOOLEAN :
                    clearType();
                    return m_datain.ReadBoolean();
                
                
                case TYPE_BYTE :
                    clearType();
                    return m_datain.ReadByte();
                
                
                case TYPE_BYTES :
                    clearType();
                    int length = m_datain.ReadInt32();
                    if (length < 0)
                    {
                        throw new System.IO.IOException("Invalid byte array length found in stream");
                    }
                    return readByteArray(length);
                
                
                case TYPE_CHAR :
                    clearType();
                    return m_datain.ReadChar();
                
                
                case TYPE_DOUBLE :
                    clearType();
                    return m_datain.ReadDouble();
                
                
                case TYPE_FLOAT :
                    clearType();
                    return m_datain.ReadSingle();
                
                
                case TYPE_INT :
                    clearType();
                    return m_datain.ReadInt32();
                
                
                case TYPE_LONG :
                    clearType();
                    return m_datain.ReadInt64();
                
                
                case TYPE_SHORT :
                    clearType();
                    return m_datain.ReadInt16();
                
                
                case TYPE_STRING :
                    clearType();
                    return m_datain.ReadUTF();
                
                
                case TYPE_NULL :
                    clearType();
                    return null;
                
                
                default :
                    throw new System.IO.IOException("Unexpected type code found in stream");
                
                
            }
        }

        /// <summary>
        /// Accepts short or byte codes and strings parsed with short.Parse; int and long codes are
        /// rejected, because they could overflow.
        /// </summary>
        public virtual short readShort()
        {
            if (m_inBytes)
            {
                throw new Welrano.Jms.MessageFormatException("");
            }
            switch (getType())
            {
                
                
                case TYPE_SHORT :
                    clearType();
                    return m_datain.ReadInt16();
                
                
                case TYPE_BYTE :
                    clearType();
                    return m_datain.ReadByte();
                
                
                case TYPE_STRING :
                    clearType();
                    return short.Parse(m_datain.ReadUTF());
                
                
                default :
                    throw new Welrano.Jms.MessageFormatException("");
                
                
            }
        }

        /// <summary>
        /// Converts any scalar code to text with ToString, which uses the current culture for
        /// floating-point values. A null code returns null, and a byte-array code falls to the
        /// default branch and throws.
        /// </summary>
        public virtual String readString()
        {
            if (m_inBytes)
            {
                throw new Welrano.Jms.MessageFormatException("");
            }
            int type = getType();
            switch (type)
            {
                
                
                case TYPE_STRING :
                    clearType();
                    return m_datain.ReadUTF();
                
                
                case TYPE_BOOLEAN :
                    clearType();
                    return (m_datain.ReadBoolean()).ToString();
                
                
                case TYPE_BYTE :
                    clearType();
                    return (m_datain.ReadByte()).ToString();
                
                
                case TYPE_CHAR :
                    clearType();
                    return "" + m_datain.ReadChar();
                
                
                case TYPE_DOUBLE :
                    clearType();
                    return (m_datain.ReadDouble()).ToString();
                
                
                case TYPE_FLOAT :
                    clearType();
                    return (m_datain.ReadSingle()).ToString();
                
                
                case TYPE_INT :
                    clearType();
                    type = m_datain.ReadInt32();
                    return type.ToString();
                
                
                case TYPE_LONG :
                    clearType();
                    return (m_datain.ReadInt64()).ToString();
                
                
                case TYPE_SHORT :
                    clearType();
                    return (m_datain.ReadInt16()).ToString();
                
                
                case TYPE_NULL :
                    clearType();
                    return null;
                
                
                default :
                    throw new Welrano.Jms.MessageFormatException("");
                
                
            }
        }

        /// <summary>
        /// Reads the one-byte code only when none is cached, so repeated calls for the same value
        /// do not advance the stream.
        /// </summary>
        private int getType()
        {
            if (m_type == -1)
            {
                m_type = m_datain.ReadByte();
            }
            return m_type;
        }
        
        /// <summary>
        /// These codes must match the identically named constants in StreamMessageOutputStream,
        /// which writes them as the first byte of each value.
        /// </summary>
        internal const int TYPE_BOOLEAN = 0;
        internal const int TYPE_BYTE = 1;
        internal const int TYPE_SHORT = 2;
        internal const int TYPE_CHAR = 3;
        internal const int TYPE_INT = 4;
        internal const int TYPE_LONG = 5;
        internal const int TYPE_FLOAT = 6;
        internal const int TYPE_DOUBLE = 7;
        internal const int TYPE_STRING = 8;
        internal const int TYPE_BYTES = 9;
        internal const int TYPE_NULL = 10;
        
        /// <summary>
        /// -1 means no type code has been read yet for the current value.
        /// </summary>
        private int m_type = - 1;
        private ISonicDataInput m_datain = null;
        
        /// <summary>
        /// True while a readBytes field is in progress; m_bytesLength holds its declared length (-1
        /// when none) and m_bytesRead counts the bytes delivered so far.
        /// </summary>
        private bool m_inBytes = false;
        private int m_bytesLength = - 1;
        private int m_bytesRead = 0;
        
        /// <summary>
        /// Marks the current value as consumed, so the next getType reads a fresh code from the
        /// stream.
        /// </summary>
        private void  clearType()
        {
            m_type = - 1;
        }
    }
}
