#define TRACE

namespace Welrano.Client.Sys
{
	using System;
	using System.Threading;

	
	
	/// <summary> Writes trace messages to the console, filtered by trace level.
	/// Tracing calls are compiled in only when TRACE (or DEBUG for the
	/// debug calls) is defined.
	/// </summary>
	public sealed class SysTrace
	{
		// mutable
		private volatile int level;
		/// <summary>
		/// volatile so that a level or prefix set on one thread is seen by writers on other
		/// threads.
		/// </summary>
		private volatile System.String prefix;
		private System.IO.TextWriter logger;
		
		private SysTrace(int level)
		{
			this.level = level;
			this.logger = System.Console.Out;
			this.prefix = "...";
		}
		
		/// <summary> Creates a trace writing to the console. The constructor is private.
		/// </summary>
		/// <param name="level">a non-negative integer value
		/// </param>
		/// <returns> a new instance of SysTrace
		/// </returns>
		public static SysTrace create(int level)
		{
			// The level is not range-checked here, unlike updateLevel.
			return new SysTrace(level);
		}
		
		/// <summary> </summary>
		/// <param name="configParamName">
		/// </param>
		/// <returns> a new instance of SysTrace
		/// </returns>
		public static SysTrace create(System.String configParamName)
		{
			return new SysTrace(getLevelFromConfigParam(configParamName));
		}
		
		/// <summary> 
		/// </summary>
		/// <param name="configParamName">
		/// </param>
		/// <returns> the value of the parameter
		/// </returns>
		public static int getLevelFromConfigParam(System.String configParamName)
		{
			System.String value = SysConfig.getConfigValue(configParamName);
			
			int level = SysConfig.TRACE_LEVEL_DEFAULT;
			
			if (value != null)
			{
				// Only 1, 2, 3 and 9 map to a level. Any other integer, including 0, leaves
				// TRACE_LEVEL_NONE, and a non-integer value throws FormatException.
				switch (System.Int32.Parse(value))
				{
					
					case 1: 
						level = SysConfig.TRACE_LEVEL_ERROR;
						break;
					
					case 2: 
						level = SysConfig.TRACE_LEVEL_WARN;
						break;
					
					case 3: 
						level = SysConfig.TRACE_LEVEL_INFO;
						break;
					
					case 9: 
						level = SysConfig.TRACE_LEVEL_DEBUG;
						break;
					}
			}
			
			return level;
		}
		
		
		/// <summary> Sets the trace level.
		/// </summary>
		/// <param name="level">the new level
		/// </param>
		/// <exception cref="System.ArgumentException">if level is out of level bounds</exception>
		[System.Diagnostics.Conditional("TRACE")]
		public void  updateLevel(int level)
		{
				// TRACE_LEVEL_ALWAYS (-1) is rejected here, so it works only as a message level
				// and never as a trace level.
				if (level < SysConfig.TRACE_LEVEL_NONE || level > SysConfig.TRACE_LEVEL_DEBUG)
					throw new System.ArgumentException("Invalid trace level");
				
				this.level = level;
			
		}
		
		/// <summary>
		/// Calls to these Conditional methods are dropped, arguments included, from code compiled
		/// without TRACE. The #define at the top affects only calls made from this file.
		/// </summary>
		[System.Diagnostics.Conditional("TRACE")]
		public void  updateLevelFromConfigParam(System.String configParamName)
		{
				// An absent parameter leaves the current level unchanged, whereas create(String)
				// falls back to NONE.
				if (SysConfig.getConfigValue(configParamName) != null)
					updateLevel(getLevelFromConfigParam(configParamName));
			
		}
		
		/// <summary> </summary>
		/// <param name="prefix">the prefix written with each trace line
		/// </param>
		[System.Diagnostics.Conditional("TRACE")]
		public void  updatePrefix(System.String prefix)
		{
				this.prefix = prefix;
			
		}
		
		/// <summary> </summary>
		/// <param name="s">the message to write on the trace
		/// </param>
		/// <param name="level">the lowest bar for which tracing occurs
		/// </param>
		[System.Diagnostics.Conditional("TRACE")]
		public void  write(System.String s, int level)
		{
				// A message is written when its level is at most the current one. ALWAYS (-1)
				// passes even at NONE (0), while ERROR (1) needs level 1 or more.
				if (level <= this.level)
				{
					System.String levelStr;
					if (level == SysConfig.TRACE_LEVEL_ALWAYS)
						levelStr = "always";
					else if (level == SysConfig.TRACE_LEVEL_ERROR)
						levelStr = "error";
					else if (level == SysConfig.TRACE_LEVEL_WARN)
						levelStr = "warn";
					else if (level == SysConfig.TRACE_LEVEL_INFO)
						levelStr = "info";
					else if (level == SysConfig.TRACE_LEVEL_DEBUG)
						levelStr = "debug";
					else
						levelStr = "unkwn";
					// No line break is added here; writeln appends "\n". An unnamed thread
					// contributes an empty name, and the time comes from DateTime.Now, so it
					// follows local time.
					logger.Write(((DateTime.Now.Ticks - 621355968000000000L) / System.TimeSpan.TicksPerMillisecond) + ":" + Thread.CurrentThread.Name + "[" + prefix + "] (" + levelStr + ") " + s);
				
			}
		}
		
		/// <summary> </summary>
		/// <param name="s">the message to write on the trace
		/// </param>
		[System.Diagnostics.Conditional("TRACE")]
		public void  write(System.String s)
		{
			// Defaults to INFO, so the message shows only at trace level 3 or above.
			write(s, SysConfig.TRACE_LEVEL_INFO);
		}
		
		/// <summary> </summary>
		/// <param name="s">the message to write on the trace
		/// </param>
		/// <param name="level">the lowest bar for which tracing occurs
		/// </param>
		[System.Diagnostics.Conditional("TRACE")]
		public void  writeln(System.String s, int level)
		{
				// The newline becomes part of the message, after the timestamp, prefix and level
				// tag.
				write(s + "\n", level);
			
		}
		
		/// <summary> </summary>
		/// <param name="s">the message to write on the trace
		/// </param>
		[System.Diagnostics.Conditional("TRACE")]
		public void  writeln(System.String s)
		{
			writeln(s, SysConfig.TRACE_LEVEL_INFO);
		}
		
		/// <summary> Writes a trace line to the log at debug level. Really only for debug purposes.
		/// </summary>
		/// <param name="s">the message to write on the trace
		/// </param>
		[System.Diagnostics.Conditional("DEBUG")]
		public void  debug(System.String s)
		{
				// Gated twice: compiled in only with DEBUG, and written only when the level is
				// DEBUG (9).
				write(s, SysConfig.TRACE_LEVEL_DEBUG);
			
		}
		
		/// <summary> Same as debug() above but writes the \n at the end of the line.
		/// </summary>
		/// <param name="s">the message to write on the trace
		/// </param>
		[System.Diagnostics.Conditional("DEBUG")]
		public void  debugln(System.String s)
		{
				writeln(s, SysConfig.TRACE_LEVEL_DEBUG);
			
		}
	}
}
