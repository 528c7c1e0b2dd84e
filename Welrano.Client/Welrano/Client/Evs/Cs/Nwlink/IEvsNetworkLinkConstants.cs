/*
 * Link type codes passed as linkType: passive is 0, active is 1.
 */
namespace Welrano.Client.Evs.Cs.Nwlink
{
	public struct IEvsNetworkLinkConstants
	{
		public const int LINK_TYPE_PASSIVE = 0;
		public const int LINK_TYPE_ACTIVE = 1;
	}
}
