/*
 * Holds the shared names, subjects, status bytes, message IDs and error numbers used by the
 * client's security and authentication code, plus localized error texts. Security operation
 * subjects are built during type initialization by joining a prefix to an operation name, while
 * addPrefix does the same for security database operation names at call time. The ERRMSG fields
 * are filled from prAccessor.getString during type initialization. When the resource bundle fails
 * to load or a lookup throws, each field holds its own key string instead of a translated text.
 */
using Welrano.Client.Resources;

namespace Welrano.Client.SonicSystem
{
    /// <summary>
    /// Consts are compiled into their callers, but static readonly fields are assigned in textual
    /// order during type initialization. LIST_USERS and the fields after it read SECURITY_PREFIX,
    /// so they must stay below it; moved above, they would see null and produce just "listUsers".
    /// </summary>
    public class SecurityConfig {
	// Well-known names for principals
	public readonly static string AUTHENTICATED_USER 
	    = AUTHENTICATED_PRINCIPAL;
	
	// The following are prefixes used for the get/set/add/delete-type operations
	public readonly static string SECURITY_PREFIX = 
		"$ISYS.security.";
	/// <summary>
	/// Subjects built on this start with "$SYS." instead of "$ISYS."; only
	/// SECURITY_INTEGRITY_COMPROMISED uses it.
	/// </summary>
	public readonly static string PUBLIC_SECURITY_PREFIX =
		"$SYS.security.";

	/// <summary>
	/// The three list subjects end without a dot, e.g. "$ISYS.security.listUsers", unlike the
	/// per-item subjects below.
	/// </summary>
	public readonly static string LIST_USERS = 
		SECURITY_PREFIX + "listUsers"; 
	public readonly static string LIST_GROUPS =
		SECURITY_PREFIX + "listGroups";
	public readonly static string LIST_POLICIES =
		SECURITY_PREFIX + "listPolicies";

	/// <summary>
	/// These end in a dot, so appending a name directly adds one more level, e.g. GET_USER + name
	/// gives "$ISYS.security.getUser." followed by that name.
	/// </summary>
	public readonly static string GET_USER_GROUPS =
		SECURITY_PREFIX + "getUserGroups.";
	public readonly static string DEL_USER_GROUPS =
		SECURITY_PREFIX + "delUserGroups.";

	public readonly static string ADD_USER =
		SECURITY_PREFIX + "addUser.";
	public readonly static string CHANGE_USER =
		SECURITY_PREFIX + "changeUser.";
	public readonly static string GET_USER =
		SECURITY_PREFIX + "getUser.";
	public readonly static string DELETE_USER =
		SECURITY_PREFIX + "deleteUser.";

	public readonly static string ADD_GROUP =
		SECURITY_PREFIX + "addGroup.";
	public readonly static string CHANGE_GROUP =
		SECURITY_PREFIX + "changeGroup.";
	public readonly static string GET_GROUP =
		SECURITY_PREFIX + "getGroup.";
	public readonly static string DELETE_GROUP =
		SECURITY_PREFIX + "deleteGroup.";

	public readonly static string ADD_POLICY =
		SECURITY_PREFIX + "addPolicy.";
	public readonly static string CHANGE_POLICY =
		SECURITY_PREFIX + "changePolicy.";
	public readonly static string GET_POLICY =
		SECURITY_PREFIX + "getPolicy.";
	public readonly static string DELETE_POLICY =
		SECURITY_PREFIX + "deletePolicy.";

	public readonly static string CHANGE_PASSWORD =
		SECURITY_PREFIX + "changePassword.";

	/// <summary>
	/// Evaluates to "$SYS.security.IntegrityCompromised", with no trailing dot.
	/// </summary>
	public readonly static string SECURITY_INTEGRITY_COMPROMISED =
		PUBLIC_SECURITY_PREFIX + "IntegrityCompromised";

	/* security database operations */
	public const string S_PREFIX			= "$ISYS.secdb";
	/// <summary>
	/// Counts the dot-separated parts of S_PREFIX, "$ISYS" and "secdb"; it must change if S_PREFIX
	/// gains or loses a level.
	/// </summary>
	public const int S_PREFIX_NUM_LEVELS		= 2;
	/// <summary>
	/// These operation names are bare; addPrefix turns each into a full subject.
	/// </summary>
	public const string S_GET_POLICIES		= "getPolicies";
	public const string S_GET_SECURE_SUBJECTS	= "getSecureSubjects";
	public const string S_GET_QOP			= "getQOP";
	public const string S_GET_ACL_ENTRIES		= "getAclEntries";
	public const string S_GET_USER_NAMES		= "getUserNames";
	public const string S_GET_GROUP_NAMES		= "getGroupNames";
	public const string S_GET_GROUP_MEMBERS		= "getGroupMembers";
	public const string S_SET_QOP			= "setQOP";
	public const string S_DEL_QOP			= "delQOP";
	public const string S_SET_ACL_ENTRY		= "setAclEntry";
	public const string S_ADMIN_SET_ACL_ENTRY	= "adminSetAclEntry";
	public const string S_DEL_ACL_ENTRY		= "delAclEntry";
	public const string S_ADMIN_DEL_ACL_ENTRY	= "adminDelAclEntry";
	public const string S_SET_USER			= "setUser";
	public const string S_DEL_USER			= "delUser";
	public const string S_NEW_GROUP			= "newGroup";
	public const string S_DEL_GROUP			= "delGroup";
	public const string S_ADD_GROUP_MEMBER		= "addGroupMember";
	public const string S_REMOVE_GROUP_MEMBER	= "removeGroupMember";
	public const string S_GET_USER_GROUPS		= "getUserGroups";
	public const string S_DEL_USER_GROUPS		= "delUserGroups";
	public const string S_GET_START_TIME		= "getStartTime";
	public const string S_GET_USER_PASSWORD		= "getUserPassword";
	public const string S_EVENT			= "event";

	/// <summary>
	/// Joins with one dot: addPrefix(S_GET_QOP) gives "$ISYS.secdb.getQOP". A null s concatenates
	/// as empty and gives "$ISYS.secdb.".
	/// </summary>
	public static string addPrefix(string s) { 
		return S_PREFIX + "." + s; 
	}

	public static byte[] KNOWN_SECRET = new byte[16];

	/* transport-level error strings */
	public readonly static string ERRMSG_INAUTHENTIC_BROKER	
	    = prAccessor.getString("STR084");
	/// <summary>
	/// Each ERRMSG value is looked up once by key and kept for the life of the process. After one
	/// failed bundle load, prAccessor returns every key unchanged. So these fields then hold
	/// strings like "STR085", never null.
	/// </summary>
	public readonly static string ERRMSG_INAUTHENTIC_CLIENT
	    = prAccessor.getString("STR085");
	public readonly static string ERRMSG_NO_ANONYMOUSCONNECTIONS
	    = prAccessor.getString("STR086");
	public readonly static string ERRMSG_NO_ADMINCONNECTIONS
	    = prAccessor.getString("STR087");
	public readonly static string ERRMSG_PRIVACY_COMPROMISED
	    = prAccessor.getString("STR088");
	public readonly static string ERRMSG_INTEGRITY_COMPROMISED 
	    = prAccessor.getString("STR089");
	public readonly static string ERRMSG_NONREPUDIATION_FAILED
	    = prAccessor.getString("STR090");
	public readonly static string ERRMSG_UNAUTHORIZED_CLIENT
	    = prAccessor.getString("STR091");
	public readonly static string ERRMSG_GUARANTEED_DELIVERY
	    = prAccessor.getString("STR092");

	/* security processing error strings */
	public readonly static string ERRMSG_ALREADY_AUTHENTICATED
	    = prAccessor.getString("STR093");
	public readonly static string ERRMSG_CREDENTIALS_INUSE
	    = prAccessor.getString("STR094");
	public readonly static string ERRMSG_NULL_CREDS
	    = prAccessor.getString("STR095");
	public readonly static string ERRMSG_NULL_USER 
	    = prAccessor.getString("STR096");
	public readonly static string ERRMSG_AUTH_PROTOVIOLATION 
	    = prAccessor.getString("STR097");
	public readonly static string ERRMSG_GENERAL_ERROR
	    = prAccessor.getString("STR098");
	public readonly static string ERRMSG_KEY_IOERROR
	    = prAccessor.getString("STR099");
	public readonly static string ERRMSG_INVALID_KEY 
	    = prAccessor.getString("STR100");
	public readonly static string ERRMSG_AUTH_DATAERROR 
	    = prAccessor.getString("STR101");
	public readonly static string ERMSG_BROKER_AUTHINIT	
	    = prAccessor.getString("STR102");
	public readonly static string ERRMSG_DESERIALIZATION_ERR 
	    = prAccessor.getString("STR103");
	public readonly static string ERRMSG_FUNCTION_NOTSUPPORTED 
	    = prAccessor.getString("STR104");
	public readonly static string ERRMSG_INVALID_PWD 
	    = prAccessor.getString("STR105");
	public readonly static string ERRMSG_POLICY_EXISTS 
	    = prAccessor.getString("STR106");
	public readonly static string ERRMSG_PRINCIPAL_EXISTS
	    = prAccessor.getString("STR107");
	public readonly static string ERRMSG_PRINCIPAL_NOTFOUND 
	    = prAccessor.getString("STR108");
	public readonly static string ERRMSG_UNKNOWN_PERMISSION
	    = prAccessor.getString("STR109");
	public readonly static string ERRMSG_ANONYMOUS_CONNECTION 
	    = prAccessor.getString("STR110");
	public readonly static string ERRMSG_SECURITY_DISABLED 
	    = prAccessor.getString("STR111");
	public readonly static string ERRMSG_POLICY_NOT_FOUND
	    = prAccessor.getString("STR112");
	public readonly static string ERRMSG_NOSUCH_IMPLEMENTATION
	    = prAccessor.getString("STR113");
	public readonly static string ERRMSG_VERSION_MISMATCH 
	    = prAccessor.getString("STR114");
	public readonly static string ERRMSG_NO_SUBSCRIBE_PERM
	    = prAccessor.getString("STR115");
	public readonly static string ERRMSG_NO_GUARANTEE_PERM
	    = prAccessor.getString("STR116");
	public readonly static string ERRMSG_NO_PUBLISH_PERM
	    = prAccessor.getString("STR117");
	public readonly static string ERRMSG_INVALID_MODIFICATION
	    = prAccessor.getString("STR118");
	public readonly static string ERRMSG_LOGIN_DISABLED
	    = prAccessor.getString("STR119");
	public readonly static string ERRMSG_PASSWORD_EXPIRED
	    = prAccessor.getString("STR120");
	public readonly static string ERRMSG_ID_DOES_NOT_EXIST 
	    = prAccessor.getString("STR121");
	public readonly static string ERRMSG_BAD_PASSWORD
	    = prAccessor.getString("STR122");

	/* security administration messages */
	public const int GET_POLICIES_REPLY_MSG_LEN	= 10 * 1000;

	/// <summary>
	/// A whole number of seconds; APIs taking milliseconds need 30 000.
	/// </summary>
	public const int SECURITY_REQ_TIMEOUT_SEC	= 30;
	
	/// <summary>
	/// Connection states numbered 1 to 6. Because 3 equals 1 | 2, they are plain codes and cannot
	/// be combined as bit flags.
	/// </summary>
	public const byte ANONYMOUS			= 1;
	public const byte AUTHENTICATED			= 2;
	public const byte UNAUTHENTICATED 		= 3;
	public const byte AUTHENTICATED_SANS_QOP	= 4;
	public const byte AUTHENTICATED_EXPIRED		= 5;
	public const byte AUTHENTICATED_SANS_QOP_EXPIRED= 6;

	/// <summary>
	/// AUTHENTICATED_USER at the top of the class is an alias of AUTHENTICATED_PRINCIPAL, not a
	/// separate name.
	/// </summary>
	public const string PUBLIC_PRINCIPAL		= "PUBLIC";
	public const string AUTHENTICATED_PRINCIPAL	= "AUTHENTICATED";
	public const string ANONYMOUS_USER		= "ANONYMOUS";
	public const string ADMINISTRATOR_USER		= "Administrator";
	public const string REPOSITORY_MANAGER_USER	= "RepositoryManager";
	public const string AUTHENTICATED_USER_PASSWORD	= "";

	public const string ADMINISTRATORS_GROUP	= "Administrators";
	public const string TXN_ADMINISTRATORS_GROUP	= "TxnAdministrators";
	public const string REPOSITORY_MANAGERS_GROUP	= "RepositoryManagers";

	/* authentication errors */
	public const byte ERRNO_AUTH_PROTO_SEQ		= 100;
	/// <summary>
	/// Authentication error numbers run 100 to 107, apart from the reply statuses 0 to 4 and the
	/// message IDs 8 to 14.
	/// </summary>
	public const byte ERRNO_AUTH_INAUTHENTIC_CLIENT	= 101;
	public const byte ERRNO_AUTH_NO_ANONYMOUSCONNECTIONS	= 102;
	public const byte ERRNO_AUTH_NO_AUTHINFO	= 103;
	public const byte ERRNO_AUTH_INAUTHENTIC_BROKER	= 104;	
	public const byte ERRNO_AUTH_SECURITY_DISABLED	= 105;
	public const byte ERRNO_AUTH_LOGIN_DISABLED     = 106;
	public const byte ERRNO_AUTH_PASSWORD_EXPIRED   = 107;
				
	/// <summary>
	/// Same text as SECURITY_PREFIX without its trailing dot. Being const, it can feed the const
	/// AUTHENTICATION_SUBJECT, which a readonly prefix could not.
	/// </summary>
	public const string SECURITY_SUBJECT		 = "$ISYS.security";
	public const string PUBLIC_SECURITY_SUBJECT	 = "$SYS.security";

	public const string IS_OPERATION_ALLOWED	 = "isOperationAllowed"; 

	/* responses to authentication messages */
	public const byte GOOD_STATUS			= 1;
	/// <summary>
	/// BAD_STATUS is 0 and GOOD_STATUS is 1, so a zeroed status byte reads as bad; the other
	/// replies continue from 2.
	/// </summary>
	public const byte BAD_STATUS			= 0;
	public const byte PRINCIPAL_NOT_FOUND		= 2;
	public const byte INAUTHENTIC_CLIENT		= 3;
	public const byte BAD_PASSWORD			= 4;

	/* internal security subjects */
	public const string AUTHENTICATION_SUBJECT	
					    = SECURITY_SUBJECT + ".Authentication";

	/* authentication constants */
	public const short RAND_LEN			= 16;
	/// <summary>
	/// RAND_LEN matches the 16 bytes allocated for KNOWN_SECRET; MASTER_SECRET_LEN is three times
	/// that, 48.
	/// </summary>
	public const short MASTER_SECRET_LEN		= 48;

	/* authentication message IDs */
        public const byte MSG_SEC_UNKNOWN_ID 		= 8;
        /// <summary>
        /// Message IDs run without gaps from 8 (MSG_SEC_UNKNOWN_ID) to 14. A new ID would need a
        /// value outside this range to stay distinct.
        /// </summary>
        public const byte MSG_SEC_HELLO_ID 		= 9;
        public const byte MSG_SEC_CHALLENGE_ID 		= 10;
        public const byte MSG_SEC_CLIENTFINISH_ID 	= 11;
        public const byte MSG_SEC_BROKERFINISH_ID 	= 12;
        public const byte MSG_SEC_BROKERERROR_ID 	= 13;
        public const byte MSG_SEC_CLIENTERROR_ID 	= 14;

	/* exception number offsets */
	public const int GENERAL_EXCEPTION_OFFSET	= 2000;
	/// <summary>
	/// Offsets sit 100 apart, while policy numbers run 1–16 and semantic numbers 1–12. Each list
	/// fits below the gap to the next offset, and GENERAL_EXCEPTION_OFFSET (2000) lies far above
	/// all of them.
	/// </summary>
	public const int POLICY_VIOLATION_OFFSET	= 100;
	public const int SEMANTICS_VIOLATION_OFFSET	= 200;
	public const int REPOSITORY_EXCEPTION_OFFSET	= 300;

	/// <summary>
	/// A single number outside both lists below; it is not part of the policy or semantic
	/// sequences.
	/// </summary>
	public const int SECURITY_NOT_ENABLED 		 = 45;

	/* policy and semantic error numbers */
	public const int ERRNO_POLICY_INAUTHENTIC_CLIENT     = 1;
	public const int ERRNO_POLICY_INAUTHENTIC_BROKER     = 2;
	public const int ERRNO_POLICY_NO_ANONYMOUSCONNECTIONS= 3;
	public const int ERRNO_POLICY_PRIVACY_COMPROMISED    = 4;
	public const int ERRNO_POLICY_INTEGRITY_COMPROMISED  = 5;
	public const int ERRNO_POLICY_NONREPUDIATION_FAILED  = 6;
	public const int ERRNO_POLICY_UNAUTHORIZED_CLIENT    = 7;
	public const int ERRNO_POLICY_GUARANTEED_DELIVERY    = 8;
	public const int ERRNO_POLICY_ANONYMOUS_CONNECTION   = 9;
	public const int ERRNO_POLICY_VERSION_MISMATCH       = 10;
	public const int ERRNO_POLICY_LOGIN_DISABLED         = 11;
	public const int ERRNO_POLICY_PASSWORD_EXPIRED       = 12;
	public const int ERRNO_POLICY_NO_ADMINCONNECTIONS    = 13;
	public const int ERRNO_POLICY_MGRAM_TOO_LARGE        = 14;
	public const int ERRNO_POLICY_ID_DOES_NOT_EXIST      = 15;
	public const int ERRNO_POLICY_BAD_PASSWORD           = 16;
	    
	/// <summary>
	/// Semantic numbers restart at 1 and overlap the policy numbers. A bare 5, for example, means
	/// INVALID_PWD or INTEGRITY_COMPROMISED depending on which list it belongs to.
	/// </summary>
	public const int ERRNO_SEMANTICS_ALREADY_AUTHENTICATED  = 1;
	public const int ERRNO_SEMANTICS_CREDENTIALS_INUSE      = 2;
	public const int ERRNO_SEMANTICS_DESERIALIZATION        = 3;
	public const int ERRNO_SEMANTICS_FUNCTION_NOTSUPPORTED  = 4;
	public const int ERRNO_SEMANTICS_INVALID_PWD            = 5;
	public const int ERRNO_SEMANTICS_POLICY_EXISTS          = 6;
	public const int ERRNO_SEMANTICS_PRINCIPAL_EXISTS       = 7;
	public const int ERRNO_SEMANTICS_PRINCIPAL_NOTFOUND     = 8;
	public const int ERRNO_SEMANTICS_POLICY_NOT_FOUND       = 9;
	public const int ERRNO_SEMANTICS_NOSUCH_IMPLEMENTATION  = 10;
	public const int ERRNO_SEMANTICS_NO_AUTHSERVICE         = 11;
	public const int ERRNO_SEMANTICS_INVALID_MODIFICATION   = 12;

	}
}
