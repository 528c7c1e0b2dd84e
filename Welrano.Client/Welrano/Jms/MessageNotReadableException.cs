/*
 * JMSException for reading a message body that is not readable, with an optional error code.
 */
namespace Welrano.Jms
{
    public class MessageNotReadableException : JMSException
    {
        public MessageNotReadableException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        public MessageNotReadableException(string reason)
            : base(reason)
        {
        }
    }
}
