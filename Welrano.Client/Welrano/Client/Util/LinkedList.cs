namespace Welrano.Client.Util
{
	
	/// <summary> <p>A list based on linked nodes and designed for thread-safe
	/// traversal. </p>
	/// </summary>
	public class LinkedList
	{
		virtual public bool Empty
		{
			get
			{
				lock(this)
				{
					return m_head == null;
				}
			}
			
		}
		/// <summary> Returns the head node of this list;
		/// returns <tt>null</tt> if this is an empty list.
		/// </summary>
		virtual public ListNode head()
		{
			lock(this)
			{
				return m_head;
			}
		}
		/// <summary> Returns the last node of this list;
		/// returns <tt>null</tt> if this is an empty list.
		/// </summary>
		virtual public ListNode tail()
		{
			lock(this)
			{
				return m_tail;
			}
		}
		/// <summary>
		/// m_head and m_tail are null together when the list is empty; in a one-element list both
		/// point at the same node.
		/// </summary>
		protected internal ListNode m_head;
		protected internal ListNode m_tail;
		/// <summary> Constructs a new <tt>LinkedList</tt>.
		/// </summary>
		public LinkedList()
		{
			m_head = m_tail = null;
		}
		
		/// <summary> Appends an object to the end of the list.
		/// 
		/// </summary>
		/// <param name="obj">the <tt>Object</tt> to be appended to the queue.
		/// </param>
		/// <returns> the <tt>ListNode</tt> containing the appended object.
		/// </returns>
		public virtual ListNode append(System.Object obj)
		{
			lock(this)
			{
				// C# locks are reentrant, so taking the lock here and again in the two-argument
				// overload does not deadlock.
				return append(obj, null);
			}
		}
		
		/// <summary> Appends an object to the end of the list.
		/// 
		/// </summary>
		/// <param name="obj">the <tt>Object</tt> to be appended to the queue.
		/// </param>
		/// <param name="identifier">
		/// </param>
		/// <returns> the <tt>ListNode</tt> containing the appended object.
		/// </returns>
		public virtual ListNode append(System.Object obj, System.String identifier)
		{
			lock(this)
			{
				// The node is created with this list as its owner, so its next() and prev() lock
				// on this list.
				ListNode node = new ListNode(obj, identifier, this);
				// An empty list is detected through the tail alone, because the head is null
				// whenever the tail is.
				if (m_tail == null)
				{
					m_head = m_tail = node;
				}
				else
				{
					// The old tail is linked forward to the new node and the new node back to it
					// before m_tail moves, so both directions stay connected.
					m_tail.m_next = node;
					node.m_prev = m_tail;
					m_tail = node;
				}
				return node;
			}
		}
		
		/// <summary> appends a node to the end of the receiving linked list.
		/// 
		/// </summary>
		/// <param name="node">a <tt>ListNode</tt> being appended to the receiving
		/// list.
		/// 
		/// </param>
		/// <returns> the <tt>ListNode</tt> that was added.
		/// 
		/// </returns>
		public virtual ListNode append(ListNode node)
		{
			lock(this)
			{
				// This uses the same linking as the object overload, but for a node the caller
				// built.
				if (m_tail == null)
				{
					m_head = m_tail = node;
				}
				else
				{
					m_tail.m_next = node;
					node.m_prev = m_tail;
					m_tail = node;
				}
				return node;
			}
		}
		
		/// <summary> Inserts an object into the list in the given position.
		/// 
		/// </summary>
		/// <param name="obj">the <tt>Object</tt> to be inserted into the receiving
		/// input list.
		/// 
		/// </param>
		/// <param name="before">the <tt>ListNode</tt> before which obj is being
		/// inserted.
		/// 
		/// </param>
		/// <returns> the <tt>ListNode</tt> that was inserted into the list.
		/// 
		/// </returns>
		public virtual ListNode insert(System.Object obj, ListNode before)
		{
			lock(this)
			{
				return insert(obj, null, before);
			}
		}
		
		/// <summary> Inserts an object into the list in the given position.
		/// 
		/// </summary>
		/// <param name="obj">the <tt>Object</tt> to be inserted into the receiving
		/// input list.
		/// </param>
		/// <param name="identifier">
		/// </param>
		/// <param name="before">the <tt>ListNode</tt> before which obj is being
		/// inserted.
		/// 
		/// </param>
		/// <returns> the <tt>ListNode</tt> that was inserted into the list.
		/// 
		/// </returns>
		public virtual ListNode insert(System.Object obj, System.String identifier, ListNode before)
		{
			lock(this)
			{
				// A null position means after the last node, so the call falls back to append.
				if (before == null)
				{
					return append(obj, identifier);
				}
				ListNode node = new ListNode(obj, identifier, this);
				// The new node must copy before.m_prev before the next line overwrites it.
				// Swapping those two lines would lose the predecessor.
				node.m_next = before;
				node.m_prev = before.m_prev;
				before.m_prev = node;
				// A null predecessor means before was the head. The check below then moves m_head
				// to the new node.
				if (node.m_prev != null)
					node.m_prev.m_next = node;
				// The tail never changes here, because the new node always has before after it.
				if (m_head == before)
					m_head = node;
				return node;
			}
		}
		
		/// <summary> Prepends a node onto the receiving list.
		/// 
		/// </summary>
		/// <param name="obj">the <tt>Object</tt> to be added to the receiving queue.
		/// </param>
		/// <param name="identifier">
		/// </param>
		/// <returns> the <tt>ListNode</tt> created
		/// </returns>
		public virtual ListNode prepend(System.Object obj, System.String identifier)
		{
			lock(this)
			{
				/* add the node to the list */
				insert(obj, identifier, m_head);
				// On an empty list m_head is null, so insert appends and the new node becomes both
				// head and tail. Either way the node just created is the head afterwards.
				return m_head;
			}
		}
		
		/// <summary> prepends a node to the beginning of the receiving linked list.
		/// 
		/// </summary>
		/// <param name="obj">the <tt>Object</tt> to be added to the receiving list.
		/// 
		/// </param>
		/// <returns> the <tt>ListNode</tt> that was inserted.
		/// 
		/// </returns>
		public virtual ListNode prepend(System.Object obj)
		{
			lock(this)
			{
				/* add the node to the list */
				insert(obj, m_head);
				// This follows the same path as the two-argument prepend. The returned node is the
				// one just inserted.
				return m_head;
			}
		}
		
		/// <summary> removes a node from the receiving linked list.
		/// 
		/// </summary>
		/// <param name="node">a <tt>ListNode</tt> being removed from the
		/// receiving list.
		/// 
		/// </param>
		public virtual void  remove(ListNode node)
		{
			// Removing the only node sets both m_head and m_tail to null through the two fix-ups
			// below.
			lock(this)
			{
				// A null node is ignored.
				if (node == null)
				{
					return ;
				}
				
				/* LINK the previous node to this node's next node */
				if (node.m_prev != null)
					node.m_prev.m_next = node.m_next;
				
				/* LINK the next node to the previous node */
				if (node.m_next != null)
					node.m_next.m_prev = node.m_prev;
				
				/* fix the head */
				if (m_head == node)
					m_head = node.m_next;
				
				/* fix the tail */
				if (m_tail == node)
					m_tail = node.m_prev;
				
				/* release node references */
				node.m_next = null;
				node.m_prev = null;
			}
		}
		
		/// <summary> removes the list's head node and returns the
		/// <tt>Object</tt> contained therein.
		/// 
		/// </summary>
		/// <returns> the <tt>Object</tt> from the head node.
		/// </returns>
		public virtual System.Object dequeue()
		{
			lock(this)
			{
				// An empty list yields null. This cannot be told apart from a head node whose obj
				// is null.
				if (m_head == null)
				{
					return null;
				}
				// The object is taken before the node is unlinked, so it can still be returned
				// after remove().
				System.Object o = m_head.obj;
				remove(m_head);
				return o;
			}
		}
		
		/// <summary> Gets an enumeration of the portion of the receiving list which
		/// lies >= start and < end.
		/// If start is null, the portion of the list from its beginning to the end
		/// node is enumerated.  If end is null, the potion of the list from the
		/// start node to the end of the list is enumerated.
		/// If both are null, the entire list is enumerated.
		/// The portion of the list that is enumerated cannot be changed (e.g., enumeration
		/// from start to end).  <b>However, objects may be added to and removed
		/// from either end of the list (e.g, before start and after end), even during
		/// enumeration.</b>
		/// 
		/// </summary>
		/// <param name="start">the <tt>ListNode</tt> at which the enumeration begins.
		/// </param>
		/// <param name="end">the <tt>ListNode</tt> at which the enumeration ends (i.e., 1 past the
		/// last node enumerated).
		/// <P>
		/// If null, the enumeration ends with the tail node, inclusive:
		/// </P>
		/// 
		/// 
		/// 
		/// </param>
		/// <returns> an <tt>Enumerator</tt>.
		/// </returns>
		public virtual System.Collections.IEnumerator elements(ListNode start, ListNode end)
		{
			// This behaves the same as values(start, end).
			lock(this)
			{
				return new ListEnum(start, end, this);
			}
		}
		
		/// <summary> Gets an enumeration of the elements in the receiving list.  The
		/// enumerator can be used to traverse the list from front to back.
		/// </summary>
		/// <returns> An <tt>Enumerator</tt> that traverses the list
		/// 
		/// </returns>
		public virtual System.Collections.IEnumerator elements()
		{
			lock(this)
			{
				// A null end runs through the last node, inclusive.
				return new ListEnum(m_head, null, this);
			}
		}
		
		/// <summary> Gets an enumeration of the elements in the receiving list.  The
		/// enumerator can be used to traverse the list from back to front.
		/// </summary>
		/// <returns> An <tt>Enumerator</tt> that traverses the list
		/// </returns>
		public virtual System.Collections.IEnumerator elementsInReverse()
		{
			lock(this)
			{
				// Reverse enumeration takes its first node as the second argument. A null first
				// argument means it stops only after the head.
				return elementsInReverse(null, m_tail);
			}
		}
		
		/// <summary> Gets an enumeration of the elements in the receiving list.  The
		/// enumerator can be used to traverse the list from back to front.
		/// </summary>
		/// <param name="start">the <tt>ListNode</tt> at which the enumeration ends (i.e., 1 past the
		/// last node enumerated).
		/// </param>
		/// <param name="end">the <tt>ListNode</tt> at which the enumeration begins.
		/// </param>
		/// <returns> An <tt>Enumerator</tt> that traverses the list
		/// </returns>
		public virtual System.Collections.IEnumerator elementsInReverse(ListNode start, ListNode end)
		{
			lock(this)
			{
				// ListEnum swaps the pair for reverse traversal: end is the first node returned
				// and start is the exclusive stopping node.
				return new ListEnum(start, end, this, true);
			}
		}
		
		/// <summary> Gets an enumeration of the elements in the receiving list, starting
		/// from its beginning (head) and traversing the list from its head to
		/// its tail.
		/// </summary>
		/// <returns> an <tt>Enumerator</tt>.
		/// </returns>
		public virtual System.Collections.IEnumerator values()
		{
			lock(this)
			{
				return values(m_head, null);
			}
		}
		
		/// <summary> Gets an enumeration of the portion of the receiving list which
		/// lies >= start and < end.
		/// If start is null, the portion of the list from its beginning to the end
		/// node is enumerated.  If end is null, the potion of the list from the
		/// start node to the end of the list is enumerated.
		/// If both are null, the entire list is enumerated.
		/// The portion of the list that is enumerated cannot be changed (e.g., enumeration
		/// from start to end).  <b>However, objects may be added to and removed
		/// from either end of the list (e.g, before start and after end), even during
		/// enumeration.</b>
		/// 
		/// </summary>
		/// <param name="start">the <tt>ListNode</tt> at which the enumeration begins.
		/// </param>
		/// <param name="end">the <tt>ListNode</tt> at which the enumeration ends (i.e., 1 past the
		/// last node enumerated).
		/// <P>
		/// If null, the enumeration ends with the tail node, inclusive:
		/// </P>
		/// 
		/// 
		/// 
		/// </param>
		/// <returns> an <tt>Enumerator</tt>.
		/// </returns>
		public virtual System.Collections.IEnumerator values(ListNode start, ListNode end)
		{
			lock(this)
			{
				return new ListEnum(start, end, this);
			}
		}
		
		/// <summary> Gets an enumeration of the elements in the receiving list, starting
		/// from its tail and traversing the list in reverse, from its
		/// end to its beginning (head).
		/// </summary>
		/// <returns> an <tt>Enumerator</tt>.
		/// </returns>
		public virtual System.Collections.IEnumerator valuesInReverse()
		{
			lock(this)
			{
				return valuesInReverse(null, m_tail);
			}
		}
		
		/// <summary> Gets an enumeration of the portion of the receiving list which
		/// lies >= start and < end.
		/// If start is null, the portion of the list from its beginning to the end
		/// node is enumerated.  If end is null, the potion of the list from the
		/// start node to the end of the list is enumerated.
		/// If both are null, the entire list is enumerated.
		/// The portion of the list that is enumerated cannot be changed (e.g., enumeration
		/// from start to end).  <b>However, objects may be added to and removed
		/// from either end of the list (e.g, before start and after end), even during
		/// enumeration.</b>
		/// 
		/// </summary>
		/// <param name="start">the <tt>ListNode</tt> at which the enumeration begins.
		/// </param>
		/// <param name="end">the <tt>ListNode</tt> at which the enumeration ends (i.e., 1 past the
		/// last node enumerated).
		/// <P>
		/// If end is null, the enumeration ends with the tail node, inclusive:
		/// </P>
		/// 
		/// 
		/// 
		/// </param>
		/// <returns> an <tt>Enumerator</tt>.
		/// </returns>
		public virtual System.Collections.IEnumerator valuesInReverse(ListNode start, ListNode end)
		{
			lock(this)
			{
				return new ListEnum(start, end, this, true);
			}
		}
		
		/// <summary> Clears the linked list of all entries.  Note: this method
		/// is extremely fast because it walks the list releasing only the
		/// list's outbound references.  It does not use <tt>remove()</tt>,
		/// which would update references of each list entry, since the
		/// entire list is to be cleared.
		/// </summary>
		public virtual void  clearList()
		{
			// Each node's own links are cleared, so a node still held elsewhere reads as having no
			// neighbours.
			ListNode node = m_head;
			ListNode next;
			while (node != null)
			{
				// The next node is saved first, because clearing m_next would otherwise lose the
				// rest of the chain.
				next = node.m_next;
				
				/* release the node's references */
				node.m_prev = null;
				node.m_next = null;
				node = next;
			}
			// Both ends are reset after the walk, which leaves the list empty.
			m_head = null;
			m_tail = null;
			node = null;
			//clear the pointer
		}
		
		/// <summary> counts the number of elements in the linked list.
		/// </summary>
		/// <returns> <tt>int</tt> number of ListNodes (i.e., objects) in the receiving
		/// list.
		/// </returns>
		public virtual int count()
		{
			lock(this)
			{
				ListNode node;
				int retval;
				// Counting walks every node, so its cost grows with the length of the list. The
				// lock keeps the length fixed during the walk.
				if (m_head == null)
				{
					return 0;
				}
				node = m_head;
				for (retval = 0; node != null; node = node.m_next)
				{
					retval++;
				}
				return retval;
			}
		}
	}
}
