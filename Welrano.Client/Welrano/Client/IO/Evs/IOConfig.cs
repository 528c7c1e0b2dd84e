/*
 * Lazily creates and caches the package configuration, taking its trace level from the I/O trace
 * parameter; flushConfig clears the cache, so the next getConfig call rebuilds it from current
 * settings.
 */
using System;
using Welrano.Client.Sys;

namespace Welrano.Client.IO.Evs
{
    public abstract class IOConfig : SysConfig
    {
        public new const String PACKAGE_NAME = "COM.MIRADOR.IO.EVS";
    
        static SysConfig.PackageConfig config = null;

        static internal SysConfig.PackageConfig getConfig()
        {
			if (config == null) 
			{
        	    config = SysConfig.PackageConfig.create(PACKAGE_NAME);
				config.traceLevel = SysTrace.getLevelFromConfigParam(SysConfigParams.PARAM_IO_TRACE_LEVEL);
			}
            return config;
        }

        public static void flushConfig()
        {
            config = null;
        }
    }
}
