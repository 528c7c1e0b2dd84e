/*
 * Consumer bound to one queue, which getQueue returns.
 */
namespace Welrano.Jms {
  public interface QueueReceiver : MessageConsumer 
  {
    Queue getQueue();
  }
}
