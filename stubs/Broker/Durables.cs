// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): durable subscriptions.
using System;
using System.Collections.Generic;
using System.Linq;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;

namespace Welrano.Broker
{
	/// <summary>Durable subscriptions, keyed by the user of their connection and the appId of their channel
	/// (&lt;user&gt;.$DURABLE$&lt;clientID&gt;$&lt;name&gt;, as in the channel's directed address): each user has its own.
	/// They outlive their channel: persistent messages published while none is attached wait for the next one.
	/// Deliveries are guaranteed and kept until acknowledged; unacknowledged ones come again, redelivered.</summary>
	internal sealed class Durables
	{
		private const string APPID_PREFIX = "$DURABLE$";

		private sealed class Durable
		{
			internal string topic, selector;
			internal int[] vector;
			internal bool selectorAtBroker, enforceOrder;
			internal int flowToDisk;
			internal Channel channel;
			internal long lastTracking;
			internal readonly LinkedList<IMgram> stored = new LinkedList<IMgram>();
			internal readonly SortedDictionary<long, IMgram> unacked = new SortedDictionary<long, IMgram>();
		}

		private readonly Dictionary<string, Durable> m_durables = new Dictionary<string, Durable>();
		/// <summary>The key (user and appId) of each durable channel.</summary>
		private readonly Dictionary<Channel, string> m_appIds = new Dictionary<Channel, string>();

		/// <summary>A channel that a user opens under a durable appId takes over the user's subscription and stored messages.</summary>
		internal void attach(Channel channel, string user, string appId)
		{
			if (!appId.StartsWith(APPID_PREFIX))
				return;
			appId = user + "." + appId;
			lock (this)
			{
				m_appIds[channel] = appId;
				Durable d;
				if (m_durables.TryGetValue(appId, out d))
				{
					d.channel = channel;
					while (d.stored.Count > 0)
					{
						deliver(d, d.stored.First.Value);
						d.stored.RemoveFirst();
					}
				}
			}
		}

		private Durable find(Channel channel)
		{
			string appId;
			Durable d;
			return m_appIds.TryGetValue(channel, out appId) && m_durables.TryGetValue(appId, out d) ? d : null;
		}

		/// <summary>getSubscriptionsInfo: the channel's durable subscription as it was made, or none.</summary>
		internal void getInfo(Channel channel, ISonicDataOutput output)
		{
			lock (this)
			{
				Durable d = find(channel);
				output.WriteInt(d == null ? 0 : 1);
				if (d == null)
					return;
				output.WriteUTF(d.topic);
				output.WriteBoolean(true);
				output.WriteLong(-1);
				output.WriteBoolean(true);
				output.WriteInt(7);
				output.WriteBoolean(true);
				output.WriteUTF(d.selector);
				output.WriteBoolean(d.selectorAtBroker);
				output.WriteBoolean(false);
				output.WriteBoolean(d.enforceOrder);
				output.WriteInt(d.flowToDisk);
			}
		}

		/// <summary>subscribe on a durable channel (the rest of the body follows the topic); null on other
		/// channels. The same topic keeps the stored messages.</summary>
		internal int? subscribe(Channel channel, string topic, ISonicDataInput input)
		{
			int[] vector;
			lock (this)
			{
				string appId;
				if (!m_appIds.TryGetValue(channel, out appId))
					return null;
				try
				{
					vector = SubjectUtil.computeMatchVector(topic, true);
				}
				catch (Exception)
				{
					return -1;
				}
				Durable d;
				if (!m_durables.TryGetValue(appId, out d) || d.topic != topic)
					m_durables[appId] = d = new Durable { topic = topic, vector = vector };
				input.ReadBoolean();
				input.ReadInt64();
				input.ReadBoolean();
				input.ReadInt32();
				d.selector = input.ReadUTF();
				d.selectorAtBroker = input.ReadBoolean();
				d.enforceOrder = input.ReadBoolean();
				d.flowToDisk = input.ReadInt32();
				d.channel = channel;
				return 0;
			}
		}

		/// <summary>unsubscribe on a durable channel ends the subscription; false on other channels.</summary>
		internal bool unsubscribe(Channel channel)
		{
			lock (this)
			{
				string appId;
				if (!m_appIds.TryGetValue(channel, out appId))
					return false;
				m_durables.Remove(appId);
				return true;
			}
		}

		internal bool isDurable(Channel channel)
		{
			lock (this)
				return m_appIds.ContainsKey(channel);
		}

		/// <summary>An ack on a durable channel consumes its delivery.</summary>
		internal void ack(Channel channel, long tracking)
		{
			lock (this)
				find(channel)?.unacked.Remove(tracking);
		}

		/// <summary>Channels going away: their unacknowledged deliveries go back to the front of the store.</summary>
		internal void detach(Func<Channel, bool> which)
		{
			lock (this)
			{
				foreach (Channel channel in m_appIds.Keys.Where(which).ToList())
				{
					Durable d = find(channel);
					m_appIds.Remove(channel);
					if (d == null || d.channel != channel)
						continue;
					d.channel = null;
					foreach (IMgram mgram in d.unacked.Values.Reverse())
					{
						mgram.setSuccessor(true);
						d.stored.AddFirst(mgram);
					}
					d.unacked.Clear();
				}
			}
		}

		/// <summary>A message published to the topic (match vector): delivered to attached subscriptions,
		/// stored for the others when persistent.</summary>
		internal void publish(IMgram mgram, int[] topic)
		{
			lock (this)
			{
				foreach (Durable d in m_durables.Values.Where(x => SubjectUtil.isSubset(topic, x.vector) && (!x.selectorAtBroker || Selectors.matches(Selectors.create(x.selector), mgram))))
				{
					if (d.channel != null)
						deliver(d, mgram);
					else if (mgram.isJMSPersistent())
						d.stored.AddLast(mgram);
				}
			}
		}

		private void deliver(Durable d, IMgram mgram)
		{
			IMgram delivery = (IMgram) mgram.Clone();
			delivery.setGuarenteed(++d.lastTracking);
			d.unacked[d.lastTracking] = delivery;
			try
			{
				d.channel.deliver(delivery);
			}
			catch (Exception)
			{
				// the subscriber's connection is going away; its reader gives the message back
			}
		}
	}
}
