/*
 * Combines the extended XA and topic connections with the JMS XA topic connection.
 */
namespace Welrano.Jms.Ext
{
    public interface XATopicConnection : XAConnection, TopicConnection, Welrano.Jms.XATopicConnection
    {
    }
}
