/*
 * An I/O exception that also records the buffer length the caller needed, returned by
 * getRequiredBufferLen.
 */
namespace Welrano.Client.Mgram.V26
{
	public class EMgramNotEnoughBufferException : System.IO.IOException 
	{ 
		private int requiredLen = 0;
	
		public EMgramNotEnoughBufferException(int requiredLen, string str) : base(str) 
		{
			this.requiredLen = requiredLen;
		} 
	
		public int getRequiredBufferLen() 
		{
			return requiredLen;
		}
	}
}
