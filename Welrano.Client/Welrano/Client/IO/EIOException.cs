/*
 * Base exception for the connection I/O layer, carrying a message and an integer error code that
 * getError returns; the code is 0 when the message-only constructor is used.
 */
using System;
using System.Runtime.CompilerServices;
using Welrano.Client.Evs;
using Welrano.Client.IO;
using Welrano.Client.IO.Evs;
using Welrano.Client.Mgram;
using Welrano.Client.Sys;

namespace Welrano.Client.IO
{
    // Connection exception classes

    public class EIOException : Exception
    {
        private int m_errorcode = 0;

        public EIOException(String str)
            : base(str)
        {
        }

        public EIOException(int errcode, String str)
            : base(str)
        {
            m_errorcode = errcode;
        }

        public int getError()
        {
            return m_errorcode;
        }
    }
}
