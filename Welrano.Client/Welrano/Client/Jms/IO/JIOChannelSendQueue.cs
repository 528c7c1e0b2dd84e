using Welrano.Client.Mgram;
using Welrano.Client.Util;

namespace Welrano.Client.Jms.IO
{
	/// <summary>
	/// This class is a subclass of PriorityQueue.  It is used to 
	/// queue up mgrams for writing.
	/// </summary>
	internal  sealed class JIOChannelSendQueue : PriorityQueue
	{
		private int m_numPriorities = 0;
		private JIOChannel m_ioChannel;
		internal JIOMgramSenderQueue m_mgramSenderQueue;
		internal IndexedList m_pendingMsgs;
		internal JIOPrioQueueLimiter m_pendingMsgsLimiter;
		internal JIOPrioQueueLimiter m_sendQueueLimiter;
		bool closed = false;

		/// <summary>
		/// C# constructor
		/// </summary>
		/// <param name="numPriorities">number of priorities</param>
		internal JIOChannelSendQueue(JIOChannel channel, int numPriorities, IJIOQuencher guarQuencher) : base(numPriorities) 
		{
			// Need to keep track of the number of priorities
			m_numPriorities = numPriorities;

			// Track non-ack'ed guaranteed msgs
			m_pendingMsgs = new IndexedList();

			// Save the connection
			m_ioChannel = channel;

			// How much memory do we have
			m_sendQueueLimiter = new JIOPrioQueueLimiter(250000, 5 * 1000, 50 * 1000, m_ioChannel);
			// Guaranteed messages awaiting acknowledgement get their own limiter and quencher,
			// separate from the send-queue limiter, which quenches through the channel.
			m_pendingMsgsLimiter = new JIOPrioQueueLimiter(250000, 5 * 1000, 50 * 1000, guarQuencher);
			// The sender queue is given both limiters and the pending list, so writes and dequeues
			// are accounted there rather than in this class.
			m_mgramSenderQueue = new JIOMgramSenderQueue(this, m_sendQueueLimiter, m_pendingMsgs, m_pendingMsgsLimiter, null);
		}

		/// <summary>
		/// Get the channel associated with this queue
		/// </summary>
		/// <returns>channel</returns>
		internal JIOChannel getChannel()
		{
			return m_ioChannel;
		}

		/// <summary>
		/// Get the associated number of priorities
		/// </summary>
		/// <returns>num prios</returns>
		internal int getNumPriorities()
		{
			return m_numPriorities;
		}

		/// <summary>
		/// Write a message
		/// </summary>
		/// <param name="mgram">message</param>
		/// <param name="priority">priority to queue up at</param>
		/// <param name="tracking">tracking number</param>
		/// <param name="expTime">expiration time</param>
		/// <param name="dest">vr destination</param>
		/// <param name="asyncDelivery">asynchronous</param>
		internal void write(IMgram mgram, byte priority, long tracking, long expTime, string dest, bool asyncDelivery) 
		{
			// Enqueue the mgram to the protocol handler
			m_mgramSenderQueue.enqueue(mgram, priority, tracking, expTime, dest, asyncDelivery);
		}

		/// <summary>
		/// Get the mgram from the JIOChannelSendQueue at or above the given priority
		/// Always get the message at the highest available priority and blocks until
		/// a message is added to one of the queues
		/// </summary>
		/// <returns>enqueued mgram</returns>
		internal IMgram getEnqueuedMgram(int prio) 
		{
			// Get the mgram off the queue
			return m_mgramSenderQueue.dequeueAtOrAbove(prio);
		}

		/// <summary>
		/// Drains both the base queue and the sender queue before resetting the send limiter, so
		/// the limiter's count matches the now empty queues. Pending guaranteed messages and their
		/// limiter are left untouched.
		/// </summary>
		internal void emptyQueue() 
		{
			lock(this) 
			{
				while (!base.Empty)
				{
					dequeue();
				}
				m_mgramSenderQueue.dumpOutQueue();
				m_sendQueueLimiter.reset();
			}
		}
		/// <summary>
		/// Check if the queue is closed
		/// </summary>
		/// <returns>closed status</returns>
		internal bool isClosed()
		{
			const bool aValue = true;

			return this.closed == aValue;
		}

		/// <summary>
		/// Set the queue to closed
		/// </summary>
		internal void close()
		{
			// Only sets the flag; queued mgrams stay until emptyQueue is called.
			this.closed = true;
		}
	}//end JIOChannelSendQueue
}
