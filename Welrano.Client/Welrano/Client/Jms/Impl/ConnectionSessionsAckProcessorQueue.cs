using Welrano.Client.Util;

namespace Welrano.Client.Jms.Impl
{
	class ConnectionSessionsAckProcessorQueue : Util.Queue
	{
		// Add an MsgAckContext to the tail of the queue and 
		// pulse the awaiting bits.
		//
		internal void addAckContext(MsgAckContext msgAckContext)
		{
			lock (this)
			{
				this.enqueue(msgAckContext);
				System.Threading.Monitor.PulseAll(this);
			}
		}
		
		// Wait until the queue is not empty and then return
		// the MsgAckContext object at the head of the queue.
		//
		internal MsgAckContext nextAckContext()
		{
			lock (this)
			{
				while (Empty)
				{
					try
					{
						System.Threading.Monitor.Wait(this); 
					}
					catch (System.Threading.ThreadInterruptedException) {}
				}
				return (MsgAckContext) this.dequeue();
			}
		}
	}
}
