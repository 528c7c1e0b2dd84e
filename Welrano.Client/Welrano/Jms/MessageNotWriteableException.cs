/*
 * JMSException for writing to a message that is not writeable, with an optional error code.
 */
namespace Welrano.Jms
{
    public class MessageNotWriteableException : JMSException
    {
        public MessageNotWriteableException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        public MessageNotWriteableException(string reason)
            : base(reason)
        {
        }
    }
}
