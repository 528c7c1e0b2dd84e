/*
 * Declares what every message type shares. It has header fields such as ID, timestamp, correlation
 * ID, reply-to, destination, delivery mode, redelivered flag, type, expiration and priority, each
 * with a getter and a setter. It has application properties that are read and written by name in
 * typed form, and it has acknowledge and clearBody. Text, bytes, map, stream and object messages
 * extend it with their own bodies.
 */
namespace Welrano.Jms {
  using System.Collections;
  using Welrano.Jms.Xa;

  /**
   * All messages extend from this interface.
   */
  public interface Message 
  {
    string getJMSMessageID();
    void setJMSMessageID(string messageID);
    long getJMSTimestamp();
    void setJMSTimestamp(long timestamp);
    /// <summary>
    /// The correlation ID has two forms, raw bytes and a string.
    /// </summary>
    byte [] getJMSCorrelationIDAsBytes();
    void setJMSCorrelationIDAsBytes(byte [] correlationId);
    string getJMSCorrelationID();
    void setJMSCorrelationID(string correlationID);
    Destination getJMSReplyTo();
    void setJMSReplyTo(Destination replyTo);
    Destination getJMSDestination();
    void setJMSDestination(Destination dest);
    int getJMSDeliveryMode();
    void setJMSDeliveryMode(int deliveryMode);
    bool getJMSRedelivered();
    void setJMSRedelivered(bool redlivered);
    string getJMSType();
    void setJMSType(string type);
    long getJMSExpiration();
    void setJMSExpiration(long expiration);
    /// <summary>
    /// DefaultMessageProperties gives 4 as the default priority and 0 as the default time to live.
    /// </summary>
    int getJMSPriority();
    void setJMSPriority(int priority);
    /// <summary>
    /// Property names come back through a non-generic IEnumerator, so each element must be cast.
    /// </summary>
    System.Collections.IEnumerator getPropertyNames();
    void clearProperties();
    bool propertyExists(string name);
    bool getBooleanProperty(string name);
    byte getByteProperty(string name);
    short getShortProperty(string name);
    int getIntProperty(string name);
    long getLongProperty(string name);
    float getFloatProperty(string name);
    double getDoubleProperty(string name);
    string getStringProperty(string name);
    object getObjectProperty(string name);
    void setBooleanProperty(string name, bool val);
    void setByteProperty(string name, byte val);
    void setShortProperty(string name, short val);
    void setIntProperty(string name, int val);
    void setLongProperty(string name, long val);
    void setFloatProperty(string name, float val);
    void setDoubleProperty(string name, double val);
    void setStringProperty(string name, string val);
    void setObjectProperty(string name, object val);
    void acknowledge();
    void clearBody();
  }
}
