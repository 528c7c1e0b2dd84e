namespace Welrano.Client.Util
{
	
	/// <summary> Given a Linked List and a range of nodes to enumerate, 
	/// this class produces an indefinite, read-only enumeration
	/// of the nodes in the list.  The enumeration of nodes is
	/// <b>from "start" up to an excluding "end" node.</b>  
	/// If "start" is null, the range of nodes included starts at 
	/// the beginning of the list.
	/// If "end" is null, the range of nodes included goes through
	/// the last node in the list.
	/// If both "start" and "end" are null, all nodes in the list
	/// are enumerated.
	/// 
	/// </summary>
	/// <seealso cref="ListNode">
	/// </seealso>
	class ListEnum : System.Collections.IEnumerator
	{
		/// <summary>
		/// m_current is the node last handed out and the one remove() deletes. m_next is the node
		/// to hand out next and is null when none remain.
		/// </summary>
		private ListNode m_current = null;
		private ListNode m_next = null;
		/// <summary>
		/// m_end is exclusive: reaching it ends the enumeration without returning it. A null m_end
		/// runs to the end of the chain.
		/// </summary>
		private ListNode m_end = null;
		private LinkedList m_list = null;
		private bool m_reverseTraversal = false;

		public virtual System.Object Current
		{
			get
			{
				return m_current.obj;
			}
			
		}
		internal ListEnum(ListNode start, ListNode end, LinkedList list, bool reverseTraversal)
		{
			if (reverseTraversal)
			{
				// For reverse traversal the caller's end is the first node returned, and start is
				// the stopping node.
				m_end = start;
				m_next = end;
			}
			else
			{
				m_end = end;
				m_next = start;
			}
			m_reverseTraversal = reverseTraversal;
			m_list = list;
			// m_current starts at the first node, so Current before the first MoveNext gives the
			// same object as after it.
			m_current = m_next;
		}
		
		internal ListEnum(ListNode start, ListNode end, LinkedList list):this(start, end, list, false)
		{
		}
		
		/// <summary> indicates that the enumeration has more elements.
		/// 
		/// </summary>
		/// <returns> <tt>true</tt> if the enumeration contains more objects.
		/// 
		/// </returns>
		public bool hasMoreElements()
		{
			return !(m_next == null);
		}
		
		/// <summary> returns the next element of this enumeration if this
		/// enumeration object has at least one more element to provide.
		/// 
		/// </summary>
		/// <returns> the next element of this enumeration.
		/// 
		/// </returns>
		public System.Object nextElement()
		{
			if (m_next == null)
			{
				throw new System.ArgumentOutOfRangeException();
			}
			System.Object o = m_next.obj;
			m_current = m_next;
			m_next = (m_reverseTraversal)?m_next.m_prev:m_next.next();
			// Hitting the stop node clears m_next, so that node is never returned.
			if (m_next == m_end)
			{
				m_next = null;
			}
			return o;
		}

		public virtual bool MoveNext()
		{
			try
			{
				// MoveNext returns false once no node remains; the exception from nextElement is
				// the signal.
				nextElement();
				return true;
			}
            catch (System.ArgumentOutOfRangeException e)
			{
				return false;
			}
		}
		
		/// <summary> removes the list entry pointed to by the current enumeration.
		/// </summary>
		public void  remove()
		{
			// m_next has already advanced, so removing the current node does not cut the
			// enumeration short.
			m_list.remove(m_current);
		}

		public void Reset()
		{
			//Intentionally made blank
			
		}
	}
}
