namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	/// A set of immutable types that indicate the session's acknowledgement mode.
	/// </summary>
	public class IAckMode
	{
		/// <summary>
		/// Codes are shorts; UNINITIALIZED is the only negative value, and UNKNOWN is zero.
		/// </summary>
		public static short UNINITIALIZED = -1;
		public static short UNKNOWN = 0;
		public static short BROKER = 1;
		public static short AUTO = 2;
		public static short DUPS_OK = 3;
		public static short CLIENT = 4;
		public static short SINGLE_MESSAGE = 5;
		public static short TRANSACTED = 6;
	}
}
