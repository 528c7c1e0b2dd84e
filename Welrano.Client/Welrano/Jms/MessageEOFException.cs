/*
 * JMSException for reading past the end of a message body, with an optional error code.
 */
namespace Welrano.Jms
{
    public class MessageEOFException : JMSException
    {
        public MessageEOFException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        public MessageEOFException(string reason)
            : base(reason)
        {
        }
    }
}
