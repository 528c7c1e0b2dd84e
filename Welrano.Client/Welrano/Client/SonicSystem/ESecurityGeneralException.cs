/*
 * Adds 2000 to every error id, so errId 5 becomes 2005; the message-only constructor uses 2000.
 */
using System;

namespace Welrano.Client.SonicSystem
{
	public class ESecurityGeneralException : EGeneralException
	{
		public ESecurityGeneralException(int errId, System.String msg) : base(errId + 2000, msg)
		{
		}
		
		public ESecurityGeneralException(System.String msg) : base(2000, msg)
		{
		}
	}
}
