/*
 * Reads typed values from a byte source. Each type has a sequential Read method, and most also
 * have an At form that takes an explicit position. gotoByte, skip, available, countUnread and
 * count deal with the read position and the amount read, and length gives the total size.
 * IMgram.getPayloadInputStreamHandle returns one for a payload; ISonicDataOutput is the writing
 * counterpart.
 */
using System;

namespace Welrano.Client.Mgram
{
    public interface ISonicDataInput
    {
        int length();

        /// <summary>
        /// ReadFully returns nothing, while the Read(byte[]) and Read(byte[], int, int) overloads
        /// return an int count.
        /// </summary>
        void ReadFully(byte[] b);
        void ReadFullyAt(int pos, byte[] b);
        void ReadFully(byte[] b, int off, int len);
        void ReadFullyAt(int pos, byte[] b, int off, int len);


        /// <summary>
        /// The At methods take their own position argument rather than using the position that
        /// gotoByte sets.
        /// </summary>
        void gotoByte(int offset);

        bool ReadBoolean();
        bool ReadBooleanAt(int pos);

        byte ReadByte();
        byte ReadByteAt(int pos);

        /// <summary> reads Unsigned byte (8-bit) as int, checks for end of stream</summary>
        byte ReadUnsignedByte();
        /// <summary>
        /// The At forms of the unsigned reads return int, while the sequential ReadUnsignedByte and
        /// ReadUInt16 return byte and ushort.
        /// </summary>
        int ReadUnsignedByteAt(int pos);

        /// <summary> reads Signed short (16-bit), checks for end of stream</summary>
        short ReadInt16();
        short ReadShortAt(int pos);

        /// <summary> reads Unsigned short as int, checks for end of stream</summary>
        ushort ReadUInt16();
        int ReadUnsignedShortAt(int pos);

        char ReadChar();
        char ReadCharAt(int pos);

        int ReadInt32();
        int ReadIntAt(int pos);

        long ReadInt64();
        long ReadLongAt(int pos);

        float ReadSingle();
        float ReadFloatAt(int pos);

        double ReadDouble();
        double ReadDoubleAt(int pos);

        /// <summary>
        /// The UTF readers come in plain, short and positioned forms, and lengthUTF and lengthUTFAt
        /// report an int length for a UTF value.
        /// </summary>
        string ReadUTF();
        string ReadShortUTF();
        byte ReadUTFToByte();
        string ReadUTFAt(int pos);

        int lengthUTF ();
        int lengthUTFAt (int pos);

        int Read(byte[] data);
        void Read(char[] data);
        void Read(short[] data);
        void Read(int[] data);
        void Read(long[] data);

        String ReadString();

        int available();

        int Read();

        int Read(byte[] b, int offset, int len);

        int ReadAt(int pos, byte[] b, int offset, int len);

        object ReadObject();

        object ReadObjectMessage();

        long skip(long amount);

        void Flush();
        
        int countUnread ();

        int count();
    }
}
