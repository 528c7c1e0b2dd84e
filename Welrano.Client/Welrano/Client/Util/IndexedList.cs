namespace Welrano.Client.Util
{

	/// <summary> Implements a linked list indexed by a long primitive in addition
	/// to a LinkedList.  The list and its elements must be synchronized
	/// outside this class by the calling program.
	/// 
	/// </summary>
	/// <since>  Version 5.5.4
	/// </since>
	/// <seealso cref="LongHashTable">
	/// </seealso>
	public class IndexedList
	{
		/// <summary>
		/// m_list keeps the order and m_index maps each key to its ListNode. Every change must
		/// update both together.
		/// </summary>
		private LinkedList m_list;
		private LongHashTable m_index;
		
		/// <summary> Default constructor that initializes the list and index to default
		/// sizes
		/// </summary>
		public IndexedList()
		{
			m_list = new LinkedList();
			m_index = new LongHashTable();
		}
		
		/// <summary> Returns the node at the head of the list.</summary>
		/// <returns> the node at the head of the list.
		/// </returns>
		public virtual ListNode head()
		{
			// Every method locks this instance. The int overloads call the long ones while holding
			// the lock, which is allowed because C# locks are re-entrant.
			lock(this)
			{
				return m_list.head();
			}
		}
		
		/// <summary> Adds a node to the end of the list.</summary>
		/// <param name="key">an index associated with this node.
		/// </param>
		/// <param name="obj">a <tt>ListNode</tt> being appended to the receiving
		/// list.
		/// </param>
		/// <exception cref="EDuplicateKey">a component of the system has reinitialized.
		/// </exception>
		public virtual ListNode append(long key, System.Object obj)
		{
			lock(this)
			{
				/* add the node to the list */
				if (m_index.containsKey(key))
					throw new EDuplicateKey();
				// Reached only for a new key, so a rejected duplicate leaves both the list and the
				// index untouched.
				ListNode node = m_list.append(obj);
				
				/* add the node to the index */
				m_index.put(key, node);
				return node;
			}
		}
		
		/// <summary> Adds a node to the end of the list.</summary>
		/// <param name="key">an index associated with this node.
		/// </param>
		/// <param name="obj">a <tt>ListNode</tt> being appended to the receiving
		/// list.
		/// </param>
		/// <exception cref="EDuplicateKey">a component of the system has reinitialized.
		/// </exception>
		public virtual ListNode append(int key, System.Object obj)
		{
			lock(this)
			{
				// int keys are widened to long, so keys 5 and 5L name the same entry.
				return append((long) key, obj);
			}
		}
		
		/// <summary> Adds a node to the end of the list.</summary>
		/// <param name="key">an <tt>Object</tt> index associated with this node.
		/// </param>
		/// <param name="obj">a <tt>ListNode</tt> being appended to the receiving
		/// list.
		/// </param>
		/// <exception cref="EDuplicateKey">a component of the system has reinitialized.
		/// </exception>
		public virtual ListNode append(System.Object key, System.Object obj)
		{
			// LongHashTable reduces Object keys to key.GetHashCode(). Distinct objects with equal
			// hash codes count as duplicates, and a null key throws NullReferenceException.
			lock(this)
			{
				/* add the node to the list */
				if (m_index.containsKey(key))
					throw new EDuplicateKey();
				ListNode node = m_list.append(obj);
				
				/* add the node to the index */
				m_index.put(key, node);
				return node;
			}
		}
		
		public virtual void appendNoDup(long key, System.Object obj)
		{
			lock(this)
			{
				/* add the node to the list */
				try
				{
					// A duplicate key is ignored: the existing entry stays and obj is discarded.
					append(key, obj);
				}
				catch (EDuplicateKey ex)
				{
				}
			}
			return ;
		}
		
		public virtual void appendNoDup(int key, System.Object obj)
		{
			lock(this)
			{
				appendNoDup((long) key, obj);
			}
			return ;
		}
		
		public virtual void appendNoDup(System.Object key, System.Object obj)
		{
			lock(this)
			{
				/* add the node to the list */
				try
				{
					append(key, obj);
				}
				catch (EDuplicateKey ex)
				{
				}
			}
			return ;
		}
		
		/// <summary> Adds a node to the head of the list.</summary>
		/// <param name="key">an index associated with this node.
		/// </param>
		/// <param name="obj">a <tt>ListNode</tt> being prepended to the receiving
		/// list.
		/// </param>
		/// <exception cref="EDuplicateKey">a component of the system has reinitialized.
		/// </exception>
		public virtual ListNode prepend(long key, System.Object obj)
		{
			lock(this)
			{
				/* add the node to the list */
				if (m_index.containsKey(key))
					throw new EDuplicateKey();
				ListNode node = m_list.prepend(obj);
				
				/* add the node to the index */
				m_index.put(key, node);
				return node;
			}
		}
		
		/// <summary> Adds a node to the head of the list.</summary>
		/// <param name="key">an index associated with this node.
		/// </param>
		/// <param name="obj">a <tt>ListNode</tt> being prepended to the receiving
		/// list.
		/// </param>
		public virtual void prependNoDup(long key, System.Object obj)
		{
			lock(this)
			{
				/* add the node to the list */
				try
				{
					prepend(key, obj);
				}
				catch (EDuplicateKey ex)
				{
				}
			}
			return ;
		}
		
		/// <summary> Removes a node from the list and its associated index</summary>
		/// <param name="key">the index of the node to remove from the list.
		/// </param>
		public virtual ListNode remove(long key)
		{
			lock(this)
			{
				// Returns the ListNode itself, unlike get, which returns node.obj.
				ListNode node = (ListNode) m_index.remove(key);
				m_list.remove(node);
				return node;
			}
		}
		
		/// <summary> Removes a node from the list and its associated index</summary>
		/// <param name="key">the index of the node to remove from the list.
		/// </param>
		public virtual ListNode remove(int key)
		{
			lock(this)
			{
				return remove((long) key);
			}
		}
		
		/// <summary> Removes a node from the list and its associated index</summary>
		/// <param name="key">the index of the node to remove from the list.
		/// </param>
		public virtual ListNode remove(System.Object key)
		{
			lock(this)
			{
				ListNode node = (ListNode) m_index.remove(key);
				m_list.remove(node);
				return node;
			}
		}
		
		/// <summary> Returns a node from the list based on its associated key</summary>
		/// <param name="key">the index of the list node to be returned.
		/// </param>
		public virtual System.Object get(long key)
		{
			lock(this)
			{
				ListNode node = (ListNode) m_index.get(key);
				// Returns null both for an absent key and for a node whose obj is null.
				return (node == null)?null:node.obj;
			}
		}
		
		/// <summary> Returns a node from the list based on its associated key</summary>
		/// <param name="key">the index of the list node to be returned.
		/// </param>
		public virtual System.Object get(int key)
		{
			lock(this)
			{
				return get((long) key);
			}
		}
		
		/// <summary> Returns a node from the list based on its associated key</summary>
		/// <param name="key">the index of the list node to be returned.
		/// </param>
		public virtual System.Object get(System.Object key)
		{
			lock(this)
			{
				ListNode node = (ListNode) m_index.get(key);
				return (node == null)?null:node.obj;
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
				// The lock covers only creating the enumerator, not iterating it.
				return m_list.elements();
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
				return m_list.elementsInReverse();
			}
		}
		
		/// <summary> Counts the number of elements in the list.
		/// </summary>
		/// <returns> int representing the count of elements in the list.
		/// </returns>
		public virtual int count()
		{
			lock(this)
			{
				return m_list.count();
			}
		}
		
		/// <summary> Clears the list and index</summary>
		public virtual void  clearList()
		{
			lock(this)
			{
				// Both are cleared together so that no index entry points at a discarded node.
				m_list.clearList();
				m_index.clear();
			}
		}
	}
}
