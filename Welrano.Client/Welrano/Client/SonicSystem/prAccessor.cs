using System;

namespace Welrano.Client.SonicSystem
{
	
	public class prAccessor
	{
	    internal static Welrano.Client.Resources.ProgressResources ProResBundle = null;
        internal static bool loadFailure = false; 

        public static Welrano.Client.Resources.ProgressResources getResource(string baseName)
        {
            object obj = null;
            try
            {
                // Type.GetType without an assembly name searches only the calling assembly and
                // mscorlib, so the bundle type must be in this assembly.
                obj = SupportClass.CreateNewInstance(Type.GetType(baseName));
            }
            catch (Exception)
            {
                // Never reset, so after one failed load every getString returns its key and never
                // retries.
                loadFailure = true;
            }
            // The cast is outside the try, so a type that is not a ProgressResources throws here.
            return ((Welrano.Client.Resources.ProgressResources)obj);
        }

        public static string getString(string key)
        {
            if (loadFailure)
                return key;
            if (ProResBundle == null)
            {
                // Yes, we should use fully qualified name (the prBundle is in the root folder)
                //   this is the name of the progress resource for NET reflection
                ProResBundle = getResource("Welrano.Client.SonicSystem.prBundle");
                if (loadFailure)
                    return key;
            }

            try
            {
	            return ProResBundle.getTranString(key);
	        }
	        catch(Exception)
	        {
	            // Any lookup error falls back to the key itself rather than throwing to the
	            // caller.
	            return key;
	        }
        }
	}
}
