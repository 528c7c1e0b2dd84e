/*
 * Encodes values into an ISonicDataOutput as a one-byte type code followed by the payload, the
 * layout StreamMessageInputStream decodes. The typed write methods emit their code and value
 * directly, and writeObject picks one of them from the runtime type of its argument. Values follow
 * one another with no count or terminator, so a reader must consume them in the order they were
 * written.
 */
using System;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl
{
    public class StreamMessageOutputStream
    {
        public StreamMessageOutputStream(ISonicDataOutput output)
        {
            m_dataout = output;
        }

        public virtual void writeBoolean(bool value)
        {
            m_dataout.Write((byte) TYPE_BOOLEAN);
            m_dataout.Write(value);
        }

        public virtual void writeByte(byte value)
        {
            m_dataout.Write((byte) TYPE_BYTE);
            m_dataout.Write(value);
        }

        /// <summary>
        /// The length prefix tells the reader how many of the following bytes belong to this field.
        /// </summary>
        public virtual void writeBytes(byte[] value)
        {
            m_dataout.Write((byte) TYPE_BYTES);
            m_dataout.Write(value.Length);
            m_dataout.Write(value);
        }

        /// <summary>
        /// Writes only the slice from offset to offset+length, with length as the prefix, so the
        /// reader sees a field of exactly length bytes.
        /// </summary>
        public virtual void writeBytes(byte[] value, int offset, int length)
        {
            m_dataout.Write((byte) TYPE_BYTES);
            m_dataout.Write(length);
            m_dataout.Write(value, offset, length);
        }

        public virtual void writeChar(char value)
        {
            m_dataout.Write((byte) TYPE_CHAR);
            m_dataout.Write(value);
        }

        public virtual void writeDouble(double value)
        {
            m_dataout.Write((byte) TYPE_DOUBLE);
            m_dataout.Write(value);
        }

        public virtual void writeFloat(float value)
        {
            m_dataout.Write((byte) TYPE_FLOAT);
            m_dataout.Write(value);
        }

        public virtual void writeInt(int value)
        {
            m_dataout.Write((byte) TYPE_INT);
            m_dataout.Write(value);
        }

        public virtual void writeLong(long value)
        {
            m_dataout.Write((byte) TYPE_LONG);
            m_dataout.Write(value);
        }

        /// <summary>
        /// Dispatches on the runtime type. Null is tested after the type checks, because is returns
        /// false for null, and it becomes a bare null code. Any other type, such as a decimal,
        /// throws MessageFormatException before anything is written.
        /// </summary>
        public virtual void writeObject(System.Object value)
        {
            if (value is bool)
            {
                writeBoolean(((System.Boolean) value));
                return ;
            }
            if (value is byte)
            {
                writeByte(((System.Byte) value));
                return ;
            }
            if (value is byte[])
            {
                writeBytes((byte[]) value);
                return ;
            }
            if (value is char)
            {
                writeChar(((System.Char) value));
                return ;
            }
            if (value is double)
            {
                writeDouble(((System.Double) value));
                return ;
            }
            if (value is float)
            {
                writeFloat((System.Single) ((System.Single) value));
                return ;
            }
            if (value is int)
            {
                writeInt((System.Int32) value);
                return ;
            }
            if (value is long)
            {
                writeLong(((System.Int64) value));
                return ;
            }
            if (value is short)
            {
                writeShort(((System.Int16) value));
                return ;
            }
            if (value is String)
            {
                writeString((String)value);
                return ;
            }
            if (value == null)
            {
                writeNull();
                return ;
            }
            throw new Welrano.Jms.MessageFormatException("");
        }

        public virtual void writeShort(short value)
        {
            m_dataout.Write((byte) TYPE_SHORT);
            m_dataout.Write(value);
        }

        public virtual void writeString(String value)
        {
            m_dataout.Write((byte) TYPE_STRING);
            m_dataout.WriteUTF(value);
        }

        /// <summary>
        /// Writes only the code; readers return null from readObject and readString, and -1 from
        /// readBytes.
        /// </summary>
        public virtual void writeNull()
        {
            m_dataout.Write((byte) TYPE_NULL);
        }
        
        /// <summary>
        /// These must stay equal to the constants in StreamMessageInputStream, or values will
        /// decode as the wrong type.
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
        
        private ISonicDataOutput m_dataout = null;
    }
}
