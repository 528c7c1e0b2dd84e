namespace Welrano.Client.Util
{
	/// <summary> FIFO queue over a circular array that grows when full;
	/// m_head == m_tail when empty. Not synchronized.
	/// </summary>
	public class Queue
	{
		protected internal object[] m_array = new object[16];
		protected internal int m_head;
		protected internal int m_tail;

		virtual public bool Empty
		{
			get
			{
				return m_head == m_tail;
			}
		}

		public virtual int size()
		{
			// Adding Length before % keeps the result non-negative after tail has wrapped behind
			// head. For example, with Length 16, head 14 and tail 2: (2-14+16)%16 = 4.
			return (m_tail - m_head + m_array.Length) % m_array.Length;
		}

		/// <summary> Adds o at the tail.</summary>
		public virtual void enqueue(object o)
		{
			m_array[m_tail] = o;
			m_tail = (m_tail + 1) % m_array.Length;
			// Tail meeting head after an add means the array is full. Growing at once keeps head
			// == tail meaning empty only.
			if (m_tail == m_head)
				grow();
		}

		/// <summary> Adds o at the head.</summary>
		public virtual void prepend(object o)
		{
			// Steps head back one slot, wrapping 0 round to Length-1.
			m_head = (m_head - 1 + m_array.Length) % m_array.Length;
			m_array[m_head] = o;
			if (m_tail == m_head)
				grow();
		}

		/// <summary> Removes and returns the head, null if empty.</summary>
		public virtual object dequeue()
		{
			if (Empty)
				return null;
			object o = m_array[m_head];
			// Clears the slot so the array keeps no reference to the removed element.
			m_array[m_head] = null;
			m_head = (m_head + 1) % m_array.Length;
			return o;
		}

		/// <summary> Removes and returns the tail if it equals o, else returns null.</summary>
		public virtual object dequeueFromEnd(object o)
		{
			if (Empty)
				return null;
			int last = (m_tail - 1 + m_array.Length) % m_array.Length;
			if (!o.Equals(m_array[last]))
				return null;
			m_array[last] = null;
			m_tail = last;
			return o;
		}

		// the array is full (head caught up with tail): double it, head first
		private void grow()
		{
			object[] array = new object[m_array.Length * 2];
			// Copies head..end and then 0..head-1, so the oldest element lands at index 0. Since
			// the old array was full, tail becomes the old Length.
			int n = m_array.Length - m_head;
			System.Array.Copy(m_array, m_head, array, 0, n);
			System.Array.Copy(m_array, 0, array, n, m_head);
			m_head = 0;
			m_tail = m_array.Length;
			m_array = array;
		}
	}
}
