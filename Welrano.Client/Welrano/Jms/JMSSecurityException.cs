namespace Welrano.Jms
{
    /**
     * an exception when the user is unauthorized to call a method.
     */

    public class JMSSecurityException : JMSException
    {
        /**
         * Constructs a JMSSecurityException with the specific reason and WelranoMQ
         * error code.
         * @param	reason	the reasong for the exception
         * @param	errorCode	the WelranoMQ error code
         */
        public JMSSecurityException(string reason, string errorCode)
            : base(reason, errorCode)
        {
        }

        /**
         * Constructs a JMSSecurityException with the specific reason.
         * @param	reason	the reasong for the exception
         */
        public JMSSecurityException(string reason)
            : base(reason)
        {
        }
    }
}
