using System;

namespace Welrano.Client.Security.Pass.Client
{
	/// <summary>  The Username class is the foundational class for specifying a login
	/// name for submitting to the broker.
	/// 
	/// This class (Username) is a Non-abstract parent class which provides a container for a given
	/// username.
	/// </summary>
	public class Username
	{
		private System.String m_login;
		
		
		/// <summary> Most often used constructor in operation where we desire only to supply the 
		/// client container the username and nothing else. In other words the given
		/// login name is stored for later reference.
		/// 
		/// </summary>
		/// <param name="login">  The user's login (username)
		/// 
		/// </param>
		public Username(System.String login)
		{
			m_login = login;
		}
		
		
		/// <summary> This method is the utility function for some functional modules
		/// to access the supplied username in this class.
		/// 
		/// </summary>
		/// <returns> the username that is encapsulated in this class.
		/// </returns>
		public System.String getName()
		{
			return m_login;
		}
		
		/// <summary> Utility set method to set the username from without having to
		/// declare a new instance of this object. Its for setting the username
		/// in an existing instance
		/// 
		/// </summary>
		/// <param name="userName">The username that has been collected and should be updated in
		/// this class
		/// </param>
		protected internal void  setName(System.String userName)
		{
			m_login = userName;
		}
		
		/// <summary>
		/// Hash and equality depend only on the login, and setName can change it. Renaming a
		/// Username while it is held in a hash-based collection breaks lookups.
		/// </summary>
		public override int GetHashCode()
		{
			return m_login == null ? 0 : m_login.GetHashCode();
		}
		
		public override bool Equals(System.Object o)
		{
			if (o is Username)
			{
				Username username = (Username) o;
				// string.Equals is ordinal and case-sensitive, so logins that differ only in case
				// are treated as different.
				if (username.getName().Equals(m_login))
				{
					return true;
				}
			}
			return false;
		}
		
		public virtual System.String ToString()
		{
			return m_login;
		}
	}
}
