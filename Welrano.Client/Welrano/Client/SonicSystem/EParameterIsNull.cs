/*
 * Usage error with error id 119; public callers must pass the message text.
 */
using System;

namespace Welrano.Client.SonicSystem
{
    public class EParameterIsNull : EUsage
    {
        private const int ERROR_ID = 119;

        private EParameterIsNull() : base(ERROR_ID)
        {
        }

        public EParameterIsNull(System.String s) : base(ERROR_ID, s)
        {
        }
    }
}
