namespace Welrano.Jms {
  using System.Collections;

  /**
   * Used to send a message containing a set of name-value pairs, where names
   * are Strings and values are standard types.  The entries can be accesssed
   * sequentially or randomly by name.
   */
  public interface MapMessage : Message
  {
    /// <summary>
    /// Values are looked up by name; itemExists tests a name without converting its value.
    /// </summary>
    System.Collections.IEnumerator getMapNames();
    bool getBoolean(string name);
    byte getByte(string name);
    short getShort(string name);
    char getChar(string name);
    int getInt(string name);
    long getLong(string name);
    float getFloat(string name);
    double getDouble(string name);
    string getString(string name);
    byte [] getBytes(string name);
    object getObject(string name);
    void setBoolean(string name, bool val);
    void setByte(string name, byte val);
    void setShort(string name, short val);
    void setChar(string name, char val);
    void setInt(string name, int val);
    void setLong(string name, long val);
    void setFloat(string name, float val);
    void setDouble(string name, double val);
    void setString(string name, string val);
    void setBytes(string name, byte [] val);
    /// <summary>
    /// Stores length bytes from offset, e.g. offset 2 and length 3 take val[2], val[3] and val[4].
    /// </summary>
    void setBytes(string name, byte [] val, int offset, int length);
    void setObject(string name, object val);
    bool itemExists(string name);
  }
}
