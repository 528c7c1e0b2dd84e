/*
 * Consumer bound to a topic, which also reports its noLocal setting.
 */
namespace Welrano.Jms {
  public interface TopicSubscriber : MessageConsumer 
  {
    Topic getTopic();
    bool getNoLocal();
  }
}
