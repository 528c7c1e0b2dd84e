namespace Welrano.Client.SonicSystem
{
	
	/*========================================================================
	* CONTENTS:
	* An Exception class for indicating a transaction error.
	* 
	*=======================================================================*/
	
	using System;
	
	/// <summary>
	/// General exception that represents a transaction error.
	/// </summary>
	public class ETransactionFailure:EGeneralException
	{
		/// <summary>
		/// Only the private constructors use 201. Outside code must supply an id through the public
		/// constructor, and subclasses may use the protected one.
		/// </summary>
		private static readonly int ERROR_ID = 201;
		
		/// <summary>
		/// The default constructor for this class.
		/// </summary>
		private ETransactionFailure():base(ERROR_ID)
		{
		}
		
		/// <summary>
		/// Method:  ETransactionFailure
		/// 
		/// Purpose:Create an ETransactionFailure exception with an explanation message
		///         provided.
		/// 
		/// Parameters:  String message - The message to display upon the occurrence of the exception
		/// </summary>
		private ETransactionFailure(System.String message):base(ERROR_ID, message)
		{
		}

        /// <summary>
        /// Lets a subclass report its own error id while still being caught as ETransactionFailure.
        /// </summary>
        protected internal ETransactionFailure(int errorId)
            : base(errorId)
		{
		}

        public ETransactionFailure(int errorId, System.String s)
            : base(errorId, s)
		{
		}
	}
}
