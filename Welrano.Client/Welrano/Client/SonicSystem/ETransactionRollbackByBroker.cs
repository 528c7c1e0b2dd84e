using System;

namespace Welrano.Client.SonicSystem
{

	/*
	* This is typically thrown the next Session operation after a consumer rollback operation that was initiated by the administrative or monitoring tools. This exception is not throw by producer transaction rollback by the administrator or monitoring tool, but rather normal transaction rollback error.
	*	To determine if this exception is a result of a consumer rollback, call the ETransactionRollbackByBroker.getRollbackReason() method, which returns RollbackNotification.CONSUMER_DELETED or
	*	RollbackNotification.CONSUMER_DISABLED if this exception is a result of a consumer rollback.  Otherwise, use ETransactionFailure.getMessage() to get the exception message.
	*
	* @see Session#commit()
	* @see Session#rollback()
	*/

	public class ETransactionRollbackByBroker : ETransactionFailure
	{
		private ETransactionRollbackByBroker() : base(ERROR_ID)
		{
		}
		
		/// <summary>
		/// s becomes the message under id 135. This type derives from ETransactionFailure, so a
		/// catch for it must come before one for ETransactionFailure, or the compiler rejects it.
		/// </summary>
		public ETransactionRollbackByBroker(System.String s) : base(ERROR_ID, s)
		{
		}

		private static readonly int ERROR_ID = 135;
    }
}
