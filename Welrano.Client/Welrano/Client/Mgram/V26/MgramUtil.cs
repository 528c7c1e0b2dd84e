using System.IO;

namespace Welrano.Client.Mgram.V26
{
	public sealed class MgramUtil
	{
		/// <summary>
		/// Whether length bytes can be read. A stream without a length (a socket) blocks until they come, so yes.
		/// </summary>
		public static bool checkIfAvailable(Stream s, int length)
		{
			// Example: with Length 100 and Position 96, a length of 4 passes and 5 fails.
			return !s.CanSeek || s.Length - s.Position >= length;
		}
	}
}
