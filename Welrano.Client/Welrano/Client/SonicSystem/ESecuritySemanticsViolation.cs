/*
 * A security exception that adds 200 to its error id, so id 5 becomes 205 and the message-only
 * form uses 200.
 */
using System;

namespace Welrano.Client.SonicSystem
{

	public class ESecuritySemanticsViolation : ESecurityGeneralException
	{
		public ESecuritySemanticsViolation(int errId,  System.String msg) : base (errId + 200, msg)
		{
		}
		public ESecuritySemanticsViolation(System.String msg) :base (200, msg)
		{
		}
	}
}
