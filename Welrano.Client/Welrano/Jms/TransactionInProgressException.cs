/*
 * JMSException for an operation that is not allowed while a transaction is in progress, optionally
 * with an error code.
 */
namespace Welrano.Jms
{
    public class TransactionInProgressException : JMSException
    {
        public TransactionInProgressException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        public TransactionInProgressException(string reason)
            : base(reason)
        {
        }
    }
}
