/*
 * JMSException for a call made while an object is in the wrong state, with an optional error code.
 */
namespace Welrano.Jms
{
    public class IllegalStateException : JMSException
    {
        public IllegalStateException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        public IllegalStateException(string reason)
            : base(reason)
        {
        }
    }
}
