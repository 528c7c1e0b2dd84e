// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): one client connection: handshake, admin requests, mgram dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;
using Welrano.Client.Util;

namespace Welrano.Broker
{
	/// <summary>One client connection: a reader thread that answers the handshake, the admin requests
	/// ($ISYS.admin.&lt;uid&gt;.&lt;appid&gt;.&lt;op&gt;) and hands publishes to the router.</summary>
	internal sealed class BrokerConnection
	{
		private const string NODE_NAME = "Broker1";
		private const long BROKER_ID = 1;
		private const byte SESSION_VERSION = 27;
		private const int FSN_STANDALONE = 1;
		private const byte HELLO_SUBTYPE = 1;
		private const byte CLIENT_ID_SUBTYPE = 3;
		private const byte SUCCESS_SUBTYPE = 7;
		private const int HELLO_RESUME = 4;
		private const int ERR_NOT_RESUMABLE = -39;
		private const int INFO_STATE_DISCARDED = 126;
		private const string ADMIN_PREFIX = "$ISYS.admin.";

		private static int s_lastSocketId;
		private static long s_lastClientId;
		private static long s_lastConnectionId;

		private readonly Stream m_out;
		private readonly Action m_shutdown;
		private readonly Stream m_in;
		private readonly MgramCreator m_creator = new MgramCreator();
		private readonly Router m_router;
		private readonly Transactions m_transactions;
		private readonly Queues m_queues;
		private readonly Browsers m_browsers;
		private readonly GlobalTransactions m_globalTransactions;
		private readonly Dictionary<int, Channel> m_channels = new Dictionary<int, Channel>();
		private readonly int m_socketId = Interlocked.Increment(ref s_lastSocketId);
		private readonly long m_clientId = Interlocked.Increment(ref s_lastClientId);
		private string m_user;

		internal BrokerConnection(TcpClient client, Router router, Queues queues)
			: this(client.GetStream(), router, queues, () => client.Client.Shutdown(SocketShutdown.Send))
		{
			client.NoDelay = true;
		}

		/// <summary>A connection over any stream (TLS, HTTP tunnel); shutdown stops the sending side.</summary>
		internal BrokerConnection(Stream stream, Router router, Queues queues, Action shutdown)
		{
			m_out = stream;
			m_shutdown = shutdown;
			m_in = new BufferedStream(m_out);
			m_router = router;
			m_transactions = new Transactions(router, queues);
			m_queues = queues;
			m_browsers = new Browsers(queues);
			m_globalTransactions = new GlobalTransactions(m_transactions);
			Hashtable properties = new Hashtable();
			properties[MgramConstants.TTE_TTL_CONVERT] = true;
			m_creator.initializeConverter(properties);
		}

		internal void run()
		{
			string reason = "";
			try
			{
				while (true)
					handleMgram(m_creator.createMgram(m_in));
			}
			catch (Exception e)
			{
				if (!(e is IOException || e is EndOfStreamException || e is ObjectDisposedException))
					reason = ": " + e;
			}
			m_router.removeConnection(this);
			m_queues.removeConnection(this);
			m_out.Close();
			if (m_user != null)
				Console.WriteLine("connection " + m_socketId + " closed, user " + m_user + reason);
		}

		internal void write(IMgram mgram, int channel)
		{
			MemoryStream os = new MemoryStream();
			lock (mgram)
				m_creator.deliver(mgram, channel, os);
			lock (m_out)
				m_out.Write(os.GetBuffer(), 0, (int) os.Length);
		}

		private void handleMgram(IMgram mgram)
		{
			switch (mgram.getType())
			{
				case MgramConstants.VERSION_TYPE:
					write(MgramCreator.buildVersionMgram(0, Mgram.CURR_VERSION, SESSION_VERSION), 0);
					break;
				case MgramConstants.CONNECT_TYPE:
					handleConnect(mgram);
					break;
				case MgramConstants.PING_TYPE:
					if (mgram.isRequest())
						write(MgramCreator.buildPingReply(mgram), mgram.getChannel());
					break;
				case MgramConstants.NORMAL_TYPE:
					string subject = mgram.getSubject();
					if (subject.StartsWith(ADMIN_PREFIX))
						handleAdmin(mgram, subject.Substring(subject.LastIndexOf('.') + 1));
					else
					{
						m_router.publish(mgram);
						if (mgram.isGuarenteed())
							write(MgramCreator.buildAck(mgram.getGuarenteedTrackingNum(), m_clientId, 0, mgram.getChannel()), mgram.getChannel());
					}
					break;
				case MgramConstants.MGRAM_TXN_REQUEST:
					write(m_transactions.request(mgram), mgram.getChannel());
					break;
				case MgramConstants.EXTENDED_TXN_REQUEST_TYPE:
					write(m_globalTransactions.request(mgram), mgram.getChannel());
					break;
				case MgramConstants.MGRAM_BATCH:
					m_transactions.batch(mgram);
					if (mgram.isGuarenteed())
						write(MgramCreator.buildAck(mgram.getGuarenteedTrackingNum(), m_clientId, 0, mgram.getChannel()), mgram.getChannel());
					break;
				case MgramConstants.QUEUE_NORMAL_TYPE:
					m_queues.send(mgram);
					write(MgramCreator.buildAck(mgram.getGuarenteedTrackingNum(), m_clientId, 0, mgram.getChannel()), mgram.getChannel());
					break;
				case MgramConstants.QUEUE_GET_TYPE:
					if (!m_browsers.get(getChannel(mgram.getChannel()), mgram))
						m_queues.get(getChannel(mgram.getChannel()), mgram);
					break;
				case MgramConstants.ACK_TYPE:
				case MgramConstants.QUEUE_ACK_TYPE:
				case MgramConstants.ACK_LIST_TYPE:
					handleAck(mgram);
					break;
				case MgramConstants.DISCONNECT_TYPE:
					handleDisconnect(mgram.getChannel());
					break;
			}
		}

		/// <summary>Client hello: failover status "standalone"; a hello that asks to resume a connection is
		/// refused (this broker is not fault tolerant). Client id: SUCCESS (security off), then the ping the
		/// client waits for.</summary>
		private void handleConnect(IMgram mgram)
		{
			byte[] body = mgram.getRawBody();
			if (body[0] == HELLO_SUBTYPE && body.Length > 3 && (body[3] & HELLO_RESUME) != 0)
				write(MgramCreator.buildErrorMgram(ERR_NOT_RESUMABLE, INFO_STATE_DISCARDED, null, 0), 0);
			else if (body[0] == HELLO_SUBTYPE)
				write(m_creator.buildFailoverStatusNotification(FSN_STANDALONE, null, null), 0);
			else if (body[0] == CLIENT_ID_SUBTYPE)
			{
				MemoryStream input = new MemoryStream(body, 1, mgram.getBodyLength() - 1);
				m_user = StreamUtil.readUTF(input);
				string appId = StreamUtil.readUTF(input);
				Console.WriteLine("connection " + m_socketId + " opened, user " + m_user);
				write(MgramCreator.buildConnectMgram(buildSuccessBody(appId), 0), 0);
				write(MgramCreator.buildPingRequest(new byte[8], 0), 0);
			}
		}

		/// <summary>SUCCESS body in stream format (2-byte UTF lengths): subtype, key bits, broker and
		/// collective name, socket id, client security context, broker connect parameters.</summary>
		private byte[] buildSuccessBody(string appId)
		{
			MemoryStream os = new MemoryStream();
			StreamUtil.writeByte(SUCCESS_SUBTYPE, os);
			StreamUtil.writeInt(0, os);
			StreamUtil.writeUTF(NODE_NAME, os);
			StreamUtil.writeUTF("", os);
			StreamUtil.writeLong(m_socketId, os);
			StreamUtil.writeUTF(m_user, os);
			StreamUtil.writeUTF(appId, os);
			StreamUtil.writeLong(m_clientId, os);
			byte[] addr = getDirectedAddr(appId);
			StreamUtil.writeShort((short) addr.Length, os);
			os.Write(addr, 0, addr.Length);
			StreamUtil.writeUTF(getDirectedAddrString(appId), os);
			StreamUtil.writeLong(m_clientId, os);
			os.Write(new byte[3], 0, 3); // anonymous, security, QoP security: all false
			StreamUtil.writeShort(0, os);
			StreamUtil.writeLong(0, os);
			StreamUtil.writeBoolean(false, os);
			return os.ToArray();
		}

		/// <summary>Reply-to prefix of a channel: the match vector of this subject (level 2 is "reply").</summary>
		private byte[] getDirectedAddr(string appId)
		{
			return SubjectUtil.IntToByte(SubjectUtil.computeMatchVector(getDirectedAddrString(appId)));
		}

		private string getDirectedAddrString(string appId)
		{
			return "$ISYS.client.reply." + m_user + "." + appId + "." + NODE_NAME;
		}

		/// <summary>Answers an admin request on its channel; the reply's destination is the request's
		/// reply-to address, whose last 4 bytes are the client's reply tracking.</summary>
		private void handleAdmin(IMgram request, string op)
		{
			int id = request.getChannel();
			IMgram reply = new Mgram(true);
			reply.setType(MgramConstants.NORMAL_TYPE);
			reply.setReply(request);
			reply.setPriority((byte) request.getReplyPriority());
			ISonicDataInput input = request.getPayloadInputStreamHandle();
			ISonicDataOutput output = reply.getPayloadOutputStreamHandle();
			switch (op)
			{
				case "getRoutingNodeName":
					output.WriteByte(1);
					output.WriteInt(NODE_NAME.Length);
					output.WriteBytes(NODE_NAME);
					break;
				case "tunnelingChannel":
					openChannel(input, output);
					break;
				case "subscribe":
					string pattern = input.ReadUTF();
					output.WriteInt(m_router.durables.subscribe(getChannel(id), pattern, input) ?? m_router.subscribe(getChannel(id), pattern, Selectors.readSubscription(input)));
					break;
				case "unsubscribe":
					input.ReadInt32();
					pattern = input.ReadUTF();
					if (!m_router.durables.unsubscribe(getChannel(id)))
						m_router.unsubscribe(getChannel(id), pattern);
					output.WriteInt(0);
					break;
				case "getSubscriptionsInfo":
					m_router.durables.getInfo(getChannel(id), output);
					break;
				case "getConnectionID":
					output.WriteLong(BROKER_ID);
					output.WriteLong(Interlocked.Increment(ref s_lastConnectionId));
					break;
				case "startDelivery":
				case "stopDelivery":
					break;
				case "openSender":
				case "openReceiver":
				case "setTempQueue":
				case "delTempQueue":
					string subject = request.getSubject();
					m_queues.admin(op, getChannel(id), subject.Substring(ADMIN_PREFIX.Length, subject.LastIndexOf('.') - ADMIN_PREFIX.Length), input.ReadUTF());
					if (op == "openReceiver")
						m_queues.setSelector(getChannel(id), Selectors.create(input.ReadUTF()));
					output.WriteBoolean(true);
					break;
				case "getPreparedGlobalTransactions":
					m_globalTransactions.writePrepared(output);
					break;
				case "openBrowser":
				case "closeBrowser":
					subject = request.getSubject();
					try
					{
						m_browsers.admin(op, getChannel(id), subject.Substring(ADMIN_PREFIX.Length, subject.LastIndexOf('.') - ADMIN_PREFIX.Length), input.ReadUTF(),
							op == "openBrowser" ? Selectors.create(input.ReadUTF()) : null);
						output.WriteBoolean(true);
					}
					catch (Welrano.Jms.InvalidSelectorException e)
					{
						// false, the parser's message and 1: the client throws InvalidSelectorException
						output.WriteBoolean(false);
						output.WriteUTF(e.Message);
						output.WriteInt(1);
					}
					break;
				default:
					Console.WriteLine("connection " + m_socketId + ": " + op + " is not served, empty reply");
					break;
			}
			write(reply, id);
			if (op == "startDelivery" || op == "stopDelivery")
				getChannel(id).setStarted(op == "startDelivery");
		}

		/// <summary>tunnelingChannel: opens channel &lt;channelId&gt; and returns its client security context
		/// in payload format (4-byte UTF lengths).</summary>
		private void openChannel(ISonicDataInput input, ISonicDataOutput output)
		{
			input.ReadInt64();
			string uid = input.ReadUTF();
			string appId = input.ReadUTF();
			int id = input.ReadInt32();
			closeChannel(id);
			m_router.durables.attach(getChannel(id), m_user, appId);
			byte[] addr = getDirectedAddr(appId);
			output.WriteBoolean(true);
			output.WriteUTF(uid);
			output.WriteUTF(appId);
			output.WriteLong(Interlocked.Increment(ref s_lastClientId));
			output.WriteShort((short) addr.Length);
			output.Write(addr);
			output.WriteUTF(getDirectedAddrString(appId));
			output.WriteLong(m_clientId);
			output.WriteBoolean(false);
			output.WriteBoolean(false);
			output.WriteBoolean(false);
		}

		private Channel getChannel(int id)
		{
			lock (m_channels)
			{
				Channel channel;
				if (!m_channels.TryGetValue(id, out channel))
					m_channels[id] = channel = new Channel(this, id);
				return channel;
			}
		}

		private void closeChannel(int id)
		{
			lock (m_channels)
			{
				Channel channel;
				if (m_channels.Remove(id, out channel))
				{
					m_router.removeChannel(channel);
					m_queues.removeChannel(channel);
				}
			}
		}

		/// <summary>Queue acks (a QACK, an ACK or the ptp entries of an ACK_LIST) consume their deliveries;
		/// a guaranteed ack is acknowledged in turn (ack-ack).</summary>
		private void handleAck(IMgram mgram)
		{
			Channel channel = getChannel(mgram.getChannel());
			bool durable = m_router.durables.isDurable(channel);
			IList acks = mgram.getType() != MgramConstants.ACK_LIST_TYPE ? new ArrayList { mgram }
				: durable ? mgram.getAckListHandle().getPubSubList() : mgram.getAckListHandle().getPtpList();
			foreach (IMgram ack in acks ?? new ArrayList())
			{
				if (durable)
					m_router.durables.ack(channel, ack.getAckHandle().getTrackingNumber());
				else
					m_queues.ack(ack.getAckHandle().getTrackingNumber());
			}
			if (mgram.isGuarenteed())
				write(MgramCreator.buildAck(mgram.getGuarenteedTrackingNum(), m_clientId, 0, mgram.getChannel()), mgram.getChannel());
		}

		/// <summary>Closes the channel and confirms with a DISCONNECT reply on it; after channel 0 the
		/// broker stops sending, and the client closes the socket.</summary>
		private void handleDisconnect(int id)
		{
			closeChannel(id);
			IMgram reply = new Mgram(true);
			reply.setType(MgramConstants.DISCONNECT_TYPE);
			reply.setRequestReplyType(Mgram.RRS_REPLY);
			reply.setPriority(MgramConstants.DISCONNECT_PRIORITY);
			write(reply, id);
			if (id == 0)
				m_shutdown();
		}
	}
}
