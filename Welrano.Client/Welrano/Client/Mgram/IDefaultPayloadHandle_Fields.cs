/*
 * Thirty-three string keys with the DP_ prefix, each value spelled exactly as its field name, so
 * the values stay distinct as long as the names do. The struct has no instance fields and only
 * groups the keys. Being static readonly rather than const, they are loaded at run time and cannot
 * be used as switch case labels or attribute arguments.
 */
using System;
namespace Welrano.Client.Mgram
{
	
	
	public struct IDefaultPayloadHandle_Fields
	{
		public static readonly System.String DP_PRE_BODY_BUFFER = "DP_PRE_BODY_BUFFER";
		public static readonly System.String DP_PRE_BODY_LENGTH = "DP_PRE_BODY_LENGTH";
		public static readonly System.String DP_BODY_BUFFER = "DP_BODY_BUFFER";
		public static readonly System.String DP_BODY_BUFFER_LENGTH = "DP_BODY_BUFFER_LENGTH";
		public static readonly System.String DP_HAS_BODY = "DP_HAS_BODY";
		public static readonly System.String DP_HAS_ID = "DP_HAS_ID";
		public static readonly System.String DP_ID_HIGH = "DP_ID_HIGH";
		public static readonly System.String DP_ID_LOW = "DP_ID_LOW";
		public static readonly System.String DP_HAS_SIDEBAND = "DP_HAS_SIDEBAND";
		public static readonly System.String DP_DESTINATION_ADDRESS = "DP_DESTINATION_ADDRESS";
		public static readonly System.String DP_SOURCE_ADDRESS = "DP_SOURCE_ADDRESS";
		public static readonly System.String DP_REPLY_ADDRESS = "DP_REPLY_ADDRESS";
		public static readonly System.String DP_REPLY_PRIO = "DP_REPLY_PRIO";
		public static readonly System.String DP_RAF = "DP_RAF";
		public static readonly System.String DP_REQUEST_PROTECTION = "DP_REQUEST_PROTECTION";
		public static readonly System.String DP_REPLY_STRING = "DP_REPLY_STRING";
		public static readonly System.String DP_SUBJECT = "DP_SUBJECT";
		public static readonly System.String DP_SUBJECT_UTF = "DP_SUBJECT_UTF";
		public static readonly System.String DP_HAS_SUBJECT = "DP_HAS_SUBJECT";
		public static readonly System.String DP_TXN_ID = "DP_TXN_ID";
		public static readonly System.String DP_TRACKING_NUMBER = "DP_TRACKING_NUMBER";
		/// <summary>
		/// Several keys are prefixes of others: DP_SIDEBAND_DATA of DP_SIDEBAND_DATA_CACHE and of
		/// DP_SIDEBAND_DATA_CACHE_LEN_DIRTY, DP_BODY_BUFFER of DP_BODY_BUFFER_LENGTH, and
		/// DP_SUBJECT of DP_SUBJECT_UTF. Only exact string equality keeps them apart.
		/// </summary>
		public static readonly System.String DP_SIDEBAND_DATA = "DP_SIDEBAND_DATA";
		public static readonly System.String DP_SIDEBAND_DATA_CACHE = "DP_SIDEBAND_DATA_CACHE";
		public static readonly System.String DP_SIDEBAND_DATA_CACHE_LEN_DIRTY = "DP_SIDEBAND_DATA_CACHE_LEN_DIRTY";
		public static readonly System.String DP_PAD_ARRAY = "DP_PAD_ARRAY";
		public static readonly System.String DP_PRE_BODY_PROTECTED = "DP_PRE_BODY_PROTECTED";
		public static readonly System.String DP_SIDEBAND_PROTECTED = "DP_SIDEBAND_PROTECTED";
		public static readonly System.String DP_BODY_PROTECTED = "DP_BODY_PROTECTED";
		public static readonly System.String DP_IS_READ_ONLY = "DP_IS_READ_ONLY";
		public static readonly System.String DP_IS_ENCRYPTED = "DP_IS_ENCRYPTED";
		public static readonly System.String DP_CACHED_MEMORY_LENGTH = "DP_CACHED_MEMORY_LENGTH";
		public static readonly System.String DP_OPERATION_TYPE = "DP_OPERATION_TYPE";
		public static readonly System.String DP_OPERATION_LINKED_LIST = "DP_OPERATION_LINKED_LIST";
	}
}
