using System;

namespace mirador.garnovex.utilities
{
    /// <summary>
    /// Used to create simple message object for passing data w/ message.
    /// </summary>
    [Serializable()]
    public class MessageRoot
    {
        /// <summary>
        /// Default constructor for MessageRoot.  All fields empty.
        /// </summary>
        public MessageRoot() { }

        /// <summary>
        /// Constructor for MessageRoot.  Takes all fields.
        /// </summary>
        /// <param name="keyIn">
        /// Key for identifjing messages.
        /// </param>
        /// <param name="messageIn">
        /// Message to be sent.
        /// </param>
        public MessageRoot(string keyIn, string messageIn)
        {
            // Neither value is checked; JMSAccess.sendMessage later needs a non-null key, which it
            // also uses to build the correlation ID.
            this.key = keyIn;
            this.message = messageIn;
        }

        /// <summary>
        /// String representing message key.
        /// </summary>
        private string key;
        /// <summary>
        /// String representing message to be sent.
        /// 
        /// May want to enhance this class to use a resolver interface to
        /// construct message (possibly from "requestor").
        /// </summary>
        private string message;
        
        /// <summary>
        /// Property for key.
        /// </summary>
        public string Key
        {
            // With the default constructor, Key stays null until set.
            get { return key; }
            set { key = value; }
        }
        /// <summary>
        /// Property for Message.
        /// </summary>
        public string Message
        {
            // sendMessage sends its own buffer, not this Message text.
            get { return message; }
            set { message = value; }
        }
    }
}
