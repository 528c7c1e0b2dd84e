/*
 * Joins the extended XA session with the JMS XA topic session.
 */
namespace Welrano.Jms.Ext
{
    public interface XATopicSession : XASession, Welrano.Jms.XATopicSession
    {
    }
}
