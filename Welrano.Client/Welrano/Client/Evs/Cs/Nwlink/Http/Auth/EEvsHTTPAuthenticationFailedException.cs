namespace Welrano.Client.Evs.Cs.Nwlink.Http.Auth
{
	using System;
	using Welrano.Client.Evs.Cs.Nwlink.Http;
	
	/// <summary>
	/// Exception to indicate authentication of HTTP network link has failed.
	/// </summary>
	public class EEvsHTTPAuthenticationFailedException : ApplicationException
	{
		/// <summary>
		/// Message returns ToString, so callers that read Message also get the "HTTP authentication
		/// failed (reason)" wrapper.
		/// </summary>
		public override string Message
		{
			get
			{
				return ToString();
			}
		}
		
		private string reason;
		
		/// <param name="reason">
		/// A string indicating why the exception was thrown
		/// </param>
		public EEvsHTTPAuthenticationFailedException(System.String reason)
		{
			this.reason = (string) reason.ToString();
		}
		
		public override System.String ToString()
		{
			return "HTTP authentication failed (" + reason + ")";
		}
	}
}
