namespace Welrano.Client.Sys
{
	
	
	/// <summary> Thrown when seeing something is improperly set up. Often this is seen
	/// when a connection is not properly made such that communication cannot
	/// occur. Or, when a thread attempts to communicate prior to this setup
	/// of an endpoint, channel or other communication resource.
	/// </summary>
	public class ESysIllegalStateException:ESysException
	{
		/// <summary>
		/// Can be caught as ESysException or ApplicationException, and carries only a message.
		/// </summary>
		public ESysIllegalStateException(System.String str):base(str)
		{
		}
	}
}
