using Welrano.Client.Mgram;
using Welrano.Client.Util;

namespace Welrano.Client.Jms.IO
{
	/// <summary>
	/// This class is a subclass of Queue.  It is used to 
	/// queue up received mgrams for processing.
	/// </summary>
	public sealed class JIOChannelRecvQueue : Welrano.Client.Util.Queue
	{
		/// <summary>
		/// C# constructor
		/// </summary>
		/// <param name="numPriorities">number of priorities</param>
		internal JIOChannelRecvQueue(JIOChannel channel, int numPriorities, IJIOQuencher recvQueueQuencher) : base()
		{
			// Save the connection
			m_ioChannel = channel;

			// Must save the # of priorities
			m_numPriorities = numPriorities;

			// Set the queue to open
			m_recvQueueState = STATE_OPEN;

			// How much memory do we have
			m_recvQueueLimiter = new JIOPrioQueueLimiter(1000000, 5 * 1000, 100 * 1000, recvQueueQuencher);
		}

		/// <summary>
		/// Attempt to add a message to the queue, fails if resource limit is reached
		/// </summary>
		/// <param name="Mgram">mgram to add</param>
		public void checkAndEnqueue(IMgram mgram) 
		{
			// This method can only be accessed by one thread at a time
			lock(this) 
			{
				// Always try to add the length --. This will throw an exception if
				// there is no room which is caught in the JIOChannel.handleMgramAck
				m_recvQueueLimiter.Add(mgram.memoryLength(), mgram.getPriority());

				// Add the mgram to the back of the linked list
				enqueue(mgram);
			}
		}

		/// <summary>
		/// Attempt to add a message to the front of queue, fails if resource limit is reached
		/// </summary>
		/// <param name="Mgram">mgram to add</param>
		public void checkAndPrepend(IMgram mgram) 
		{
			// This method can only be accessed by one thread at a time
			lock(this) 
			{
				// Always try to add the length -- This will throw an exception if
				// there is no room which is caught in the JIOChannel.handleMgramAck
				m_recvQueueLimiter.Add(mgram.memoryLength(), mgram.getPriority());

				// Add the mgram to the front of the linked list
				prepend(mgram);
			}
		}

		/// <summary>
		/// Dequeues a message from this queue
		/// </summary>
		/// <returns>mgram</returns>
		public IMgram dequeueMgram() 
		{
			// This method can only be accessed by one thread at a time
			IMgram aReturn;
			lock(this) 
			{
				// Dequeuing gives back no limiter space; the caller must call freeSpace for the
				// mgram once it is done with it.
				aReturn = (IMgram)dequeue();
			}

			// Return the message
			return aReturn;
		}

		/// <summary>
		/// Free memory for an mgram
		/// </summary>
		/// <param name="Mgram">mgram message to be freed</param>
		public void freeSpace(IMgram mgram) 
		{
			// This method can only be accessed by one thread at a time
			lock(this) 
			{
				// Release uses the same limiter with the length negated, so call it once per mgram
				// taken from this queue, with the same length and priority it had when added.
				m_recvQueueLimiter.Add(-mgram.memoryLength(), mgram.getPriority());
			}
		}

		/// <summary>
		/// Check if the queue is closed
		/// </summary>
		/// <returns>closed</returns>
		public bool isClosed() 
		{
			return m_recvQueueState == STATE_CLOSED;
		}

		/// <summary>
		/// Close the queue
		/// </summary>
		public void close() 
		{
			// Only the state changes; mgrams already queued and the space they hold in the limiter
			// stay as they are.
			m_recvQueueState = STATE_CLOSED;
		}

		private static int STATE_OPEN = 0;
		private static int STATE_CLOSED = 1;
		private JIOChannel m_ioChannel;
		/// <summary>
		/// Counts memory of every queued mgram by priority; Add throws when there is no room.
		/// </summary>
		private JIOPrioQueueLimiter m_recvQueueLimiter;
		private int m_numPriorities;
		private int m_recvQueueState;
	}//end JIOChannelRecvQueue
}
