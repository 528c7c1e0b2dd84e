using System;

namespace Welrano.Client.SonicSystem
{
	/* 
	* Exception type is thrown by the API when a bad TTL value is passed during  durable subscriber creation or during change.  
    * The following values are some of the invalid values:  -10,  som etext,  350566666666, etc.
    * Refer to JMS_SoniqMQ_TTL.doc for more details about valid range of TTL.
	* The scale of time for Durable Subscribers TTL is in seconds.
	*/

	public class EInvalidTTLException : EGeneralException
	{
		private const int ERROR_ID = 221;

		private long m_invalidTTL;

		/// <summary>
		/// Only the public constructor sets this value. The private constructors leave it at 0.
		/// </summary>
		public virtual long InvalidTTL
		{
			get
			{
				return m_invalidTTL;
			}			
		}

		private EInvalidTTLException() : base(ERROR_ID)
		{
		}
		private EInvalidTTLException(System.String message) : base(ERROR_ID, message)
		{
		}		

		/// <summary>
		/// Example: invalidTTL -10 gives "Invalid Durable Subscriber TTL : -10", and InvalidTTL
		/// then returns -10.
		/// </summary>
		public EInvalidTTLException(long invalidTTL):base(ERROR_ID, "Invalid Durable Subscriber TTL : "+System.Convert.ToString(invalidTTL))
		{
			m_invalidTTL = invalidTTL;
		}
		
	}
}
