/*
 * Collects a user name and password through setters and hands them out as a new PasswordUser
 * credential; login only prints a message and reports success.
 */
using System;
using Sonic.Security.Pass.Client;

namespace Welrano.Samples.AdvancedSecurity {
	
	public sealed class LoginSpiImpl : ILogin
	{
		public LoginSpiImpl()
		{
			m_login = this;
		}
	
		/// <summary>
		/// Static, so each construction overwrites it and getLoginSPI returns the latest instance,
		/// not necessarily this one.
		/// </summary>
		static ILogin m_login;
		String m_username;
		String m_password;
		
		//----------------------------------------------------------
		// interface ILogin
		//----------------------------------------------------------
	
		public IPasswordUser getCredential() {
			return new PasswordUser(m_username, m_password);
		}
		
		public ILogin getLoginSPI() {
			return m_login;
		}
		
		public void setPassword(String val) {
			m_password = val;
		}
		
		public void setUserName(String val) {
			m_username = val;
		}
		
		public bool login() {
			Console.WriteLine("LoginSpi: User logging in ");
			return true;
		}
		
		public void logout() {
		}
	}
}
