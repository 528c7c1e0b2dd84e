/*
 * An EIOException subtype that differs only by type; getError returns 0.
 */
using System;
using Welrano.Client.IO;

namespace Welrano.Client.IO
{
    public class EIOTimeoutException : EIOException
    {
        public EIOTimeoutException(String str) : base(str)
        {
        }
    }
}
