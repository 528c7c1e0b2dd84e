// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): queue browsers.
using System.Collections.Generic;
using Welrano.Client.Jms.Impl.Parser;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;

namespace Welrano.Broker
{
	/// <summary>The queue browsers of one connection: each QUEUE_GET (kind 3) gets copies of queued messages
	/// its selector matches and it has not seen yet, then the endOfBrowse notice once it has seen them all; the queue keeps them.</summary>
	internal sealed class Browsers
	{
		private sealed class Browser
		{
			internal string queue;
			internal string endOfBrowse;
			internal IMessageSelector selector;
			internal readonly HashSet<IMgram> seen = new HashSet<IMgram>();
		}

		private readonly Queues m_queues;
		private readonly Dictionary<Channel, Browser> m_browsers = new Dictionary<Channel, Browser>();

		internal Browsers(Queues queues)
		{
			m_queues = queues;
		}

		/// <summary>openBrowser and closeBrowser: uidAppId is "&lt;uid&gt;.&lt;appid&gt;" of the browser's channel;
		/// the browser sees only the queued messages its selector (null for none) matches.</summary>
		internal void admin(string op, Channel channel, string uidAppId, string queue, IMessageSelector selector)
		{
			lock (m_browsers)
			{
				m_browsers.Remove(channel);
				if (op == "openBrowser")
					m_browsers[channel] = new Browser { queue = queue, selector = selector, endOfBrowse = "$QSYS.client." + uidAppId + ".endOfBrowse" };
			}
		}

		/// <summary>A QUEUE_GET of a browser channel (false for other channels).</summary>
		internal bool get(Channel channel, IMgram mgram)
		{
			Browser b;
			lock (m_browsers)
				if (!m_browsers.TryGetValue(channel, out b))
					return false;
			ISonicDataInput input = mgram.getPayloadInputStreamHandle();
			input.ReadInt16();
			int count = input.ReadInt32();
			IMgram[] messages = m_queues.getMessages(b.queue);
			bool more = false;
			foreach (IMgram message in messages)
			{
				if (b.seen.Contains(message) || !Selectors.matches(b.selector, message))
					continue;
				if (count-- <= 0)
				{
					more = true;
					break;
				}
				b.seen.Add(message);
				IMgram copy = (IMgram) message.Clone();
				copy.setReliable();
				channel.deliver(copy);
			}
			if (!more)
			{
				Mgram notice = new Mgram(true);
				notice.setType(MgramConstants.NORMAL_TYPE);
				notice.setSubject(b.endOfBrowse);
				channel.deliver(notice);
			}
			return true;
		}
	}
}
