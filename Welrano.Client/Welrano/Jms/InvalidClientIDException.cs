/*
 * JMSException raised when a client ID is rejected, optionally carrying an error code string.
 */
namespace Welrano.Jms
{
    public class InvalidClientIDException : JMSException
    {
        public InvalidClientIDException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        public InvalidClientIDException(string reason)
            : base(reason)
        {
        }
    }
}
