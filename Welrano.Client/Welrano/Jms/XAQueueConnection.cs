/*
 * XA connection for queues, which creates either XA queue sessions or ordinary queue sessions.
 */
namespace Welrano.Jms
{
    public interface XAQueueConnection : XAConnection, QueueConnection, Connection
    {
        XAQueueSession createXAQueueSession();
        QueueSession createQueueSession(bool transacted, int acknowledgeMode);
    }
}
