using System;

namespace Welrano.Client.Util
{
    /// <summary> This class implements a HashTable data structure that uses unique 64 bit
    /// primitive longs as keys.
    /// *
    /// This class is serializable and thread safe.
    /// 
    /// But this class is not meant to be used directly by applications. It
    /// provides shallow copy semantics which should always be wrapped by other
    /// access/mutation interfaces, when used within a production environment.
    /// 
    /// </summary>
    /// <seealso cref="ListItem">
    /// </seealso>
    [Serializable]
	public class LongHashTable: System.Collections.DictionaryBase, System.ICloneable
	{
		
		/// <summary>
		/// findPower rounds this up to 128 buckets.
		/// </summary>
		private const int INITIAL_CAPACITY = 101;
		private const float LOAD_FACTOR = 0.75f;
		/// <summary>
		/// static, so every constructor call overwrites it for all instances. The shrink test in
		/// remove uses the value from the most recently built table.
		/// </summary>
		private static int m_init_capacity;
        public int m_capacity;

	    private float m_loadfactor;
		private int m_ceiling;

	    /// <summary>
	    /// The bucket count must stay a power of two because indices are taken with the mask
	    /// m_capacity - 1.
	    /// </summary>
	    public ListItem[] HTab;

	    /// <summary> recyclcle bin
	    /// This is a finite capacity recyle container to hold processed
	    /// element containers. When the element container is removed
	    /// from a bucket, we place it on a recycle hash bin to be reused
	    /// rather than allocating space & creating a new element container
	    /// 
	    /// </summary>
	    /// <SINCE> Version 4.2
	    /// </SINCE>
		private ListItem recycle_bin;

	    /// <summary> Default constructor that initializes the hash table to 101 buckets. 
	    /// 
	    /// </summary>
	    public LongHashTable():this(INITIAL_CAPACITY, LOAD_FACTOR)
	    {
	    }

	    /// <summary> Constructor that specifies a user-defined capacity.
	    /// 
	    /// </summary>
	    /// <param name="capacity">the number of buckets to begin
	    /// </param>
	    public LongHashTable(int capacity):this(capacity, LOAD_FACTOR)
	    {
	    }

	    /// <summary> number of elements in the table</summary>
		private int longHashTableSize = 0;

	    /// <summary> length of recycle bin</summary>
		private int recycle_length = 0;

	    /// <summary> Constructor that specifies a user-defined capacity. Also,
	    /// the buckets will be rehashed when the size of buckets exceeds
	    /// <code>loadfactor</code> times the numbers of elements.
	    /// *
	    /// HashTable stays the same or decreases in size when rehash is called.
	    /// 
	    /// </summary>
	    /// <param name="capacity">the number of buckets to begin
	    /// </param>
	    /// <param name="loadfactor">the ratio of contained elements over buckets
	    /// </param>
	    public LongHashTable(int capacity, float loadfactor)
		{
			// For example, capacity 101 gives 128 buckets and a ceiling of (int)(128 * 0.75) = 96.
			m_init_capacity = m_capacity = findPower(capacity);
			m_loadfactor = loadfactor;
			m_ceiling = (int) (m_capacity * m_loadfactor);
			HTab = new ListItem[m_capacity];
		}

	    /// <summary> Removes all the elements from the hashtable.</summary>
	    public virtual void clear()
		{
			lock(this)
			{
				// Keeps the current bucket array and capacity, so a grown table does not shrink
				// back. The recycle bin is kept too.
				ListItem[] htab = HTab;
				for (int i = 0; i < m_capacity; i++)
					htab[i] = (ListItem) null;
				HTab = htab;
				longHashTableSize = 0;
			}
		}

	    /// <summary> Makes a complete copy of the LongHashTable object.</summary>
	    /// <returns> a copy of the current LongHashTable object.
	    /// </returns>
	    /// <seealso cref="ListItem.Clone()">
	    /// </seealso>
	    public System.Object Clone()
		{
			lock(this)
			{
				// m_capacity is already a power of two, so findPower returns it unchanged. The
				// copy starts with an empty recycle bin.
				LongHashTable newhash = new LongHashTable(m_capacity, m_loadfactor);
				ListItem[] newHtab = new ListItem[m_capacity];

			    for (int i = 0; i < m_capacity; i++)
			    {
			        ListItem current = HTab[i];
			        // An empty bucket stays null.
			        newHtab[i] = current != null ? (ListItem) current.Clone() : null;
			    }
			    
			    newhash.HTab = newHtab;
				newhash.longHashTableSize = longHashTableSize;

			    return newhash;
			}
		}

	    /// <summary> Checks if the given object is in the hashtable.  This is an
	    /// <b>inefficient</b> operation as the search takes O(n) time.
	    /// 
	    /// </summary>
	    /// <param name="obj">the object to search
	    /// 
	    /// </param>
	    /// <returns> true if the object exists, false otherwise
	    /// </returns>
	    public virtual bool contains(System.Object obj)
		{
			lock(this)
			{
				for (int i = 0; i < m_capacity; i++)
				{
					ListItem element = HTab[i];
					// Scans every bucket, O(n). A stored null value makes Equals throw
					// NullReferenceException.
					for (ListItem temp = element; temp != null; temp = temp.next)
						if (temp.data.Equals(obj))
							return true;
				}
				
				return false;
			}
		}

	    /// <summary> Checks if the given key exists in this hashtable.</summary>
	    /// <param name="key">the key to search
	    /// </param>
	    /// <returns> true if the key exists, false otherwise
	    /// </returns>
	    public virtual bool containsKey(long key)
	    {
	        // A key mapped to a null value reads as absent.
	        return (get(key) != null);
	    }

	    /// <summary> Checks if the given key exists in this hashtable.</summary>
	    /// <param name="key">the key to search
	    /// </param>
	    /// <returns> true if the key exists, false otherwise
	    /// </returns>
	    public virtual bool containsKey(int key)
		{
			return containsKey((long) key);
		}

	    /// <summary> Checks if the given key exists in this hashtable.</summary>
	    /// <param name="key">the key to search
	    /// </param>
	    /// <returns> true if the key exists, false otherwise
	    /// </returns>
	    public virtual bool containsKey(System.Object key)
		{
			// Keys are reduced to GetHashCode(), so unequal objects with the same hash code share
			// one entry. A null key throws.
			return containsKey(key.GetHashCode());
		}

	    /// <summary> Retrieves all the elements in this hashtable.  The order of retrieval is
	    /// undefined for this method and depends on the underlying implementation.
	    /// 
	    /// </summary>
	    /// <returns> an enumeration containing all the elements in the hashtable
	    /// </returns>
	    public System.Collections.IEnumerator elements()
		{
			lock(this)
			{
				// The lock covers only creating the enumerator, not iterating it.
				return new EnumList(this, false);
			}
		}

	    /// <summary> Retrieves all the elements in this hashtable.  The order of retrieval is
	    /// undefined for this method and depends on the underlying implementation.
	    /// The return type is ISizedEnumeration instead an Enumerator to avoide confusion 
	    /// between two methods in light of the introduction of generics in .NET.
	    /// </summary>
	    /// <returns> a ISizedEnumeration containing all the elements in the hashtable
	    /// </returns>
	    public virtual ISizedEnumeration elementList()
		{
			lock (this)
			{
				return new EnumList(this, false);
			}
		}

	    /// <summary> Returns the element for the corresponding key.
	    /// 
	    /// </summary>
	    /// <param name="key">the key for which the element is retrieved
	    /// </param>
	    /// <returns> the element if the key exists, null otherwise
	    /// </returns>
	    public virtual System.Object get(long key)
		{
			lock(this)
			{
                
				// The key shifted by 32 is XORed into the key, then masked into the range 0 to
				// m_capacity - 1. With 128 buckets, key 0x100000005 gives (1 ^ 0x100000005) & 127
				// = 4.
				int idx = (int) ((UtilSupport.URShift(key, 32) ^ key) & (m_capacity - 1));
				ListItem element = HTab[idx];

                
				// Several keys can share a bucket, so the chain is walked until one matches.
				for (ListItem temp = element; temp != null; temp = temp.next)
					if (temp.keysMatch(key))
						return temp.data;

				return null;
			}
		}

	    /// <summary> Returns the element for the corresponding key.
	    /// 
	    /// </summary>
	    /// <param name="key">the key for which the element is retrieved
	    /// </param>
	    /// <returns> the element if the key exists, null otherwise
	    /// </returns>
	    public virtual System.Object get(int key)
		{
			return get((long) key);
		}

	    /// <summary> Returns the element for the corresponding key.
	    /// 
	    /// </summary>
	    /// <param name="key">the key for which the element is retrieved
	    /// </param>
	    /// <returns> the element if the key exists, null otherwise
	    /// </returns>
	    public System.Object get(System.Object key)
		{
			return get(key.GetHashCode());
		}

	    /// <summary> Determines if the size of the hashtable is zero.</summary>
	    /// <returns> true if the size is zero, false otherwise.
	    /// </returns>
	    public bool isEmpty()
		{
			lock(this)
			{
				return longHashTableSize == 0;
			}
		}

	    /// <summary> Retrieves all the keys in this hashtable.  The order of retrieval is
	    /// undefined for this method and depends on the underlying implementation.
	    /// 
	    /// </summary>
	    /// <returns> an enumeration containing all the keys in the hashtable
	    /// </returns>
	    public System.Collections.IEnumerator keys()
		{
			lock(this)
			{
				return new EnumList(this, true);
			}
		}

	    /// <summary> Retrieves all the keys in this hashtable.  The order of retrieval is
	    /// undefined for this method and depends on the underlying implementation.
	    /// The return type is ISizedEnumeration instead an Enumerator to avoid confusion
	    /// when dealing with generics in .NET framework.
	    /// 
	    /// 
	    /// </summary>
	    /// <returns> an enumeration containing all the keys in the hashtable
	    /// </returns>
	    public virtual ISizedEnumeration keyList()
		{
			lock(this)
			{
				return new EnumList(this, true);
			}
		}

	    /// <summary> Inserts an element into the hashtable and associates a key to it.</summary>
	    /// <param name="key">key to associate the inserted object
	    /// </param>
	    /// <param name="o">element to be inserted
	    /// </param>
	    /// <returns> the previous element or null if there was no element previously
	    /// associated with the key.
	    /// </returns>
	    public virtual System.Object put(long key, System.Object o)
		{
			lock(this)
			{
				// resize hash table
				if (longHashTableSize > m_ceiling)
				{
					// Growth is checked before inserting and only once size exceeds the ceiling,
					// even if this put only replaces a value. With 128 buckets and ceiling 96, the
					// 98th put doubles the table to 256 buckets with ceiling 192.
					int last_capacity = m_capacity;
					m_capacity <<= 1;
					m_ceiling = (int) (m_capacity * m_loadfactor);
					rehash(last_capacity);
					// Recursing recomputes the index against the doubled mask. Size is now below
					// the new ceiling, so it recurses once.
					return put(key, o);
				}

				// find index
				int idx = (int) ((UtilSupport.URShift(key, 32) ^ key) & (m_capacity - 1));
				ListItem element = HTab[idx];

				// no bucket in hashtable, create bucket
				if (element == null)
				{
					// The new item starts its own chain, with next null.
					HTab[idx] = recycleCreate(key, null, o);
					longHashTableSize++;
					return null;

				}

				// replace old value with new data value and return old value
				ListItem current;
				for (current = element; current != null; current = current.next)
				{
					if (current.keysMatch(key))
					{
						System.Object previousData = current.data;
						// Replacing keeps the size and the item's place in the chain.
						current.data = o;
						return previousData;
					}
				}
				
				// New items are pushed at the front of the chain.
				HTab[idx] = recycleCreate(key, element, o);
				longHashTableSize++;
			}
			return null;
		}

	    /// <summary> Inserts an element into the hashtable and associates a key to it.</summary>
	    /// <param name="key">key to associate the inserted object
	    /// </param>
	    /// <param name="o">element to be inserted
	    /// </param>
	    /// <returns> the previous element or null if there was no element previously
	    /// associated with the key.
	    /// </returns>
	    public virtual System.Object put(int key, System.Object o)
		{
			return put((long) key, o);
		}

	    /// <summary> Inserts an element into the hashtable and associates a key to it.</summary>
	    /// <param name="key">key to associate the inserted object
	    /// </param>
	    /// <param name="o">element to be inserted
	    /// </param>
	    /// <returns> the previous element or null if there was no element previously
	    /// associated with the key.
	    /// </returns>
	    public System.Object put(System.Object key, System.Object o)
		{
			// A negative hash code widens to a negative long key.
			return put(key.GetHashCode(), o);
		}

	    /// <summary> Removes an element from the hashtable by specifying a key.</summary>
	    /// <param name="key">the key representing the object to be removed
	    /// </param>
	    /// <returns> the removed element or null of no element corresponds for the given key
	    /// </returns>
	    public virtual System.Object remove(long key)
		{
			lock(this)
			{
				// Shrinks before removing when size is below a quarter of the ceiling and at least
				// twice the initial capacity. With initial 128 and 2048 buckets (quarter ceiling
				// 384), this happens for sizes from 256 to 383. Below about 11 times the initial
				// bucket count no size meets both bounds.
				if (longHashTableSize < (m_ceiling >> 2) && longHashTableSize >= (m_init_capacity << 1))
				{
					int last_capacity = m_capacity;
					// Halves once, then the recursive call checks again and may halve further
					// before removing.
					m_capacity >>= 1;
					m_ceiling = (int) (m_capacity * m_loadfactor);
					rehash(last_capacity);
					// Recursing makes the lookup use the halved mask.
					return remove(key);
				}
				
				int idx = (int) ((UtilSupport.URShift(key, 32) ^ key) & (m_capacity - 1));
				ListItem element = HTab[idx];
				
				
				ListItem prev = null;
				for (ListItem temp = element; temp != null; temp = temp.next)
				{
					if (temp.keysMatch(key))
					{
						if (prev == null)
							HTab[idx] = temp.next;
						else
							prev.next = temp.next;
						longHashTableSize--;
						
						// Recycles only while the bin holds fewer than an eighth of the remaining
						// items, so with 80 items left the bin grows to at most 10.
						if (recycle_length < longHashTableSize >> 3)
						{
							// Only next is overwritten. Key and data stay referenced until
							// recycleCreate reuses the item.
							temp.next = recycle_bin; // guarentee free of old references
							recycle_bin = temp;
							recycle_length++;
						}
						
						return temp.data;
					}
					prev = temp;
				}
				
				return null;
			}
		}

	    /// <summary> Removes an element from the hashtable by specifying a key.</summary>
	    /// <param name="key">the key representing the object to be removed
	    /// </param>
	    /// <returns> the removed element or null of no element corresponds for the given key
	    /// </returns>
	    public virtual System.Object remove(int key)
		{
			return remove((long) key);
		}

	    /// <summary> Removes an element from the hashtable by specifying a key.</summary>
	    /// <param name="key">the key representing the object to be removed
	    /// </param>
	    /// <returns> the removed element or null of no element corresponds for the given key
	    /// </returns>
	    public System.Object remove(System.Object key)
		{
			return remove(key.GetHashCode());
		}

	    /// <summary> Prints a view of the hashtable. This consists of buckets and
	    /// the keys in consecutive lists.
	    /// </summary>
	    public void  view()
		{
			lock(this)
			{
				for (int i = 0; i < m_capacity; i++)
				{
                    System.Console.Out.Write("\n" + "Bucket " + i + ":");
                    for (ListItem element = HTab[i]; element != null; element = element.next)
					{
                        System.Console.Out.Write(" " + element.key);
                    }
				}
                System.Console.Out.WriteLine("\nSize = " + longHashTableSize + "\n");
            }
		}

	    /// <summary> Retrieves the amount of elements contained in this hashtable.</summary>
	    /// <returns> an integer containing the amount of elements
	    /// </returns>
	    public int size()
		{
			lock(this)
			{
				return longHashTableSize;
			}
		}

	    /// <summary> Returns the Hashtable object in String formatInteger.  This string will simply
	    /// return all the keys followed by their respective contents.</summary>
	    /// <returns> returns the Hashtable object in String formatInteger.
	    /// Integer
	    /// </returns>
	    public override System.String ToString()
		{
		    // Pairs each key with a value by reading both enumerators in step, so they must yield
		    // entries in the same order. An empty table prints "{}".
		    System.Collections.IEnumerator foo = this.keys();
			System.Collections.IEnumerator bar = this.elements();
			int count = this.size();

			System.Text.StringBuilder result = new System.Text.StringBuilder();
			result.Append("{"); 
			if (count == 0)
				result.Append("}");
			for (int i = 0; i < count; i++)
			{
				foo.MoveNext();
				bar.MoveNext();
				result.Append(foo.Current); 
				result.Append("=");
				result.Append(bar.Current);
				result.Append(i == (count-1)?"}":", ");
			}
	        
			return result.ToString();
		}

	    /// <summary> MemorysIdx rehashing function</summary>
	    /// <param name="last_capacity">
	    /// </param>
	    private void  rehash(int last_capacity)
		{
			ListItem[] oldHTab = HTab;
			ListItem[] newHTab = new ListItem[m_capacity];
			// Items are relinked rather than copied. Chains from several old buckets are pushed
			// onto new ones, so their order is not kept.
			HTab = newHTab;
			
			for (int i = 0; i < last_capacity; i++)
			{
				ListItem element = oldHTab[i];
				while (element != null)
				{
					ListItem oldelement = element;
					element = element.next;

					long key = oldelement.key;
					int idx = (int) ((UtilSupport.URShift(key, 32) ^ key) & (m_capacity - 1));
					
					oldelement.next = newHTab[idx];
                    newHTab[idx] = oldelement;
                }
			}
		}

	    /// <summary> Finds the smallest power of 2, at least 4, that is not less than
	    /// closeto. The return value is the actual number of buckets that will be used.
	    /// </summary>
	    /// <param name="closeto">number of buckets desired
	    /// </param>
	    private int findPower(int closeto)
		{
			// Starts at 2 and doubles at least once, so the result is at least 4. findPower(0) and
			// findPower(3) give 4, findPower(101) gives 128, and findPower(128) gives 128.
			int power = 2;
			do 
				power *= 2;
			while (power < closeto);
			return power;
		}

	    /// <summary> recycleCreate method
	    /// create ListItem, but reduce memory allocation
	    /// by recyling old list item containers. Better to
	    /// have a peridoc reset to avoid build-up of old, unused referecnes
	    /// or reckless, unlimited recyleing of containers.
	    /// </summary>
	    /// <param name="rkey">
	    /// </param>
	    /// <param name="rnext">
	    /// </param>
	    /// <param name="rdata">
	    /// </param>
	    /// <returns>
	    /// </returns>
	    private ListItem recycleCreate(long rkey, ListItem rnext, System.Object rdata)
		{
			ListItem newEle = null;

		    // An empty bin means a fresh allocation. Otherwise the head of the bin is reused with
		    // key, next and data all overwritten.
		    if (recycle_bin == null)
		    {
		        return new ListItem(rkey, rnext, rdata);
		    }
		    else
			{
				newEle = recycle_bin;
				recycle_bin = recycle_bin.next;
				recycle_length--;
				newEle.key = rkey;
				newEle.next = rnext;
				newEle.data = rdata;
				return newEle;
			}
		}
	}
}
