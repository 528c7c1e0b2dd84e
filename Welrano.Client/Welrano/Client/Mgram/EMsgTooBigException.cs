/*
 * IOException whose message states only the limit, in whole megabytes: a limit of 1572864
 * truncates to 1.
 */
namespace Welrano.Client.Mgram
{
	public class EMsgTooBigException : System.IO.IOException
	{
		public EMsgTooBigException(int size, int limit) : base("Message in excess of " + (limit / 1048576) + " (Mbytes) limit was received. The connection was dropped.")
		{
		}
	}
}
