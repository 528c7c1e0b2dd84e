using System;

namespace Welrano.Client.SonicSystem
{
	/*
	* Specialized class of ETransactionFailure, associated with Channel
	* transactions in the JMS product only.
	*/

	public class EChannelTransactionFailure : ETransactionFailure
	{
		private static readonly int ERROR_ID = 122;

		//-------------------------------------
		// Instance members
		//-------------------------------------

		private long m_time;

		/// <summary>
		/// This is a plain stored value with no range check. It stays 0 until set.
		/// </summary>
		public virtual long Time
		{
			get
			{
				return m_time;
			}
			
			set
			{
				m_time = value;
			}
			
		}

		// JSM internal constructors

		private EChannelTransactionFailure() : base(ERROR_ID)
		{
		}
		private EChannelTransactionFailure(System.String message) : base(ERROR_ID, message)
		{
		}

		/// <summary>
		/// The caller chooses the id, so an instance may carry one other than 122.
		/// </summary>
		public EChannelTransactionFailure(int errorId, System.String s) : base(errorId, s)
		{
		}
	}
}
