using System;

namespace Welrano.Client.SonicSystem
{
	/*
	* This exception type will be thrown when the client does not support 
	* an MGram type that is received from the broker. 
	* This can only occur if the Client has an older version of protocol
	* that does not support the MGram type. 
	*/

	public class EUnsupportedMgramException : System.SystemException
	{
		/// <summary>
		/// This derives from SystemException, not EGeneralException, so EGeneralException handlers
		/// miss it and it carries no error id.
		/// </summary>
		public EUnsupportedMgramException()
		{
		}

		public EUnsupportedMgramException(System.String s) : base(s)
		{
		}
	}
}
