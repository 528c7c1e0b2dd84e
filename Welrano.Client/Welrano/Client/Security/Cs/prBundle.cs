/*
 * Holds a fixed table of keyed message strings for block cipher, hashing, DES, key-generation and
 * message-protection errors, and looks them up by key. The static contents array pairs each key
 * string with a TranslatableString. GetObject scans that table in order and returns the value
 * paired with the first matching key, or null if none matches. Contents exposes the same table,
 * and GetObject only ever reads it, so every instance sees identical data.
 */
namespace Welrano.Client.Security.Cs
{
	using System;
	using System.Globalization;
	using Welrano.Client.Resources;
	
	public class prBundle:ProgressResources
	{
		/// <summary>
		/// Returns the shared static array itself, not a copy, so any change made through it is
		/// seen by GetObject in every instance.
		/// </summary>
		public virtual System.Object[][] Contents
		{
			get
			{
				return contents;
			}
			
		}
		internal System.Globalization.CultureInfo theLocale;
		internal double versionNumber = 1.0;
		/// <summary>
		/// Each row is a two-element array: element 0 is the lookup key and element 1 is a
		/// TranslatableString whose first argument is the message text, which may contain {0}-style
		/// placeholders. The keys here are all distinct, so the order of the rows does not change
		/// any lookup result.
		/// </summary>
		internal static readonly System.Object[][] contents = new System.Object[][]{new System.Object[]{"STR001", new TranslatableString("{0}: encrypt buffers must be the same size", "BlockCipher", 70.0, "", true)}, new System.Object[]{"STR002", new TranslatableString("{0}: decrypt output must be the same size", "BlockCipher", 68.0, "", true)}, new System.Object[]{"STR003", new TranslatableString("{0}: Negative offset not allowed", "BlockCipher", 54.0, "", true)}, new System.Object[]{"STR004", new TranslatableString("{0}: Offset past end of array", "BlockCipher", 49.0, "", true)}, new System.Object[]{"STR005", new TranslatableString("{0}: Negative offset not allowed", "BlockCipher", 54.0, "", true)}, new System.Object[]{"STR006", new TranslatableString("{0}: Offset past end of array", "BlockCipher", 49.0, "", true)}, new System.Object[]{"STR007", new TranslatableString("\nNative Security Library could not be loaded. Pure Java implementation will be used.", "CryptoError", 113.0, "", true)}, new System.Object[]{"STR008", new TranslatableString("Reason = {0}", "CryptoError", 28.0, "", true)}, new System.Object[]{"STR009", new TranslatableString("Class not loaded", "DES", 36.0, "", true)}, new System.Object[]{"STR010", new TranslatableString("Invalid operation: {0}", "DES", 43.0, "", true)}, new System.Object[]{"STR011", new TranslatableString("Hash length incorrect {0}", "HashMD5", 48.0, "", true)}, new System.Object[]{"STR012", new TranslatableString("Hash length incorrect {0}", "HashSHA", 48.0, "", true)}, new System.Object[]{"STR013", new TranslatableString("Usage:", "KeyTabGen", 24.0, "", true)}, new System.Object[]{"STR014", new TranslatableString("Password length should be at least 8", "KeyTabGen", 60.0, "", true)}, new System.Object[]{"STR015", new TranslatableString("KeyTabGen: Generating a DSA key pair..", "KeyTabGen", 64.0, "", true)}, new System.Object[]{"STR016", new TranslatableString("KeyTabGen: Exception in key generation: {0}", "KeyTabGen", 72.0, "", true)}, new System.Object[]{"STR017", new TranslatableString("KeyTabGen: Exception while encrypting pwd: {0}", "KeyTabGen", 76.0, "", true)}, new System.Object[]{"STR018", new TranslatableString("KeyTabGen: Exception while saving pwd: {0}", "KeyTabGen", 70.0, "", true)}, new System.Object[]{"STR019", new TranslatableString("KeyTabGen: Exception while saving keys: {0}", "KeyTabGen", 72.0, "", true)}, new System.Object[]{"STR020", new TranslatableString("KeyTabGen: DSA key pair saved in {0} and {1}, \nt   and Password in {2}", "KeyTabGen", 94.0, "", true)}, new System.Object[]{"STR024", new TranslatableString("hex to ascii failed", "MD5", 37.0, "", true)}, new System.Object[]{"STR025", new TranslatableString("Cannot hash a null string", "MessageDigest", 48.0, "", true)}, new System.Object[]{"STR026", new TranslatableString("Negative length", "MessageDigest", 34.0, "", true)}, new System.Object[]{"STR027", new TranslatableString("Negative offset", "MessageDigest", 34.0, "", true)}, new System.Object[]{"STR028", new TranslatableString("Offset past end of data", "MessageDigest", 45.0, "", true)}, new System.Object[]{"STR029", new TranslatableString("Cannot hash a null string", "MessageDigest", 48.0, "", true)}, new System.Object[]{"STR030", new TranslatableString("Cannot hash a null array", "MessageDigest", 46.0, "", true)}, new System.Object[]{"STR031", new TranslatableString("Negative length", "MessageDigest", 34.0, "", true)}, new System.Object[]{"STR032", new TranslatableString("Negative offset", "MessageDigest", 34.0, "", true)}, new System.Object[]{"STR033", new TranslatableString("Offset past end of data", "MessageDigest", 45.0, "", true)}, new System.Object[]{"STR034", new TranslatableString("Unknown operation: {0}", "MessageProtection", 43.0, "", true)}, new System.Object[]{"STR035", new TranslatableString("Supplied buffer too short", "MessageProtection", 48.0, "", true)}, new System.Object[]{"STR036", new TranslatableString("bits must be 56, 40 or 0", "MessageProtection", 46.0, "", true)}, new System.Object[]{"STR040", new TranslatableString("ascii to hex failed", "SHA", 37.0, "", true)}, new System.Object[]{"STR041", new TranslatableString("hex to ascii failed", "SHA", 37.0, "", true)}};
		/// <summary> no argument constructor</summary>
		public prBundle()
		{
		}
		
		/// <summary> Returns the resource stored under the given key, or null.</summary>
		public override System.Object GetObject(System.String key)
		{
			// Rows are tried in table order and the first row holding the key wins. For example,
			// "STR008" matches the eighth row and yields the TranslatableString with text "Reason
			// = {0}".
			for (int i = 0; i < contents.Length; i++)
			{
				System.Object[] strSet = (System.Object[]) contents[i];
				bool found = false;
				for (int j = 0; j < strSet.Length; j++)
				{
					// Only string elements are compared. Since System.String is sealed, a
					// TranslatableString element can never pass this test, so only the key column
					// is matched.
					if (strSet[j] is System.String)
					{
						System.String toMatch = (System.String) strSet[j];
						// This is an ordinal, case-sensitive comparison, so "str008" finds
						// nothing. A null key never equals a string, so it falls through and the
						// method returns null.
						if (toMatch.Equals(key))
						{
							found = true;
							break;
						}
					}
				}
				if (found)
				{
					// The value is always taken from index 1, so each row must keep its value
					// there. A matching row shorter than two elements would throw
					// IndexOutOfRangeException.
					System.Object rvalue = strSet[1];
					return (System.Object) rvalue;
				}
			}
			// Reached when no row holds the key, which includes null and empty keys.
			return null;
		}
	}
}
