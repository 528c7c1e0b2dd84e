// A stand-in for the Welrano broker, which no registry serves. It speaks the client's wire protocol
// (handshake, the admin requests of connections, sessions and topic subscribers, topic publish and
// subscribe, queues and temporary queues, transactions) with the client library's own mgram classes,
// keeps its state in memory and listens on 127.0.0.1 only, and for TLS and HTTP tunnelling on two more
// ports (default: the next two).
// Usage: dotnet run --project stubs/Broker -- [port] [-ssl port] [-http port]   (default 2506)
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Welrano.Broker
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			int port = args.Length > 0 && !args[0].StartsWith("-") ? int.Parse(args[0]) : 2506;
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Router router = new Router();
			Queues queues = new Queues();
			TlsListener.start(option(args, "-ssl", port + 1), router, queues);
			HttpTunnel.start(option(args, "-http", port + 2), router, queues);
			Console.WriteLine("Welrano stand-in broker listening on 127.0.0.1:" + port);
			while (true)
			{
				BrokerConnection connection = new BrokerConnection(listener.AcceptTcpClient(), router, queues);
				new Thread(connection.run) { IsBackground = true }.Start();
			}
		}

		private static int option(string[] args, string name, int value)
		{
			int i = Array.IndexOf(args, name);
			return i >= 0 ? int.Parse(args[i + 1]) : value;
		}
	}
}
