/*
 * Builds messages as "<what> failed: <reason>", e.g. ("connect", "refused") gives "connect failed:
 * refused". The Exception form keeps only the inner exception's Message.
 */
namespace Welrano.Client.Evs.Cs.Nwlink
{
    using System;

    /// <summary>
    /// Failure of a network link operation.
    /// </summary>
    public class EEvsNetworkLinkException : EEvsException
    {
        public EEvsNetworkLinkException(String whatFailed, String reason)
            : base(whatFailed + " failed: " + reason)
        {
        }

        public EEvsNetworkLinkException(String whatFailed, Exception e)
            : this(whatFailed, e.Message)
        {
        }
    }
}
