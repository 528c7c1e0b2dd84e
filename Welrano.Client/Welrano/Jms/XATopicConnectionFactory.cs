/*
 * Factory that combines XA and topic connection creation and adds XA topic connections, with or
 * without a user name and password.
 */
namespace Welrano.Jms {
  public interface XATopicConnectionFactory : XAConnectionFactory,
                                              TopicConnectionFactory,
                                              ConnectionFactory
  {
          
    XATopicConnection createXATopicConnection();
    XATopicConnection createXATopicConnection(string userName, string password);
  }
}
