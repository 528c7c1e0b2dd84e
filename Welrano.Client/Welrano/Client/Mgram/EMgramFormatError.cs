/*
 * Message-only exception; EMgramVersionMismatch derives from it, so catching this type also
 * catches version mismatches.
 */
using System;

namespace Welrano.Client.Mgram
{
	public class EMgramFormatError : System.Exception
	{
		public EMgramFormatError(System.String s) : base(s)
		{
		}
	}
}
