namespace Welrano.Client.Util
{
	
	/// <summary> This class implements a node object used in the
	/// LinkedList container class.
	/// *
	/// This class is serializable and reasonably
	/// thread safe.  Note, however, that synchronization
	/// when reading/writing ListNodes is achieved by acquiring
	/// locks on the ListNode' associated LinkedList object,
	/// m_list.
	/// 
	/// </summary>
	/// <seealso cref="LinkedList">
	/// </seealso>
	public class ListNode
	{
		
		/// <summary>
		/// The owning list is also the lock object for next() and prev(), so link reads wait for
		/// any locked list operation in progress.
		/// </summary>
		private LinkedList m_list;
		public System.Object obj;
		public System.String identifier;
		/// <summary>
		/// The links are internal so that LinkedList can relink nodes directly.
		/// </summary>
		internal ListNode m_next;
		internal ListNode m_prev;
		
		/// <summary> Constructs a <tt>ListNode</tt> with the given values</summary>
		/// <param name="obj">an <tt>Object</tt> for the node to contain.
		/// </param>
		internal ListNode(System.Object obj, System.String identifier, LinkedList list)
		{
			this.obj = obj;
			m_list = list;
			m_next = m_prev = null;
			this.identifier = identifier;
		}
		
		/// <summary> Returns the node following this node.  This method is thread safe.</summary>
		/// <returns> the <tt>ListNode</tt> following this node or null if this is the
		/// tail.
		/// </returns>
		public virtual ListNode next()
		{
			lock(m_list)
			{
				return m_next;
			}
		}
		
		/// <summary> Returns the node before this node.  This method is thread safe.</summary>
		/// <returns> the <tt>ListNode</tt> before this node or null if this is the head.
		/// </returns>
		public virtual ListNode prev()
		{
			lock(m_list)
			{
				return m_prev;
			}
		}
	}
}
