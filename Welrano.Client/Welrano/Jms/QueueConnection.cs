/*
 * Queue connection, which adds the creation of queue-typed sessions.
 */
namespace Welrano.Jms {
  public interface QueueConnection : Connection 
  {
    QueueSession createQueueSession(bool transacted, int acknowledgeMode);
  }
}
