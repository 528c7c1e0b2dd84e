/*
 * Creates the Nwlink package configuration on the first getConfig call, reading its trace level
 * from the configuration parameter at that point, and returns the same object on later calls.
 */
namespace Welrano.Client.Evs.Cs.Nwlink
{
	using Welrano.Client.Sys;

	/// <summary> Configuration of the network link package.</summary>
	public abstract class EvsNetworkLinkConfig : SysConfig
	{
		public const System.String PACKAGE_NAME = "Welrano.Client.Evs.Cs.Nwlink";

		private static PackageConfig config = null;

		internal static PackageConfig getConfig()
		{
			if (config == null)
			{
				config = PackageConfig.create(PACKAGE_NAME);
				config.traceLevel = SysTrace.getLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWLINK_TRACE_LEVEL);
			}
			return config;
		}
	}
}
