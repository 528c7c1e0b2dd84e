/*
 * Declares the unit that creates messages of each type, along with producers, consumers, browsers,
 * durable subscribers and temporary destinations. Whether it is transacted, and its acknowledge
 * mode, are fixed when a connection creates it.
 */
namespace Welrano.Jms {
  public interface Session 
  {
    bool getTransacted();
    int getAcknowledgeMode();
    MessageListener getMessageListener();
    void setMessageListener(MessageListener listener);
    BytesMessage createBytesMessage();
    MapMessage createMapMessage();
    Message createMessage();
    ObjectMessage createObjectMessage();
    ObjectMessage createObjectMessage(System.Runtime.Serialization.ISerializable obj);
    StreamMessage createStreamMessage();
    TextMessage createTextMessage();
    TextMessage createTextMessage(string text);
    /// <summary>
    /// commit and rollback apply to transacted sessions, and recover restarts delivery of
    /// unacknowledged messages in a session that is not transacted.
    /// </summary>
    void commit();
    void rollback();
    void recover();
    void run();
    MessageProducer createProducer(Destination destination);
    MessageConsumer createConsumer(Destination destination);
    MessageConsumer createConsumer(Destination destination, string messageSelector);
    MessageConsumer createConsumer(Destination destination, string messageSelector, bool NoLocal);
    Queue createQueue(string queueName);
    Topic createTopic(string topicName);
    TopicSubscriber createDurableSubscriber(Topic topic, string name);
    TopicSubscriber createDurableSubscriber(Topic topic, string name, string messageSelector, bool noLocal);
    QueueBrowser createBrowser(Queue queue);
    QueueBrowser createBrowser(Queue queue, string messageSelector);
    TemporaryQueue createTemporaryQueue();
    TemporaryTopic createTemporaryTopic();
    /// <summary>
    /// unsubscribe takes the name that was given to createDurableSubscriber.
    /// </summary>
    void unsubscribe(string name);
    void close();
  }
}
