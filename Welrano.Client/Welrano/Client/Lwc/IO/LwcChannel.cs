/*
 * Represents one numbered channel on an LwcConnection. Outgoing mgrams are stamped with the
 * channel number and written to the connection. Incoming mgrams are passed to whatever handler
 * setMgramHandler last stored.
 */
using Welrano.Client.Sys;
using Welrano.Client.Mgram;

namespace Welrano.Client.Lwc.IO
{
	public class LwcChannel : LwcObject, ILwcChannel
	{
		private int channelId;
		private LwcConnection lwcConnection;
		private ILwcMgramHandler mgramHandler;

		internal LwcChannel(LwcConnection lwcConnection, int channelId)
		{
			this.channelId = channelId;
			this.lwcConnection = lwcConnection;
			this.trace.updateLevelFromConfigParam(SysConfigParams.PARAM_LWC_CHANNEL_TRACE_LEVEL);
			this.trace.updatePrefix("LWC Channel (" + lwcConnection.getId() + "[" + channelId + "])");
		}

		/// <summary>
		/// Without a handler, the incoming mgram is dropped and only a warning trace is written.
		/// </summary>
		internal void handleMgram(IMgram mgram)
		{
			if (mgramHandler != null)
			{
				mgramHandler.handleMgram(mgram, mgram.getChannel());
			}
			else
			{
				this.trace.writeln("No registered mgram handler. Discarding mgram...", SysConfig.TRACE_LEVEL_WARN);
			}
		}

		public void setMgramHandler(ILwcMgramHandler mgramHandler)
		{
			this.mgramHandler = mgramHandler;
		}

		public int getId()
		{
			return channelId;
		}

		public void write(IMgram mgram)
		{
			// The channel number is stamped before the mgram is handed to the shared connection.
			mgram.setChannel(channelId);
			lwcConnection.write(mgram);
		}
	}
}
