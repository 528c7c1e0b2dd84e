/*
 * I/O error whose linked exception says no operation is pending.
 */
using System;
namespace Welrano.Client.Evs
{
	public class EEvsIONotPendingException:EEvsIOException
	{
		public EEvsIONotPendingException():base(new System.ApplicationException("I/O operation not pending"))
		{
		}
	}
}
