/*
 * Transaction failure with error id 130; callers supply its message.
 */
using System;

namespace Welrano.Client.SonicSystem
{
	/*
	* @see Session#commit()
	* @see Session#rollback()
	*/

	public class ENotInTransaction : ETransactionFailure
	{
		private ENotInTransaction() : base(ERROR_ID)
		{
		}

		public ENotInTransaction(System.String s) : base(ERROR_ID, s)
		{
		}

		/// <summary>
		/// Static, so initialized before either constructor reads it.
		/// </summary>
		private static readonly int ERROR_ID = 130;
	}
}
