/*
 * Base exception for the event system, carrying an integer error code. The int constructor takes
 * its message from errorDescriptions at that code, so codes must lie between 0 and 5 and the array
 * must match the constants. The string constructor records E_UNKNOWN.
 */
using System;
namespace Welrano.Client.Evs
{
	public class EEvsException:System.ApplicationException
	{
		public static int E_UNKNOWN = 0;
		public static int E_TIMEOUT = 1;
		public static int E_OBJECT_HOT = 2;
		public static int E_IO_ERROR = 3;
		public static int E_NOT_OWNER = 4;
		public static int E_OBJECT_BUSY = 5;

		private static System.String[] errorDescriptions = new System.String[] {"Unknown Error", "Timed out", "Object is hot", "I/O Error", "Current thread not owner of object", "Object is busy"};
		private int error;

		public EEvsException(System.String str):base(str)
		{
			error = E_UNKNOWN;
		}

		public EEvsException(int error):base(errorDescriptions[error])
		{
			this.error = E_UNKNOWN;
			this.error = error;
		}

		public int getError()
		{
			return error;
		}
	}
}
