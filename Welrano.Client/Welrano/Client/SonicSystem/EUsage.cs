/*
 * Base for usage errors: subclasses pass their own error id, and the private constructors use 99.
 */
using System;

namespace Welrano.Client.SonicSystem
{
	public class EUsage : EGeneralException
	{
		private const int ERROR_ID = 99;
		private EUsage() : base(ERROR_ID)
		{
		}
		private EUsage(System.String s) : base(ERROR_ID, s)
		{
		}

		protected internal EUsage(int errorId) : base(errorId)
		{
		}

		public EUsage(int errorId, System.String s) : base(errorId, s)
		{
		}
	}
}
