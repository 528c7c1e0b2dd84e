/*
 * Queue-specific session that creates queues, receivers and browsers (each optionally with a
 * message selector), senders, and temporary queues.
 */
namespace Welrano.Jms {
  public interface QueueSession : Session 
  {
    Queue createQueue(string queueName);
    QueueReceiver createReceiver(Queue queue);
    QueueReceiver createReceiver(Queue queue, string messageSelector);
    QueueSender createSender(Queue queue);
    QueueBrowser createBrowser(Queue queue);
    QueueBrowser createBrowser(Queue queue, string messageSelector);
    TemporaryQueue createTemporaryQueue();
  }
}
