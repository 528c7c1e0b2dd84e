/*
 * XA session that exposes its underlying queue session.
 */
namespace Welrano.Jms
{
    public interface XAQueueSession : XASession, Session
    {
        QueueSession getQueueSession();
    }
}
