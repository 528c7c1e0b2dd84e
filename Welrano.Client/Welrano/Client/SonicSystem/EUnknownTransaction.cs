/*
 * Transaction failure with error id 123, built from a caller-supplied message.
 */
using System;

namespace Welrano.Client.SonicSystem
{

	public class EUnknownTransaction : ETransactionFailure
	{
		private EUnknownTransaction() : base(ERROR_ID)
		{
		}

		public EUnknownTransaction(System.String s) : base(ERROR_ID, s)
		{
		}

		private static readonly int ERROR_ID = 123;
	}
}
