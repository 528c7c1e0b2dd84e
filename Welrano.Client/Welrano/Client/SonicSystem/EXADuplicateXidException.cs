/*
 * Transaction failure with error id 801, built from a caller-supplied message.
 */
using System;

namespace Welrano.Client.SonicSystem
{
	public class EXADuplicateXidException : ETransactionFailure
	{
		private EXADuplicateXidException() : base(ERROR_ID)
		{
		}

		public EXADuplicateXidException(System.String s) : base(ERROR_ID, s)
		{
		}

		private static readonly int ERROR_ID = 801;
	}
}
