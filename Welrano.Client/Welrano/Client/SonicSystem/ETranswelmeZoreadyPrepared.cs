/*
 * Transaction failure with error id 120, built from a caller-supplied message.
 */
using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * @see Session#holdForCommit
    */

	public class ETranswelmeZoreadyPrepared : ETransactionFailure
	{
		private ETranswelmeZoreadyPrepared() : base(ERROR_ID)
		{
		}

		public ETranswelmeZoreadyPrepared(System.String s) : base(ERROR_ID, s)
		{
		}

		/// <summary>
		/// Static, so set before the constructors above read it.
		/// </summary>
		private static readonly int ERROR_ID = 120;
	}
}
