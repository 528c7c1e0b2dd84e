using System;

namespace Welrano.Client.SonicSystem
{
	/*
	* This exception is thrown by a new Session#createReceiver() call when the broker has detected that the queue is flagged exclusive and another receiver
	* is already open against this queue.
	*
	* @see Session#createReceiver
	*/

	public class EExclusiveQueueOpen : EGeneralException
	{
		/// <summary>
		/// Both constructors report id 124. Catch this type to tell an exclusive-queue refusal
		/// apart from other EGeneralException failures.
		/// </summary>
		private const int ERROR_ID = 124;

		public EExclusiveQueueOpen() : base(ERROR_ID)
		{
		}

		public EExclusiveQueueOpen(System.String message) : base(ERROR_ID, message)
		{
		}
	}
}
