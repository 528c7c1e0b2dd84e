/*
 * Combines the extended XA and queue connections with the JMS XA queue connection.
 */
namespace Welrano.Jms.Ext
{
    public interface XAQueueConnection : XAConnection, QueueConnection, Welrano.Jms.XAQueueConnection
    {
    }
}
