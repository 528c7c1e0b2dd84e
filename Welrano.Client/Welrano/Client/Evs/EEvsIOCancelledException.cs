/*
 * I/O error whose linked exception says the operation was cancelled.
 */
using System;
namespace Welrano.Client.Evs
{
	public class EEvsIOCancelledException:EEvsIOException
	{
		public EEvsIOCancelledException():base(new System.ApplicationException("I/O operation cancelled"))
		{
		}
	}
}
