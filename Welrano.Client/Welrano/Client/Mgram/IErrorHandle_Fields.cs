/*
 * Two string keys, ERR_CODE and ERR_INFO, each valued as its own name.
 */
using System;

namespace Welrano.Client.Mgram
{
	
	public struct IErrorHandle_Fields
	{
		public static readonly System.String ERR_CODE = "ERR_CODE";
		public static readonly System.String ERR_INFO = "ERR_INFO";
	}
}
