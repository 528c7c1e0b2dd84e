using System;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl
{
    public class StreamMessageOutputStream
    {
        public StreamMessageOutputStream(ISonicDataOutput out_Renamed)
        {
            m_dataout = out_Renamed;
        }

        public virtual void writeBoolean(bool value_Renamed)
        {
            m_dataout.Write((byte) TYPE_BOOLEAN);
            m_dataout.Write(value_Renamed);
        }

        public virtual void writeByte(byte value_Renamed)
        {
            m_dataout.Write((byte) TYPE_BYTE);
            m_dataout.Write(value_Renamed);
        }

        public virtual void writeBytes(byte[] value_Renamed)
        {
            m_dataout.Write((byte) TYPE_BYTES);
            m_dataout.Write(value_Renamed.Length);
            m_dataout.Write(value_Renamed);
        }

        public virtual void writeBytes(byte[] value_Renamed, int offset, int length)
        {
            m_dataout.Write((byte) TYPE_BYTES);
            m_dataout.Write(length);
            m_dataout.Write(value_Renamed, offset, length);
        }

        public virtual void writeChar(char value_Renamed)
        {
            m_dataout.Write((byte) TYPE_CHAR);
            m_dataout.Write(value_Renamed);
        }

        public virtual void writeDouble(double value_Renamed)
        {
            m_dataout.Write((byte) TYPE_DOUBLE);
            m_dataout.Write(value_Renamed);
        }

        public virtual void writeFloat(float value_Renamed)
        {
            m_dataout.Write((byte) TYPE_FLOAT);
            m_dataout.Write(value_Renamed);
        }

        public virtual void writeInt(int value_Renamed)
        {
            m_dataout.Write((byte) TYPE_INT);
            m_dataout.Write(value_Renamed);
        }

        public virtual void writeLong(long value_Renamed)
        {
            m_dataout.Write((byte) TYPE_LONG);
            m_dataout.Write(value_Renamed);
        }

        public virtual void writeObject(System.Object value_Renamed)
        {
            if (value_Renamed is bool)
            {
                writeBoolean(((System.Boolean) value_Renamed));
                return ;
            }
            if (value_Renamed is byte)
            {
                writeByte(((System.Byte) value_Renamed));
                return ;
            }
            if (value_Renamed is byte[])
            {
                writeBytes((byte[]) value_Renamed);
                return ;
            }
            if (value_Renamed is char)
            {
                writeChar(((System.Char) value_Renamed));
                return ;
            }
            if (value_Renamed is double)
            {
                writeDouble(((System.Double) value_Renamed));
                return ;
            }
            if (value_Renamed is float)
            {
                writeFloat((System.Single) ((System.Single) value_Renamed));
                return ;
            }
            if (value_Renamed is int)
            {
                writeInt((System.Int32) value_Renamed);
                return ;
            }
            if (value_Renamed is long)
            {
                writeLong(((System.Int64) value_Renamed));
                return ;
            }
            if (value_Renamed is short)
            {
                writeShort(((System.Int16) value_Renamed));
                return ;
            }
            if (value_Renamed is String)
            {
                writeString((String)value_Renamed);
                return ;
            }
            if (value_Renamed == null)
            {
                writeNull();
                return ;
            }
            throw new Welrano.Jms.MessageFormatException("");
        }

        public virtual void writeShort(short value_Renamed)
        {
            m_dataout.Write((byte) TYPE_SHORT);
            m_dataout.Write(value_Renamed);
        }

        public virtual void writeString(String value_Renamed)
        {
            m_dataout.Write((byte) TYPE_STRING);
            m_dataout.WriteUTF(value_Renamed);
        }

        public virtual void writeNull()
        {
            m_dataout.Write((byte) TYPE_NULL);
        }
        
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
