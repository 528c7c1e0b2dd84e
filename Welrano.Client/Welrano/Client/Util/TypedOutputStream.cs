/*
 * Encodes values as a one-byte type tag followed by a big-endian payload, which is the layout
 * TypedInputStream reads back. Each public write method emits its tag and then calls a private
 * write overload that splits the value into bytes, most significant first. writeObject sends boxed
 * values to those methods by runtime type.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;

namespace Welrano.Client.Util
{
    public class TypedOutputStream
    {

	    /// <summary>
	    /// Tag codes must stay equal to TypedInputStream's TYPE_ constants, or the reader will pick
	    /// the wrong payload layout.
	    /// </summary>
	    internal const int      TYPE_BOOLEAN = 0;
	    internal const int      TYPE_BYTE = 1;
	    internal const int      TYPE_SHORT = 2;
	    internal const int      TYPE_CHAR = 3;
	    internal const int      TYPE_INT = 4;
	    internal const int      TYPE_LONG = 5;
	    internal const int      TYPE_FLOAT = 6;
	    internal const int      TYPE_DOUBLE = 7;
	    internal const int      TYPE_STRING = 8;
	    internal const int      TYPE_BYTES = 9;
	    internal const int      TYPE_EMPTY_STRING = 10;
	    internal const int      TYPE_NULL_STRING = 11;

	    internal const int      INT_SIZE = 4;
	    internal const int      SHORT_SIZE = 2;
	    internal const int      CHAR_SIZE = 2;
	    internal const int      LONG_SIZE = 8;
    	
	    private BinaryWriter    m_dataout = null;

	    public TypedOutputStream(BinaryWriter outputStream)
	    {
            m_dataout = outputStream;
	    }
    
	    /// <summary>
	    /// Writes tag 0 followed by 1 or 0; the reader's readBoolean treats only 1 as true.
	    /// </summary>
	    public virtual  void	writeBoolean(bool val) 
	    {
		    m_dataout.Write((byte)TYPE_BOOLEAN);
		    if (val) 
		    {
			    m_dataout.Write((byte)(1));
		    } 
		    else 
		    {
			    m_dataout.Write((byte)0);
		    }
	    }
    
	    public virtual  void	writeByte(byte val) 
	    {
		    m_dataout.Write((byte)TYPE_BYTE);
		    m_dataout.Write((byte)val);
	    }
    
	    /// <summary>
	    /// Example: 258 is written as 00 00 01 02.
	    /// </summary>
	    private void write(int val) 
	    {
    
		    byte[] writeBuffer = new byte[4];
		    int offset=0;

		    writeBuffer[offset++] = (byte)(( val >> 24) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >> 16) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >>  8) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >>  0) & 0xFF);
		    m_dataout.Write(writeBuffer);
    
	    }
    
	    /// <summary>
	    /// Layout is the tag, a four-byte length, then the raw bytes; the reader uses the length to
	    /// know how many bytes follow.
	    /// </summary>
	    public virtual  void	writeBytes(byte[] val) 
	    {
		    m_dataout.Write((byte)TYPE_BYTES);
		    write(val.Length);
		    m_dataout.Write(val);
	    }
    
	    /// <summary>
	    /// The prefix is length, not val.Length, so only the slice starting at offset is described
	    /// and written.
	    /// </summary>
	    public virtual  void	writeBytes(byte[] val, int offset,int length) 
	    {
		    m_dataout.Write((byte)TYPE_BYTES);
		    write(length);
		    m_dataout.Write(val,offset,length);
	    }
    
	    /// <summary>
	    /// Writes the UTF-16 code unit high byte first; for example 'A' becomes 00 41.
	    /// </summary>
	    private void write(char c) 
	    {
		    byte[] writeBuffer = new byte[2];
		    int offset=0;

		    writeBuffer[offset++] = (byte) ((c >> 8) & 0xFF);
		    writeBuffer[offset++] = (byte) ((c >> 0) & 0xFF);
		    m_dataout.Write(writeBuffer);

	    }
    
	    public virtual  void	writeChar(char val) 
	    {
		    m_dataout.Write((byte)TYPE_CHAR);
		    write((char)val);
	    }
    
	    /// <summary>
	    /// Eight bytes, most significant first; the reader rebuilds the value from two four-byte
	    /// halves.
	    /// </summary>
	    private void write(long val) 
	    {
    
		    byte[] writeBuffer = new byte[8];
		    int offset=0;

		    writeBuffer[offset++] = (byte)((val >> 56) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >> 48) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >> 40) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >> 32) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >> 24) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >> 16) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >>  8) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >>  0) & 0xFF);
		    m_dataout.Write(writeBuffer);
    
        }
    

	    public virtual  void	writeDouble(double val) 
	    {
		    m_dataout.Write((byte)TYPE_DOUBLE);
		    long lVal = BitConverter.DoubleToInt64Bits(val);
		    write((long)lVal);
	    }
    
	    public virtual  void	writeFloat(float val) 
	    {
		    m_dataout.Write((byte)TYPE_FLOAT);
		    // Reinterprets the float's bits as an int in the machine's byte order, then writes it
		    // big-endian. For example 1.0f gives 3F 80 00 00.
		    int iVal = BitConverter.ToInt32(BitConverter.GetBytes(val), 0);
		    write((int)iVal);
	    }
    
	    public virtual  void	writeInt(int val) 
	    {
		    m_dataout.Write((byte)TYPE_INT);
		    write((int)val);

	    }
    
	    public virtual  void	writeLong(long val) 
	    {
		    m_dataout.Write((byte)TYPE_LONG);
		    write((long)val);
	    }
    
	    /// <summary>
	    /// Checks the runtime type in a fixed order and forwards to the matching writer. A null,
	    /// including a null string, matches no check and throws, as does any other type.
	    /// </summary>
	    public virtual  void	writeObject(Object val) 
	    {
		    if (val is bool) 
		    {
			    writeBoolean((bool)val);
			    return;
		    }

		    if (val is byte) 
		    {
			    writeByte((byte)val);
			    return;
		    }

		    if (val is byte[]) 
		    {
			    writeBytes((byte[]) val);
			    return;
		    }
		    
            if (val is char) 
		    {
			    writeChar((char)val);
			    return;
		    }

		    if (val is double) 
		    {
			    writeDouble((double)val);
			    return;
		    }

		    if (val is float) 
		    {
			    writeFloat((float)val);
			    return;
		    }

		    if (val is int) 
		    {
			    writeInt((int)val);
			    return;
		    }

		    if (val is long) 
		    {
			    writeLong((long)val);
			    return;
		    }

		    if (val is short) 
		    {
			    writeShort((short)val);
			    return;
		    }

            if (val is string) 
		    {
			    writeString((string)val);
			    return;
		    }

		    throw new Welrano.Client.Util.EMessageFormatException("");
	    }
    
	    /// <summary>
	    /// Example: -2 is written as FF FE.
	    /// </summary>
	    private void write(short val) 
	    {
		  
    
    
		    byte[] writeBuffer = new byte[2];
		    int offset=0;

    
		    writeBuffer[offset++] = (byte) ((val >> 8) & 0xFF);
		    writeBuffer[offset++] = (byte) ((val >> 0) & 0xFF);
		    m_dataout.Write(writeBuffer);
    
	    }
    
	    public virtual  void	writeShort(short val) 
	    {
		    m_dataout.Write((byte)TYPE_SHORT);
		    write((short) val);
	    }
    
	
        /// <summary>
        /// Null and empty strings are each written as a lone tag with no payload, and the reader
        /// returns "" for both. Other strings get the string tag followed by the bytes from
        /// stringToUTF, which the reader parses as a two-byte length and then the encoded bytes.
        /// </summary>
        public virtual  void writeString(String val) 
	    {
		    if (val==null) 
		    {
			    m_dataout.Write((byte)TYPE_NULL_STRING);
			    return;
		    }
		    if (val.Length == 0) 
		    {
			    m_dataout.Write((byte)TYPE_EMPTY_STRING);
			    return;
		    }

		    m_dataout.Write((byte)TYPE_STRING);
    
            byte[] strByteArr = Welrano.Client.Util.StringUtil.stringToUTF(val);

		    m_dataout.Write(strByteArr);
		    return;
	    }



    }
}
