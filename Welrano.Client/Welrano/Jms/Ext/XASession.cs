/*
 * Joins the extended session with the JMS XA session interface.
 */
namespace Welrano.Jms.Ext
{
    public interface XASession : Session, Welrano.Jms.XASession
    {
    }
}
