using System;

namespace Welrano.Client.Mgram
{
    public interface ISonicDataOutput
    {
        int length();

        void protect();

        void Write(int data);
        void Write(byte[] data);
        void Write(byte[] b, int off, int len);

        /// <summary> Writes a boolean.
        /// 
        /// </summary>
        /// <param name="v">the boolean.
        /// </param>
        void WriteBoolean(bool v);

        /// <summary> Writes a (signed) byte (8-bit).
        /// 
        /// </summary>
        /// <param name="v">the byte.
        /// </param>
        void WriteByte(byte v);

        /// <summary> Writes a (signed) short (16-bit).
        /// 
        /// </summary>
        /// <param name="v">the short.
        /// </param>
        void WriteShort(short v);

        /// <summary> Writes a char.
        /// 
        /// </summary>
        /// <param name="v">the char.
        /// </param>
        void WriteChar(char v);

        void WriteInt(int v);

        /// <summary> Writes a long (64-bit).
        /// 
        /// </summary>
        /// <param name="v">the long.
        /// </param>
        void WriteLong(long v);

        /// <summary> Writes a float (32-bit).
        /// 
        /// </summary>
        /// <param name="v">the float.
        /// </param>
        void WriteFloat(float v);

        /// <summary> Writes a double (64-bit).
        /// 
        /// </summary>
        /// <param name="v">the double.
        /// </param>
        void WriteDouble(double v);

        /// <summary> Writes a byte (8-bit) using java.io cross platform coding.</summary>
        void WriteBytes(String s);

        /// <summary> Writes a char (16-bit) using java.io cross platform coding. </summary>
        void WriteChars(String s);

        /// <summary> Writes a 16-bit length in bytes and then
        /// a 1, 2 or 3 byte encoding of the characters.<br>
        /// if the length is > 65535 the cross platform bit below is set. <br>
        /// if the length is negative 2 way serialization bit is set <br>
        /// <code>
        /// bit number    76543210 X
        /// bit 0-2       length        hi order bits of unsigned string length
        /// bit 3         null          is null
        /// bit 4         ascii         valid up to 127 chars
        /// bit 5         adv           valid 2 and 3 byte encoding
        /// bit 6         xfh           cross platform
        /// bit 7         2w            2 way serialization
        /// </code>
        /// </summary>
        void WriteUTF(String str);

        /// <summary>
        /// Overloads are picked by the argument's static type. A literal such as Write(5) goes to
        /// Write(int), not Write(byte), unless it is cast.
        /// </summary>
        void Write(bool v);
        void Write(byte data);
        void Write(char data);
        void Write(char[] data);
        void Write(short data);
        void Write(short[] data);
        void Write(int[] data);
        void Write(long data);
        void Write(long[] data);
        void Write(float data);
        void Write(float[] data);
        void Write(double data);
        void Write(double[] data);
        /// <summary>
        /// Write(String), WriteUTF, WriteBytes and WriteChars all take a string, and their names
        /// point to different encodings. Pair each writer with the matching read call.
        /// </summary>
        void Write(String data);

        void WriteObject(Object obj);

        int cap();
        int capInc();

        int count();
    }
}
