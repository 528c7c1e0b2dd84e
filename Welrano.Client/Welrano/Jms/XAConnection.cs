/*
 * Connection that creates XA sessions as well as ordinary ones.
 */
namespace Welrano.Jms
{
    public interface XAConnection : Connection
    {
        XASession createXASession();
        Session createSession(bool transacted, int acknowledgeMode);
    }
}
