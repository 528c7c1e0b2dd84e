/*
 * Security exception base class whose constructors offset every error id by 2000 before passing it
 * to EGeneralException.
 */
using System;
using Welrano.Client.SonicSystem;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// Security general exception class.
    /// </summary>
    public class ESecurityGeneralException : EGeneralException
    {
        /// <summary>
        /// For example, EInvalidCipherSuiteException passes 2301, which reaches the base as 4301.
        /// </summary>
        public ESecurityGeneralException(int errId, String msg)
            : base(errId + 2000, msg)
        { }

        /// <summary>
        /// With no id given, 2000 is used, the same as passing an id of zero.
        /// </summary>
        public ESecurityGeneralException(String msg)
            : base(2000, msg)
        { }
    }
}
