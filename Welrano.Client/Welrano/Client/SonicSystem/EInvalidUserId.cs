using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * The User ID must use only a limited number of characters. The backquote
    * character "`" is the only character not allowed in the userid, password,
    * or group name strings.
    */

	public class EInvalidUserId : EUsage
	{
		private const int ERROR_ID = 170;

		/// <summary>
		/// No message is passed, so callers see only id 170.
		/// </summary>
		public EInvalidUserId() : base(ERROR_ID)
		{
		}

		private EInvalidUserId(System.String message) : base(ERROR_ID, message)
		{
		}
	}
}
