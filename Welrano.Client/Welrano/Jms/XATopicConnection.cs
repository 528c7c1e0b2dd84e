/*
 * XA connection for topics, which creates either XA topic sessions or ordinary topic sessions.
 */
namespace Welrano.Jms
{
    public interface XATopicConnection : XAConnection, TopicConnection, Connection
    {
        XATopicSession createXATopicSession();
        TopicSession createTopicSession(bool transacted, int acknowledgeMode);
    }
}
