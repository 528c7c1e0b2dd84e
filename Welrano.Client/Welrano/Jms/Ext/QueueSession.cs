/*
 * Joins the extended session with the JMS queue session interface.
 */
namespace Welrano.Jms.Ext
{
    public interface QueueSession : Session, Welrano.Jms.QueueSession
    {
    }
}
