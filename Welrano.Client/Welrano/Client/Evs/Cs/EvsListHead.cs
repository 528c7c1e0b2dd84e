/*
 * Gives the Evs package a list head built with that package's configuration.
 */
using Welrano.Client;
using Welrano.Client.Sys;
using Welrano.Client.Evs.Cs;

namespace Welrano.Client.Evs.Cs
{
	internal class EvsListHead : SysListHead
	{
		internal EvsListHead() : base (Evs.Cs.EvsConfig.getConfig())
		{
		}

		internal static EvsListHead create()
		{
			return new EvsListHead();
	   }
	};
}
