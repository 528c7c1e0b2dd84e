/*
 * Topic connection, which adds the creation of topic-typed sessions.
 */
namespace Welrano.Jms {
  public interface TopicConnection : Connection 
  {
    TopicSession createTopicSession(bool transacted, int acknowledgeMode);
  }
}
