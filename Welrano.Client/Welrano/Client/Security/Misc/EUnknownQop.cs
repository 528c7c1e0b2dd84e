using System;
using ESecuritySemanticsViolation =  Welrano.Client.SonicSystem.ESecuritySemanticsViolation;

namespace Welrano.Client.Security.Misc
{
    /// <summary> Thrown when an unknown Quality of Protection(QOP) is used.</summary>
    public class EUnknownQop : ESecuritySemanticsViolation
    {
        /// <summary>
        /// Uses the single-argument base constructor, so the error id is 200.
        /// </summary>
        public EUnknownQop(short qop):base(System.String.Format("Attempting to use an unknown qop = {0}", qop))
        {
        }
    }
}
