using System.IO;

namespace Welrano.Client.Mgram.V26
{
	/// <summary>java.io.ByteArrayInputStream mark/reset for MemoryStream (JLCA support class).</summary>
	public sealed class ByteArrayInputManager
	{
		/// <summary>
		/// Single shared instance; the class holds no state, so one serves all callers.
		/// </summary>
		public static readonly ByteArrayInputManager manager = new ByteArrayInputManager();

		/// <summary>Position of the mark; no mark is ever set, so it is the start of the stream.</summary>
		public long ResetMark(MemoryStream s)
		{
			return 0;
		}
	}
}
