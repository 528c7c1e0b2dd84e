using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * This error can be thrown when any send API on an AtomicChannel
    * is called and the message envelope's header has no destination
    * subject value.
    */

	public class ESubjectNotSet : EUsage
	{
		private const int ERROR_ID = 118;

		/// <summary>
		/// Public callers cannot attach text, so the failure is identified by type and id 118.
		/// </summary>
		public ESubjectNotSet() : base(ERROR_ID)
		{
		}

		private ESubjectNotSet(System.String message) : base(ERROR_ID, message)
		{
		}
	}
}
