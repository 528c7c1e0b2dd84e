using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * This exception is thrown by a non-blocking receive with a message listener
    * if the default listener was not set.
    *
    * @see Session#constructDynamicQueue()
    */

	public class EDefaultHandlerNotSet : EUsage
	{
		private const int ERROR_ID = 108;
		/// <summary>
		/// Only the parameterless form is public, so callers cannot attach a message. Only id 108
		/// is set.
		/// </summary>
		public EDefaultHandlerNotSet() : base(ERROR_ID)
		{
		}

		private EDefaultHandlerNotSet(System.String message) : base(ERROR_ID, message)
		{
		}
	}
}
