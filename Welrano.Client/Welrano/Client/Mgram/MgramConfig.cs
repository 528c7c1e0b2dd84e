/*
 * Shared Mgram settings and codes, plus static logging helpers. The helpers write text to standard
 * output through getLog, while stack traces go to standard error. The logging overloads skip
 * output only when a string or exception argument is null; errorLevel does not select what is
 * written. getLevelWarning fills s_levelWarning from WARNING on its first call.
 */
using Welrano.Client.Mgram;
using System;
namespace Welrano.Client.Mgram
{
	public sealed class MgramConfig
	{
		
		public const int REPLY_SCODE = - 1836570336;
		/// <summary>
		/// Level indices 2 through 6 all lie below the level count of 7.
		/// </summary>
		public const int DIRECTED_SUBJ_NUM_LEVELS = 7;
		public const int DIRECTED_SUBJ_UID_LEVEL = 3;
		public const int DIRECTED_SUBJ_APPID_LEVEL = 4;
		public const int DIRECTED_SUBJ_COLLECTIVE_LEVEL = 5;
		public const int DIRECTED_SUBJ_BROKER_LEVEL = 6;
		public const int DIRECTED_SUBJ_OP_LEVEL = 2;
		public static readonly int DIRECTED_ADDR_LENGTH = 30;
		/// <summary>
		/// Public and writable; it starts at -1 and any caller can change it at run time.
		/// </summary>
		public static int MAX_MSG_SIZE = - 1;
		
		// Transaction return status codes.
		//
		public const short TXN_SUCCESS = 0;
		public const short TXN_PARAM_ERR = 1;
		public const short TXN_NOT_FOUND = 2;
		public const short TXN_SEQ_ERR = 3;
		public const short TXN_ABORT = 4;
		public const short TXN_REQDATA_ERR = 5;
		public const short TXN_ACC_VIOL = 6;
		public const short TXN_INDEX_ALREADY_EXISTS = 7;
		public const short TXN_DATABASE_EXCEPTION = 8;
		public const short TXN_INVALID_DATA = 9;
		public const short TXN_INDICES_NOT_SUPPORTED = 10;
		public const short TXN_XA_DUPLICATE_XID = 11;
		public const short TXN_XA_NO_XID = 12;
		public const short TXN_INDEX_ACTIVE = 13;
		public const short TXN_INDEX_COMPLETE = 14;
		public const short TXN_RECORD_NOT_FOUND = 15;
		
		
		public static readonly int WARNING = 2;
		public static bool IN_BROKER = false;
		public static readonly byte SESSION_VER = 27;
		private static int s_levelWarning;
		
		public static System.IO.TextWriter getLog()
		{
			return System.Console.Out;
		}
		
		public static void logMessage(System.String s, int errorLevel)
		{
			if (s == null || (System.Object) errorLevel == null)
				return ;
			
			logln(s);
		}
		
		public static void  logln(System.String s)
		{
			getLog().WriteLine(s);
		}
		
		public static void log(System.String s)
		{
			getLog().Write(s);
			// Flushing after Write pushes out a partial line that has no newline at once.
			getLog().Flush();
		}
		
		public static void logMessage(System.String s, System.Exception t, int errorLevel)
		{
			if (s == null || t == null || (System.Object) errorLevel == null)
				return ;
			
			logln(s);
			// The text goes to standard output but the trace goes to standard error, so the two
			// can end up apart when the streams are redirected.
			MsgSupport.WriteStackTrace(t, System.Console.Error);
		}
		
		public static void logMessage(System.Exception t, int errorLevel)
		{
			if (t == null || (System.Object) errorLevel == null)
				return ;
			
			logln(t.Message);
			MsgSupport.WriteStackTrace(t, System.Console.Error);
		}
		public static int getLevelWarning()
		{
			// Zero marks the field as not yet set; the first call stores WARNING (2), and later
			// calls return the stored value.
			if (s_levelWarning == 0)
			{
				s_levelWarning = WARNING;
			}
			return s_levelWarning;
		}
	}
}
