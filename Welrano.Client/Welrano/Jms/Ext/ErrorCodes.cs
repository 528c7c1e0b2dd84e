/*
 * Numeric error codes that a JMSException can carry, plus a test for one of them. JMSException
 * keeps its code as a string, so testException parses it to an int before comparing it with the
 * requested constant.
 */
namespace Welrano.Jms.Ext
{
    using System;

    public sealed class ErrorCodes
    {
        /// <summary>
        /// These four are static readonly rather than const, so unlike the consts below they cannot
        /// appear in switch case labels.
        /// </summary>
        public static readonly int ERROR = -1;
        public static readonly int ERR_PRIVACY_FAILED = -2;
        public static readonly int ERR_INTEGRITY_FAILED = -3;
        public static readonly int ERR_CONNECTION_DROPPED = -5;
        public const int ERR_MESSAGELISTENER_RUNTIME_EXCEPTION = -15;
        public const int ERR_FLOW_CONTROL_EXCEPTION = -16;
        public const int ERR_TOO_LARGE_FOR_QUEUE = -17;
        public const int TXN_INDEX_ALREADY_EXISTS = -18;
        public const int TXN_DATABASE_EXCEPTION = -19;
        public const int TXN_INVALID_DATA = -20;
        public const int TXN_INDICES_NOT_SUPPORTED = -21;
        public const int ERR_JMS_OBJECT_CLOSED = -22;
        public const int ERR_TXN_IDLE_TIMEOUT = -23;
        public const int ERR_THREAD_INTERRUPTED = -24;
        public const int ERR_EXTERNAL_AUTHENTICATION_FAILED = -25;
        public const int ERR_CONNECTION_LIMIT_EXCEEDED = -26;
        public const int BROWSER_CLOSED_DURING_RECONNECT = -5000;

        /// <summary>
        /// Returns true only if the exception's code parses to exactly aCode. A null or non-numeric
        /// code gives false rather than an exception. For example, the code "-22" tested against
        /// ERR_JMS_OBJECT_CLOSED returns true.
        /// </summary>
        public static bool testException(JMSException anException, int aCode)
        {
            string msg = anException.getErrorCode();
            int val;
            bool ret;

            if (msg != null)
            {
                try
                {
                    // int.Parse accepts a leading sign and surrounding spaces, so " -5" matches
                    // ERR_CONNECTION_DROPPED.
                    val = int.Parse(msg);
                    ret = (val == aCode);
                }

                catch (FormatException)
                {
                    ret = false;
                }
            }

            else
            {
                return (false);
            }

            return (ret);
        }
    }
}
