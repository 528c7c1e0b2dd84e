/*
 * Runs a background thread that takes acknowledgement contexts from a blocking queue, skips those
 * whose session is closing, and writes the consumer's ack message to the channel only when that
 * message is guaranteed. startAckProcessor launches the thread; stopAckProcessor sets a flag and
 * enqueues null so a blocked wait returns.
 */
using System.Threading;
using Welrano.Client.Jms.IO;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl
{
	
	class ConnectionSessionsAckProcessor
	{
		private Thread m_Thread = null;
		private ThreadStart m_threadStart = null;
		private ConnectionSessionsAckProcessorQueue m_ackProcessorQueue = null;
		
		/// <summary>
		/// Volatile so the worker thread sees a stop request made from another thread.
		/// </summary>
		private volatile bool m_stopAckProcessor = false;
		
		internal ConnectionSessionsAckProcessor(ConnectionSessionsAckProcessorQueue queue) 
		{
			m_ackProcessorQueue = queue;
			m_threadStart = new ThreadStart(this.threadRun);
			m_Thread = new Thread(m_threadStart);
		}
		
		internal void threadRun()
		{
			while (!m_stopAckProcessor)
			{
				MsgAckContext ackContext = m_ackProcessorQueue.nextAckContext();
				// Null is the wake-up marker from stopAckProcessor; skipping it lets the loop
				// recheck the stop flag.
				if (ackContext != null)
				{
					if (ackContext.m_session.isClosing())
					{
						continue ;
					}
	
					IMgram mgram = ackContext.m_mgram;
					JIOChannel iochannel = ackContext.m_iochannel;
					
			        IMgram ackMgram = ackContext.m_consumer.buildAckMgram(mgram);
			        
					if (ackMgram.isGuarenteed())
					{
						iochannel.writeIgnoreNetworkFailure(ackMgram, false);
					}
				}
				Thread.Sleep(1);
			}
		}
		
		internal void startAckProcessor()
		{
			m_Thread.Start();
		}
		
		internal void stopAckProcessor()
		{
			m_stopAckProcessor = true;
			// wake the thread if it waits on an empty queue
			m_ackProcessorQueue.addAckContext(null);
		}
		
	}
}
