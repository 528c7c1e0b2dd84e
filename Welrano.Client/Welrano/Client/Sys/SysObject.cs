namespace Welrano.Client.Sys
{
	using System;
	
	/// <summary> This class provides a mechanism for the acquisition and manipulation of
	/// a trace level in MQX modules.
	/// 
	/// All MQX classes should extend this class in order to get the trace level
	/// the <code>SysConfig</code> returns.
	/// </summary>
	public abstract class SysObject
	{
		protected SysTrace trace;
		protected bool isChecked;
		/// <summary>
		/// Holds the package's threaded flag.
		/// </summary>
		protected bool q;
		protected int traceLevel;
		protected int testMode;
		
		/// <summary> Constructs a new instance of SysObject using a given PackageConfig.
		/// </summary>
		/// <param name="config">a PackageConfig supplying the settings, or null to use the defaults.
		/// </param>
		protected SysObject(SysConfig.PackageConfig config)
		{
			// A null config gives every setting its default: unchecked, not threaded, no tracing
			// and no test mode.
			isChecked = (config != null) ? config.isChecked:false;
			q = (config != null) ? config.threaded:false;
			traceLevel = (config != null) ? config.traceLevel:SysConfig.TRACE_LEVEL_DEFAULT;
			testMode = (config != null) ? config.testMode:SysConfig.TESTMODE_NONE;
			
			// Each object gets its own SysTrace, so changing one object's level or prefix leaves
			// the others unchanged.
			trace = SysTrace.create(traceLevel);
		}
		
		
		public virtual void  dump(System.String s)
		{
		}
	}
}
