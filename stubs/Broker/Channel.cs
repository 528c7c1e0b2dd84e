// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): a channel of a client connection.
using System.Collections.Generic;
using Welrano.Client.Mgram;

namespace Welrano.Broker
{
	/// <summary>A channel of a client connection: the connection itself (0), a session or a consumer.
	/// Deliveries wait in it until the client starts delivery on it.</summary>
	internal sealed class Channel
	{
		private readonly BrokerConnection m_connection;
		private readonly int m_id;
		private bool m_started;
		private readonly List<IMgram> m_pending = new List<IMgram>();

		internal Channel(BrokerConnection connection, int id)
		{
			m_connection = connection;
			m_id = id;
		}

		internal BrokerConnection getConnection()
		{
			return m_connection;
		}

		internal void deliver(IMgram mgram)
		{
			lock (this)
			{
				if (m_started)
					m_connection.write(mgram, m_id);
				else
					m_pending.Add(mgram);
			}
		}

		internal void setStarted(bool started)
		{
			lock (this)
			{
				m_started = started;
				if (!started)
					return;
				foreach (IMgram mgram in m_pending)
					m_connection.write(mgram, m_id);
				m_pending.Clear();
			}
		}
	}
}
