using System;
using Welrano.Client.SonicSystem;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// Thrown when a particular provider does not have any cipher suite
    /// available or if no proper implementation of JsseCipher are available
    /// or when the API user supplies an invalid length for the key size
    /// to initialize the cipher object.
    /// </summary>
    public class EInvalidCipherSuiteException : ESecurityGeneralException
    {
        /// <summary>
        /// error id of the exception.
        /// </summary>
        private static readonly int ERROR_ID = 2301;

        /// <summary>
        /// actual error message starts
        /// </summary>
        private const String ERROR_MSG = "Invalid Cipher Suite Configuration.";

        /// <summary>
        /// returns the error id that was created for this exception.
        /// </summary>
        public virtual int ErrorId
        {
            // Reports 2301, not the stored id, which ESecurityGeneralException has raised by 2000
            // to 4301.
            get
            {
                return ERROR_ID;
            }
        }

        /// <summary>
        /// returns the error id together with the default error message.
        /// </summary>
        public new virtual string Message
        {
            get
            {
                // Declared with new, so this text appears only through a reference typed as this
                // class; a base-typed reference reads the base Message.
                return ERROR_ID + ": " + ERROR_MSG;
            }
        }

        /// <summary>
        /// default constructor to use with care!!. if there are no errors thrown
        /// by the methods of this API, this constructor won't be called at all.
        /// it uses ERROR_ID and ERROR_MSG.
        /// </summary>
        private EInvalidCipherSuiteException()
            : base(ERROR_ID, ERROR_MSG)
        {
        } // end of constructor

        /// <summary>
        /// this constructor will be called with default error
        /// message. the supplied error id is not used; ERROR_ID is
        /// used instead.
        /// </summary>
        /// 
        /// <param name="errorID">internal error id</param>
        internal EInvalidCipherSuiteException(int errorID)
            : base( ERROR_ID, ERROR_MSG)
        {
        } // end constructor

        /// <summary>
        /// The id stays ERROR_ID here too, so the base stores 4301 whatever message is given.
        /// </summary>
        public EInvalidCipherSuiteException(String errorMessage)
            : base(ERROR_ID, errorMessage)
        { }
    } // end class
} // end namespace
