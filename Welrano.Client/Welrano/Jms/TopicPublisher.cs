/*
 * Topic producer; publish overloads that take a Topic send there instead of to the publisher's own
 * topic.
 */
namespace Welrano.Jms {
  public interface TopicPublisher : MessageProducer 
  {
    Topic getTopic();
    void publish(Message message);
    void publish(Message message, int deliveryMode, int priority, long timeToLive);
    void publish(Topic topic, Message message);
    void publish(Topic topic, Message message, int deliveryMode, int priority, long timeToLive);
  }
}
