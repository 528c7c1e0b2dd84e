/*
 * Joins the extended connection with the JMS queue connection interface.
 */
namespace Welrano.Jms.Ext
{
    public interface QueueConnection : Connection, Welrano.Jms.QueueConnection
    {
    }
}
