using System;
using Welrano.Client.Sys;

namespace Welrano.Client.Evs.Cs {
  /// <summary> EvsConfig: </summary>
  public abstract class EvsConfig : SysConfig {

    /*---------------------------------------------------------------------+         
    | Package Name |
    +---------------------------------------------------------------------*/
    public const String PACKAGE_NAME = "Sonic.Client.Evs.Cs";
        
    /*---------------------------------------------------------------------+
    | Package Config |
    +---------------------------------------------------------------------*/

    /// <summary> Package configuration object </summary>
    private static SysConfig.PackageConfig config = null;
        
    /// <summary>Get the package configuration from the config file </summary>
    internal static SysConfig.PackageConfig getConfig() {

      // Create the configuration object
      if(config == null) {

        // Create the PackageConfig
        config = SysConfig.PackageConfig.create(PACKAGE_NAME);

        // Package specific attribute handling
        config.traceLevel = SysTrace.getLevelFromConfigParam(SysConfigParams.PARAM_EVS_TRACE_LEVEL);
      }
      // Built once and reused until flushConfig clears it. The trace level is read only when the
      // object is created, so a changed trace parameter takes effect only after flushConfig. The
      // null check has no lock.
      return config;
    }

    /// <summary> Removes the package configuration. Will be lazily reacquired on next access </summary>
    public static void flushConfig() {
      // Remove the configuration object
      config = null;
    }
  }
}
