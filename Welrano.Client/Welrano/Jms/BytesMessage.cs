/*
 * Declares the message whose body is a sequence of typed values. Write methods append booleans,
 * numbers, chars, UTF strings and byte arrays, and read methods return them in the order written
 * once reset has been called. getBodyLength reports the body size in bytes.
 */
namespace Welrano.Jms
{
    /**
     * Used to send a message containing a stream of uninterpreted bytes.
     */
    public interface BytesMessage : Message
    {
        long getBodyLength();
        bool readBoolean();
        byte readByte();
        int readUnsignedByte();
        short readShort();
        int readUnsignedShort();
        char readChar();
        int readInt();
        long readLong();
        float readFloat();
        double readDouble();
        string readUTF();
        /// <summary>
        /// Both overloads fill an array the caller supplies and return an int count; the second
        /// limits the read to length bytes.
        /// </summary>
        int readBytes(byte[] readValue);
        int readBytes(byte[] readValue, int length);
        void writeBoolean(bool writeValue);
        void writeByte(byte writeValue);
        void writeShort(short writeValue);
        void writeChar(char writeValue);
        void writeInt(int writeValue);
        void writeLong(long writeValue);
        void writeFloat(float writeValue);
        void writeDouble(double writeValue);
        void writeUTF(string writeValue);
        void writeBytes(byte[] writeValue);
        void writeBytes(byte[] writeValue, int offset, int length);
        void writeObject(object writeValue);
        void reset();
    }
}
