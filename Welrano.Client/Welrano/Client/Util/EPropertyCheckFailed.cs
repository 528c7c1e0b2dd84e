/*
 * Exception with no message or cause, thrown when a property check fails.
 */
using System;

namespace Welrano.Client.Util
{

	public class EPropertyCheckFailed : System.Exception
	{
		public EPropertyCheckFailed() {}
	}	
}
