/*
 * Looks up translated strings from a bundle loaded on first use, and returns the key itself
 * whenever loading or lookup fails. getResource tries a file-based ResourceManager first and then
 * creates an instance of the named type.
 */
using System;
using Welrano.Client.Resources;
using Welrano.Client.Util;

namespace Welrano.Client.Security.Cs
{

	
	public class prAccessor
	{
		internal static ProgressResources ProResBundle = null;
		internal static bool loadFailure = false;
		
		public static ProgressResources getResource(System.String baseName)
		{
			object bundle = null;
			try
			{
				bundle = System.Resources.ResourceManager.CreateFileBasedResourceManager(baseName, "", null);
				if (!(bundle is ProgressResources))
				{
					throw new System.InvalidCastException();
				}
			}
			catch (System.Exception)
			{
				try
				{
					bundle = UtilSupport.CreateNewInstance(System.Type.GetType(baseName));
				}
				catch (System.Exception)
				{
					prAccessor.loadFailure = true;
				}
			}
			return (ProgressResources)bundle;
		}
		
		public static System.String getString(System.String key)
		{
			// Once loading has failed, the flag stays set, so later calls return keys without
			// trying to load again.
			if (loadFailure)
			{
				return key;
			}
			if (ProResBundle == null)
			{
				ProResBundle = getResource("Welrano.Client.Security.Cs.prBundle");
				if (loadFailure)
				{
					return key;
				}
			}
			try
			{
				// Any exception from the lookup falls through, and the key is returned as the
				// text.
				return ProResBundle.getTranString(key);
			}
			catch (System.Exception)
			{
			}
			return key;
		}
	}
}
