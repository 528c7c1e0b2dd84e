using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * The application ID must use only a limited number of characters.  None of the
    * following characters are allowed: backquote '`', single quote "'",
    * double quote '"', backslash '\', white space
    */

	public class EInvalidApplicationId : EUsage
	{
		private const int ERROR_ID = 109;

		/// <summary>
		/// The text always comes from ID_INVALID_CHARACTERS, so the message cannot say which
		/// character was rejected.
		/// </summary>
		public EInvalidApplicationId() : base(ERROR_ID, (System.String) (prAccessor.getString("ID_INVALID_CHARACTERS")))
		{
		}

		private EInvalidApplicationId(System.String message) : base(ERROR_ID, message)
		{
		}
	}
}
