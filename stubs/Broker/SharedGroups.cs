// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): shared (group) subscriptions.
using System;
using System.Collections.Generic;
using System.Linq;
using Welrano.Client.Mgram.V26;

namespace Welrano.Broker
{
	/// <summary>Group subscriptions ([[group]]topic): each message published to the topic goes to one
	/// member of the group, in turn.</summary>
	internal sealed class SharedGroups
	{
		private sealed class Group
		{
			internal int[] vector;
			internal readonly List<Channel> members = new List<Channel>();
		}

		private readonly Dictionary<string, Group> m_groups = new Dictionary<string, Group>();

		internal static bool isGroup(string pattern)
		{
			return pattern.StartsWith(SubjectUtil.TOPIC_GROUP_OPEN_PREFIX);
		}

		/// <returns>0, or -1 (bad subject) if the topic does not parse.</returns>
		internal int subscribe(Channel channel, string pattern)
		{
			int[] vector;
			try
			{
				vector = SubjectUtil.computeMatchVector(SubjectUtil.getSubjectTopic(pattern), true);
			}
			catch (Exception)
			{
				return -1;
			}
			lock (this)
			{
				Group g;
				if (!m_groups.TryGetValue(pattern, out g))
					m_groups[pattern] = g = new Group { vector = vector };
				g.members.Remove(channel);
				g.members.Add(channel);
			}
			return 0;
		}

		internal void unsubscribe(Channel channel, string pattern)
		{
			lock (this)
			{
				Group g;
				if (m_groups.TryGetValue(pattern, out g))
					g.members.Remove(channel);
			}
		}

		internal void remove(Predicate<Channel> which)
		{
			lock (this)
			{
				foreach (Group g in m_groups.Values)
					g.members.RemoveAll(which);
			}
		}

		/// <summary>The member of each matching group whose turn it is.</summary>
		internal List<Channel> pick(int[] topic)
		{
			lock (this)
			{
				List<Channel> picked = new List<Channel>();
				foreach (Group g in m_groups.Values.Where(x => x.members.Count > 0 && SubjectUtil.isSubset(topic, x.vector)))
				{
					Channel member = g.members[0];
					g.members.RemoveAt(0);
					g.members.Add(member);
					picked.Add(member);
				}
				return picked;
			}
		}
	}
}
