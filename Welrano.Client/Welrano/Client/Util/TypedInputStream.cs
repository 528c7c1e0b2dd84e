/*
 * Decodes a stream of tagged values, where each value is a one-byte type code followed by a
 * big-endian payload. getType reads the tag once and caches it in m_type. Each public read method
 * switches on that tag, accepts its own code plus some compatible ones, and calls clearType before
 * consuming the payload. A tag a method does not accept throws before clearType runs. The tag
 * therefore stays cached, and a different read method can be tried on the same value without
 * losing it.
 */
using System;
using System.IO;
using Welrano.Client.Util;

namespace Welrano.Client.Util
{
    public class TypedInputStream
    {
        /// <summary>
        /// Returns the pending tag, reading one byte only when none is cached. Repeated calls
        /// without clearType therefore return the same tag and consume nothing.
        /// </summary>
        private int getType()
        {
            if (m_type == -1)
            {
                try
                {
                    // If ReadByte throws, for example at end of stream, m_type stays -1 and -1 is
                    // returned. No case matches -1, so the calling read method throws its format
                    // or IO exception instead.
                    m_type = m_datain.ReadByte();
                }
                catch(System.Exception)
                {
                    return m_type;
                }
            }
            return m_type;
        }

        /// <summary>
        /// Tag codes written as the first byte of each value; they must stay equal to the TYPE_
        /// codes in TypedOutputStream, whose output this class reads.
        /// </summary>
        public const int              TYPE_BOOLEAN = 0;
        public const int              TYPE_BYTE    = 1;
        public const int              TYPE_SHORT   = 2;
        public const int              TYPE_CHAR    = 3;
        public const int              TYPE_INT     = 4;
        public const int              TYPE_LONG    = 5;
        public const int              TYPE_FLOAT   = 6;
        public const int              TYPE_DOUBLE  = 7;
        public const int              TYPE_STRING  = 8;
        public const int              TYPE_BYTES   = 9;
        public const int              TYPE_EMPTY_STRING = 10;
        public const int              TYPE_NULL_STRING = 11;
    
        /// <summary>
        /// -1 means no tag is buffered; any other value is a tag already read whose payload has not
        /// been consumed yet.
        /// </summary>
        private int           m_type = -1;
        private BinaryReader  m_datain = null;
    
        public TypedInputStream(BinaryReader inputStream) 
        {
            m_datain = inputStream;
        }
   
        /// <summary>
        /// Only the byte value 1 yields true; 0, 2 or any other byte yields false.
        /// </summary>
        private bool readBooleanInternal() 
        {

            byte readValue = m_datain.ReadByte();
            if(readValue == 1)
            {
                return true;
            }
           
            return false;
        }
    
        /// <summary>
        /// Empty-string and null-string tags carry no payload, so they are accepted here as false
        /// without reading further.
        /// </summary>
        public virtual bool readBoolean() 
        {
            switch (getType()) 
            {
                case TYPE_BOOLEAN:
                    clearType();
                    return readBooleanInternal();

                case TYPE_EMPTY_STRING:
                case TYPE_NULL_STRING:
                    clearType();
                    return false;

                default:
                    throw new Welrano.Client.Util.EMessageFormatException("");
            }
        }
    
        public virtual byte readByte() 
        {
            switch (getType()) 
            {
                case TYPE_BYTE:
                    clearType();
                    return m_datain.ReadByte();

                case TYPE_EMPTY_STRING:
                case TYPE_NULL_STRING:
                    clearType();
                    return 0;

                default:
                    throw new Welrano.Client.Util.EMessageFormatException("");
            }
        }
   
    
        /// <summary>
        /// Reads a four-byte length and then copies at most Math.Min(len, val.Length) bytes into
        /// val. It returns the count Read reports, which can be smaller than both.
        /// </summary>
        public virtual int readBytes(byte[] val) 
        {
            int retVal;

            int type = getType();
            if (type == TYPE_BYTES) 
            {
                clearType();
                int len = readIntInternal();
                retVal = m_datain.Read(val, 0, Math.Min(len, val.Length));
                return retVal;
            }

            throw new Welrano.Client.Util.EMessageFormatException("");
        }
   

        public virtual char readChar() 
        {
            switch (getType()) 
            {
                case TYPE_CHAR:
                    clearType();
                    return readCharInternal();

                case TYPE_EMPTY_STRING:
                case TYPE_NULL_STRING:
                    clearType();
                    return (char)0;

                default:
                    throw new Welrano.Client.Util.EMessageFormatException("");
            }
        }
    
        /// <summary>
        /// A float tag is also accepted: its four bytes are decoded as a float and widened to
        /// double.
        /// </summary>
        public virtual double readDouble() 
        {
            switch (getType()) 
            {
                case TYPE_DOUBLE:
                    clearType();
                    return BitConverter.Int64BitsToDouble(readLongInternal());

                case TYPE_FLOAT:
                    clearType();
                    // The big-endian int is turned back into bytes with BitConverter in the
                    // machine's byte order and reinterpreted as a float, mirroring how writeFloat
                    // produced the int.
                    return BitConverter.ToSingle(BitConverter.GetBytes(readIntInternal()), 0);

                default:
                    throw new Welrano.Client.Util.EMessageFormatException("");
            }
        }
    
        public virtual float readFloat() 
        {
            int type = getType();
            if (type == TYPE_FLOAT) 
            {
                clearType();
                return BitConverter.ToSingle(BitConverter.GetBytes(readIntInternal()), 0);
            }

            throw new Welrano.Client.Util.EMessageFormatException("");
        }
    
        /// <summary>
        /// Assembles four bytes most-significant first; for example 00 00 01 02 gives 258.
        /// </summary>
        private int readIntInternal() 
        {

            int ch4 = m_datain.ReadByte();
            int ch3 = m_datain.ReadByte();
            int ch2 = m_datain.ReadByte();
            int ch1 = m_datain.ReadByte();
     
            int readValue = ((ch4 & 0xff) << 24) | ((ch3 & 0xff) << 16) | ((ch2 & 0xff) << 8) | (ch1 & 0xff);
            return readValue;

        }

        private long readLongInternal() 
        {
            long high = readIntInternal();
            // The cast to uint keeps the low half from sign-extending. Without it, a low int of -1
            // would OR 0xFFFFFFFFFFFFFFFF into the result and wipe out the high 32 bits.
            return (high << 32) | (uint)readIntInternal();
        }
    
        private byte readByteInternal() 
        {
            return m_datain.ReadByte();
        }
    
        private char readCharInternal() 
        {
    
            int ch2 = m_datain.ReadByte();
            int ch1 = m_datain.ReadByte();
     
            // Big-endian UTF-16 code unit; for example 00 41 gives 'A'.
            return (char)((ch2 << 8) + (ch1 & 0xff));
        }
    
        /// <summary>
        /// Reads a two-byte length and then decodes that many bytes of one-, two- or three-byte
        /// UTF-8-style sequences into chars. Any malformed lead or continuation byte throws
        /// IOException.
        /// </summary>
        private String readStringInternal() 
        {
            int utflen=0;

            utflen = readShortInternal();
            // The length is read as a signed short, so a prefix of 0x8000 or more comes out
            // negative and is rejected here.
            if (utflen < 0)
                throw new System.IO.IOException();
    
            // Each char consumes at least one byte, so utflen chars is always enough room.
            char[] chararr = new char[utflen];

            int c, char2, char3;
            int count = 0;
            int chararr_count=0;

            while (count < utflen) 
            {
                c = readByteInternal() & 0xFF;

                switch (c >> 4) 
                {
                    case 0: case 1: case 2: case 3: case 4: case 5: case 6: case 7:
                        /* 0xxxxxxx*/
                        count++;

                        chararr[chararr_count++]=(char)c;
                        break;

                    case 12: case 13:
                        /* 110x xxxx   10xx xxxx*/
                        count += 2;
                        // Rejects a multi-byte sequence whose bytes would run past the declared
                        // length, before reading them.
                        if (count > utflen)
                            throw new IOException();

                        char2 = readByteInternal() & 0xFF;
                        if ((char2 & 0xC0) != 0x80)
                            throw new System.IO.IOException();

                        // Example: C3 A9 gives ((0x03 << 6) | 0x29) = 0xE9, 'é'.
                        chararr[chararr_count++]=(char)(((c & 0x1F) << 6) | (char2 & 0x3F));
                        break;
                    case 14:
                        /* 1110 xxxx  10xx xxxx  10xx xxxx */
                        count += 3;
                        if (count > utflen)
                            throw new System.IO.IOException();

                        char2 = readByteInternal() & 0xFF;
                        char3 = readByteInternal() & 0xFF;

                        if (((char2 & 0xC0) != 0x80) || ((char3 & 0xC0) != 0x80))
                            throw new System.IO.IOException();

                        // Example: E2 82 AC gives 0x2000 | 0x80 | 0x2C = 0x20AC, '€'.
                        chararr[chararr_count++]=(char)(((c  & 0x0F) << 12) | ((char2 & 0x3F) << 6) | ((char3 & 0x3F) << 0));
                        break;
                    // A continuation byte in lead position, or a lead byte of 0xF0 or above
                    // (four-byte form), is rejected.
                    default:
                        /* 10xx xxxx,  1111 xxxx */
                        throw new System.IO.IOException();
                }
            }


            // The number of chars produced may be less than utflen
            return new String(chararr, 0, chararr_count);
        }
    
        /// <summary>
        /// A byte tag is widened as unsigned (0–255), while a short tag is sign-extended.
        /// </summary>
        public virtual int readInt() 
        {
            switch (getType()) 
            {
                case TYPE_INT:
                    clearType();
                    return readIntInternal();

                case TYPE_BYTE:
                    clearType();
                    return (int) (m_datain.ReadByte() & 0xFF);

                case TYPE_SHORT:
                    clearType();
                    return readShortInternal();

                default:
                    throw new Welrano.Client.Util.EMessageFormatException("");
            }
        }
    
        public virtual long readLong() 
        {
            switch (getType()) 
            {
                case TYPE_LONG:
                    clearType();
                    return readLongInternal();

                case TYPE_BYTE:
                    clearType();
                    return (long) (m_datain.ReadByte() & 0xFF);

                case TYPE_SHORT:
                    clearType();
                    return readShortInternal();

                case TYPE_INT:
                    clearType();
                    return readIntInternal();

                default:
                    throw new Welrano.Client.Util.EMessageFormatException("");
            }
        }

        /// <summary>
        /// Returns the payload boxed as its own type. An unknown tag throws IOException here rather
        /// than EMessageFormatException.
        /// </summary>
        public virtual Object readObject() 
        {
            switch (getType()) 
            {
                case TYPE_BOOLEAN:
                    clearType();
                    // BinaryReader.ReadBoolean treats any nonzero byte as true.
                    return m_datain.ReadBoolean();

                case TYPE_BYTE:
                    clearType();
                    return m_datain.ReadByte();

                case TYPE_BYTES:
                    clearType();

                    int byteLen=readIntInternal();
                    Stream baseStream = m_datain.BaseStream;
                    // Rejects a negative length, or on a seekable stream one longer than the bytes
                    // left, before allocating the array.
                    if (byteLen < 0 || (baseStream.CanSeek && byteLen > baseStream.Length - baseStream.Position))
                        throw new System.IO.IOException("Invalid byte array length found in stream");
                    byte[] bytes= new byte[byteLen];
                    UtilSupport.ReadInput(m_datain.BaseStream, bytes, 0, bytes.Length);

                    return bytes;

                case TYPE_CHAR:
                    clearType();
                    return readCharInternal();

                case TYPE_DOUBLE:
                    clearType();
                    return BitConverter.Int64BitsToDouble(readLongInternal());

                case TYPE_FLOAT:
                    clearType();
                    return BitConverter.ToSingle(BitConverter.GetBytes(readIntInternal()), 0);

                case TYPE_INT:
                    clearType();
                    return readIntInternal();

                case TYPE_LONG:
                    clearType();
                    return readLongInternal();

                case TYPE_SHORT:
                    clearType();
                    return readShortInternal();

                case TYPE_STRING:
                    clearType();
                    return readStringInternal();

                // Both null and empty strings come back as "", so a null written by writeString is
                // read as an empty string.
                case TYPE_EMPTY_STRING:
                case TYPE_NULL_STRING:
                    clearType();
                    return "";

                default:
                    throw new System.IO.IOException("Unexpected type code found in stream");
            }
        }

        /// <summary>
        /// Big-endian, truncated to 16 bits; for example FF FE gives -2.
        /// </summary>
        private short readShortInternal()
        {
            int ch2 = m_datain.ReadByte();
            int ch1 = m_datain.ReadByte();
            short readValue = (short) ((ch2 << 8) | (ch1 & 0xFF));
            return readValue;
        }
    
        /// <summary>
        /// A byte tag is widened as unsigned, so byte 0xFF reads as 255, not -1.
        /// </summary>
        public virtual short readShort() 
        {
            switch (getType()) 
            {
                case TYPE_SHORT:
                    clearType();
                    return readShortInternal();

                case TYPE_BYTE:
                    clearType();
                    return m_datain.ReadByte();

                default:
                    throw new Welrano.Client.Util.EMessageFormatException("");
            }
        }
    
        /// <summary>
        /// Any scalar tag is accepted and rendered with ToString, which uses the current culture
        /// for float and double.
        /// </summary>
        public virtual String readString() 
        {
            int type = getType();
            switch (type) 
            {
                case TYPE_STRING:
                    clearType();
                    return readStringInternal();

                case TYPE_BOOLEAN:
                    clearType();
                    return (m_datain.ReadBoolean()).ToString();

                case TYPE_BYTE:
                    clearType();
                    return m_datain.ReadByte().ToString();

                case TYPE_CHAR:
                    clearType();
                    return (readCharInternal()).ToString();

                case TYPE_DOUBLE:
                    clearType();
                    return (BitConverter.Int64BitsToDouble(readLongInternal())).ToString();

                case TYPE_FLOAT:
                    clearType();
                    return (BitConverter.ToSingle(BitConverter.GetBytes(readIntInternal()), 0)).ToString();

                case TYPE_INT:
                    clearType();
                    // Reuses the local type variable to hold the decoded int.
                    type=readIntInternal();
                    return type.ToString();

                case TYPE_LONG:
                    clearType();
                    return (readLongInternal()).ToString();

                case TYPE_SHORT:
                    clearType();
                    return (readShortInternal()).ToString();

                case TYPE_EMPTY_STRING:
                case TYPE_NULL_STRING:
                    clearType();
                    return "";

                default:
                    throw new Welrano.Client.Util.EMessageFormatException("");
            }
        }
    
        /// <summary>
        /// Must run before the payload is read, so that the next getType call fetches a fresh tag
        /// byte.
        /// </summary>
        private void clearType()
        {
            m_type = -1;
        }
    }
}
