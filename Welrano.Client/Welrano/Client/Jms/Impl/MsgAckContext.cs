/*
 * Bundles the channel, consumer, session, an integer tid and the received mgram for one
 * acknowledgement queued for the ack processor thread. Instances come only from create, because
 * the constructor is private, and destroy does nothing.
 */
using Welrano.Client.Jms.IO;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl
{
	
	class MsgAckContext
	{
		internal JIOChannel m_iochannel;
		internal int m_tid;
		
		private MsgAckContext(JIOChannel channel,
			MessageConsumer consumer, Session session, int tid, IMgram mgram) 
		{
			m_iochannel = channel;
			m_tid = tid;
			m_mgram = mgram;
			m_session = session;
			m_consumer = consumer;
		}
	
		internal static MsgAckContext create(JIOChannel channel,
			MessageConsumer consumer, Session session, int tid, IMgram mgram) 
		{				
			MsgAckContext _ackContext = new MsgAckContext(channel, 
				consumer, session, tid, mgram);
				
			return _ackContext;
		}

		internal static void destroy(MsgAckContext ackContext) 
		{}                   

		internal IMgram m_mgram;
		internal Session m_session;
		internal MessageConsumer m_consumer;
	}
}
