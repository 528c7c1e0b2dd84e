/*
 * Declares a sender whose defaults are set once: delivery mode, priority, time to live, and flags
 * that suppress message IDs and timestamps. The short send overloads use these defaults, and the
 * longer ones take the first three per call.
 */
namespace Welrano.Jms {
  /**
   * This is the main interface for message production.
   */
  public interface MessageProducer 
  {
    bool getDisableMessageID();
    void setDisableMessageID(bool disableMessageID);
    bool getDisableMessageTimestamp();
    void setDisableMessageTimestamp(bool disableMessageTimestamp);
    int getDeliveryMode();
    void setDeliveryMode(int deliveryMode);
    int getPriority();
    void setPriority(int priority);
    long getTimeToLive();
    void setTimeToLive(long ttl);
    Destination getDestination();
    void send(Message message);
    void send(Message message, int deliveryMode, int priority, long timeToLive);
    /// <summary>
    /// Overloads that take a Destination send there instead of to the producer's own destination.
    /// </summary>
    void send(Destination destination, Message message);
    void send(Destination destination, Message message, int deliveryMode, int priority, long timeToLive);
    void close();
  }
}
