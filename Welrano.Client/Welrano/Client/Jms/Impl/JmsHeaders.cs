/*
 * Holds a message's timestamp and message ID, plus two flags recording whether a value was set
 * internally or externally. Both setters overwrite the same two flags, so the flags describe only
 * the most recent set of either header.
 */
using Welrano.Client.Util;
using Welrano.Client.Sys;
using SonicJms=Welrano.Jms;

namespace Welrano.Client.Jms.Impl
{
    /// <summary>  Encapsulate the JMS headers.
    /// 
    /// </summary>
    public class JmsHeaders
    {
        /// <summary>
        /// Sentinel value: getJMSTimestamp returns -333 until setJMSTimestamp is called.
        /// </summary>
        private static long UNSET_TIMESTAMP = - 333L;

        private bool m_setInternally = false;
        private bool m_setExternally = false;
        private long m_jmsTimestamp = UNSET_TIMESTAMP;
        /// <summary>
        /// Stays null until setJMSMessageID is called.
        /// </summary>
        private string m_jmsMessageID = null;

        // access to m_setInternally
        public bool isSetInternally()
        {
            return m_setInternally;
        }
        // access to m_setExternally
        public bool isSetExternally()
        {
            return m_setExternally;
        }
        // setter for the timestamp
        public void setJMSTimestamp(long timestamp, bool set_internally, bool set_externally)
        {
            m_jmsTimestamp = timestamp;
            // These flags are shared with setJMSMessageID, so setting the ID afterwards replaces
            // them.
            m_setInternally = set_internally;
            m_setExternally = set_externally;
        }
        // getter for the timestamp
        public long getJMSTimestamp()
        {
            return m_jmsTimestamp;
        }

        // setter for messageID
        public void setJMSMessageID(string messageID, bool set_internally, bool set_externally)
        {
            m_jmsMessageID = messageID;
            m_setInternally = set_internally;
            m_setExternally = set_externally;
        }

        // getter for messageID
        public string getJMSMessageID()
        {
            return m_jmsMessageID;
        }
    }
}
