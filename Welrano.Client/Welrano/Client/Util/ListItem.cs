using System;

namespace Welrano.Client.Util
{
    /// <summary> This class enables efficient insertion, removal and retrieval of elements.
    /// Elements can be retrieved directly from the bucket once an implementation determines
    /// the index. This class will mostly be used by HashTableSome other container classes.
    /// It is built upon a linked list and users of this class can traverse the list and remove
    /// or specify the appropriate element.
    /// *
    /// This class is serializable but does not itself enforce synchronization for reads and
    /// writes.  This is the responsibility of the wrapping data structure.
    /// 
    /// </summary>
    /// <since>  1.2
    /// </since>
    [Serializable]
	public sealed class ListItem : System.ICloneable
	{
		/// <summary>
		/// Items form a singly linked chain. End is true on the last item.
		/// </summary>
		public ListItem next;
		public System.Object data;
		public long key;
		
		public bool End
		{
			get
			{
				return next == null;
			}
			
		}
		/// <summary>
		/// Items made without a key use 0.
		/// </summary>
		public ListItem():this(0L, null, null)
		{
		}
		
		public ListItem(System.Object o):this(0L, null, o)
		{
		}
		
		public ListItem(System.Object o, ListItem next):this(0L, next, o)
		{
		}
		
		public ListItem(long key, System.Object o):this(key, null, o)
		{
		}
		
		public ListItem(long key, ListItem next, System.Object o)
		{
			data = o;
			this.next = next;
			this.key = key;
		}
		
		public bool keysMatch(long searchkey)
		{
			return key == searchkey;
		}
		
		/// <summary> Creates a deep copy of the current <code>ListItem</code> object. All the member
		/// elements are recursively "cloned".
		/// 
		/// </summary>
		/// <returns> a copy of the <code>ListItem</code>
		/// </returns>
		public System.Object Clone()
		{
			//for recusive clone 
			ListItem current = this;
			ListItem temp, head;
			
			// Each copy first points at the original's next item, and the loop then replaces that
			// link with a new copy. The finished chain holds only new items, while the data
			// references are carried over unchanged. For example, a chain of 3 items yields 3 new
			// items.
			temp = head = new ListItem(current.key, current.next, current.data);
            //make a copy of the first item
			while (!temp.End)
			//copy all the next item
			{
				temp.next = new ListItem(current.next.key, current.next.next, current.next.data);
				temp = temp.next;
				// current stays on the original item that matches temp in the copy.
				current = current.next;
			}
			
			return head;
		}
	}
}
