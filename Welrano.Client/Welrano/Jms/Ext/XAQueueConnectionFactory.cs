/*
 * Joins the extended connection factory with the JMS XA queue factory.
 */
namespace Welrano.Jms.Ext
{
    public interface XAQueueConnectionFactory : ConnectionFactory, Welrano.Jms.XAQueueConnectionFactory
    {
    }
}
