namespace Welrano.Jms {
  /**
   * Used to send a message containing an autonomous set of read/write streams.
   * A stream is represented as a named permanent storage place in the data
   * portion of a message.
   */
  public interface StreamMessage : Message 
  {
    /// <summary>
    /// Values must be read back in the order they were written. reset ends writing and moves
    /// reading to the start of the body.
    /// </summary>
    bool readBoolean();
    byte readByte();
    short readShort();
    char readChar();
    int readInt();
    long readLong();
    float readFloat();
    double readDouble();
    string readString();
    int readBytes(byte [] val);
    object readObject();
    void writeBoolean(bool val);
    void writeByte(byte val);
    void writeShort(short val);
    void writeChar(char val);
    void writeInt(int val);
    void writeLong(long val);
    void writeFloat(float val);
    void writeDouble(double val);
    void writeString(string val);
    void writeBytes(byte [] val);
    void writeBytes(byte [] val, int offset, int length);
    void writeObject(object val);
    void reset();
  }
}
