using System.Collections;

namespace Welrano.Client
{
	/// <summary>Helpers of the Java conversion (JLCA SupportClass) for the mgram classes.</summary>
	public class MsgSupport : Welrano.Client.Util.UtilSupport
	{
		/// <summary>java.util.Map.put: stores the value and returns the previous one.</summary>
		public static object PutElement(IDictionary d, object key, object value)
		{
			// For a missing key a Hashtable-style indexer yields null, which is then returned as
			// the old value.
			object old = d[key];
			d[key] = value;
			return old;
		}

		/// <summary>java.util.List.</summary>
		public class ListCollectionSupport : ArrayList
		{
		}
	}
}
