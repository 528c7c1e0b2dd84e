using System;
using System.Resources;

namespace Welrano.Client.Resources
{
	/// <summary> This class extends ResourceManager to allow for translation of the applications
	/// into different languages by looking up TranslatableString objects.
	/// </summary>
	public abstract class ProgressResources : ResourceManager
	{
		/// <summary>
		/// Declared with new, so it hides ResourceManager.GetObject, and calls through a
		/// ResourceManager reference reach the base method instead of this one.
		/// </summary>
		public abstract new System.Object GetObject(System.String key);

		internal double versionNumber = 1.0;
		
		/// <summary>Default public Constructor </summary>
		public ProgressResources()
		{
		}
		
		
		/// <summary>Constructor</summary>
		/// <param name="type">
		/// </param>
		public ProgressResources(System.Type type):base(type)
		{
		}
		
		/// <summary> Method to retrivie a translatable string (if it exists) for the given key from the
		/// resource bundle. Will return NULL if the object for key is not a TranslatableString
		/// object
		/// 
		/// </summary>
		/// <param name="key">The string representation of the key for we are looking up in the Resource Bundle
		/// 
		/// </param>
		/// <returns> A string representing the translated value
		/// </returns>
		public virtual System.String getTranString(System.String key)
		{
			System.Object o = null;
			System.String className;
			try
			{
				o = GetObject(key);
			}
			catch (CannotCreateResourceException e)
			{
				// A resource that cannot be created is reported on standard output and treated as
				// absent.
				System.Console.Out.WriteLine(e.Message);
				return null;
			}
			if (o == null)
			{
				return null;
			}
			className = o.GetType().FullName;
			// The type name must match exactly, so a subclass of TranslatableString also yields
			// null.
			if (className.Equals("Welrano.Client.Resources.TranslatableString"))
			{
				return ((TranslatableString) o).String;
			}
			return null;
		}
		
		/// <summary>  Method to retrivie the translated value of a translatable object (if it exists) for the given key from the
		/// resource bundle. Will return NULL if the object for key is not a TranslatableString
		/// object
		/// 
		/// </summary>
		/// <returns> the translated value of the TranslatableString for a particular key.
		/// </returns>
		public virtual System.Object getTranObject(System.String key)
		{
			System.Object o = null;
			System.String className;
			try
			{
				o = GetObject(key);
			}
			catch (CannotCreateResourceException e)
			{
				System.Console.Out.WriteLine(e.Message);
				return null;
			}
			if (o == null)
			{
				return null;
			}
			className = o.GetType().FullName;
			// Same result as getTranString: the translated string, not the TranslatableString
			// itself.
			if (className.Equals("Welrano.Client.Resources.TranslatableString"))
			{
				return ((TranslatableString) o).String;
			}
			return null;
		}
	}
}
