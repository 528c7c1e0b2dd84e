/*
 * XA session that exposes its underlying topic session.
 */
namespace Welrano.Jms
{
    public interface XATopicSession : XASession, Session
    {
        TopicSession getTopicSession();
    }
}
