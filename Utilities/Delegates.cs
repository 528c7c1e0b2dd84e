using System;

namespace mirador.garnovex.utilities
{
    /// <summary>
    /// For responding to event when JMS message is received.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RaiseJMSMessageDel(object sender, JMSMessageEventArgs e);

    /// <summary>
    /// For responding to event when JMS Exception is thrown.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RaiseJMSExceptionDel(object sender, JMSExceptionEventArgs e);

    /// <summary>
    /// For responding to event when JMS connection state is changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RaiseJMSConnectionStateDel(object sender, JMSConnectionStateEventArgs e);

    /// <summary>
    /// For responding to event when trace is written.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RaiseWriteTraceDel(object sender, WriteTraceEventArgs e);

    /// <summary>
    /// For responding to event when exception is trapped.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void RaiseTraceExceptionDel(object sender, TraceExceptionEventArgs e);
}
