namespace Welrano.Client.Util
{
	/// <summary> One FIFO queue per priority 0..numPriorities-1; higher priorities are dequeued first.
	/// Not synchronized.
	/// </summary>
	public class PriorityQueue
	{
		/// <summary>
		/// One FIFO per priority; the index into this array is the priority, so valid priorities
		/// are 0..numPriorities-1.
		/// </summary>
		private Queue[] m_queues;
		private int m_count;

		public PriorityQueue(int numPriorities)
		{
			m_queues = new Queue[numPriorities];
			for (int i = 0; i < numPriorities; i++)
				m_queues[i] = new Queue();
		}

		virtual public bool Empty
		{
			get
			{
				return m_count == 0;
			}
		}

		/// <summary> Number of enqueued elements.</summary>
		virtual public int Enqueued
		{
			get
			{
				return m_count;
			}
		}

		/// <summary>
		/// priority must be 0..numPriorities-1. m_count is the total across all priorities, which
		/// is what Empty and Enqueued report.
		/// </summary>
		public virtual void enqueue(object o, int priority)
		{
			m_queues[priority].enqueue(o);
			m_count++;
		}

		/// <summary> Removes the head of the highest non-empty priority, null if empty.</summary>
		public virtual object dequeue()
		{
			return dequeueAtOrAbove(0);
		}

		/// <summary> Removes the head of the given priority, null if that priority is empty.</summary>
		public virtual object dequeue(int priority)
		{
			object o = m_queues[priority].dequeue();
			// The count drops only when an element came out; an empty priority returns null and
			// leaves the count unchanged.
			if (o != null)
				m_count--;
			return o;
		}

		/// <summary> Removes the head of the highest non-empty priority &gt;= priority, null if none.</summary>
		public virtual object dequeueAtOrAbove(int priority)
		{
			// Scanning from the top down makes higher priorities win. Priority 0 scans every
			// queue, which is what the plain dequeue() uses.
			for (int p = m_queues.Length - 1; p >= priority; p--)
				if (!m_queues[p].Empty)
					return dequeue(p);
			return null;
		}

		/// <summary> Number of elements with a priority below the given one.</summary>
		public virtual int getEnqueuedBelow(int priority)
		{
			int n = 0;
			// Min clamps a priority above the top. For example, with 3 queues and priority 5, this
			// sums priorities 2, 1 and 0.
			for (int p = System.Math.Min(priority, m_queues.Length) - 1; p >= 0; p--)
				n += m_queues[p].size();
			return n;
		}

		/// <summary> Highest non-empty priority below the given one, -1 if none.</summary>
		public virtual int getMaxNonEmptyPriorityBelow(int priority)
		{
			for (int p = System.Math.Min(priority, m_queues.Length) - 1; p >= 0; p--)
				if (!m_queues[p].Empty)
					return p;
			return -1;
		}
	}
}
