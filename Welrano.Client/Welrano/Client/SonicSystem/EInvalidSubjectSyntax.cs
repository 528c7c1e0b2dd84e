using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * The subject syntax does not conform to the allowed encoded hierarchy, or wildcard syntax.
    *
    */

	public class EInvalidSubjectSyntax : EUsage
	{
		private static readonly int ERROR_ID = 134;

		private EInvalidSubjectSyntax() : base(ERROR_ID)
		{
		}

		/// <summary>
		/// reason becomes the exception message. The parameterless constructor is private.
		/// </summary>
		public EInvalidSubjectSyntax(System.String reason) : base(ERROR_ID, reason)
		{
		}
	}
}
