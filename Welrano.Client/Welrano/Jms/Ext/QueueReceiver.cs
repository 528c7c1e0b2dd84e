/*
 * Joins the extended consumer with the JMS queue receiver interface.
 */
namespace Welrano.Jms.Ext
{
    public interface QueueReceiver : MessageConsumer, Welrano.Jms.QueueReceiver
    {
    }
}
