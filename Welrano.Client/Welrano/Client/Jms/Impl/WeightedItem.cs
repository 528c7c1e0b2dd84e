using System;

namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	/// holder class for weighted item with primary and secondary weight 
	/// </summary>
	public class WeightedItem
	{
		private long m_weight;      // the weight
		/// <summary>
		/// Stays 0 until setSecondaryWeight is called, because the constructor never sets it.
		/// </summary>
		private long m_weight2 = 0; // the randomized weight
		private Object m_item;       // the item can be of any type

		/// <summary>
		/// The item is fixed at construction, since no setter exists; only the two weights change
		/// afterwards.
		/// </summary>
		public WeightedItem(Object item, long weight) 
		{
			m_item = item;
			m_weight = weight;
		}
		
		public long getWeight() 
		{
			return m_weight;
		}

		public void setWeight(long weight) 
		{
			m_weight = weight;
		}

		public long getSecondaryWeight() 
		{
			return m_weight2;
		}

		public void setSecondaryWeight(long weight) 
		{
			m_weight2 = weight;
		}

		public Object getItem() 
		{
			return m_item;
		}
	}
}
