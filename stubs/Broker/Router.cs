// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): topic subscriptions and publishing.
using System;
using System.Collections.Generic;
using Welrano.Client.Jms.Impl.Parser;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;

namespace Welrano.Broker
{
	/// <summary>The subscription table: topic patterns (wildcards * and #) per subscriber channel; group and
	/// durable subscriptions are kept apart.</summary>
	internal sealed class Router
	{
		private sealed class Subscription
		{
			internal Channel channel;
			internal string pattern;
			internal int[] vector;
			internal IMessageSelector selector;
		}

		private readonly List<Subscription> m_subscriptions = new List<Subscription>();
		internal readonly Durables durables = new Durables();
		private readonly SharedGroups m_groups = new SharedGroups();

		/// <returns>0, or -1 (bad subject) if the pattern does not parse.</returns>
		internal int subscribe(Channel channel, string pattern, IMessageSelector selector = null)
		{
			if (SharedGroups.isGroup(pattern))
				return m_groups.subscribe(channel, pattern);
			int[] vector;
			try
			{
				vector = SubjectUtil.computeMatchVector(pattern, true);
			}
			catch (Exception)
			{
				return -1;
			}
			lock (m_subscriptions)
			{
				unsubscribe(channel, pattern);
				m_subscriptions.Add(new Subscription { channel = channel, pattern = pattern, vector = vector, selector = selector });
			}
			return 0;
		}

		internal void unsubscribe(Channel channel, string pattern)
		{
			m_groups.unsubscribe(channel, pattern);
			lock (m_subscriptions)
				m_subscriptions.RemoveAll(s => s.channel == channel && s.pattern == pattern);
		}

		internal void removeChannel(Channel channel)
		{
			durables.detach(c => c == channel);
			m_groups.remove(c => c == channel);
			lock (m_subscriptions)
				m_subscriptions.RemoveAll(s => s.channel == channel);
		}

		internal void removeConnection(BrokerConnection connection)
		{
			durables.detach(c => c.getConnection() == connection);
			m_groups.remove(c => c.getConnection() == connection);
			lock (m_subscriptions)
				m_subscriptions.RemoveAll(s => s.channel.getConnection() == connection);
		}

		/// <summary>Delivers a published mgram once to every channel with a matching subscription, without
		/// guarantee (non-durable subscribers do not acknowledge such deliveries).</summary>
		internal void publish(IMgram mgram)
		{
			int[] topic = SubjectUtil.computeMatchVector(mgram.getSubject(), true);
			HashSet<Channel> targets = new HashSet<Channel>();
			lock (m_subscriptions)
			{
				foreach (Subscription s in m_subscriptions)
				{
					if (SubjectUtil.isSubset(topic, s.vector) && Selectors.matches(s.selector, mgram))
						targets.Add(s.channel);
				}
			}
			targets.UnionWith(m_groups.pick(topic));
			durables.publish(mgram, topic);
			if (targets.Count == 0)
				return;
			IMgram delivery = (IMgram) mgram.Clone();
			delivery.setReliable();
			foreach (Channel channel in targets)
			{
				try
				{
					channel.deliver(delivery);
				}
				catch (Exception)
				{
					// the subscriber's connection is going away; its reader cleans up
				}
			}
		}
	}
}
