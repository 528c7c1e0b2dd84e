namespace Welrano.Client.Evs.Cs.Nwlink.Http.Auth
{
	using System;
	
	/// <summary> This class provides a container for storing and accessing credentials
	/// that can be associated with HTTP proxy, and HTTP principal authentication.
	/// The credentials consist of a principal (user) name and password. (The user name
	/// can optionally include a domain)
	/// 
	/// Once created, credentials cannot be changed - they may only
	/// be accessed via getter methods.  The state of the credentials is defined
	/// by the factory method use to create them.
	/// </summary>
	public sealed class EvsHTTPSimpleCredentials
	{
		private System.String userName;
		private System.String password;
		private System.String domain;
		
		/// <summary>
		/// userName and password must not be null, because calling ToString on null throws. domain
		/// may be null and then stays null.
		/// </summary>
		private EvsHTTPSimpleCredentials(System.String userName, System.String password, System.String domain)
		{
			this.userName = (System.String) userName.ToString();
			this.password = (System.String) password.ToString();
			if (domain != null)
			{
				this.domain = (System.String) domain.ToString();
			}
		}
		
		public static EvsHTTPSimpleCredentials create(System.String userName, System.String password, System.String domain)
		{
			return new EvsHTTPSimpleCredentials(userName, password, domain);
		}
		
		public System.String getUserName()
		{
			return this.userName;
		}
		
		public System.String getPassword()
		{
			return this.password;
		}
		
		public System.String getDomain()
		{
			return this.domain;
		}
		
		public override System.String ToString()
		{
			// The password is masked so that this text can be written to trace output without
			// exposing it.
			return "{User='" + userName + "' Password='****' Domain='" + domain + "'}";
		}
	}
}
