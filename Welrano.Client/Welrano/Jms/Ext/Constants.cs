namespace Welrano.Jms.Ext
{

    /// <summary>
    /// The undelivered reason codes double as indexes into UNDELIVERED_REASONS. The later int
    /// groups serve the int settings of the same names on Ext.Connection and Ext.ConnectionFactory:
    /// connection state, flow to disk, certificate store and HTTP scheme.
    /// </summary>
    public sealed class Constants
    {
        /*
         * Constant used in when message does is not delivered for unknown reason.
         */
        public const int UNDELIVERED_UNKNOWN_REASON = 0;

        /*
         * Constant used in when message is not delivered as it expired before delivery.
         */
        public const int UNDELIVERED_TTL_EXPIRED = 1;

        /*
         * Constant used in when message is not delivered as resolution of remote node failed.
         */
        public const int UNDELIVERED_ROUTING_INVALID_NODE = 3;

        /*
         * Constant used in when message is not delivered as remote destination doesn't exist.
         */
        public const int UNDELIVERED_ROUTING_INVALID_DESTINATION = 4;

        /*
         * Constant used in when message is not delivered due to timeout when sending
         * message to remote node.
         */
        public const int UNDELIVERED_ROUTING_TIMEOUT = 5;

        /*
         * Constant used in when message is not delivered due to indoubt transaction when
         * sending to remote node.
         */
        public const int UNDELIVERED_ROUTING_INDOUBT = 6;

        /*
         * Constant used in when message is not delivered due to authentication failure.
         */
        public const int UNDELIVERED_ROUTING_CONNECTION_AUTHENTICATION_FAILURE = 7;

        /*
         * Constant used in when message is not delivered as not authorized to send to
         * destination.
         */
        public const int UNDELIVERED_ROUTING_CONNECTION_AUTHORIZATION_FAILURE = 8;

        /*
         * Constant used in when message is not delivered due to destination being full.
         */
        public const int UNDELIVERED_MESSAGE_TOO_LARGE_FOR_QUEUE = 9;

        /*
         * Constant used in when message is not delivered due to HTTP 'General error'.
         */
        public const int UNDELIVERED_HTTP_GENERAL_ERROR = 10;
     
        /*
         * Constant used in when message is not delivered due to HTTP 'Host unreachable'.
         */
        public const int UNDELIVERED_HTTP_HOST_UNREACHABLE = 11;
     
        /*
         * Constant used in when message is not delivered due to HTTP 'Bad request'.
         */
        public const int UNDELIVERED_HTTP_BAD_REQUEST = 12;
     
        /*
         * Constant used in when message is not delivered due to HTTP 'Authentication failure'.
         */
        public const int UNDELIVERED_HTTP_AUTHENTICATION_FAILURE = 13;
     
        /*
         * Constant used in when message is not delivered due to HTTP 'File not found'.
         */
        public const int UNDELIVERED_HTTP_FILE_NOT_FOUND = 14;
     
        /*
         * Constant used in when message is not delivered due to HTTP 'Request too large'.
         */
        public const int UNDELIVERED_HTTP_REQUEST_TOO_LARGE = 15;
     
        /*
         * Constant used in when message is not delivered due to HTTP 'Internal server error'.
         */
        public const int UNDELIVERED_HTTP_INTERNAL_ERROR = 16;
     
        /*
         * Constant used in when message is not delivered due to HTTP 'Protocol not supported'.
         */
        public const int UNDELIVERED_HTTP_PROTOCOL_NOT_SUPPORTED = 17;
     
        /*
         * Constant used in when message is not delivered due to messages to topics over HTTP not
         * being supported.
         */
        public const int UNDELIVERED_ROUTING_TOPIC_MESSAGES_NOT_SUPPORTED = 18;
     
        /*
         * Constant used in when message is not delivered due to authorization failure using the
         * WelranoBroker.Subscription.create authorization policy.
         */
        public const int UNDELIVERED_ROUTING_SUBSCRIPTION_AUTHORIZATION_FAILURE = 19;
     
        /*
         * Constant used in when message is not delivered due to remote subscriptions being
         * disallowed.
         */
        public const int UNDELIVERED_ROUTING_REMOTE_SUBSCRIPTIONS_NOT_SUPPORTED = 20;

        /*
         * Property for preserving undelivered messages for a TTL Expired or Maximum
         * Message Size Exceeded condition.
         */
        public const string PRESERVE_UNDELIVERED = "JMS_WelranoMQ_preserveUndelivered";

        /*
         * Property for identifying CTS test messages.
         */
        public const string CTS_TEST_MESSAGE = "JMS_WelranoMQ_CTS_Message";

        /*
         * Property for sending notification message for undeliverable messages to the
         * Dead Message Queue if the message has very delivery assurance set.
         */
        public const string NOTIFY_UNDELIVERED = "JMS_WelranoMQ_notifyUndelivered";

        /*
         * The property in the notification message that contains the reason
         * the original message was not delivered.
         */
        public const string UNDELIVERED_REASON_CODE = "JMS_WelranoMQ_undeliveredReasonCode";

        /*
         * The property in the notification message that contains the time
         * the message was deliverable and forwarded to the Dead Message Queue.
         */
        public const string UNDELIVERED_TIMESTAMP = "JMS_WelranoMQ_undeliveredTimestamp";
  
        /*
         * The property to cause the producer to encrypt and decrypt messages it sends and receives.
         * This is only used when the destination does not have encryption enabled.
         */
        public const string ENCRYPT_MESSAGE = "JMS_WelranoMQ_perMessageEncryption";

        /*
         * The name of the Dead Message Queue.
         */
        public const string DEAD_MESSAGE_QUEUE = "WelranoMQ.deadMessage";

        /*
         * Property for setting the extended type of a message.
         */
        public const string EXTENDED_TYPE = "JMS_WelranoMQ_ExtendedType";

        /*
         * Extended type indication a message is a multipart message.
         */
        public const string EXTENDED_TYPE_VALUE = "x-sonicmq-multipart";

        /** 
         * * Message property name used to contain the channel id if multiple
         * channels are provided for the p2p messaging plugin.
         */
        public const string CHANNEL = "JMS_WelranoMQ_channel";

        /*
         * This is an internal property.  Do not use it.
         */
        public const string UNDELIVERED_PREFIX = "JMS_WelranoMQ_";

        /// <summary>
        /// Built from UNDELIVERED_PREFIX, giving "JMS_WelranoMQ_undeliveredExplanationText". The
        /// other property names repeat the prefix literally, so changing UNDELIVERED_PREFIX renames
        /// only this one.
        /// </summary>
        public const string UNDELIVERED_EXPLANATION_TEXT = UNDELIVERED_PREFIX + "undeliveredExplanationText";

        /* Constants for connection state. **/
        public const int ACTIVE = 0;
        /// <summary>
        /// Connection states run 0 to 3 with no gaps. Compare exact values, because FAILED (2)
        /// falls between RECONNECTING and CLOSED.
        /// </summary>
        public const int RECONNECTING = 1;
        public const int FAILED = 2;
        public const int CLOSED = 3;

        /*
         * Constants used to provide backward compatibility for 4.5.x for use of flowToDisk
         * where 0 means use the broker setting, 1 means true, the message should be flowed to disk once,
           and 2 means false, the message should not be flowed to disk.
         */
        public const int FLOW_TO_DISK_USE_BROKER_SETTING = 0;
        /// <summary>
        /// Using ints rather than a bool keeps 0 free to mean "defer to the broker".
        /// </summary>
        public const int FLOW_TO_DISK_ON = 1;
        public const int FLOW_TO_DISK_OFF = 2;
        /// <summary>
        /// The default is 0, so an untouched setting leaves the choice to the broker; only 1 and 2
        /// override it.
        /// </summary>
        public const int DEFAULT_FLOW_TO_DISK = FLOW_TO_DISK_USE_BROKER_SETTING;

        /* Constants for client certificate store type. **/
        public const int SSL_CERTIFICATE_STORE_TYPE_FILE = 0;
        /// <summary>
        /// Store types are 0 and 1. Per setSSLCertificate, the search policy and store name are
        /// used only for the Windows certificate store type.
        /// </summary>
        public const int SSL_CERTIFICATE_STORE_TYPE_PFXFILE = 1;

        /* Constants for client certificate search policy. **/
        public const int SSL_CERTIFICATE_SEARCH_FIRST = 0;

        /* Constants for HTTP Authentication Schemes. **/
        public const int HTTP_AUTH_SCHEME_BASIC = 1;
        /// <summary>
        /// Scheme values start at 1; no constant is defined for 0.
        /// </summary>
        public const int HTTP_AUTH_SCHEME_NTLM = 2;
        
        /// <summary>
        /// Indexed by reason code, e.g. UNDELIVERED_REASONS[UNDELIVERED_TTL_EXPIRED] is
        /// "TTL_EXPIRED" and [9] is "MESSAGE_TOO_LARGE_FOR_QUEUE". Entry 2 has no matching constant
        /// in this class. The size of 21 covers codes 0 to 20. A new code needs its entry at the
        /// same index; otherwise lookups shift or run past the end.
        /// </summary>
        public static string[] UNDELIVERED_REASONS = new string[21]
			{
				"UNKNOWN_REASON",
				"TTL_EXPIRED",
				"ROUTING_NOT_ENABLED",
				"ROUTING_INVALID_NODE", //Constants.UNDELIVERED_ROUTING_INVALID_NODE
				"ROUTING_INVALID_DESTINATION", //Constants.UNDELIVERED_ROUTING_INVALID_DESTINATION
				"ROUTING_TIMEOUT",
				"ROUTING_INDOUBT",
				"ROUTING_CONNECTION_AUTHENTICATION_FAILURE",
				"ROUTING_CONNECTION_AUTHORIZATION_FAILURE",
				"MESSAGE_TOO_LARGE_FOR_QUEUE",
				"HTTP_GENERAL_ERROR",
				"HTTP_HOST_UNREACHABLE",
				"HTTP_BAD_REQUEST",
				"HTTP_AUTHENTICATION_FAILURE",
				"HTTP_FILE_NOT_FOUND",
				"HTTP_REQUEST_TOO_LARGE",
				"HTTP_INTERNAL_ERROR",
				"HTTP_PROTOCOL_NOT_SUPPORTED",
				"ROUTING_TOPIC_MESSAGES_NOT_SUPPORTED",
				"ROUTING_SUBSCRIPTION_AUTHORIZATION_FAILURE",
				"ROUTING_REMOTE_SUBSCRIPTIONS_NOT_SUPPORTED",
			} ;
    }
}
