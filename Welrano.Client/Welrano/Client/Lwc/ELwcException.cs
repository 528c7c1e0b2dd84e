using System;
using System.Text;

namespace Welrano.Client.Lwc
{
    /// <summary>
    /// LWC Exception base class.
    /// </summary>
    public class ELwcException : ApplicationException
    {
        // Underlying exception
        private Exception    exception;

        // Name of what failed.
        private string whatFailed;

        /// <summary>
        /// Initializes a new LWC exception.
        /// </summary>
        /// <param name="whatFailed">
        /// The name of the failed method on which the exception is being thrown.
        /// </param>
        /// <param name="exception">
        /// The underlying exception to embed in the lwc exception.
        /// </param>
        public ELwcException(string whatFailed, Exception exception)
        {
            this.exception = exception;
            // A null whatFailed becomes an empty string here, because StringBuilder treats null as
            // empty.
            this.whatFailed = new StringBuilder(whatFailed).ToString();
        }

        /// <summary>
        /// Initializes a new LWC exception.
        /// </summary>
        /// <param name="whatFailed">
        /// The name of the failed method on which the exception is being thrown.
        /// </param>
        /// <param name="failure">
        /// The formatted failure string.
        /// </param>
        /// <remark>
        /// The format of the failure string is either empty for JMS exceptions, or [err] [err text] [whatFailed'=] [failure string]
        /// </remark>
        public ELwcException(string whatFailed, string failure)
        {
            // The failure text is wrapped in an exception so getMessage reads exception.Message
            // the same way for both constructors.
            this.exception = new ApplicationException(failure);
            this.whatFailed = new StringBuilder(whatFailed).ToString();
        }

        /// <summary>
        /// Exception message.
        /// </summary>
        public override string Message
        {
            get
            {
                // Message, ToString and getMessage all yield the same text; getMessage must never
                // read Message or ToString, or the calls would recurse.
                return ToString();
            }
        }

        /// <summary>
        /// Retrieve embedded exception.
        /// </summary>
        public Exception getExtendedException()
        {
            return exception;
        }

        /// <summary>
        /// Retrieve exception message.
        /// </summary>
        public string getMessage()
        {
            // For example, whatFailed "start" with failure "connection is closed" gives "start :
            // connection is closed".
            return whatFailed + " : " + exception.Message;
        }

        /// <summary>
        /// Retrieve exception as a string.
        /// </summary>
        public override string ToString()
        {
            return getMessage();
        }
    }
}
