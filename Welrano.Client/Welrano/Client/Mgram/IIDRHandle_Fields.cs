/*
 * Eight string keys with the IIDR_ prefix, each valued as its own field name and set at run time.
 */
using System;

namespace Welrano.Client.Mgram
{
	public struct IIDRHandle_Fields
	{
		public static readonly System.String IIDR_MORE = "IIDR_MORE";
		public static readonly System.String IIDR_SENDER_HAS_DOUBT = "IIDR_SENDER_HAS_DOUBT";
		public static readonly System.String IIDR_RESPONSE_REQUIRED = "IIDR_RESPONSE_REQUIRED";
		public static readonly System.String IIDR_SUB_TYPE = "IIDR_SUB_TYPE";
		
		/// <summary>
		/// These four keys cover each pairing of DNR or UGA with PUB_SUB or PTP.
		/// </summary>
		public static readonly System.String IIDR_DNR_PUB_SUB = "IIDR_DNR_PUB_SUB";
		public static readonly System.String IIDR_DNR_PTP = "IIDR_DNR_PTP";
		public static readonly System.String IIDR_UGA_PUB_SUB = "IIDR_UGA_PUB_SUB";
		public static readonly System.String IIDR_UGA_PTP = "IIDR_UGA_PTP";
	}
}
