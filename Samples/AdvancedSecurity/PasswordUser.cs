/*
 * Wraps a user name, password and optional group list behind the credential interface, handing out
 * the password as ASCII bytes.
 */
using System;
using System.Text;
using Sonic.Security.Pass.Client;

namespace Welrano.Samples.AdvancedSecurity {
	
	public sealed class PasswordUser : IPasswordUser
	{
		private PasswordUser() {}//no-one can create this.
	
		public PasswordUser(String uid, String pwd)
		{
			m_userName = uid;
			m_password = pwd;
		}
		
		//----------------------------------------------------------
		// interface IPasswordUser
		//----------------------------------------------------------
	
		public byte[] getPassword() {
			if(m_password != null) {
				// Characters outside ASCII become '?' bytes; a new array is made each call, and a
				// null password yields null instead.
				byte [] b = Encoding.ASCII.GetBytes(m_password);
				return b;
			}
			
		return null;
		}
		
		public String[] getGroups() {
			return m_groups;
		}
		
		public void setGroups(String[] val) {
			m_groups = val;
		}
		
		public String getName() {
			return m_userName;
		}
	
		internal String m_userName;
		internal String m_password;
		internal String[] m_groups;
	}
}
