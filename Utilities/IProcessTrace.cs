using System;

namespace mirador.garnovex.utilities
{
    /// <summary>
    /// For separating out the event-based and property-based functions isolated
    /// from the GUI components.  This interface contains the parts related to
    /// related to writing trace data and capturing exceptions.
    /// </summary>
    public interface IProcessTrace
    {
        /// <summary>
        /// For handling write trace.  Separates out functionality for ease of synchronization.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsMessageListener).
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        void ProcessWriteTrace(Object sender, WriteTraceEventArgs e);
        /// <summary>
        /// For handling trace exception.  Separates out functionality for ease of synchronization.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsMessageListener).
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        void ProcessTraceException(Object sender, TraceExceptionEventArgs e);
        /// <summary>
        /// For initiating the write trace events.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsTester).
        /// </param>
        /// <param name="e">
        /// Event arguments post to event handler.
        /// </param>
        void RaiseWriteTrace(Object sender, WriteTraceEventArgs e);
        /// <summary>
        /// For initiating the trace exception events.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsLibrary).
        /// </param>
        /// <param name="e">
        /// Event arguments post to event handler.
        /// </param>
        void RaiseTraceException(Object sender, TraceExceptionEventArgs e);
        /// <summary>
        /// Event handler registration for use within form.
        /// </summary>
        event EventHandler<WriteTraceEventArgs> WriteTrace;
        /// <summary>
        /// Event handler registration for use within form.
        /// </summary>
        event EventHandler<TraceExceptionEventArgs> TraceException;

    }
}
