/*
 * Three string keys with the SE_ prefix, each valued as its own field name.
 */
using System;
namespace Welrano.Client.Mgram
{
	
	
	public struct IStateEventHandle_Fields
	{
		public static readonly System.String SE_EVENT = "SE_EVENT";
		public static readonly System.String SE_TTE_TTL_CONVERT = "SE_TTE_TTL_CONVERT";
		public static readonly System.String SE_TRACKING_NUM = "SE_TRACKING_NUM";
	}
}
