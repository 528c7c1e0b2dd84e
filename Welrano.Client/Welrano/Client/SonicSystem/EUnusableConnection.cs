using System;

namespace Welrano.Client.SonicSystem
{
	/*
	* For implementation internal reasons, we limit the number of connections to
	* 10k instead of 32K available by default in the windows 95/98/ME and NT
	*/

	public class EUnusableConnection : EUsage
	{
		/// <summary>
		/// Callers get id 149 with no message, because the string constructor is private.
		/// </summary>
		public EUnusableConnection()
            : base(ERROR_ID)
		{
		}

		private EUnusableConnection(System.String message) : base(ERROR_ID, message)
		{
		}

		private static readonly int ERROR_ID = 149;
	}
}
