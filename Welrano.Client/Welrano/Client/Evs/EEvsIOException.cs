/*
 * I/O error exception with code E_IO_ERROR that can wrap a cause. Message, ToString and getMessage
 * all return the base message, followed by the cause's message in brackets when there is a cause.
 */
using System;
namespace Welrano.Client.Evs
{
	public class EEvsIOException:EEvsException
	{
		public EEvsIOException():base(E_IO_ERROR)
		{
		}

		public override System.String Message
		{
			get
			{
				return ToString();
			}
			
		}

		private System.Exception exception;

		public EEvsIOException(System.Exception exception):base(E_IO_ERROR)
		{
			this.exception = exception;
		}

		public System.Exception getLinkedException()
		{
			return exception;
		}

		public System.String getMessage()
		{
			if (exception == null)
			{
				return base.Message;
			}
			return base.Message + " [" + exception.Message + "]";
		}

		public override System.String ToString()
		{
			return getMessage();
		}

		private System.String whatFailed;
	}
}
