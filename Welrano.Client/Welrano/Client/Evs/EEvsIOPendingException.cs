/*
 * I/O error whose linked exception says an operation is still pending.
 */
using System;
namespace Welrano.Client.Evs
{
	public class EEvsIOPendingException:EEvsIOException
	{
		public EEvsIOPendingException():base(new System.ApplicationException("I/O operation still pending"))
		{
		}
	}
}
