/*
 * Ten string keys with the ACK_ prefix, each value spelled exactly as its field name. They are
 * static readonly fields, not const, so they are read at run time and cannot serve as switch case
 * labels. Renaming a field leaves its key text unchanged.
 */
using System;
namespace Welrano.Client.Mgram
{
	
	
	public struct IAckHandle_Fields
	{
		public static readonly System.String ACK_PRE_BODY_DIRTY = "ACK_PRE_BODY_DIRTY";
		public static readonly System.String ACK_PRE_BODY_BUFFER = "ACK_PRE_BODY_BUFFER";
		public static readonly System.String ACK_GUAR_TRACKING_NUMBER = "ACK_GUAR_TRACKING_NUMBER";
		public static readonly System.String ACK_IS_GUAR_INIT = "ACK_IS_GUAR_INIT";
		public static readonly System.String ACK_TRACKING_NUMBER = "ACK_TRACKING_NUMBER";
		public static readonly System.String ACK_ERR = "ACK_ERR";
		public static readonly System.String ACK_CLIENT_ID = "ACK_CLIENT_ID";
		public static readonly System.String ACK_TXN_ID = "ACK_TXN_ID";
		public static readonly System.String ACK_HAS_TXN_ID = "ACK_HAS_TXN_ID";
		public static readonly System.String ACK_BODY_BUFFER = "ACK_BODY_BUFFER";
	}
}
