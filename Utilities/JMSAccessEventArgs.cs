using System;

namespace mirador.garnovex.utilities
{
    /// <summary>
    /// Describes the event data related to receiving a JMS message.
    /// </summary>
    public class JMSMessageEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor for JMSMessageEventArgs
        /// </summary>
        /// <param name="messageIn">
        /// The JMS message.
        /// </param>
        public JMSMessageEventArgs(Welrano.Jms.Message messageIn)
        {
            // The message is kept by reference, so every handler sees the same object, including
            // any change to its properties.
            message = messageIn;
        }

        /// <summary>
        /// The JMS message.
        /// </summary>
        private Welrano.Jms.Message message;

        /// <summary>
        /// The JMS message.
        /// </summary>
        public Welrano.Jms.Message Message
        {
            // Settable so a handler can swap the message seen by handlers that run after it.
            get { return message; }
            set { message = value; }
        }
    }

    /// <summary>
    /// Describes the event data related to trapping a JMS Exception.
    /// </summary>
    public class JMSExceptionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor for JMSExceptionEventArgs.
        /// </summary>
        /// <param name="exceptionIn">
        /// The trapped JMS exception.
        /// </param>
        public JMSExceptionEventArgs(Welrano.Jms.JMSException exceptionIn)
        {
            // Stored as given; a null exception is not rejected.
            exception = exceptionIn;
        }

        /// <summary>
        /// The trapped JMS exception.
        /// </summary>
        private Welrano.Jms.JMSException exception;

        /// <summary>
        /// The trapped JMS exception.
        /// </summary>
        public Welrano.Jms.JMSException JMSException
        {
            get { return exception; }
            set { exception = value; }
        }
    }

    /// <summary>
    /// Describes the event data releated to a change in JMS connection.
    /// </summary>
    public class JMSConnectionStateEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor for JMSConnectionStateEventArgs.
        /// </summary>
        /// <param name="stateIn">
        /// The state of the connection.
        /// </param>
        public JMSConnectionStateEventArgs(JmsConnectionStates stateIn)
        {
            // The state may hold an int outside the enum, since JMSAccess casts the library's
            // value without checking it.
            state = stateIn;
        }

        /// <summary>
        /// The state of the connection.
        /// </summary>
        private JmsConnectionStates state;

        /// <summary>
        /// The state of the connection.
        /// </summary>
        public JmsConnectionStates State
        {
            get { return state; }
            set { state = value;}
        }

        /// <summary>
        /// Provides a processed version of the State, instead of just the
        /// integer sent in the JMS event.
        /// </summary>
        /// <returns>
        /// A string representing the state.
        /// </returns>
        public String getStateName()
        {
            // Returns null for a state outside JmsConnectionStates; callers printing it must allow
            // for that.
            String newState = Enum.GetName(typeof(JmsConnectionStates),
                (JmsConnectionStates)this.state);
            return newState;
        }
    }
}
