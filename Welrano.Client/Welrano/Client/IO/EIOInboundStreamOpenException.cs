/*
 * An EIOException subtype with a message only, so getError always returns 0.
 */
using System;
using Welrano.Client.IO;

namespace Welrano.Client.IO
{
    public class EIOInboundStreamOpenException : EIOException
    {
        public EIOInboundStreamOpenException(String str) : base(str)
        {
        }
    }
}
