/*
 * Keeps a queue flow-control body as a routing flag plus the destination already encoded as stream
 * UTF, including its length prefix. Reading, writing and toByteArray all use the same order: the
 * flag byte, then the raw UTF bytes. For that reason length is 1 plus the UTF array length.
 * Accessors read and replace these two fields directly, so syncPayload has nothing to do.
 */
using System.Collections;
using System.IO;
using Welrano.Client.Util;

namespace Welrano.Client.Mgram.V26
{
	/// <summary>
	/// Payload of the queue BLOCK and RESUME mgrams: byte routing (1 = for a routing queue),
	/// then the destination as stream UTF (an empty one = no destination).
	/// </summary>
	internal sealed class QueueFlowControlPayload : Payload, IQueueFlowControlHandle
	{
		private bool m_routing;
		/// <summary>
		/// The encoded destination with its length prefix; getFlowDestination treats an array of
		/// two bytes or fewer as no destination.
		/// </summary>
		private byte[] m_utf = StringUtil.EmptyUTF;

		public QueueFlowControlPayload(Mgram m) : base(m)
		{
		}

		public override bool isDirty()
		{
			return false;
		}

		protected internal override void initPayloadFromStream(Stream inputStream, StreamUtilCounter sc)
		{
			m_routing = StreamUtil.readBoolean(inputStream);
			m_utf = StreamUtil.readUTFString(inputStream);
			m_mgram.setStatus(3);
		}

		public override byte[] toByteArray()
		{
			// Serializes through writeToStream, so the array matches the stream form byte for
			// byte.
			MemoryStream os = new MemoryStream();
			writeToStream(os);
			return os.ToArray();
		}

		public override void writeToStream(Stream os)
		{
			StreamUtil.writeBoolean(m_routing, os);
			StreamUtil.writeBytes(m_utf, 0, os);
		}

		public override int length()
		{
			// One byte for the flag plus the prefixed UTF bytes; for example, destination Q1 takes
			// 2 prefix bytes plus 2 characters, so the length is 5.
			return 1 + m_utf.Length;
		}

		public override int memoryLength()
		{
			return length();
		}

		protected internal override void syncPayload()
		{
		}

		public override void dump()
		{
			TextWriter w = MgramConfig.getLog();
			lock (w)
			{
				w.WriteLine("Queue flow control: destination=" + getFlowDestination() + " routing=" + m_routing);
			}
		}

		public override Hashtable getPayloadProperties()
		{
			Hashtable ht = new Hashtable();
			MsgSupport.PutElement(ht, IQueueFlowControlHandle_Fields.QFC_IS_ROUTING, m_routing);
			MsgSupport.PutElement(ht, IQueueFlowControlHandle_Fields.QFC_UTF_DESTINATION, m_utf);
			return ht;
		}

		public override void setPayloadProperties(Hashtable map)
		{
			// Both keys must be present: a missing routing entry unboxes null and throws.
			m_routing = (bool) map[IQueueFlowControlHandle_Fields.QFC_IS_ROUTING];
			m_utf = (byte[]) map[IQueueFlowControlHandle_Fields.QFC_UTF_DESTINATION];
		}

		public override IQueueFlowControlHandle getQueueFlowControlHandle()
		{
			return this;
		}

		public bool getFlowRoutingBit()
		{
			return m_routing;
		}

		public void setFlowRoutingBit(bool val)
		{
			m_routing = val;
		}

		public string getFlowDestination()
		{
			// More than two bytes means at least one encoded byte after the length prefix;
			// otherwise null is returned.
			return m_utf.Length > 2 ? StringUtil.UTFToString(m_utf, 0) : null;
		}

		/// <summary>utf: the destination as stream UTF (length prefix included), utfLength bytes long.</summary>
		public void setFlowDestination(byte[] utf, int utfLength)
		{
			// Copies only the first utfLength bytes, so utf may be a larger buffer, and later
			// changes to it do not reach this payload.
			m_utf = new byte[utfLength];
			System.Array.Copy(utf, 0, m_utf, 0, utfLength);
		}
	}
}
