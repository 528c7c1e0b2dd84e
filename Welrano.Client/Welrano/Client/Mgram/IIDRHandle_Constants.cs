namespace Welrano.Client.Mgram
{
	/// <summary>Sub-types of the internal delivery receipt (IIDRHandle.setSubType).</summary>
	public struct IIDRHandle_Constants
	{
		/// <summary>
		/// Narrowed from MgramConstants to byte; these sub-type values must stay equal to those
		/// constants.
		/// </summary>
		public const byte IDR_SUB_TYPE_REQUEST = (byte) MgramConstants.IDR_REQ;
		public const byte IDR_SUB_TYPE_RESPONSE = (byte) MgramConstants.IDR_RSP;
		public const byte IDR_SUB_TYPE_ACK = (byte) MgramConstants.IDR_ACK;
	}
}
