namespace Welrano.Client.Mgram.V26
{
	/// <summary>Address formats of the static header (low nibble of byte 7).</summary>
	public sealed class DestinationAddressFormat
	{
		/// <summary>
		/// Each value repeats the matching MgramConstants address format, so either set can be
		/// used.
		/// </summary>
		public const int SAF_NONE = MgramConstants.AF_NONE;
		public const int SAF_STRING = MgramConstants.AF_STRING;
		public const int SAF_FIXED = MgramConstants.AF_FIXED;
		public const int SAF_VAR = MgramConstants.AF_VAR;
	}
}
