/*
 * JMSException for a commit that ended with the transaction rolled back, optionally with an error
 * code.
 */
namespace Welrano.Jms
{
    public class TransactionRolledBackException : JMSException
    {
        public TransactionRolledBackException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        public TransactionRolledBackException(string reason)
            : base(reason)
        {
        }
    }
}
