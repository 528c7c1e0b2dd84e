using System;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// Markup class for encryption errors (not to be confused with 
    /// NetSslError).
    /// </summary>
    public class CryptoError : ApplicationException
    {

        private CryptoError()
            : base("I thought this error was impossible to create!")
        {
        }

        ///<summary>
        /// Constructs a new CryptoError with the specified reason.
        ///</summary>
        internal CryptoError(String reason)
            : base(reason)
        {
        }

        /// <summary>
        /// This field is set once by the static constructor, which runs before
        /// logNativeLibraryLoadFailure first reads it.
        /// </summary>
        static private readonly String s_msg;

        ///<summary>
        /// This function indicates that is was not possible to intstantiate the implementing
        /// class because of the specified failure (which should be a 
        /// LoadLibrary exception).
        ///</summary>
        protected internal static void logNativeLibraryLoadFailure(Exception t)
        {
            Console.Out.WriteLine(s_msg);
            // The failure exception is the format argument of the STR008 message.
            Console.Out.WriteLine(string.Format(prAccessor.getString("STR008"), t));
        }

        static CryptoError()
        {
            s_msg = prAccessor.getString("STR007");
        }
    }
}
