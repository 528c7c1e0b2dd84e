using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * This subtype of EGeneralException is used by network communication errors.
    */

	public class ENetworkFailure:EGeneralException
	{
		private const int ERROR_ID = 123;
		
		private ENetworkFailure():base(ERROR_ID)
		{
		}

		private ENetworkFailure(System.String s):base(ERROR_ID, s)
		{
		}

		/// <summary>
		/// This is public so subtypes such as ENotConnected can report their own id instead of 123.
		/// </summary>
		public ENetworkFailure(int errorId, System.String s):base(errorId, s)
		{
		}
	}
}
