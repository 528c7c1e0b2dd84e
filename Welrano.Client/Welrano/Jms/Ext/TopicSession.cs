/*
 * Joins the extended session with the JMS topic session interface.
 */
namespace Welrano.Jms.Ext
{
    public interface TopicSession : Session, Welrano.Jms.TopicSession
    {
    }
}
