/*
 * An EIOException subtype that differs only by type; getError returns 0.
 */
using System;
using Welrano.Client.IO;

namespace Welrano.Client.IO
{
    public class EIOFlushPendingException : EIOException
    {
        public EIOFlushPendingException(String str) : base(str)
        {
        }
    }
}
