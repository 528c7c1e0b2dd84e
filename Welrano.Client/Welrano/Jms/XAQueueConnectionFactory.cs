/*
 * Factory that combines XA and queue connection creation and adds XA queue connections, with or
 * without a user name and password.
 */
namespace Welrano.Jms {
  public interface XAQueueConnectionFactory : XAConnectionFactory,
                                              QueueConnectionFactory,
                                              ConnectionFactory
  {
    XAQueueConnection createXAQueueConnection();
    XAQueueConnection createXAQueueConnection(string userName, string password);
  }
}
