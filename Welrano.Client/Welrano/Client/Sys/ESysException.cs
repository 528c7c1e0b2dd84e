namespace Welrano.Client.Sys
{
	
	
	/// <summary> Parent class for all exceptions in the Sys subsystem.
	/// </summary>
	public class ESysException:System.ApplicationException
	{
		/// <summary>
		/// Message-only constructor; no inner exception can be attached.
		/// </summary>
		public ESysException(System.String str) : base(str)
		{
		}
	}
}
