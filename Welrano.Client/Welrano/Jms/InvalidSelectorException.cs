/*
 * JMSException for a message selector that is not valid, with an optional error code.
 */
namespace Welrano.Jms
{
    public class InvalidSelectorException : JMSException
    {
        public InvalidSelectorException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        public InvalidSelectorException(string reason)
            : base(reason)
        {
        }
    }
}
