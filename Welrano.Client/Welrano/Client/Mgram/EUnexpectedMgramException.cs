/*
 * Exception that keeps the IMgram passed to it, so handlers can retrieve it with getMgram.
 */
using System;

namespace Welrano.Client.Mgram
{
	public class EUnexpectedMgramException : System.Exception
	{
		private IMgram m_mgram;
		
		public EUnexpectedMgramException(IMgram mgram)
		{
			m_mgram = mgram;
		}
		
		public IMgram getMgram()
		{
			return m_mgram;
		}
	}
}
