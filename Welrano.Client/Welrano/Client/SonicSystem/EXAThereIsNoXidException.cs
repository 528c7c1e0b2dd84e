/*
 * Transaction failure with error id 800, whose message the caller supplies.
 */
using System;

namespace Welrano.Client.SonicSystem
{
	public class EXAThereIsNoXidException : ETransactionFailure
	{
		private EXAThereIsNoXidException() : base(ERROR_ID)
		{
		}

		public EXAThereIsNoXidException(System.String s) : base(ERROR_ID, s)
		{
		}

		private static readonly int ERROR_ID = 800;
	}
}
