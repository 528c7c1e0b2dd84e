/*
 * Joins the extended connection factory with the JMS XA topic factory.
 */
namespace Welrano.Jms.Ext
{
    public interface XATopicConnectionFactory : ConnectionFactory, Welrano.Jms.XATopicConnectionFactory
    {
    }
}
