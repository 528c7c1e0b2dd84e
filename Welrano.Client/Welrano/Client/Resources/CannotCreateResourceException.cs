using System;

namespace Welrano.Client.Resources
{
	/// <summary>CannotCreateResourceException</summary>
	public class CannotCreateResourceException : Exception
	{
		/// <summary>Default constructor</summary>
		public CannotCreateResourceException()
		{
			// The bare return has no effect; the message stays Exception's default.
			return ;
		}
		
		/// <summary>Constructor with a string message
		/// 
		/// </summary>
		/// <param name="msg">the message to be embedded into the exception
		/// </param>
		public CannotCreateResourceException(System.String msg) : base(msg)
		{
			return ;
		}
	}
}
