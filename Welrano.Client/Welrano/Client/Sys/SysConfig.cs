namespace Welrano.Client.Sys
{
	using System;
	using System.Globalization;

	/// <summary> Base of the package configurations. Parameter values (names in SysConfigParams)
	/// are read from environment variables of the same name; absent ones take the caller's default.
	/// </summary>
	public abstract class SysConfig
	{
		public const int TRACE_LEVEL_ALWAYS = -1;
		public const int TRACE_LEVEL_NONE = 0;
		public const int TRACE_LEVEL_ERROR = 1;
		public const int TRACE_LEVEL_WARN = 2;
		public const int TRACE_LEVEL_INFO = 3;
		public const int TRACE_LEVEL_DEBUG = 9;
		public const int TRACE_LEVEL_DEFAULT = TRACE_LEVEL_NONE;

		public const int TESTMODE_NONE = 0;
		public const int TESTMODE_JNI = 1;

		/// <summary> Returns the value of a parameter, or null if it is not set.</summary>
		public static String getConfigValue(String name)
		{
			return Environment.GetEnvironmentVariable(name);
		}

		public static bool getConfigValue(String name, bool defaultValue)
		{
			String value = getConfigValue(name);
			// Boolean.Parse accepts only "true" or "false", in any case. Any other set value
			// throws FormatException instead of falling back to the default.
			return value == null ? defaultValue : Boolean.Parse(value);
		}

		public static double getConfigValue(String name, double defaultValue)
		{
			String value = getConfigValue(name);
			// Invariant culture makes "0.5" parse the same on every machine locale. An unparseable
			// set value throws.
			return value == null ? defaultValue : Double.Parse(value, CultureInfo.InvariantCulture);
		}

		/// <summary> Settings shared by the objects of one package.</summary>
		public class PackageConfig
		{
			/// <summary>
			/// Not read from the environment here, so it stays TRACE_LEVEL_NONE unless assigned
			/// after create.
			/// </summary>
			public int traceLevel = TRACE_LEVEL_DEFAULT;
			public int testMode;
			public bool threaded;
			public bool isChecked;

			private PackageConfig(String packageName)
			{
				String mode = getConfigValue(SysConfigParams.PARAM_SYS_CONFIG_DEFAULT_TESTMODE);
				// One shared parameter sets the test mode for every package. A non-integer value
				// throws FormatException.
				testMode = mode == null ? TESTMODE_NONE : Int32.Parse(mode);
				// Per-package switches are named "<package>.Threaded" and "<package>.Checked", so
				// package "Foo" reads "Foo.Threaded".
				threaded = getConfigValue(packageName + ".Threaded", false);
				isChecked = getConfigValue(packageName + ".Checked", false);
			}

			public static PackageConfig create(String packageName)
			{
				return new PackageConfig(packageName);
			}
		}
	}
}
