using System;

namespace Welrano.Client.Resources
{
	/// <summary> This class holds a translatable string together with its translation hints.
	/// It is not thread safe. 
	/// </summary>
	public class TranslatableString
	{
		/// <summary>Sets and gets the String attribute of the TranslatableString class</summary>
		virtual public System.String String
		{
			get
			{
				return tranString;
			}
			
			set
			{
				tranString = value;
			}
		}
		/// <summary>Sets and gets the Description attribute of the TranslatableString class</summary>
		virtual public System.String Description
		{
			get
			{
				return description;
			}
			
			set
			{
				description = value;
			}
		}
		/// <summary>Sets and gets the MaxLength attribute of the TranslatableString class</summary>
		virtual public double MaxLength
		{
			get
			{
				return maxLength;
			}
			
			// The maximum length is only a hint for translators and GUI fitting. Nothing here
			// enforces it, so negative or fractional values are stored unchanged.
			set
			{
				maxLength = value;
			}
			
		}
		/// <summary>Sets and gets the ErrNumber attribute of the TranslatableString class</summary>
		virtual public System.String ErrNumber
		{
			get
			{
				return errNumber;
			}
			
			set
			{
				errNumber = value;
			}
		}
		/// <summary>Sets and gets the Translatable attribute of the TranslatableString class</summary>
		virtual public bool Translatable
		{
			get
			{
				return translatable;
			}
			
			set
			{
				translatable = value;
			}
		}
		/// <summary>
		/// The fields are internal, so code in the same assembly can bypass the virtual properties.
		/// </summary>
		internal System.String tranString;
		/// <summary> the description field is not used for translation but is simply there
		/// to allow for an human readable description of the translated string and its intended
		/// context. This field is useful in part to help on the proccess of translation as well
		/// as for debugging.
		/// </summary>
		internal System.String description;
		/// <summary> The maximum allowable length that is reccomeneded for the translated
		/// value. This is a hint for the translators. This field is also
		/// useful when we attempt to fit a lot of text into GUI components.  
		/// </summary>
		internal double maxLength;
		/// <summary>  the error number of a string will be used to identify sepcial cases within 
		///  the product which will allow easier identification and coorelation between
		///  things like logbooks and support issues.
		/// </summary>
		internal System.String errNumber;
		/// <summary> This boolean flag is used to signify to the translation tools especially
		/// that the given string should be translated. For some key value pairs in the 
		/// resource bundle it may not make sense to mark it as translatable, for example
		/// short case sensitive command line options.
		/// </summary>
		internal bool translatable;
		
		/// <summary>Constructor for the TranslatableString object</summary>
		public TranslatableString(System.String theString, System.String theDescription, double theLength, System.String theErrNumber, bool translate)
		{
			// The constructor copies each string through a StringBuilder, while the property
			// setters store values as given.
			tranString = new System.Text.StringBuilder(theString).ToString();
			description = new System.Text.StringBuilder(theDescription).ToString();
			// The length is stored without any check, unlike the strings, which are copied.
			maxLength = theLength;
			errNumber = new System.Text.StringBuilder(theErrNumber).ToString();
			translatable = translate;
		}
	}
}
