/*
 * A port event that carries the result of a network data transfer: an I/O status, a byte count and
 * a data object. The data object is fixed when create builds the event. The status and byte count
 * are filled in later through the internal setters and read back through the public getters.
 */
using System;
namespace Welrano.Client.Evs.Cs
{
	internal sealed class EvsNetworkPortDataEvent:EvsPortEvent, IEvsNetworkPortDataEvent
	{
		/// <summary>
		/// Declared with new, so this field hides any inherited member named status. getStatus
		/// returns this field.
		/// </summary>
		private new EEvsIOException status;
		private int bytesTransferred;
		private System.Object obj;

		private EvsNetworkPortDataEvent(int type, EvsPort port, EvsDispatcher dispatcher,
		                                byte priority, System.Object obj, IEvsPortEventHandler portEventHandler, System.Object data)
			:base(0, type, port, dispatcher, priority, portEventHandler, data)
		{
			this.obj = obj;
		}

		internal static EvsNetworkPortDataEvent create(int type, EvsPort port,
		                                               EvsDispatcher dispatcher, byte priority, System.Object obj,
		                                               IEvsPortEventHandler portEventHandler, System.Object data)
		{
			return new EvsNetworkPortDataEvent(type, port, dispatcher, priority, obj, portEventHandler, data);
		}

		internal void  setStatus(EEvsIOException status)
		{
			this.status = status;
		}

		internal void  setBytesTransferred(int bytesTransferred)
		{
			this.bytesTransferred = bytesTransferred;
		}

		public EEvsIOException getStatus()
		{
			return status;
		}

		public int getBytesTransferred()
		{
			return bytesTransferred;
		}

		public System.Object getDataObject()
		{
			return obj;
		}
	}
}
