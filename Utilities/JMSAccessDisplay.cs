using System;
using System.Collections;

namespace mirador.garnovex.utilities
{
    /// <summary>
    /// For separating out the event-based and property-based functions of the JmsTester
    /// from the GUI of the JmsTester.  This interface contains the relative parts
    /// of the JmsTester related to the JMSAccess functionality.
    /// </summary>
    public interface IJMSAccessDisplay : IProcessTrace
    {
        /// <summary>
        /// Properties in cluding new connection factory, connection, producer,
        /// consumer, sessions and JMS destinations.  Represents the current state
        /// of the JmsTester.
        /// </summary>
        Hashtable Props
        {
            // JMSAccess reads every setting from this table by key on each lazy creation: factory
            // values, "AckMode" as a JMSAckMode, "Queue" and "ListenQueue" as Booleans,
            // "SelectedDest" and "SelectedListenDest" as names, and "FlowToDisk" as the enum
            // value. It also writes "DestChanged" and "ListenDestChanged" back into it, so the
            // table must accept Boolean values under those keys.
            set;
            // Replacing the table takes effect only for objects JMSAccess builds afterwards;
            // objects already built keep the settings they were made with. The RaiseJMS methods
            // are called directly from JMSAccess listener callbacks, on whatever thread the JMS
            // library uses for them.
            get;
        }
        /// <summary>
        /// Implements the functionality triggered by consuming a JMS message.
        /// Calls RaiseJMSMessage.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsMessageListener).
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        void ProcessJMSMessage(Object sender, JMSMessageEventArgs e);
        /// <summary>
        /// Implements the functionality triggered by receiving a JMS exception.
        /// Calls RaiseJMSException.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsMessageListener).
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        void ProcessJMSException(Object sender, JMSExceptionEventArgs e);
        /// <summary>
        /// Implements the functionality triggered by a connection state change.
        /// Calls RaiseJMSConnectionState.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsMessageListener).
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        void ProcessJMSConnectionState(Object sender, JMSConnectionStateEventArgs e);
        /// <summary>
        /// Allows an external object to indicate a JMS message has been received.
        /// Kicks off event handlers.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsMessageListener).
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        void RaiseJMSMessage(Object sender, JMSMessageEventArgs e);
        /// <summary>
        /// Allows an external object to indicate a JMS exception has been trapped.
        /// Kicks off event handlers.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsMessageListener).
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        void RaiseJMSException(Object sender, JMSExceptionEventArgs e);
        /// <summary>
        /// Allows an external object to indicate a connection state change.
        /// Kicks off event handlers.
        /// </summary>
        /// <param name="sender">
        /// Calling object (typically JmsMessageListener).
        /// </param>
        /// <param name="e">
        /// Event arguments.
        /// </param>
        void RaiseJMSConnectionState(Object sender, JMSConnectionStateEventArgs e);
        /// <summary>
        /// Event handler registration for received JMS messages.
        /// </summary>
        event EventHandler<JMSMessageEventArgs> JMSMessage;
        /// <summary>
        /// Event handler registration for trapped JMS exceptions.
        /// </summary>
        event EventHandler<JMSExceptionEventArgs> JMSException;
        /// <summary>
        /// Event handler registration for connection state changes.
        /// </summary>
        event EventHandler<JMSConnectionStateEventArgs> JMSConnectionState;

    }
}
