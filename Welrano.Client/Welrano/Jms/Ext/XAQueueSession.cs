/*
 * Joins the extended XA session with the JMS XA queue session.
 */
namespace Welrano.Jms.Ext
{
    public interface XAQueueSession : XASession, Welrano.Jms.XAQueueSession
    {
    }
}
