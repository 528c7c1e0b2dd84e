/*
 * Builds this package's configuration on first request, sets its trace level and caches it;
 * flushConfig drops the cache so the next request rebuilds it.
 */
using Welrano.Client.SonicSystem;
using Welrano.Client.Sys;

namespace Welrano.Client.Jms.IO
{
	public abstract class JIOConfig : SysConfig
	{
		static private PackageConfig config;

		/**
		 * Getter for configuration (initialize on demand)
		 */
		internal static PackageConfig getConfig()
		{
			if (config == null)
			{
				config = PackageConfig.create(JIOConfig.PACKAGE_NAME);
				/* Set up trace options */
				config.traceLevel = SysTrace.getLevelFromConfigParam(SysConfigParams.PARAM_JIO_TRACE_LEVEL);
			}
			return config;
		}
		static public void flushConfig()
		{
			config = null;
		}
		protected JIOConfig()
		{
		}
		/// <summary>
		/// Name passed to PackageConfig.create when the configuration is built.
		/// </summary>
		public const string PACKAGE_NAME = "Welrano.Client.Jms.IO";
	}//end JIOConfig
}
