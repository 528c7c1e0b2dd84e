/*
 * Acknowledge mode codes for createSession: SESSION_TRANSACTED is 0, and the others run from 1 to
 * 3.
 */
namespace Welrano.Jms
{
    public sealed class SessionMode
    {
        public const int AUTO_ACKNOWLEDGE = 1;
        public const int CLIENT_ACKNOWLEDGE = 2;
        public const int DUPS_OK_ACKNOWLEDGE = 3;
        public const int SESSION_TRANSACTED = 0;
    }
}
