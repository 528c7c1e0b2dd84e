/*
 * Converts between the public protection levels NONE, INTEGRITY and PRIVACY and a private
 * attribute byte made of SA_ flag bits. The bits say whether a message is a query and whether it
 * is MACed or encrypted with the session key or with the message key. getPubAttr turns a private
 * byte into a level. AttribsFromPublic and AttribsFromQuery turn a level into a private byte.
 * AttribsFromPrivate rewrites a private byte for the location where the message is being handled:
 * a topic router gets message-key flags and a response gets session-key flags. Unsupported
 * combinations or locations throw instead of returning a value.
 */
using System;
using Welrano.Client.Util;

namespace Welrano.Client.Mgram{
	public class SecurityLogic
	{
	public const int NONE = 0;
	public const int INTEGRITY = 1;
	public const int PRIVACY = 2;

	/// <summary>
	/// Location codes passed to AttribsFromPrivate and AttribsFromPublic; each call switches on
	/// them to pick session-key or message-key flags.
	/// </summary>
	public const byte INITIATOR = 1;
	public const byte ROUTER_TOPIC = 2;
	public const byte RESPONSE = 3;
	public const byte ROUTER_QUEUE = 4;

	/**security attributes */
	public const byte SA_NONE = 0;

	/** This is relative to the receiver, this is just a query */
	public const byte SA_QUERY = 1;
	/** Encrypt the header and body with the message session key */
	public const byte SA_ENCRYPT_MESSAGE_SESSION_KEY = 2;
	/** Encrypt the message with the message key */ 
	public const byte SA_ENCRYPT_MESSAGE_MESSAGE_KEY  = 4;

	/** Mac the header with the message key */
	public const byte SA_MAC_HEADER_MESSAGE_KEY = 8;

	public const byte SA_MAC_MESSAGE_SESSION_KEY = 16;

	public const byte SA_MAC_MESSAGE_MESSAGE_KEY = 32;

	/// <summary>
	/// 1 | 16 | 2 = 19; verifyQuery accepts a byte only when it equals exactly this value.
	/// </summary>
	public static byte getQueryAttribs()
	{
		return (byte) (SA_QUERY |
					   SA_MAC_MESSAGE_SESSION_KEY |
					   SA_ENCRYPT_MESSAGE_SESSION_KEY);
	}

	public static bool isQuery(byte value)
	{
		return ((value & SA_QUERY) >0);
	}

	public static bool isMKeyEncryption(byte value)
	{
		return ((value & SA_ENCRYPT_MESSAGE_MESSAGE_KEY)>0);
	}

	public static bool isSKeyEncryption(byte value)
	{
		return ((value & SA_ENCRYPT_MESSAGE_SESSION_KEY)>0);
	}

	public static bool isBaseSecurity
		(byte value)
	{
		return value == 0;
	}

	public static bool isMKeyMacHeader(byte value)
	{
		return ((value & SA_MAC_HEADER_MESSAGE_KEY)>0);
	}

	public static bool isMKeyDigest(byte value)
	{
		return ((value & SA_MAC_MESSAGE_MESSAGE_KEY)>0);
	}

	public static bool isSKeyDigest(byte value)
	{
		return ((value & SA_MAC_MESSAGE_SESSION_KEY)>0);
	}

	public static bool isNoProtection(byte value)
	{
		return (value == 0);
	}


	/// <summary>
	/// Get the attributes that the sender would want to send to the receiver about protection mechanisms.
	/// Do not use this method on a query because it makes no sense.
	/// </summary>
	public static byte getPubAttr(byte priv)
	{
		if (isQuery(priv))
			throw new  EAssertFailure("Cant get public attribs from QUERY."); 
		// 0x8 is the same bit as SA_MAC_HEADER_MESSAGE_KEY, so a header-only MAC counts as NONE;
		// for example 18 (16|2) or 36 (32|4) give PRIVACY, while a mixed byte such as 20 (16|4)
		// falls through to the throw.
		if (priv == 0 || priv == 0x8)
			return NONE;
		if (priv == SA_MAC_MESSAGE_SESSION_KEY || priv == SA_MAC_MESSAGE_MESSAGE_KEY )
			return INTEGRITY;
		if (priv == (SA_MAC_MESSAGE_SESSION_KEY |
			SA_ENCRYPT_MESSAGE_SESSION_KEY) ||
			priv == (SA_MAC_MESSAGE_MESSAGE_KEY |
			SA_ENCRYPT_MESSAGE_MESSAGE_KEY))
			return PRIVACY;
		throw new  EAssertFailure("Cant get public attribs from QUERY."); 
	}

	public static byte AttribsFromPrivate(byte location, byte priv)
	{
		switch(location)
		{
		case INITIATOR:
			throw new ESecurityInvalidLogistics();
		case ROUTER_QUEUE:
			throw new ESecurityInvalidLogistics();
		case ROUTER_TOPIC:
			// Session-key flags are swapped for message-key ones here: 16 becomes 32 and 18
			// becomes 36, while 0 or 8 yields the header-MAC bit 8.
			if (priv == 0 || priv == 0x8)
				return 0x8;
			if (priv == SA_MAC_MESSAGE_SESSION_KEY ||
				priv == SA_MAC_MESSAGE_MESSAGE_KEY)
				return SA_MAC_MESSAGE_MESSAGE_KEY;
			if (priv == (SA_MAC_MESSAGE_SESSION_KEY |
				SA_ENCRYPT_MESSAGE_SESSION_KEY) ||
				priv == (SA_MAC_MESSAGE_MESSAGE_KEY |
				SA_ENCRYPT_MESSAGE_MESSAGE_KEY))
				return(SA_MAC_MESSAGE_MESSAGE_KEY | SA_ENCRYPT_MESSAGE_MESSAGE_KEY);
			throw new  ESecurityInvalidLogistics();
		case RESPONSE:
			// This is the reverse of the topic case: 32 becomes 16 and 36 becomes 18, and 0 or 8
			// yields no attributes at all.
			if (priv == 0 || priv == 0x8)
				return SA_NONE;
			if (priv == SA_MAC_MESSAGE_SESSION_KEY ||
				priv == SA_MAC_MESSAGE_MESSAGE_KEY)
				return (SA_MAC_MESSAGE_SESSION_KEY );
			if (priv == (SA_MAC_MESSAGE_SESSION_KEY |
				SA_ENCRYPT_MESSAGE_SESSION_KEY) ||
				priv == (SA_MAC_MESSAGE_MESSAGE_KEY |
				SA_ENCRYPT_MESSAGE_MESSAGE_KEY))
				return (SA_MAC_MESSAGE_SESSION_KEY | SA_ENCRYPT_MESSAGE_SESSION_KEY);
			throw new  ESecurityInvalidLogistics();
		default:
			throw new ESecurityInvalidLogistics();
		}
	}

	public static byte AttribsFromPublic(byte location, byte pub)
	{
		switch(location)
		{
			// INITIATOR and ROUTER_QUEUE share the session-key mapping, so PRIVACY gives 18 here
			// but 36 for ROUTER_TOPIC.
			case INITIATOR:
			case ROUTER_QUEUE:
				switch(pub)
				{
					// THIS IS NO SECURITY
					case NONE:
						return 0;
					case INTEGRITY:
						return SA_MAC_MESSAGE_SESSION_KEY;
					case PRIVACY:
						return SA_MAC_MESSAGE_SESSION_KEY | SA_ENCRYPT_MESSAGE_SESSION_KEY;
					default:
						throw new EAssertFailure("Invalid security transmission initiator");
				}
			case ROUTER_TOPIC:
				switch(pub)
				{
					case NONE:
						return 0;
					case INTEGRITY:
						return SA_MAC_MESSAGE_MESSAGE_KEY;
					case PRIVACY:
						return SA_MAC_MESSAGE_MESSAGE_KEY | SA_ENCRYPT_MESSAGE_MESSAGE_KEY ;
					default:
						throw new EAssertFailure("Invalid security transmission router");
				}
			case RESPONSE:
				throw new  ESecurityInvalidLogistics();
			default:
				throw new ESecurityInvalidLogistics();

		}
	}

	/// <summary>
	/// Always uses message-key flags, and maps NONE to the header-MAC bit 8 rather than to 0 as
	/// AttribsFromPublic does.
	/// </summary>
	public static byte AttribsFromQuery(byte pub)
	{
		switch(pub)
		{
			case NONE:
				return 0x8;
			case INTEGRITY:
				return SA_MAC_MESSAGE_MESSAGE_KEY;
			case PRIVACY:
				return SA_MAC_MESSAGE_MESSAGE_KEY |  SA_ENCRYPT_MESSAGE_MESSAGE_KEY ;
			default:
				throw new EAssertFailure("Invalid public security Attribute");
		}
	}
	
	
	
	
	
	
	/// <summary>
	/// Prints every flag that is set, in a fixed order, on one console line; an attribute byte of
	/// zero prints SA_NONE on its own.
	/// </summary>
	public static void debugPrintPrivate(byte sa)
	{
		Console.Write("flags[");
		if(sa == SA_NONE) 
		{
			Console.WriteLine("SA_NONE]");
			return;
		}
		if(isQuery(sa))
			Console.Write("SA_QUERY ");
		if(isMKeyMacHeader(sa))
			Console.Write("SA_MAC_HEADER_MESSAGE_KEY");
		if(isSKeyEncryption(sa))
			Console.Write("SA_ENCRYPT_MESSAGE_SESSION_KEY ");
		if(isMKeyEncryption(sa))
			Console.Write("SA_ENCRYPT_MESSAGE_MESSAGE_KEY ");
		if(isSKeyDigest(sa))
			Console.Write("SA_MAC_MESSAGE_SESSION_KEY ");
		if(isMKeyDigest(sa))
			Console.Write("SA_MAC_MESSAGE_MESSAGE_KEY ");

		Console.WriteLine("]");
	}

	public static bool verifyQuery(byte b)
	{
		return b == getQueryAttribs();
	}

	private static bool isBitSet(int value, int mask)
	{
		return (value & mask)>0;
	}


}
	}
