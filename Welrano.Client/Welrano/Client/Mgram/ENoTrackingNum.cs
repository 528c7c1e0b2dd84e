/*
 * Exception with no message or data; only its type signals the condition.
 */
using System;

namespace Welrano.Client.Mgram
{
	public class ENoTrackingNum : System.Exception
	{
		public ENoTrackingNum()
		{
		}
	}
}
