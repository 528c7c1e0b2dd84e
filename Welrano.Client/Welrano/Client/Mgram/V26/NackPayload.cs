/*
 * Holds a negative-ack body as one fixed 16-byte array and serves the IAckHandle accessors
 * straight from it, at bytes 0-5 for the tracking number, 6-7 for the error code and 8-15 for the
 * client ID. Reading fills the array from the stream, and writing emits it unchanged. Setters
 * patch the array in place, so there is no separate state to sync, and isDirty and syncPayload
 * have nothing to do.
 */
using System.Collections;
using System.IO;
using Welrano.Client.Util;

namespace Welrano.Client.Mgram.V26
{
	/// <summary>
	/// Negative ack of a guaranteed mgram (the broker asks for a resend).
	/// Body as the ack body: 6-byte tracking number, short error, long client id.
	/// </summary>
	internal sealed class NackPayload : Payload, IAckHandle
	{
		/// <summary>
		/// Sum of the body fields, 6 + 2 + 8; length and memoryLength both report it.
		/// </summary>
		private const int NACK_PAYLOAD_LENGTH = 16;
		private byte[] m_body = new byte[NACK_PAYLOAD_LENGTH];

		public NackPayload(Mgram m) : base(m)
		{
		}

		public override bool isDirty()
		{
			return false;
		}

		protected internal override void initPayloadFromStream(Stream inputStream, StreamUtilCounter sc)
		{
			// Reads exactly 16 bytes, then updates the status of the owning mgram.
			StreamUtil.readBytes(inputStream, m_body, 0, NACK_PAYLOAD_LENGTH);
			m_mgram.setStatus(3);
		}

		public override byte[] toByteArray()
		{
			// Returns a copy, so a caller changing the result does not alter this payload's body.
			return (byte[]) m_body.Clone();
		}

		public override void writeToStream(Stream os)
		{
			os.Write(m_body, 0, NACK_PAYLOAD_LENGTH);
		}

		public override int length()
		{
			return NACK_PAYLOAD_LENGTH;
		}

		public override int memoryLength()
		{
			return NACK_PAYLOAD_LENGTH;
		}

		protected internal override void syncPayload()
		{
		}

		public override void dump()
		{
			TextWriter w = MgramConfig.getLog();
			lock (w)
			{
				w.WriteLine("NACK tracking=" + getTrackingNumber() + " err=" + getErr() + " clientID=" + getClientID());
			}
		}

		public override Hashtable getPayloadProperties()
		{
			Hashtable ht = new Hashtable();
			// The map holds the body array itself, not a copy. setPayloadProperties adopts
			// whatever array it finds, and the accessors and writeToStream need that array to be
			// at least 16 bytes long.
			MsgSupport.PutElement(ht, IAckHandle_Fields.ACK_BODY_BUFFER, m_body);
			return ht;
		}

		public override void setPayloadProperties(Hashtable map)
		{
			m_body = (byte[]) map[IAckHandle_Fields.ACK_BODY_BUFFER];
		}

		public override IAckHandle getAckHandle()
		{
			return this;
		}

		public long getTrackingNumber()
		{
			return ArrayUtil.read6ByteLong(m_body, 0);
		}

		public void setTrackingNumber(long number)
		{
			ArrayUtil.write6ByteLong(m_body, 0, number);
		}

		public short getErr()
		{
			return ArrayUtil.readShort(m_body, 6);
		}

		public void setErr(short err)
		{
			ArrayUtil.writeShort(m_body, 6, err);
		}

		public long getClientID()
		{
			return ArrayUtil.readLong(m_body, 8);
		}

		public void setClientID(long id)
		{
			ArrayUtil.writeLong(m_body, 8, id);
		}
	}
}
