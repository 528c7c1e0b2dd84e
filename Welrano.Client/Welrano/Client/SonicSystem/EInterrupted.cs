/*
 * General exception with error id 999, defaulting its message to a resource string.
 */
using System;

namespace Welrano.Client.SonicSystem
{
	public class EInterrupted : EGeneralException
	{
		public EInterrupted():base(ERROR_ID, prAccessor.getString("STR006"))
		{
		}

		public EInterrupted(System.String s):base(ERROR_ID, s)
		{
		}
		private const int ERROR_ID = 999;
	}
}
