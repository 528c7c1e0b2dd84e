namespace Welrano.Client.Evs.Cs.Nwlink
{
	using Welrano.Client.Sys;
	
	/// <summary> This class acts as a superclass for all network link objects.
	/// 
	/// </summary>
	public abstract class EvsNetworkLinkObject : SysObject
	{
		/// <summary>
		/// Every subclass is constructed with the shared network link configuration from
		/// EvsNetworkLinkConfig.
		/// </summary>
		protected EvsNetworkLinkObject():base(EvsNetworkLinkConfig.getConfig())
		{
		}
	}
}
