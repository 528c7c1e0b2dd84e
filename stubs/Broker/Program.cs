// A stand-in for the Welrano broker, which no registry serves. It speaks the client's wire protocol
// (handshake, the admin requests of connections, sessions and topic subscribers, topic publish and
// subscribe, queues and temporary queues) with the client library's own mgram classes, keeps its state
// in memory and listens on 127.0.0.1 only. Usage: dotnet run --project stubs/Broker -- [port]   (default 2506)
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
			int port = args.Length > 0 ? int.Parse(args[0]) : 2506;
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("Welrano stand-in broker listening on 127.0.0.1:" + port);
			Router router = new Router();
			Queues queues = new Queues();
			while (true)
			{
				BrokerConnection connection = new BrokerConnection(listener.AcceptTcpClient(), router, queues);
				new Thread(connection.run) { IsBackground = true }.Start();
			}
		}
	}
}
