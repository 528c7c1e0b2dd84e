/*
 * Exception that holds the IMgram which arrived unexpectedly, so a handler can read it back
 * through getMgram.
 */
using System;
using Welrano.Client.Mgram;

public class EUnexpectedMgram : System.Exception
{
	public EUnexpectedMgram( IMgram mgram) 
	{
		m_mgram = mgram;		
	}

	private IMgram m_mgram;

	public IMgram getMgram()
	{
		return m_mgram;
	}
}
