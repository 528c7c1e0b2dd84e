/*
 * Transaction failure with error id 132; the public constructor takes its message text from a
 * resource lookup.
 */
using System;

namespace Welrano.Client.SonicSystem
{
	/*
	*
	* @see Session#begin()
	*/

	public class EAlreadyInTransaction : ETransactionFailure
	{
		private const int ERROR_ID = 132;

		public EAlreadyInTransaction() : base(ERROR_ID, prAccessor.getString("STR002"))
		{
		}

		private EAlreadyInTransaction(System.String message) : base(ERROR_ID, message)
		{
		}
	}
}
