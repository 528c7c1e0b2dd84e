/*
 * Gathers the constants used to name queues, broker request methods, queue properties and broker
 * error codes, along with static helpers that build subject strings from queue names. A queue name
 * becomes a subject by prefixing QROOT, and both the match-vector helper and the security-subject
 * helper apply that same prefix. Client subjects join a uid and appid with dots under a fixed
 * client prefix.
 */
using Welrano.Client.Mgram.V26;
using Welrano.Client.Util;

namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	/// The queue util contains constants and methods used to implement JMS 1.1 point-to-point
	/// messaging using Sonic queues.
	/// </summary>
    public abstract class QueueUtil
    {
		public const string QROOT = "$Q.";
		public const string SYS_QUEUE_PREFIX = "SonicMQ.";
		public const string TEMP_QUEUE_QUALIFIER = "TemporaryQueues";

		/// <summary>
		/// Built once at type initialization from the qualifier, giving
		/// "$ISYS.USERS.TemporaryQueues.".
		/// </summary>
		public readonly static string TEMP_QUEUE_PREFIX = "$ISYS.USERS." + TEMP_QUEUE_QUALIFIER + ".";
		public readonly static string PREFIX = "$ISYS.admin.*.*";

		/// <summary>
		/// Broker request methods...
		/// </summary>
		public const string SETQUEUE = ".setQueue";
		public const string DELQUEUE = ".delQueue";
		public const string GETQUEUES = ".getQueues";
		public const string CLEARQUEUE = ".clearQueue";
		public const string SETQRETRIEVETHRESHOLD = ".setQueueRetrieveThreshold";
		public const string SETQSAVETHRESHOLD = ".setQueueSaveThreshold";
		public const string SETMAXQUEUESIZE = ".setMaxQueueSize";
		public const string OPENRECEIVER = ".openReceiver";
		public const string CLOSERECEIVER = ".closeReceiver";
		public const string OPENBROWSER = ".openBrowser";
		public const string CLOSEBROWSER = ".closeBrowser";
		public const string OPENSENDER = ".openSender";
		public const string SETTEMPQUEUE = ".setTempQueue";
		public const string DELTEMPQUEUE = ".delTempQueue";

		public const short RECEIVE_TYPE = 1;
		public const short RCVNOWAIT_TYPE = 2;
		public const short BROWSE_TYPE = 3;

		public const int SYSTEM_QUEUE_TYPE		= 0;
		public const int ADMIN_CREATED_QUEUE_TYPE		= 1;
		public const int TEMPORARY_QUEUE_TYPE		= 2;

		public const string QUEUE_TYPE = "queueType";
		public const string WRITE_ONLY = "writeOnly";
		public const string WRITE_EXCLUSIVE = "writeExclusive";
		public const string READ_ONLY = "readOnly";
		public const string READ_EXCLUSIVE	= "readExclusive";
		public const string SAVE_THRESHOLD = "saveThreshold";
		public const string RETRIEVE_THRESHOLD = "retrieveThreshold";
		public const string MAX_QUEUE_SIZE = "maxQueueSize";
		public const string GLOBAL_QUEUE = "global";
		public const string CLUSTERED_QUEUE = "clustered";

		/// <summary>
		/// error codes from the broker
		/// </summary>
		public const int ERRCODE_GENERIC = 0;
		public const int ERRCODE_INVALID_SELECTOR = 1;
		public const int ERRCODE_UNAUTHORIZED_CLIENT = 2;
		public const int ERRCODE_EXCLUSIVE_QUEUE_ALREADY_OPEN = 3;

		/// <summary>
		/// The vector is computed for the prefixed name, so queue "orders" is matched as
		/// "$Q.orders", the same string queueNameToSecSubject returns.
		/// </summary>
		public static int[] queueNameToMatchVector(string queueName)
		{
			return SubjectUtil.computeMatchVector(QROOT + queueName);
		}

		public static string queueNameToSecSubject(string queueName)
		{
			return QROOT + queueName;
		}

		/// <summary>
		/// C# concatenation turns a null uid or appid into an empty segment, so a null uid with
		/// appid "a1" gives "$QSYS.client..a1".
		/// </summary>
		public static string getQueueClientPrefix( string uid,string appid)
		{
			return "$QSYS.client." + uid + "." + appid;
		}	

		/// <summary>
		/// For uid "u1", appid "a1" and subject "s", the result is "$QSYS.client.u1.a1.s".
		/// </summary>
		public static string getQueueClientSubject( string uid, string appid, string subject)
		{
			return getQueueClientPrefix( uid, appid) + "." + subject;
		}

	}
}
