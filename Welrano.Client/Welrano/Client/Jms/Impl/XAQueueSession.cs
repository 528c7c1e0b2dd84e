using Welrano.Client.Util;

using Welrano.Jms;
using Welrano.Jms.Ext;
using Welrano.Jms.Xa;

namespace Welrano.Client.Jms.Impl {
  /// <summary>
  /// Summary description for XAQueueSession.
  /// </summary>
  public class XAQueueSession : XASession, Welrano.Jms.Ext.XAQueueSession
  {
    /// <summary>
    /// The constructor arguments are kept here because getQueueSession builds the QueueSession from
    /// them.
    /// </summary>
    public XAQueueSession(QueueConnection conn, bool transacted, int ackMode)
      : base(conn,transacted,ackMode)
    {
      m_connection = conn;
      m_transacted = transacted;
      m_acknowledgeMode = ackMode;
    }

    public new Welrano.Jms.Session getSession(){
      return getQueueSession();
    }

    /// <summary>
    /// The QueueSession is created on first use and replaced when the current one is closing. Once
    /// this XA session is closing, the existing one is returned as is, which may be null.
    /// </summary>
    public Welrano.Jms.QueueSession getQueueSession(){   
      if (isClosing()){
        return m_session;
      }

      if ((m_session==null) || m_session.isClosing()){
        m_session=new QueueSession(m_connection, m_transacted, m_acknowledgeMode);
      }
      return m_session;
    }

    // Closing all QueueSessions when close is called
    public new void close(){
      // The base XA session is closed first, then the QueueSession if one was ever created.
      base.close();
      closeQueueSession();
    }

    // Closing all QueueSessions when close is called
    private void closeQueueSession(){
      if (m_session==null){
        return;
      }
      m_session.close();   
    }


    private bool m_transacted;
    private int m_acknowledgeMode;

    // By contract, XASession objects extend implements javax.jms.Session objects
    private QueueConnection m_connection = null;
    private QueueSession m_session = null;
  }
}
