/*
 * JMSException for a message value of the wrong type or format, with an optional error code.
 */
namespace Welrano.Jms
{
    public class MessageFormatException : JMSException
    {
        public MessageFormatException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        public MessageFormatException(string reason)
            : base(reason)
        {
        }
    }
}
