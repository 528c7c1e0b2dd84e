/*
 * Six string keys with the QFC_ prefix, each valued as its field name. QFC_STRING_DESTINATION is a
 * prefix of QFC_STRING_DESTINATION_DIRTY, so lookups must match exact strings.
 */
using System;
namespace Welrano.Client.Mgram
{
	
	public struct IQueueFlowControlHandle_Fields
	{
		public static readonly System.String QFC_IS_ROUTING = "QFC_IS_ROUTING";
		public static readonly System.String QFC_IS_DIRTY = "QFC_IS_DIRTY";
		public static readonly System.String QFC_UTF_DESTINATION = "QFC_UTF_DESTINATION";
		public static readonly System.String QFC_STRING_DESTINATION = "QFC_STRING_DESTINATION";
		public static readonly System.String QFC_STRING_DESTINATION_DIRTY = "QFC_STRING_DESTINATION_DIRTY";
		public static readonly System.String QFC_UTF_LENGTH = "QFC_UTF_LENGTH";
	}
}
