using System;
using System.Drawing;

namespace mirador.garnovex.utilities
{
    /// <summary>
    /// Describes the event data for write of trace.
    /// </summary>
    public class WriteTraceEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor for WriteTraceEventArgs
        /// </summary>
        /// <param name="prefixIn">
        /// The name specifying the source of the writer.
        /// </param>
        /// <param name="dataIn">
        /// The data to be written.
        /// </param>
        /// <param name="colorIn">
        /// Color to use for result.
        /// </param>
        public WriteTraceEventArgs(String prefixIn, String dataIn, Color colorIn)
        {
            // Color is a value type, so the stored color is a copy; the two strings are kept by
            // reference.
            prefix = prefixIn;
            data = dataIn;
            color = colorIn;
        }
        /// <summary>
        /// Name specifying the source of the writer.
        /// </summary>
        private String prefix;
        /// <summary>
        /// Data to be written.
        /// </summary>
        private String data;
        /// <summary>
        /// Color to use for result.
        /// </summary>
        private Color color;

        /// <summary>
        /// Name specifying the source of the writer.
        /// </summary>
        public String Prefix
        {
            // The setters let a handler change the prefix or data before later handlers run,
            // because every handler receives this same instance.
            get { return prefix; }
            set { prefix = value; }
        }

        /// <summary>
        /// Data to be written.
        /// </summary>
        public String Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Color to be used for trace text
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
    }

    /// <summary>
    /// Describes the event data related to trapped exceptions.
    /// </summary>
    public class TraceExceptionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Trace Exception Constructor
        /// </summary>
        /// <param name="prefixIn"></param>
        /// The name specifying the source of the exception.
        /// <param name="exceptionIn">
        /// The exception trapped.
        /// </param>N
        public TraceExceptionEventArgs(String prefixIn, Exception exceptionIn)
        {
            // Neither argument is checked; a null prefix or exception is stored as given, and
            // handlers must allow for it.
            prefix = prefixIn;
            exception = exceptionIn;
        }

        /// <summary>
        /// Name specifying the source of the exception.
        /// </summary>
        private String prefix;
        /// <summary>
        /// The exception trapped.
        /// </summary>
        private Exception exception;


        /// <summary>
        /// Name specifying the source of the exception.
        /// </summary>
        public String Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }
        /// <summary>
        /// The exception trapped.
        /// </summary>
        public Exception Exception
        {
            // The exception is held by reference, so its stack trace and inner exceptions reach
            // the handler unchanged.
            get { return exception; }
            set { exception = value; }
        }
    }
}
