/*
 * Reads and writes the fields of a fixed 20-byte mgram static header held in a byte array that the
 * caller owns. Every accessor is static and takes that array, so the class keeps no per-message
 * state, only shared offsets and masks. A header starts as a copy from getDefaultByteArray, is
 * edited through the setters, and is then written out by writeToStream. writeToStream can turn the
 * stored expiry into a remaining time and can replace the channel. The dump helpers print a
 * readable description to the MgramConfig log and hold that writer's lock while they do.
 */
using System;
using System.IO;
using Welrano.Client.Mgram;

namespace Welrano.Client.Mgram.V26 {
	public sealed partial class StaticHeader
	{
		/// <summary>
		/// RTE_MASK1 and RTE_SHIFT1 take two bits of bitfield 1 and make them the upper part of the
		/// route limit. RTE_MASK2 and RTE_SHIFT2 supply the lowest bit from bit 7 of bitfield 2.
		/// </summary>
		private const int RTE_MASK1 = 0x03;
		private const int RTE_SHIFT1 = 0x01;
		private const byte RRS_MASK = 0x03;
		private const int RTE_MASK2 = 0x80;
		private const int RTE_SHIFT2 = 0x07;
		private const byte POST_V22_MASK = 0x1;
		private const byte HAS_SESSION_VER_MASK = 0x2;
		/// <summary>
		/// The header is 8 single bytes (offsets 0 to 7), then an 8-byte expiry and a 4-byte
		/// channel: 8 + 8 + 4 = 20.
		/// </summary>
		public const int HEADER_LEN = 20;
		private const int s_versionLoc = 0;

		//These are used to pare down processing of presence/absense of header values
		private static byte JMS_PERSIST_MASK;
		private static byte TXN_MASK;
		private static byte SUCSR_MASK;
		private static byte TXNPUBLISH_MASK;
		private static byte GUAR_MASK;
		private static byte TTE_MASK;
		private static int SECURITY_MASK;
		private static byte DISCARDABLE_MASK;
		private static byte ID_MASK;
		/// <summary>
		/// All offsets are built from s_typeLoc. Type is at 1 and priority at 2, and the post-SV22
		/// and session-version flags share byte 2. Bitfield 1 is at 5, bitfield 2 at 6, the
		/// address-format byte at 7, the expiry at 8 and the channel at 16. Bytes 3 and 4 have no
		/// named offset here.
		/// </summary>
		private static readonly int s_typeLoc = 1;
		private static readonly int s_priorityLoc = s_typeLoc + 1;
		private static readonly int s_postSV22Loc = s_typeLoc + 1;
		private static readonly int s_sessionVersByteLoc = s_typeLoc + 1;
		private static readonly int s_bitField1Loc = s_priorityLoc + 3;
		private static readonly int s_bitField2Loc = s_bitField1Loc + 1;
		private static readonly int s_afByteLoc = s_bitField2Loc + 1;
		private static readonly int s_tteLoc = s_afByteLoc + 1;
		private static readonly int s_channelLoc = s_tteLoc + 8;
		private static byte[] s_defaultStaticHeader;

		/// <summary>
		/// Returns a fresh 20-byte array, so a caller can change its copy without altering the
		/// shared template in s_defaultStaticHeader.
		/// </summary>
		public static byte[] getDefaultByteArray()
		{
			byte[] defaultByteCopy = new byte[HEADER_LEN];
			Array.Copy(s_defaultStaticHeader, 0, defaultByteCopy, 0, s_defaultStaticHeader.Length);
			return defaultByteCopy;
		}

		internal static int getHeaderLen()
		{
			return HEADER_LEN;
		}

		/// <summary>
		/// Writes the 8 fixed bytes unchanged, then the expiry, then the channel. The buffer itself
		/// is never modified, so conversion and channel override affect only the stream.
		/// </summary>
		internal static void  writeToStream(Stream os, byte[] buffer,
			int channel, bool tteTTLConvert)
		{
			os.Write(buffer, 0, s_tteLoc);
			long tte = getTTE(buffer);
			if (tteTTLConvert && hasTTE(buffer))
			{
				// 621355968000000000 is the tick count of the Unix epoch, so the stored expiry is
				// treated as absolute milliseconds since 1970. Subtracting the current time gives
				// the milliseconds left; an expiry 5000 ms ahead of now is written as 5000.
				long ttl = tte - (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
				Util.StreamUtil.writeLong(ttl, os);
			}
			else
			{
				Util.StreamUtil.writeLong(tte, os);
			}
			// -1 means no override, so the four channel bytes already in the buffer (offsets 16 to
			// 19) are copied instead.
			if (channel != - 1)
			{
				Util.StreamUtil.writeInt(channel, os);
			}
			else
			{
				os.Write(buffer, s_channelLoc, 4);
			}
		}

		internal static bool isRequest(byte[] buffer)
		{
			// The request type is compared with the literal 2, while send and reply use named
			// Mgram constants. All three read the same two-bit field.
			if (getRequestReplyFieldType(buffer) == 2)
            {
                return true;
            }
            return false;
		}

        internal static bool isSend(byte[] buffer)
        {
            if (getRequestReplyFieldType(buffer) == Mgram.RRS_SEND)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Byte 2 is also the priority byte. These flag readers are only printed by dump for
        /// VERSION mgrams, where that byte carries flags instead of a priority.
        /// </summary>
        internal static bool isPostSV22(byte[] buffer)
        {
            return (buffer[s_postSV22Loc] & POST_V22_MASK) > 0;
        }

        internal static bool hasSessionVer(byte[] buffer)
        {
            return (buffer[s_sessionVersByteLoc] & HAS_SESSION_VER_MASK) > 0;
        }

        internal static bool isReply(byte[] buffer)
        {
            if (getRequestReplyFieldType(buffer) == Mgram.RRS_REPLY)
            {
                return true;
            }
            return false;
        }

        internal static bool isSecure(byte[] buffer)
        {
            return ((buffer[s_bitField2Loc] & SECURITY_MASK) != 0);
        }

        public static void setPriority(byte value, byte[] buffer)
        {
            buffer[s_priorityLoc] = value;
        }

        internal static bool hasID(byte[] buffer)
        {
            return ((buffer[s_bitField2Loc] & ID_MASK) != 0);
        }

        internal static bool hasTTE(byte[] buffer)
        {
            return ((buffer[s_bitField2Loc] & TTE_MASK) != 0);
        }

        internal static bool isGuarenteed(byte[] buffer)
        {
            return (buffer[s_bitField2Loc] & GUAR_MASK) > 0;
        }

        internal static bool hasTxn(byte[] buffer)
        {
            return ((buffer[s_bitField1Loc] & TXN_MASK) != 0);
        }

        /// <summary>
        /// A value of 0 means no expiry: it goes to enableTTE(false) and returns before writing.
        /// The eight expiry bytes keep whatever they held before, and getTTE still returns that
        /// value.
        /// </summary>
        internal static void setTTE(long value, byte[] buffer)
        {
            if (value == 0)
            {
                enableTTE(false, buffer);
                return ;
            }
            enableTTE(true, buffer);
            Util.ArrayUtil.writeLong(buffer, s_tteLoc, value);
        }

        internal static bool isTxnPublish(byte[] buffer)
        {
            return ((buffer[s_bitField1Loc] & TXNPUBLISH_MASK) != 0);
        }

        internal static int getDestinationAddressFormat(byte[] buffer)
        {
            // The format is the low nibble of byte 7, so it always lies in the range 0 to 15.
            return buffer[s_afByteLoc] & 0x0F;
        }

        internal static void clearAddresses(byte[] buffer)
        {
            setDestinationAddressFormat(Mgram.AF_NONE, buffer);
        }

        internal static int getRequestReplyFieldType(byte[] buffer)
        {
            // Keeps only the low two bits of bitfield 2, giving a value from 0 to 3.
            return buffer[s_bitField2Loc] & 0x3 & 0xFF;
        }

        internal static int getRouteLimit(byte[] buffer)
        {
            // Builds a three-bit value. For example, if byte 5 has 0x02 and byte 6 has 0x80, the
            // result is (2 << 1) | 1 = 5. Only the two low bits of byte 5 and bit 7 of byte 6
            // contribute.
            return ((buffer[s_bitField1Loc] & RTE_MASK1) << RTE_SHIFT1 | 
				(MsgSupport.URShift((buffer[s_bitField2Loc] & RTE_MASK2), RTE_SHIFT2)));
        }

        internal static long getTTE(byte[] buffer)
        {
            return Util.ArrayUtil.readLong(buffer, s_tteLoc);
        }

        internal static bool isSucessor(byte[] buffer)
        {
            bool retval = ((buffer[s_bitField1Loc] & SUCSR_MASK) != 0);
            return retval;
        }

        internal static bool isJMSPersistent(byte[] buffer)
        {
            return ((buffer[s_bitField1Loc] & JMS_PERSIST_MASK) != 0);
        }

        internal static bool isDiscardable(byte[] buffer)
        {
            return ((buffer[s_bitField2Loc] & DISCARDABLE_MASK) != 0);
        }

        internal static byte getType(byte[] buffer)
        {
            return buffer[s_typeLoc];
        }

        public static void setType(byte type, byte[] buffer)
        {
            buffer[s_typeLoc] = type;
        }

        internal static int getChannel(byte[] buffer)
        {
            return Util.ArrayUtil.readInt(buffer, s_channelLoc);
        }

        public static void setChannel(int channel, byte[] buffer)
        {
            Util.ArrayUtil.writeInt(buffer, s_channelLoc, channel);
        }

        internal static byte getPriority(byte[] buffer)
        {
            return buffer[s_priorityLoc];
        }

        /// <summary>
        /// Both conditions must hold: the header must be a reply and must use the variable address
        /// format.
        /// </summary>
        internal static bool canHaveReplyTracking(byte[] buffer)
        {
            int rrsType = getRequestReplyFieldType(buffer);
            int addrFormat = getDestinationAddressFormat(buffer);
            return (rrsType == Mgram.RRS_REPLY && addrFormat == Mgram.AF_VAR);
        }

        /// <summary>
        /// Writes 20 bytes: the current version, type NORMAL, priority 0, two NO_FIELDS bytes,
        /// zeroed bitfields and address byte, then a zero expiry and a zero channel. An IOException
        /// is swallowed, and whatever was written so far is returned.
        /// </summary>
        private static byte[] buildDefaultStaticHeader()
        {
            MemoryStream os = new MemoryStream();
            try
            {
                os.WriteByte(Mgram.CURR_VERSION);
                os.WriteByte((byte) Mgram.NORMAL);
                os.WriteByte((byte) 0);
                os.WriteByte((byte) Mgram.NO_FIELDS);
                os.WriteByte((byte) Mgram.NO_FIELDS);
                os.WriteByte((byte) 0);
                os.WriteByte((byte) 0);
                os.WriteByte((byte) 0);
                Util.StreamUtil.writeLong(0L, os);
                Util.StreamUtil.writeInt(0, os);
            }
            catch (System.IO.IOException)
            {

            }
            return os.ToArray();
        }

        internal static byte getVersion(byte[] buffer)
        {
            return buffer[s_versionLoc];
        }

        internal static void setVersion(byte version, byte[] buffer)
        {
            buffer[s_versionLoc] = version;
        }

        internal static void dump(byte[] buffer)
        {
        	// The helper methods lock the same writer again. C# locks are re-entrant on one
        	// thread, so this nesting cannot deadlock. It keeps one dump's lines together for
        	// other writers that also lock this TextWriter.
        	TextWriter w = MgramConfig.getLog();
        	lock(w)
			{
				w.WriteLine("Mgram Version: " + getVersion(buffer));
				printMgramType(buffer);
            
				byte type = getType(buffer);
				// VERSION mgrams reuse byte 2 for flags, so the priority, address format, expiry
				// and security lines are only printed for other types.
				if (type == Mgram.VERSION)
				{
					printVersionMgramFlags(buffer);
					w.WriteLine("Channel: " + getChannel(buffer));
				}
				else
				{
					w.WriteLine("Mgram Priority: " + getPriority(buffer));
					printMgramFlags(buffer);
					printMgramDestinationAddressFormat(buffer);
					printMgramExpirationDate(buffer);
					w.WriteLine("Channel: " + getChannel(buffer));
					w.WriteLine(isSecure(buffer)?"Mgram is Secure":"Mgram is NOT secure");
				}
			}
        }

        private static void printMgramType(byte[] buffer)
        {
        	TextWriter w = MgramConfig.getLog();
        	lock(w)
			{
				w.Write("Mgram Type: ");
				// The type is cast to sbyte, so stored bytes 0x80 to 0xFF become -128 to -1 before
				// they are compared with the case constants.
				sbyte type = (sbyte) getType(buffer);
				switch (type)
				{
					case Mgram.ACK: 
						w.WriteLine("ACK");
						break;
            
					case Mgram.NORMAL: 
						w.WriteLine("NORMAL");
						break;
            
					case Mgram.ERROR: 
						w.WriteLine("ERROR");
						break;
            
					case Mgram.CONNECT: 
						w.WriteLine("CONNECT");
						break;
            
					case Mgram.VERSION: 
						w.WriteLine("VERSION");
						break;
            
					case Mgram.PING: 
						w.WriteLine("PING");
						break;
            
					case Mgram.DISCONNECT: 
						w.WriteLine("DISCONNECT");
						break;

					case Mgram.IB_CONVERT: 
						w.WriteLine("IB_CONVERT");
						break;
            
					case Mgram.FLOW_CONTROL_TYPE: 
						w.WriteLine("FLOW_CONTROL_TYPE");
						break;
            
					case Mgram.QUEUE_ACK: 
						w.WriteLine("QUEUE_ACK");
						break;
            
					case Mgram.QUEUE_GET: 
						w.WriteLine("QUEUE_GET");
						break;
            
					case Mgram.QUEUE_ACKFORWARD: 
						w.WriteLine("QUEUE_ACKFORWARD");
						break;
            
					case Mgram.QUEUE_NORMAL: 
						w.WriteLine("QUEUE_NORMAL");
						break;
            
					case Mgram.NACK_TYPE: 
						w.WriteLine("NACK_TYPE");
						break;
            
					case Mgram.BLOCK_TYPE:
						w.WriteLine("BLOCK_TYPE");
						break;
            
					case Mgram.RESUME_TYPE:
						w.WriteLine("RESUME_TYPE");
						break;
            
					case Mgram.FAILOVER_STATUS_NOTIFICATION_TYPE:
						w.WriteLine("FAILOVER_STATUS_NOTIFICATION_TYPE");
						break;
					case Mgram.TXN_REQUEST_TYPE:
						w.WriteLine("TXN REQUEST TYPE");
						break;
					case Mgram.BATCH_TYPE:
						w.WriteLine("BATCH TYPE");
						break;
					case Mgram.CONNECTION_SYNC_TYPE: 
						w.WriteLine("CONNECTION SYNC TYPE");
						break;
            
					default: 
						w.WriteLine("UNKNOWN TYPE");
						break;
            
				}
			}
		}

        private static void printMgramDestinationAddressFormat(byte[] buffer)
        {
        	TextWriter w = MgramConfig.getLog();
        	int format = getDestinationAddressFormat(buffer);
        	lock(w)
			{
				w.Write("Destination Address Format: ");
				printAddressFormat(format);
			}
		}

        private static void printAddressFormat(int format)
        {
        	TextWriter w = MgramConfig.getLog();
        	lock(w)
			{
				switch (format)
				{

					case Mgram.AF_NONE: 
						w.WriteLine("NONE");
						break;
            
					case Mgram.AF_STRING: 
						w.WriteLine("AF_STRING");
						break;
            
					case Mgram.AF_FIXED: 
						w.WriteLine("AF_FIXED");
						break;
            
					case Mgram.AF_VAR: 
						w.WriteLine("AF_VAR");
						break;
            
					default: 
						w.WriteLine("UNKNOWN");
						break;
				}
			}
		}

        private static void printVersionMgramFlags(byte[] buffer)
        {
        	TextWriter w = MgramConfig.getLog();
        	lock(w)
			{
				w.Write("Flags: ");
				if (isPostSV22(buffer))
				{
					w.Write("postSV22 ");
				}
				if (hasSessionVer(buffer))
				{
					w.Write("sessionVersion ");
				}
			}
		}

        private static void printMgramFlags(byte[] buffer)
        {
        	TextWriter w = MgramConfig.getLog();
        	lock(w)
			{
				w.Write("Flags: ");
				bool succr = isSucessor(buffer);
				if (succr == true)
				{
					w.Write("successor ");
				}
				bool transact = hasTxn(buffer);
				if (transact == true)
				{
					w.Write("transwelmezo ");
				}
				bool persist = isJMSPersistent(buffer);
				if (persist == true)
				{
					w.Write("persistent ");
				}

				int route = getRouteLimit(buffer);
				// There is no default case, so a route value that matches none of the four
				// constants prints nothing.
				switch (route)
				{
            
					case Mgram.RTE_LIMIT_BROKER: 
						w.Write("route_limit_broker ");
						break;
            
					case Mgram.RTE_LIMIT_LOCAL: 
						w.Write("route_limit_local ");
						break;
            
					case Mgram.RTE_LIMIT_COLLECTIVE: 
						w.Write("route_limit_collective ");
						break;
            
					case Mgram.RTE_LIMIT_GLOBAL: 
						w.Write("route_limit_global ");
						break;
            
				}
			
				bool md_guid = hasID(buffer);
				if (md_guid == true)
				{
					w.Write("message_id ");
				}
				bool sec = isSecure(buffer);
				if (sec == true)
				{
					w.Write("secure ");
				}
				bool expire = hasTTE(buffer);
				if (expire == true)
				{
					w.Write("expiration ");
				}
				bool guar_ovflw = isGuarenteed(buffer);
				if (guar_ovflw == true)
				{
					w.Write("guaranteed ");
				}
				bool send = isSend(buffer);
				if (send == true)
				{
					w.Write("send ");
				}
				bool req = isRequest(buffer);
				if (req == true)
				{
					w.Write("request ");
				}
				bool rep = isReply(buffer);
				if (rep == true)
				{
					w.Write("reply ");
				}
				w.WriteLine();
			}
		}

        private static void printMgramExpirationDate(byte[] buffer)
        {
        	TextWriter w = MgramConfig.getLog();
        	lock(w)
			{
				w.Write("Expiration Date: ");
				// This tests the expiry bit directly. Because TTE_MASK is a single bit, this gives
				// the same result as hasTTE. The raw stored long is printed, not a converted date.
				byte exists = (byte) (buffer[s_bitField2Loc] & TTE_MASK);
				if (exists == TTE_MASK)
				{
					w.WriteLine(getTTE(buffer));
				}
				else
				{
					w.WriteLine("NONE");
				}

			}

		}

		public StaticHeader()
		{
		}
		
		/// <summary>
		/// C# runs the static field initializers before this body and runs the body before any
		/// static member is used. The masks are therefore set before any accessor reads them, and
		/// the template is built last.
		/// </summary>
		static StaticHeader()
		{
			JMS_PERSIST_MASK = (byte) MsgSupport.Identity(0x04);
			TXN_MASK = (byte) MsgSupport.Identity(0x08);
			SUCSR_MASK = (byte) MsgSupport.Identity(0x10);
			TXNPUBLISH_MASK = (byte) MsgSupport.Identity(0x20);
			GUAR_MASK = (byte) MsgSupport.Identity(0x04);
			TTE_MASK = (byte) MsgSupport.Identity(0x08);
			SECURITY_MASK = (byte) MsgSupport.Identity(0x10);
			DISCARDABLE_MASK = (byte) MsgSupport.Identity(0x20);
			ID_MASK = (byte) MsgSupport.Identity(0x40);
			s_defaultStaticHeader = buildDefaultStaticHeader();
		}
	}
}
