/*
 * Topic-specific session that creates topics, subscribers (durable or not, optionally with a
 * selector and noLocal), publishers and temporary topics, and removes durable subscriptions by
 * name.
 */
namespace Welrano.Jms {
  public interface TopicSession : Session 
  {
    Topic createTopic(string topicName);
    TopicSubscriber createSubscriber(Topic topic);
    TopicSubscriber createSubscriber(Topic topic, string messageSelector, bool noLocal);
    TopicSubscriber createDurableSubscriber(Topic topic, string name);
    TopicSubscriber createDurableSubscriber(Topic topic, string name, string messageSelector, bool noLocal);
    TopicPublisher createPublisher(Topic topic);
    TemporaryTopic createTemporaryTopic();
    void unsubscribe(string name);
  }
}
