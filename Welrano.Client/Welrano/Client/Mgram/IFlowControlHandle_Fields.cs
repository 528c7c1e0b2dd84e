/*
 * One string key, FC_MIN_PRIORITY, whose value matches its name.
 */
using System;
namespace Welrano.Client.Mgram
{
	
	
	public struct IFlowControlHandle_Fields
	{
		public static readonly System.String FC_MIN_PRIORITY = "FC_MIN_PRIORITY";
	}
}
