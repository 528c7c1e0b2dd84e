using System;

using Welrano.Client.Util;

using Welrano.Jms;
using Welrano.Jms.Ext;
using Welrano.Jms.Xa;

namespace Welrano.Client.Jms.Impl {
    /// <summary>
    /// Question:
    /// Should it be a factory of XAResource? Yes so all the message consumers can be obtained by an XASession.
    /// xasession.create....
    /// and xas.getXAResource()
    /// </summary>
    public class XASession : Session, Welrano.Jms.Ext.XASession
    {
        /// <summary>
        /// Constructor for the XASession class.
        /// </summary>
        /// <param name="conn">
        /// owner session.
        /// </param>
        /// <param name="transacted">
        /// is transacted.
        /// </param>
        /// <param name="ackMode">
        /// ack mode of session.
        /// </param>
        public XASession(Connection conn, bool transacted,int ackMode)
            : base(conn,transacted,ackMode)
        {
            // Settings are kept here as well so that getSession can build a plain Session with the
            // same connection, transacted flag and ack mode.
            m_connection = conn;
            m_transacted = transacted;
            m_acknowledgeMode=ackMode;

            // An XAException from building the resource fails the constructor as a JMS exception,
            // so no XASession exists without an XAResource.
            try
            {
                m_xaResource = new XAResource(this);
            }
            catch (XAException e)
            {
                throw JMSExceptionUtil.createJMSException("Exception when creating XAResource", e);
            }
            setCreatedFromXASession(true);       
        }


        public Welrano.Jms.Session getSession(){         
            // Once this session is closing no new inner session is made; the current one is
            // returned as is, which is null if none was ever created.
            if (isClosing()){
                return m_session;
            }
            // The inner session is created on first use and replaced whenever the previous one is
            // closing.
            if ((m_session==null) || m_session.isClosing()){
                m_session=new Session(m_connection, m_transacted, m_acknowledgeMode);
            }
            return m_session;
        }

        // Closing everything if XASession is closed
        public new void close(){
            // Order is base session, then the XA resource, then the inner session. Because this
            // hides rather than overrides close, it runs only when called through an
            // XASession-typed reference.
            base.close();
            m_xaResource.close();
            closeSession();
        }
        // Closing everything if XASession is closed
        private void closeSession(){
            lock(this){
                // Nothing to close if getSession was never called.
                if (m_session==null){
                    return;
                }
                m_session.close();
            }
        }


        public bool getDeferredAck(){
            // Deferred acknowledgement is always reported off, and the setter ignores its
            // argument.
            return false;
        }

        public void setDeferredAck(bool setDeferredAck){
        }

        /// <summary>
        /// From the XASession interface: Returns  the XASession object's XAResource 
        /// object 
        /// </summary>
        public Welrano.Jms.Xa.XAResource getXAResource()
        {
            return m_xaResource;
        }

        /// <summary>
        /// From the XASession interface: Returns true if the client can use 
        /// the XASession in a transaction.
        /// </summary>
        public bool getTransacted()
        {
            // Always true, whatever transacted flag was passed to the constructor.
            return true;
        }

        /// <summary>
        /// From the XASession interface: Commits all messages done in this transaction and releases any locks currently held.
        /// </summary>
        public void commit(){
            // should not be called for an XASession object
            throw new TransactionInProgressException("should not be called for an XASession object");
        }

        /// <summary>
        /// From the XASession interface: Rolls back any messages done in this transaction and releases any locks currently held. 
        /// </summary>
        public void rollback(){
            // should not be called for an XASession object
            throw new TransactionInProgressException("should not be called for an XASession object");
        }
    
    
        private bool m_transacted;
        private int m_acknowledgeMode;
        private Connection m_connection = null;
        private Session m_session = null;
        private XAResource m_xaResource = null;
    }
}
