using System;
using System.Collections;

using Welrano.Jms.Ext;

namespace Welrano.Client.Jms.Impl
{
	/// <summary>	A table of WeightedItem items hashed on the item.
	/// 
	/// </summary>
	public class WeightedItemTable
	{
		/// <summary>	returns the size of the table.
		/// 
		/// </summary>
		/// <returns> number of items in the table
		/// </returns>
		public long size()
		{
			return m_hashmap.Count;
		}

		/// <summary>	m_hashmap contains item, WeightedItem<br>
		/// 
		/// WeightedItem contains item and weight.
		/// </summary>
		
		private Hashtable m_hashmap = null;
		
		/// <summary>	m_comparator implements the sort function to sort the WeightedItems</summary>
		private WeightedItemComparator m_comparator = null;
		
		/// <summary>	Constructor
		/// 
		/// </summary>
		public WeightedItemTable()
		{
			m_hashmap = new Hashtable();
			m_comparator = new WeightedItemComparator();
		}
		
		/// <summary> removes the input WeightedItem from the table.
		/// 
		/// </summary>
		/// <param name="item">itemId to be removed from table.
		/// 
		/// </param>
		public void  removeItem(System.Object item)
		{
			m_hashmap.Remove(item);
		}
		
		/// <summary>	loads the initial items, starting at startItem, each with the initial weight.
		/// 
		/// </summary>
		public void  loadInitialItems(System.Object[] items, int startItem, long initialWeight)
		{
			
			m_hashmap.Clear();
			for (int i=0; i<items.Length; i++) {
				// This rotates the order: with 3 items and startItem 1, items[1], items[2],
				// items[0] get secondary weights 0, 1, 2. An empty array skips the loop, so the
				// modulo never divides by zero. startItem must be non-negative, or idx can be
				// negative.
				int idx = (i + startItem) % items.Length;
				System.Object item = items[idx];
				WeightedItem weightedItem = new WeightedItem(item, initialWeight);
				weightedItem.setSecondaryWeight(i);
				// Add throws ArgumentException on a duplicate item, leaving the table partly
				// loaded.
				m_hashmap.Add(item, weightedItem);
			}
			
		}

		/// <summary> updates the weight for input itemId.
		/// 
		/// </summary>
		/// <param name="item">the itemId.
		/// </param>
		/// <param name="weight">the  weight of item.
		/// 
		/// </param>
		/// <returns> the updated WeightedItem
		/// 
		/// </returns>
		public WeightedItem updateItem(System.Object item, long weight)
		{
			
			// locate the item to be updated.
			WeightedItem weightedItem =(WeightedItem)m_hashmap[item];
			if (weightedItem != null) {
				weightedItem.setWeight(weight);
			}
			else {
				weightedItem = new WeightedItem(item, weight);
				// A new item ranks after the existing ties: with 3 loaded items (secondary 0..2)
				// it gets 4.
				weightedItem.setSecondaryWeight(m_hashmap.Count + 1);
				m_hashmap.Add(item, weightedItem);
			}
			return weightedItem;
		}

		/// <summary> clears all entries from table.
		/// 
		/// </summary>
		public void  clear()
		{
			m_hashmap.Clear();
		}
		
		/// <summary> returns the total weight of all items.
		/// 
		/// </summary>
		/// <returns> totalWeight in the hash table
		/// 
		/// </returns>
		public long totalWeight()
		{
			long totalWeight = 0;
			System.Collections.IEnumerator iter = m_hashmap.Values.GetEnumerator();
			while (iter.MoveNext()) {
				WeightedItem wi = (WeightedItem)iter.Current;
				// The sum is unchecked by default, so it wraps rather than throwing on overflow.
				totalWeight += wi.getWeight();
			}
			return totalWeight;
		}

		/// <summary>	sorts the weighted items.
		/// 
		/// </summary>
		/// <returns> ArrayList containing the sorted WeightedItems.
		/// </returns>
		public ArrayList sort()
		{
			ArrayList weightedSessions = new ArrayList();
			
			System.Collections.IEnumerator iter = m_hashmap.Values.GetEnumerator();
			while (iter.MoveNext()) {
				weightedSessions.Add(iter.Current);
			}
			
			// The sorted copy is a new list, and the table itself is left unchanged.
			weightedSessions.Sort(m_comparator);
			return weightedSessions;
		}
		
		private class WeightedItemComparator : IComparer
		{
			public int Compare(System.Object o1, System.Object o2)
			{
				WeightedItem item1 = (WeightedItem)o1;
				WeightedItem item2 = (WeightedItem)o2;
				
				long w1 = item1.getWeight();
				long w2 = item2.getWeight();

				// Higher weight sorts first. On equal weight, the lower secondary weight sorts
				// first. For example, weights 7 and 5 give 7 first, and two items of weight 5 with
				// secondary 0 and 2 give the 0 first.
				if (w1 > w2) {
					return BEFORE;
				}
				else if (w1 == w2) {
					long w21 = item1.getSecondaryWeight();
					long w22 = item2.getSecondaryWeight();
					if (w21 < w22) {
						return BEFORE;
					}
					else if (w21 == w22) {
						return EQUALS;
					}
					else {
						return AFTER;
					}
				}
				else {
					return AFTER;
				}
			}
			
			public WeightedItemComparator()
			{
			}
			
			private static int BEFORE = - 1;
			private static int AFTER = 1;
			private static int EQUALS = 0;
		}
	}
}
