/*
 * Holds one lazily built PackageConfig for this package, with its trace level read from the LWC
 * trace parameter. flushConfig drops it, so the next getConfig rebuilds it.
 */
using System;

using Welrano.Client.Sys;

namespace Welrano.Client.Lwc.IO
{
	public abstract class LwcConfig: SysConfig
	{
		public const String PACKAGE_NAME = "Welrano.Client.Lwc.IO";

		private static PackageConfig config = null;

		internal static PackageConfig getConfig()
		{
			if (config == null)
			{
				config = PackageConfig.create(PACKAGE_NAME);
				config.traceLevel = SysTrace.getLevelFromConfigParam(SysConfigParams.PARAM_LWC_TRACE_LEVEL);
			}
			return config;
		}

		public static void flushConfig()
		{
			config = null;
		}
	}
}
