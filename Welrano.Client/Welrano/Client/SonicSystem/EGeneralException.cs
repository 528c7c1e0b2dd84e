/*
 * Exception that carries an integer error id and a text prefix; constructors that take no prefix
 * use "oherr". Constructors that take no reason get their message from prAccessor.getString with
 * key STR004 or STR005.
 */
using System;

namespace Welrano.Client.SonicSystem
{
	public class EGeneralException : System.Exception
	{
		private int m_errorId;
		private System.String m_error_prefix;
		
		public virtual int getErrorId()
		{
			return m_errorId;
		}
		
		public virtual System.String getErrorPrefix()
		{
			return m_error_prefix;
		}
		
		public EGeneralException(int errorId, System.String reason) : base(reason)
		{
			m_errorId = errorId;
			m_error_prefix = "oherr";
		}
		
		public EGeneralException(int errorId) : base(prAccessor.getString("STR004"))
		{
			m_errorId = errorId;
			m_error_prefix = "oherr";
		}
		
		public EGeneralException(System.String error_prefix, int errorId, System.String reason) : base(reason)
		{
			m_errorId = errorId;
			m_error_prefix = error_prefix;
		}
		
		public EGeneralException(System.String error_prefix, int errorId) : base(prAccessor.getString("STR005"))
		{
			m_errorId = errorId;
			m_error_prefix = error_prefix;
		}
		
		public override System.String ToString()
		{
			// Puts the id in brackets before the base text, so id 2005 gives "[2005] " followed by
			// the usual exception text.
			return "[" + m_errorId + "] " + base.ToString();
		}
	}
}
