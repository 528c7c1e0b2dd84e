/*
 * An EIOException subtype that exposes both base constructors, so it can carry an error code.
 */
using System;
using Welrano.Client.IO;

namespace Welrano.Client.IO
{
    public class EIOIOException : EIOException
    {
        public EIOIOException(String str) : base(str)
        {
        }
        public EIOIOException(int errcode, String str) : base(errcode, str)
        {
        }
    }
}
