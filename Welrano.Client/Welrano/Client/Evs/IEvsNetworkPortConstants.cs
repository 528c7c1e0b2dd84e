/*
 * Constants for network ports: the passive and active port types and a flag bit for immediate
 * dispatch of I/O.
 */
namespace Welrano.Client.Evs
{
	public struct IEvsNetworkPortConstants
	{
        public static readonly int PORT_TYPE_PASSIVE = 0;
        public static readonly int PORT_TYPE_ACTIVE = 1;

        public static readonly int IOFLAG_IMMEDIATE_DISPATCH = 0x1;
	}
}
