/*
 * Holds string constants for system destination names and for the prefixes and suffixes of
 * application ids, with several built from others at compile time.
 */
namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	/// Names of system destinations and application id parts.
	/// </summary>
	sealed public class Config
	{
		
		public const   string   ISYS          = "$ISYS";
		public const   string   SYS           = "$SYS";
		public const   string   QSYS          = "$QSYS";
		public const   string   USERS         = "USERS";
		/// <summary>
		/// Concatenates to "$ISYS.USERS", which the temporary queue and topic prefixes below build
		/// on.
		/// </summary>
		public const   string   USERS_PREFIX  = ISYS + "." + USERS;
		public const   string   ADMIN_PREFIX  = ISYS + ".admin";
		public const   string   ACCEPTOR_PREFIX  = ISYS + ".acceptor";
		public const   string   JMS_CONNECTION_APPID_SUFFIX   = "$CONNECTION$";
		public const   string   JMS_SESSION_APPID_SUFFIX      = "$SESSION$";
		public const   string   JMS_QUEUE_RECEIVER_APPID_SUFFIX   = "$QR$";
		public const   string   JMS_QUEUE_BROWSER_APPID_SUFFIX   = "$QB$";
		public const   string   JMS_DURABLE_APPID_PREFIX      = "$DURABLE$";
		public const   string   JMS_NONDURABLE_APPID_PREFIX   = "$NONDURABLE$";
		public const   string   JMS_TEMPORARY_QUEUE_APPID_SUFFIX   = "TemporaryQueues";
		public const   string   JMS_TEMPORARY_TOPIC_APPID_SUFFIX  = "TemporaryTopics";
		/// <summary>
		/// Evaluates to "$ISYS.USERS.TemporaryQueues".
		/// </summary>
		public const   string   JMS_TEMPORARY_QUEUE_PREFIX    = USERS_PREFIX + "." + JMS_TEMPORARY_QUEUE_APPID_SUFFIX;
		public const   string   JMS_TEMPORARY_TOPIC_PREFIX    = USERS_PREFIX + "." + JMS_TEMPORARY_TOPIC_APPID_SUFFIX;
		/// <summary>
		/// Adds "$Q." in front of the temporary queue prefix, giving
		/// "$Q.$ISYS.USERS.TemporaryQueues".
		/// </summary>
		public const   string   JMS_TEMPORARY_QUEUE_FULL_PREFIX   = "$Q." + JMS_TEMPORARY_QUEUE_PREFIX;
		
		/// <summary>
		/// Every member is const, so callers read them through the type name and an instance holds
		/// no state.
		/// </summary>
		public Config()
		{
		}

	}
}
