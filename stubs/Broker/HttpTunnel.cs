// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): the HTTP tunnelling listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Welrano.Broker
{
	/// <summary>One http:// connection, the stream its BrokerConnection reads and writes. The client's POSTs
	/// (keep-alive, Content-Length bodies): /SC/New opens it (answer: ConnectionId, WelranoPingInterval) or,
	/// with WELRANO_CLIENT_PING, is a ping; /SC/Exist carries client bytes; /SC/ReqData waits for broker
	/// bytes (answer: SequenceNumber, the bytes); /SC/Close ends it.</summary>
	internal sealed class HttpTunnel : Stream
	{
		private const string PING_INTERVAL = "60000";
		private static readonly Dictionary<int, HttpTunnel> s_tunnels = new Dictionary<int, HttpTunnel>();
		private static int s_lastId;

		private readonly List<byte> m_in = new List<byte>();
		private readonly List<byte> m_out = new List<byte>();
		private bool m_closed;
		private bool m_ending;

		internal static void start(int port, Router router, Queues queues)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("HTTP tunnelling on 127.0.0.1:" + ((IPEndPoint) listener.LocalEndpoint).Port);
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					new Thread(() => serve(client, router, queues)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>Answers the requests of one HTTP connection until the client closes it, or closes it when
		/// a tunnel is gone.</summary>
		private static void serve(TcpClient client, Router router, Queues queues)
		{
			using (client)
			{
				NetworkStream stream = client.GetStream();
				Stream input = new BufferedStream(stream);
				try
				{
					string line;
					while ((line = readLine(input)) != null)
					{
						Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						for (string h; !string.IsNullOrEmpty(h = readLine(input)); )
							headers[h.Substring(0, h.IndexOf(':'))] = h.Substring(h.IndexOf(':') + 1).Trim();
						byte[] body = new byte[int.Parse(headers["Content-Length"])];
						input.ReadExactly(body);
						string uri = line.Split(' ')[1];
						string answer = "";
						byte[] data = new byte[0];
						if (uri.EndsWith("/SC/New") && !headers.ContainsKey("WELRANO_CLIENT_PING"))
							answer = "ConnectionId: " + open(router, queues) + "\r\nWelranoPingInterval: " + PING_INTERVAL + "\r\n";
						else if (uri.EndsWith("/SC/Exist"))
							get(headers).put(body);
						else if (uri.EndsWith("/SC/ReqData"))
						{
							if ((data = get(headers).take()).Length == 0)
								return;
							answer = "SequenceNumber: " + headers["SequenceNumber"] + "\r\n";
						}
						else if (uri.EndsWith("/SC/Close"))
							get(headers).Close();
						byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + answer + "Content-Length: " + data.Length + "\r\n\r\n");
						MemoryStream response = new MemoryStream();
						response.Write(head);
						response.Write(data);
						stream.Write(response.GetBuffer(), 0, (int) response.Length);
					}
				}
				catch (Exception e) when (e is IOException || e is KeyNotFoundException)
				{
				}
			}
		}

		private static string readLine(Stream input)
		{
			StringBuilder line = new StringBuilder();
			for (int c; (c = input.ReadByte()) != '\n'; )
			{
				if (c < 0)
					return null;
				if (c != '\r')
					line.Append((char) c);
			}
			return line.ToString();
		}

		private static int open(Router router, Queues queues)
		{
			HttpTunnel tunnel = new HttpTunnel();
			int id;
			lock (s_tunnels)
				s_tunnels[id = ++s_lastId] = tunnel;
			new Thread(new BrokerConnection(tunnel, router, queues, tunnel.shutdown).run) { IsBackground = true }.Start();
			return id;
		}

		private static HttpTunnel get(Dictionary<string, string> headers)
		{
			lock (s_tunnels)
				return s_tunnels[int.Parse(headers["ConnectionId"])];
		}

		private void put(byte[] data)
		{
			lock (this)
			{
				m_in.AddRange(data);
				Monitor.PulseAll(this);
			}
		}

		/// <summary>Waits for broker bytes; none once the tunnel is closed.</summary>
		private byte[] take()
		{
			lock (this)
			{
				while (m_out.Count == 0 && !m_closed)
					Monitor.Wait(this);
				byte[] data = m_out.ToArray();
				m_out.Clear();
				if (m_ending)
					end();
				return data;
			}
		}

		/// <summary>The broker stops sending: the tunnel ends once its last bytes are taken (the client
		/// process may end before it sends /SC/Close).</summary>
		private void shutdown()
		{
			lock (this)
			{
				m_ending = true;
				if (m_out.Count == 0)
					end();
			}
		}

		private void end()
		{
			m_closed = true;
			Monitor.PulseAll(this);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			lock (this)
			{
				while (m_in.Count == 0 && !m_closed)
					Monitor.Wait(this);
				int n = Math.Min(count, m_in.Count);
				m_in.CopyTo(0, buffer, offset, n);
				m_in.RemoveRange(0, n);
				return n;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			lock (this)
			{
				if (m_closed)
					throw new IOException("tunnel closed");
				m_out.AddRange(new ArraySegment<byte>(buffer, offset, count));
				Monitor.PulseAll(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			lock (this)
				end();
			lock (s_tunnels)
				foreach (KeyValuePair<int, HttpTunnel> t in s_tunnels)
					if (t.Value == this)
					{
						s_tunnels.Remove(t.Key);
						break;
					}
		}

		public override bool CanRead { get { return true; } }
		public override bool CanWrite { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() {}
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
