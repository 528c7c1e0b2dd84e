/*
 * An EIOException subtype with a message only, so getError always returns 0.
 */
using System;
using Welrano.Client.IO;

namespace Welrano.Client.IO
{
    public class EIOOutboundStreamClosedException : EIOException
    {
        public EIOOutboundStreamClosedException(String str) : base(str)
        {
        }
    }
}
