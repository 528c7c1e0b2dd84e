/*
 * Joins the extended connection with the JMS topic connection interface.
 */
namespace Welrano.Jms.Ext
{
    public interface TopicConnection : Connection, Welrano.Jms.TopicConnection
    {
    }
}
