/*
 * Holds a single byte, the minimum priority, and encodes it as exactly that one byte with nothing
 * before or after it.
 */
namespace Welrano.Client.Mgram.V26
{
	using System.IO;
	using System.Collections;
	using Welrano.Client;
	using Welrano.Client.Util;

	internal sealed class FlowControlPayload : Payload, IFlowControlHandle 
	{
		internal const int FLOW_CONTROL_PAYLOAD_LEN = 1;
		private byte m_priority;

		public override void dump() 
		{
			lock (MgramConfig.getLog()) 
			{
				TextWriter pw = MgramConfig.getLog();
				pw.WriteLine("Min priority: " + m_priority);
			}
		}

		internal static readonly int s_fcMemSize;

		public FlowControlPayload(Mgram m) : base(m) 
		{
		}

		/// <summary>
		/// Never dirty: toByteArray and writeToStream encode straight from m_priority, so
		/// syncPayload has nothing to do.
		/// </summary>
		public override bool isDirty() 
		{
			return false;
		}

		/// <summary>
		/// Compute the amount of memory this payload consumes when in
		/// its object form.
		/// </summary>
		public override int memoryLength() 
		{
			return s_fcMemSize;
		}

		protected internal override void initPayloadFromStream(Stream Is, StreamUtilCounter sc) 
		{
			// Reads exactly one byte, matching FLOW_CONTROL_PAYLOAD_LEN.
			m_priority = StreamUtil.readByte(Is);
		}

		public override byte[] toByteArray() 
		{
			byte[] ret = new byte[FLOW_CONTROL_PAYLOAD_LEN];
			ret[0] = m_priority;
			return ret;
		}

		protected internal override void syncPayload() 
		{
		}

		public override void writeToStream(Stream os) 
		{
			os.WriteByte(m_priority);
		}

		public override int length() 
		{
			return FLOW_CONTROL_PAYLOAD_LEN;
		}

		/// <summary>
		/// Get the min priority from a FlowControl payload
		/// </summary>
		public byte getMinPriority() 
		{
			return m_priority;
		}

		public void setMinPriority(byte priority) 
		{
			m_priority = priority;
		}

		/// <summary>
		/// Set the min priority into a FlowControl payload
		/// </summary>
		internal static void setMinPriority(byte priority, byte[] buffer) 
		{
			// Patches the priority into byte 0 of an already encoded buffer, the same position
			// toByteArray uses; the buffer must hold at least one byte.
			buffer[0] = priority;
		}

		public override IFlowControlHandle getFlowControlHandle()
		{
			return this;
		}

		public override System.Collections.Hashtable getPayloadProperties() 
		{
			System.Collections.Hashtable res = new System.Collections.Hashtable();
			MsgSupport.PutElement(res, IFlowControlHandle_Fields.FC_MIN_PRIORITY,m_priority);
			
			return res;
		}

		public override void setPayloadProperties(System.Collections.Hashtable map) 
		{
			// Unboxing requires the map value to be a boxed byte; a boxed int would throw
			// InvalidCastException.
			m_priority = (byte) map[IFlowControlHandle_Fields.FC_MIN_PRIORITY];
		}

		static FlowControlPayload() 
		{
			// Computed once per type; memoryLength always returns this value.
			s_fcMemSize = MemoryUtil.estimateBaseSize(typeof(Welrano.Client.Mgram.V26.FlowControlPayload));
		}
	}
}
