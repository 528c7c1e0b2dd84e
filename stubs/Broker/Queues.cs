// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): queues and their receivers.
using System.Collections.Generic;
using System.Linq;
using Welrano.Client.Jms.Impl.Parser;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;

namespace Welrano.Broker
{
	/// <summary>The queues (created on first use; temporary ones belong to a connection) and their receiver
	/// channels: credit from QUEUE_GET, deliveries tracked until acknowledged, each message to one receiver.</summary>
	internal sealed class Queues
	{
		private const short GET_NO_WAIT = 2;

		private sealed class Queue
		{
			internal readonly LinkedList<IMgram> messages = new LinkedList<IMgram>();
			internal readonly List<Receiver> receivers = new List<Receiver>();
			internal BrokerConnection owner;
		}

		private sealed class Receiver
		{
			internal Channel channel;
			internal Queue queue;
			internal string notifyPrefix;
			internal int credit;
			internal IMessageSelector selector;
			internal readonly SortedDictionary<long, IMgram> unacked = new SortedDictionary<long, IMgram>();
		}

		private readonly Dictionary<string, Queue> m_queues = new Dictionary<string, Queue>();
		private readonly Dictionary<Channel, Receiver> m_receivers = new Dictionary<Channel, Receiver>();
		private long m_lastTracking;

		private Queue getQueue(string name)
		{
			Queue queue;
			if (!m_queues.TryGetValue(name, out queue))
				m_queues[name] = queue = new Queue();
			return queue;
		}

		/// <summary>openSender, openReceiver, setTempQueue, delTempQueue: the body starts with the queue
		/// name; uidAppId is "&lt;uid&gt;.&lt;appid&gt;" of the request's channel.</summary>
		internal void admin(string op, Channel channel, string uidAppId, string name)
		{
			lock (this)
			{
				if (op == "delTempQueue")
				{
					deleteQueue(name);
					return;
				}
				Queue queue = getQueue(name);
				if (op == "setTempQueue")
					queue.owner = channel.getConnection();
				else if (op == "openReceiver")
				{
					// the client asks for messages (QUEUE_GET) only while started, also when it opens the receiver later
					channel.setStarted(true);
					removeChannel(channel);
					Receiver r = new Receiver { channel = channel, queue = queue, notifyPrefix = "$QSYS.client." + uidAppId + "." };
					m_receivers[channel] = r;
					queue.receivers.Add(r);
				}
			}
		}

		/// <summary>The receiver on this channel takes only the messages its selector matches.</summary>
		internal void setSelector(Channel channel, IMessageSelector selector)
		{
			lock (this)
				m_receivers[channel].selector = selector;
		}

		/// <summary>A queue send (subject $Q.&lt;queue&gt;).</summary>
		internal void send(IMgram mgram)
		{
			lock (this)
			{
				Queue queue = getQueue(mgram.getSubject().Substring(3));
				queue.messages.AddLast(mgram);
				dispatch(queue);
			}
		}

		/// <summary>The messages waiting on a queue, for browsing.</summary>
		internal IMgram[] getMessages(string name)
		{
			lock (this)
				return getQueue(name).messages.ToArray();
		}

		/// <summary>QUEUE_GET: body short kind, int count. Receive adds credit; receive-no-wait delivers
		/// what there is now and answers queueNotEmpty or queueEmpty.</summary>
		internal void get(Channel channel, IMgram mgram)
		{
			ISonicDataInput input = mgram.getPayloadInputStreamHandle();
			short kind = input.ReadInt16();
			int count = input.ReadInt32();
			lock (this)
			{
				Receiver r;
				if (!m_receivers.TryGetValue(channel, out r))
					return;
				if (kind != GET_NO_WAIT)
				{
					r.credit += count;
					dispatch(r.queue);
					return;
				}
				List<IMgram> matching = r.queue.messages.Where(m => Selectors.matches(r.selector, m)).Take(count).ToList();
				foreach (IMgram m in matching)
				{
					deliver(r, m);
					r.queue.messages.Remove(m);
				}
				bool any = matching.Count > 0;
				Mgram notice = new Mgram(true);
				notice.setType(MgramConstants.NORMAL_TYPE);
				notice.setSubject(r.notifyPrefix + (any ? "queueNotEmpty" : "queueEmpty"));
				channel.deliver(notice);
			}
		}

		/// <summary>The delivery of this tracking is consumed (acks in a list name the session's channel).</summary>
		internal void ack(long tracking)
		{
			lock (this)
				m_receivers.Values.Any(r => r.unacked.Remove(tracking));
		}

		/// <summary>A receiver channel closes: its unacknowledged messages go back to the front of the queue.</summary>
		internal void removeChannel(Channel channel)
		{
			lock (this)
			{
				Receiver r;
				if (!m_receivers.Remove(channel, out r))
					return;
				r.queue.receivers.Remove(r);
				foreach (IMgram mgram in r.unacked.Values.Reverse())
				{
					mgram.setSuccessor(true);
					r.queue.messages.AddFirst(mgram);
				}
				dispatch(r.queue);
			}
		}

		internal void removeConnection(BrokerConnection connection)
		{
			lock (this)
			{
				foreach (Channel channel in m_receivers.Keys.Where(c => c.getConnection() == connection).ToList())
					removeChannel(channel);
				foreach (string name in m_queues.Where(q => q.Value.owner == connection).Select(q => q.Key).ToList())
					deleteQueue(name);
			}
		}

		private void deleteQueue(string name)
		{
			Queue queue;
			if (!m_queues.Remove(name, out queue))
				return;
			foreach (Receiver r in queue.receivers)
				m_receivers.Remove(r.channel);
		}

		/// <summary>Hands each of the queue's messages to the first receiver in turn with credit whose selector matches it.</summary>
		private void dispatch(Queue queue)
		{
			foreach (IMgram mgram in queue.messages.ToList())
			{
				Receiver r = queue.receivers.FirstOrDefault(x => x.credit > 0 && Selectors.matches(x.selector, mgram));
				if (r == null)
					continue;
				queue.receivers.Remove(r);
				queue.receivers.Add(r);
				r.credit--;
				deliver(r, mgram);
				queue.messages.Remove(mgram);
			}
		}

		/// <summary>A copy of the message on the receiver's channel, guaranteed with the broker's next tracking.</summary>
		private void deliver(Receiver r, IMgram mgram)
		{
			IMgram delivery = (IMgram) mgram.Clone();
			delivery.setGuarenteed(++m_lastTracking);
			r.unacked[m_lastTracking] = mgram;
			try
			{
				r.channel.deliver(delivery);
			}
			catch (System.Exception)
			{
				// the receiver's connection is going away; its reader gives the message back
			}
		}
	}
}
