/*
 * An I/O exception holding only a message string.
 */
namespace Welrano.Client.Mgram.V26
{
	public class EMgramUnknownBufferSizeException : System.IO.IOException 
	{ 
		public EMgramUnknownBufferSizeException(string str) : base(str) 
		{
		} 
	}
}
