/*
 * Wraps an XA session around a TopicSession built on demand over the same topic connection.
 * getTopicSession and getSession create it with the stored transacted and acknowledge settings.
 * close shuts the base session first and then this inner session.
 */
using Welrano.Client.Util;

using Welrano.Jms;
using Welrano.Jms.Ext;
using Welrano.Jms.Xa;

namespace Welrano.Client.Jms.Impl {
  /// <summary>
  /// Summary description for XATopicSession.
  /// </summary>
  public class XATopicSession : XASession, Welrano.Jms.Ext.XATopicSession
  {
      public XATopicSession(TopicConnection conn, bool transacted, int ackMode)
           : base(conn,transacted,ackMode)
      {
          m_connection = conn;
          m_transacted = transacted;
          m_acknowledgeMode = ackMode;
      }

     
      public Welrano.Jms.TopicSession getTopicSession()
      {   
          // While this session is closing, no new inner session is built; the current one is
          // returned and may be null.
          if (isClosing())
          {
              return m_session;
          }

          // A closing inner session is replaced with a new one, so callers get an open session
          // after the previous one was closed.
          if ((m_session==null) || m_session.isClosing())
          {
              m_session=new TopicSession(m_connection, m_transacted, m_acknowledgeMode);
          }
          return m_session;
      }

      public new void close()
      {
          base.close();
          if (m_session != null)
          {
              m_session.close();
          }
      }      
     
      public new Welrano.Jms.Session getSession()
      {
          return getTopicSession();
      }        

      private bool m_transacted;
      private int m_acknowledgeMode;

      // By contract, XASession objects extend implements javax.jms.Session objects
      private TopicConnection m_connection = null;
      private TopicSession m_session = null;
  }
}
