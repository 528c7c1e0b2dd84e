/*
 * Factory for queue connections, with or without a user name and password.
 */
namespace Welrano.Jms {
  public interface QueueConnectionFactory : ConnectionFactory 
  {
    QueueConnection createQueueConnection();
    QueueConnection createQueueConnection(string userName, string password);
  }
}
