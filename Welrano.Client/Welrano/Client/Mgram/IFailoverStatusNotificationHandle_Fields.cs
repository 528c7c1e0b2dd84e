/*
 * Holds six string keys for failover status notification handles; each key's value is the same
 * text as its field name.
 */
using System;
namespace Welrano.Client.Mgram
{
	
	public struct IFailoverStatusNotificationHandle_Fields
	{
		/// <summary>
		/// Being static readonly rather than const, these values are read at run time instead of
		/// being copied into calling code.
		/// </summary>
		public static readonly System.String FSN_STATE = "FSN_STATE";
		public static readonly System.String FSN_URLS = "FSN_URLS";
		public static readonly System.String FSN_IS_DIRTY = "FSN_IS_DIRTY";
		public static readonly System.String FSN_PAYLOAD = "FSN_PAYLOAD";
		public static readonly System.String FSN_LOCAL_URLS = "FSN_LOCAL_URLS";
		public static readonly System.String FSN_STANDBY_URLS = "FSN_STANDBY_URLS";
	}
}
