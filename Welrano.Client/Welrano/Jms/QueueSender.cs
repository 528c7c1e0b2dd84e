/*
 * Queue-typed producer; overloads that take a Queue send there instead of to the sender's own
 * queue.
 */
namespace Welrano.Jms {
  public interface QueueSender : MessageProducer 
  {
    Queue getQueue();
    void send(Message message);
    void send(Message message, int deliveryMode, int priority, long timeToLive);
    void send(Queue queue, Message message);
    void send(Queue queue, Message message, int deliveryMode, int priority, long timeToLive);
  }
}
