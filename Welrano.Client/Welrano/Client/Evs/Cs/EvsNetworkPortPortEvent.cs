/*
 * A port event that hands its handler a network port along with an I/O status. create builds it
 * with neither value set; setStatus and setNetworkPort fill them in, and until then both getters
 * return null.
 */
using System;
namespace Welrano.Client.Evs.Cs
{
	internal sealed class EvsNetworkPortPortEvent:EvsPortEvent, IEvsNetworkPortPortEvent
	{
		private new EEvsIOException status;
		/// <summary>
		/// This is kept apart from the EvsPort given to the base constructor, and only
		/// setNetworkPort assigns it.
		/// </summary>
		private IEvsNetworkPort port;

		private EvsNetworkPortPortEvent(int type, EvsPort port, EvsDispatcher dispatcher,
		                                byte priority, IEvsPortEventHandler portEventHandler, System.Object data)
			:base(0, type, port, dispatcher, priority, portEventHandler, data)
		{
		}

		internal static EvsNetworkPortPortEvent create(int type, EvsPort port,
		                                               EvsDispatcher dispatcher, byte priority, IEvsPortEventHandler portEventHandler,
		                                               System.Object data)
		{
			return new EvsNetworkPortPortEvent(type, port, dispatcher, priority, portEventHandler, data);
		}

		internal void  setStatus(EEvsIOException status)
		{
			this.status = status;
		}

		internal void  setNetworkPort(IEvsNetworkPort port)
		{
			this.port = port;
		}

		public EEvsIOException getStatus()
		{
			return status;
		}

		public IEvsNetworkPort getNetworkPort()
		{
			return port;
		}
	}
}
