/*
 * Factory for topic connections, with or without a user name and password.
 */
namespace Welrano.Jms {
  public interface TopicConnectionFactory : ConnectionFactory 
  {
    TopicConnection createTopicConnection();
    TopicConnection createTopicConnection(string userName, string password);
  }
}
