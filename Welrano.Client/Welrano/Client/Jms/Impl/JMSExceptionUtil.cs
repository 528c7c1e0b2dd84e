using System;
using Welrano.Jms;
using Welrano.Jms.Ext;

/// <summary> This class contains Exception utilities creating JMSExceptions and JMSSecurityExceptions for other client
/// classes.
/// &lt;p&gt;JMSSecurityExceptions are also able to accept ErrorCodes, if no errorcode is provided, a general "ERROR" errorCode is
/// inserted.
/// </summary>
namespace Welrano.Client.Jms.Impl
{
	public class JMSExceptionUtil
	{
		/// <summary> convenience function to create a JMSException that reflects <em>exception</em></summary>
		public static JMSException createJMSException(System.Exception anException)
		{
			// Unlike the other overloads, this one has no null check: anException must not be
			// null, since its Message is read before anything else.
			JMSException jmse = new JMSException(anException.Message); 
			jmse.setLinkedException(anException); 
			return jmse;
		}
		
		/// <summary> convenience function to create a JMSException that reflects <em>reason</em>. 
		/// If input exception is not null, it will be linked to the return JMS Exception.
		/// </summary>
		
		public static JMSException createJMSException(System.String reason, System.Exception anException)
		{
			JMSException jmse = new JMSException(reason); 
			// A null cause is allowed; the exception then carries only the reason, with nothing
			// linked.
			if (anException != null)
				jmse.setLinkedException(anException);
			return jmse;
		}
		
		/// <summary>
		/// convenience function to create a JMSException that reflects <em>reason</em> and errorCode.
		/// If input exception is not null, it will be linked to the return JMS Exception.</summary>
		public static JMSException createJMSException(System.String reason, System.String errorCode, System.Exception anException)
		{
			JMSException jmse = new JMSException(reason, errorCode); 
			if (anException != null)
				jmse.setLinkedException(anException);
			return jmse;
		}
		
		/// <summary> convenience function to create a JMSSecurityException that reflects <em>exception</em>.
		/// If input exception is not null, it will be linked to the return JMS Exception.
		/// </summary>
		public static JMSSecurityException createJMSSecurityException(System.Exception anException)
		{
			// The reason starts empty so a null cause still gives a non-null reason to the
			// overload below.
			System.String tempReason = "";
			if (anException != null)
				tempReason = anException.Message;
			return createJMSSecurityException(tempReason, anException); 
		}
		
		/// <summary> convenience function to create a JMSSecurityException that reflects <em>reason</em>
		/// with a standard ERROR errorCode.
		/// If input exception is not null, it will be linked to the return JMS Exception.
		/// </summary>
		
		public static JMSSecurityException createJMSSecurityException(System.String reason, System.Exception anException)
		{
			// Callers without a specific code all get ErrorCodes.ERROR, so it is the default every
			// such security exception shares.
			return createJMSSecurityException(reason, Welrano.Jms.Ext.ErrorCodes.ERROR, anException); 
		}
		
		/// <summary> convenience function to create a JMSSecurityException with the given reason and errorCode.
		/// If input exception is not null, it will be linked to the return JMS Exception.
		/// </summary>
		
		public static JMSSecurityException createJMSSecurityException(System.String reason, int errorCode, System.Exception anException)
		{
			// The numeric error code is turned into its decimal string, because the exception
			// keeps its code as a string.
			JMSSecurityException jmse = new JMSSecurityException(reason, (System.Convert.ToString(errorCode))); 
			if (anException != null)
				jmse.setLinkedException(anException);
			return jmse;
		}
	}
}
