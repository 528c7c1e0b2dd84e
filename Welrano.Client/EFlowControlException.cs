/*
 * Flow-control error that passes its caller's error id and message unchanged to EGeneralException.
 */
using System;
using Welrano.Client.SonicSystem;

public class EFlowControlException : EGeneralException
{
	public EFlowControlException( int errorId, String s) :
																	base( errorId, s) {}
}
