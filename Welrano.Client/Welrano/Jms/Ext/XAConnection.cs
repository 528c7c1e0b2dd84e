/*
 * Joins the extended connection with the JMS XA connection interface.
 */
namespace Welrano.Jms.Ext
{
    public interface XAConnection : Connection, Welrano.Jms.XAConnection
    {
    }
}
