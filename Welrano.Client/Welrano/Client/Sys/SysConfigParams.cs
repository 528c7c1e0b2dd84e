using System;
namespace Welrano.Client.Sys
{
	
	
	/// <summary> specifies the set of configuration parameters that the Sys sub-system recognizes
	/// The parameter names are to be grouped logically, with each package of the Sys subsystem
	/// getting its subtree within the parameter namespace. The parameter names below are
	/// prefixed by the package name (in lower case -- the stuff before the '=' char in the
	/// name is in case-insensitive), followed by a dot, followed by the local name of
	/// the parameter. For the names in the local name space, the same holds, there is
	/// nesting using the dot character.
	/// </summary>
	public sealed class SysConfigParams
	{
		//
		// Sys subsystem parameter names
		//
		/// <summary>
		/// 01_Config
		/// </summary>
		public static readonly System.String PARAM_SYS_CONFIG_DEFAULT_TESTMODE = "Sys.Config.Testmode.Default";
        
		/// <summary>
		/// 02a_EvsTrace
		/// </summary>
		public static readonly System.String PARAM_EVS_TRACE_LEVEL = "Evs.TraceLevel";
		/// <summary>
		/// 02b_EvsDispatcher
		/// </summary>
		public static readonly System.String PARAM_EVS_DISP_TRACE_LEVEL = "Evs.Dispatcher.TraceLevel";
		/// <summary>
		/// These values are the keys configuration must use, so renaming one changes the key. They
		/// are static readonly rather than const, so other assemblies read them at run time instead
		/// of copying them at build time.
		/// </summary>
		public static readonly System.String PARAM_EVS_DISP_STATS_TRACE_LEVEL = "Evs.Dispatcher.Stats.TraceLevel";
		/// <summary>
		/// 02c_EvsNetworkPort
		/// </summary>
		public static readonly System.String PARAM_EVS_NWPORT_TRACE_LEVEL = "Evs.NetworkPort.TraceLevel";
		/// <summary>
		/// Enable, Interval and TraceLevel under Stats form one set. The same three recur for
		/// IO.Connection, Lwc.Client, Lwc.Connection and Jio.Connection.
		/// </summary>
		public static readonly System.String PARAM_EVS_NWPORT_STATS_ENABLE = "Evs.NetworkPort.Stats.Enable";
		public static readonly System.String PARAM_EVS_NWPORT_STATS_INTERVAL = "Evs.NetworkPort.Stats.Interval";
		public static readonly System.String PARAM_EVS_NWPORT_STATS_TRACE_LEVEL = "Evs.NetworkPort.Stats.TraceLevel";
		/// <summary>
		/// 02d_EvsNwlink
		/// </summary>
		public static readonly System.String PARAM_EVS_NWLINK_TRACE_LEVEL = "Evs.Nwlink.TraceLevel";
		/// <summary>
		/// 02f_EvsTcpLink
		/// </summary>
		public static readonly System.String PARAM_EVS_NWLINK_TCP_TRACE_LEVEL = "Evs.Nwlink.TCP.TraceLevel";
		/// <summary>
		/// 02g_EvsSslLink
		/// </summary>
		public static readonly System.String PARAM_EVS_NWLINK_SSL_TRACE_LEVEL = "Evs.Nwlink.SSL.TraceLevel";
		/// <summary>
		/// 02h_EvsHttpLink
		/// </summary>
		public static readonly System.String PARAM_EVS_NWLINK_HTTP_TRACE_LEVEL = "Evs.Nwlink.HTTP.TraceLevel";
		/// <summary>
		/// 02i_EvsHttpLinkIo
		/// </summary>
		public static readonly System.String PARAM_EVS_NWLINK_HTTP_IO_TRACE_LEVEL = "Evs.Nwlink.HTTP.IO.TraceLevel";
		/// <summary>
		/// 03_IoChannel
		/// </summary>
		public static readonly System.String PARAM_IO_TRACE_LEVEL = "IO.TraceLevel";
		/// <summary>
		/// The IO.Connection keys sit one dot level below PARAM_IO_TRACE_LEVEL and have their own
		/// trace level.
		/// </summary>
		public static readonly System.String PARAM_IO_CONN_TRACE_LEVEL = "IO.Connection.TraceLevel";
		public static readonly System.String PARAM_IO_CONN_STATS_ENABLE = "IO.Connection.Stats.Enable";
		public static readonly System.String PARAM_IO_CONN_STATS_INTERVAL = "IO.Connection.Stats.Interval";
		public static readonly System.String PARAM_IO_CONN_STATS_TRACE_LEVEL = "IO.Connection.Stats.TraceLevel";
		/// <summary>
		/// 04a_RpcClientTrace
		/// </summary>
		public static readonly System.String PARAM_LWC_TRACE_LEVEL = "Lwc.TraceLevel";
		/// <summary>
		/// Lwc has separate Client, Connection and Channel subtrees, each with its own TraceLevel
		/// beside the top-level Lwc.TraceLevel.
		/// </summary>
		public static readonly System.String PARAM_LWC_CLIENT_TRACE_LEVEL = "Lwc.Client.TraceLevel";
		public static readonly System.String PARAM_LWC_CLIENT_STATS_ENABLE = "Lwc.Client.Stats.Enable";
		public static readonly System.String PARAM_LWC_CLIENT_STATS_INTERVAL = "Lwc.Client.Stats.Interval";
		public static readonly System.String PARAM_LWC_CLIENT_STATS_TRACE_LEVEL = "Lwc.Client.Stats.TraceLevel";
		/// <summary>
		/// 04b_RpcConnectionTrace
		/// </summary>
		public static readonly System.String PARAM_LWC_CONN_TRACE_LEVEL = "Lwc.Connection.TraceLevel";
		public static readonly System.String PARAM_LWC_CONN_STATS_ENABLE = "Lwc.Connection.Stats.Enable";
		public static readonly System.String PARAM_LWC_CONN_STATS_INTERVAL = "Lwc.Connection.Stats.Interval";
		public static readonly System.String PARAM_LWC_CONN_STATS_TRACE_LEVEL = "Lwc.Connection.Stats.TraceLevel";
		/// <summary>
		/// The RandomFailures keys share one subtree: an Enable switch plus separate WriteFailPct,
		/// ReadFailPct and TimerFailPct values.
		/// </summary>
		public static readonly System.String PARAM_LWC_CONN_RANDFAIL_ENABLE = "Lwc.Connection.RandomFailures.Enable";
		public static readonly System.String PARAM_LWC_CONN_RANDFAIL_WRITEFAILPCT = "Lwc.Connection.RandomFailures.WriteFailPct";
		public static readonly System.String PARAM_LWC_CONN_RANDFAIL_READFAILPCT = "Lwc.Connection.RandomFailures.ReadFailPct";
		public static readonly System.String PARAM_LWC_CONN_RANDFAIL_TIMERFAILPCT = "Lwc.Connection.RandomFailures.TimerFailPct";
		/// <summary>
		/// 04c_RpcChannelTrace
		/// </summary>
		public static readonly System.String PARAM_LWC_CHANNEL_TRACE_LEVEL = "Lwc.Channel.TraceLevel";
		/// <summary>
		/// 05a_JmsClient
		/// </summary>
		public static readonly System.String PARAM_JIO_TRACE_LEVEL = "Jio.TraceLevel";
		public static readonly System.String PARAM_JIO_CONN_TRACE_LEVEL = "Jio.Connection.TraceLevel";
		/// <summary>
		/// FT adds a further level under Jio.Connection, with its own trace level.
		/// </summary>
		public static readonly System.String PARAM_JIO_CONN_FT_TRACE_LEVEL = "Jio.Connection.FT.TraceLevel";
		public static readonly System.String PARAM_JIO_CONN_STATS_ENABLE = "Jio.Connection.Stats.Enable";
		public static readonly System.String PARAM_JIO_CONN_STATS_INTERVAL = "Jio.Connection.Stats.Interval";
		public static readonly System.String PARAM_JIO_CONN_STATS_TRACE_LEVEL = "Jio.Connection.Stats.TraceLevel";
		/// <summary>
		/// 05b_JioChannel
		/// </summary>
		public static readonly System.String PARAM_JIO_CHANNEL_TRACE_LEVEL = "Jio.Channel.TraceLevel";
		/// <summary>
		/// Unlike the other names in this class, this one ends in a behaviour switch rather than a
		/// trace or stats setting.
		/// </summary>
		public static readonly System.String PARAM_JIO_CHANNEL_THROWEXCEPTION_IF_CLOSED = "Jio.Channel.ThrowExceptionIfClosed";
	}
}
