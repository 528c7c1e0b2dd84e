/*
 * Static setters that write flags and small fields into a caller's static-header byte array in
 * place. Each one is a read-modify-write that leaves the unrelated bits of the bytes it touches as
 * they were. Most change one byte, while setRouteLimit spreads its value over two. Positions and
 * masks are the shared s_*Loc and *_MASK members, so the getters decode exactly what these write.
 */
namespace Welrano.Client.Mgram.V26
{
	/// <summary>Setters of the static header; bit positions as the getters and masks of the other part.</summary>
	public sealed partial class StaticHeader
	{
		/// <summary>
		/// Aliases under the header's own names; the session ack uses the value of the version
		/// mgram type.
		/// </summary>
		internal const int MGRAM_SESSION_ACK = MgramConstants_Fields.MGRAM_VERSION;
		internal const int MGRAM_OPERATION = MgramConstants_Fields.MGRAM_OPERATION;
		internal const int MGRAM_BATCH = MgramConstants_Fields.MGRAM_BATCH;

		/// <summary>
		/// Sets the mask bits when value is true and clears them otherwise, leaving the other bits
		/// of buffer[loc] intact.
		/// </summary>
		private static void setBit(bool value, int loc, int mask, byte[] buffer)
		{
			buffer[loc] = (byte) (value ? buffer[loc] | mask : buffer[loc] & ~mask);
		}

		internal static void setRequestReplyType(int type, byte[] buffer)
		{
			// Clears the old request/reply bits, then ORs in type limited to RRS_MASK, so stray
			// bits of type cannot touch other flags.
			buffer[s_bitField2Loc] = (byte) ((buffer[s_bitField2Loc] & ~RRS_MASK) | (type & RRS_MASK));
		}

		internal static void setDestinationAddressFormat(int format, byte[] buffer)
		{
			// Keeps the high nibble and replaces the low one; for example, 0xA3 with format 5
			// becomes 0xA5.
			buffer[s_afByteLoc] = (byte) ((buffer[s_afByteLoc] & 0xF0) | (format & 0x0F));
		}

		internal static void setRouteLimit(int routeLimit, byte[] buffer)
		{
			// The limit is split over two bytes. Its bits from RTE_SHIFT1 up go to field 1 under
			// RTE_MASK1, masked without shifting back. Bit 0 goes to field 2 under RTE_MASK2.
			buffer[s_bitField1Loc] = (byte) ((buffer[s_bitField1Loc] & ~RTE_MASK1) | ((routeLimit >> RTE_SHIFT1) & RTE_MASK1));
			setBit((routeLimit & 1) != 0, s_bitField2Loc, RTE_MASK2, buffer);
		}

		internal static void setJMSPersistent(bool value, byte[] buffer)
		{
			setBit(value, s_bitField1Loc, JMS_PERSIST_MASK, buffer);
		}

		internal static void setTxn(bool value, byte[] buffer)
		{
			setBit(value, s_bitField1Loc, TXN_MASK, buffer);
		}

		internal static void setSucessor(bool value, byte[] buffer)
		{
			setBit(value, s_bitField1Loc, SUCSR_MASK, buffer);
		}

		internal static void setTxnPublish(bool value, byte[] buffer)
		{
			setBit(value, s_bitField1Loc, TXNPUBLISH_MASK, buffer);
		}

		internal static void setGuarenteed(bool value, byte[] buffer)
		{
			setBit(value, s_bitField2Loc, GUAR_MASK, buffer);
		}

		internal static void enableTTE(bool value, byte[] buffer)
		{
			setBit(value, s_bitField2Loc, TTE_MASK, buffer);
		}

		internal static void setMgramSecure(bool value, byte[] buffer)
		{
			setBit(value, s_bitField2Loc, SECURITY_MASK, buffer);
		}

		internal static void setDiscardable(bool value, byte[] buffer)
		{
			setBit(value, s_bitField2Loc, DISCARDABLE_MASK, buffer);
		}

		internal static void enableID(byte[] buffer)
		{
			// Only sets the ID bit; no setter here clears it.
			setBit(true, s_bitField2Loc, ID_MASK, buffer);
		}

		/// <summary>Version mgrams: byte 2 holds flags instead of the priority.</summary>
		internal static void setPostV22(bool value, byte[] buffer)
		{
			setBit(value, s_postSV22Loc, POST_V22_MASK, buffer);
		}

		/// <summary>Flags that the session version byte follows the header (the mgram holds the value).</summary>
		internal static void setSessionVer(byte version, byte[] buffer)
		{
			setBit(true, s_sessionVersByteLoc, HAS_SESSION_VER_MASK, buffer);
		}
	}
}
