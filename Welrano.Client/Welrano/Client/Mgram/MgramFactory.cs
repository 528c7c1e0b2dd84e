/*
 * Single shared entry point for building outgoing mgrams and for getting a converter for the
 * broker's mgram version. getMgramFactory returns the one instance created when the type is
 * initialized; the private constructor blocks any other. Most builders pass their arguments
 * unchanged to static MgramCreator methods. createMgram and buildExtendedTxnRequest instead go
 * through the instance m_creator, which is shared by every caller of the factory.
 * getMgramConverter accepts only the current V26 version.
 */
using System.Collections;
using Welrano.Client.Mgram.V26;
using Welrano.Client.SonicSystem;
using Welrano.Client.Util;
using Welrano.Client.Xa;

namespace Welrano.Client.Mgram
{
	/// <summary>
	/// Builds the mgrams of the current version; the builders are those of V26.MgramCreator.
	/// </summary>
	public sealed class MgramFactory
	{
		/// <summary>
		/// Created once at type initialization; the private constructor keeps it the only instance.
		/// </summary>
		private static readonly MgramFactory s_factory = new MgramFactory();
		/// <summary>
		/// Instance creator used for calls that need MgramCreator instance members; this one object
		/// serves every caller.
		/// </summary>
		private readonly MgramCreator m_creator = new MgramCreator();

		private MgramFactory()
		{
		}

		public static MgramFactory getMgramFactory()
		{
			return s_factory;
		}

		/// <summary>A new converter (reader/writer of mgrams) for the mgram version the broker speaks.</summary>
		public static IMgramConverter getMgramConverter(byte version)
		{
			// Any other version, older or newer, throws EUnsupportedMgramException naming that
			// version.
			if (version != Mgram.V26.Mgram.CURR_VERSION)
				throw new EUnsupportedMgramException("mgram version " + version);
			// Each call returns a fresh creator rather than the shared m_creator, so converters
			// are separate objects.
			return new MgramCreator();
		}

		public IMgram createMgram(bool initialize)
		{
			return m_creator.createMgram(initialize);
		}

		/// <summary>The version mgram the client starts with: current version, post-V22 format, with the session version.</summary>
		public IMgram buildVersionMgram(int channel)
		{
			// The mgram version and the session version are fixed here; only the channel varies
			// from call to call.
			return MgramCreator.buildVersionMgram(channel, Mgram.V26.Mgram.CURR_VERSION, MgramConfig.SESSION_VER);
		}

		public IMgram buildConnectMgram(byte[] payload, int channel)
		{
			return MgramCreator.buildConnectMgram(payload, channel);
		}

		public IMgram buildPingRequest(byte[] payload, int channel)
		{
			return MgramCreator.buildPingRequest(payload, channel);
		}

		public IMgram buildPingReply(IMgram m)
		{
			return MgramCreator.buildPingReply(m);
		}

		public IMgram buildDisconnectRequest(int channel, bool forceDisconnect)
		{
			return MgramCreator.buildDisconnectRequest(channel, forceDisconnect);
		}

		public IMgram buildFlowControlMgram(byte minPriority, int channel)
		{
			return MgramCreator.buildFlowControlMgram(minPriority, channel);
		}

		public IMgram buildAck(long msgTracking, long clientID, short err, bool guaranteed, long ackTracking, bool txn, int tid, int channel)
		{
			return MgramCreator.buildAck(msgTracking, clientID, err, guaranteed, ackTracking, txn, tid, channel);
		}

		public IMgram buildQAck(long msgTracking, long clientID, short err, bool guaranteed, long ackTracking, bool txn, int tid, int channel)
		{
			return MgramCreator.buildQAck(msgTracking, clientID, err, guaranteed, ackTracking, txn, tid, channel);
		}

		/// <summary>
		/// Unlike buildAck and buildQAck, the window ack carries a receipt and a storage tracking
		/// number in place of a message tracking number and a client ID.
		/// </summary>
		public IMgram buildWindowAck(long receiptTracking, long storageTracking, short err, bool guaranteed, long ackTracking, bool txn, int tid, int channel)
		{
			return MgramCreator.buildWindowAck(receiptTracking, storageTracking, err, guaranteed, ackTracking, txn, tid, channel);
		}

		public IMgram buildAckList()
		{
			return MgramCreator.buildAckList();
		}

		public IMgram buildBeginTxnRequest(bool xo, int tracking, long clientId, int channel)
		{
			return MgramCreator.buildBeginTxnRequest(xo, tracking, clientId, channel);
		}

		public IMgram buildCommitTxnRequest(bool xo, bool chained, int tid, int tracking, long clientId, int channel)
		{
			return MgramCreator.buildCommitTxnRequest(xo, chained, tid, tracking, clientId, channel);
		}

		/// <summary>
		/// Takes the arguments of buildCommitTxnRequest plus transactionId and lifespan, all passed
		/// straight through.
		/// </summary>
		public IMgram buildNoDupCommitTxnRequest(bool xo, bool chained, int tid, int tracking, long clientId, int channel, string transactionId, long lifespan)
		{
			return MgramCreator.buildNoDupCommitTxnRequest(xo, chained, tid, tracking, clientId, channel, transactionId, lifespan);
		}

		public IMgram buildAbortTxnRequest(bool xo, bool chained, int tid, int tracking, long clientId, int channel)
		{
			return MgramCreator.buildAbortTxnRequest(xo, chained, tid, tracking, clientId, channel);
		}

		public IMgram buildExtendedTxnRequest(bool xo, bool chained, int tid, int tracking, long clientId, int channel, XidImpl xid, int op)
		{
			// Uses the instance creator because this builder is an instance method of
			// MgramCreator; xid and op are passed on as given.
			return m_creator.buildExtendedTxnRequest(xo, chained, tid, tracking, clientId, channel, xid, op);
		}

		public IMgram buildTxnBatchMgram(IMgram firstMgram, int tid)
		{
			return MgramCreator.buildTxnBatchMgram(firstMgram, tid);
		}

		public IMgram buildIDRAckMgram()
		{
			return MgramCreator.buildIDRAckMgram();
		}

		public ArrayList buildIDRMgramList(bool isRequest, bool needsResponseOnLast, bool senderHasDoubt, ArrayList dnrPubSub, ArrayList dnrPTP, ArrayList ugaPubSub, ArrayList ugaPTP, ArrayList preq, ArrayList prep)
		{
			// Returns a list of mgrams rather than a single one; the flags and the six lists are
			// forwarded unchanged.
			return MgramCreator.buildIDRMgramList(isRequest, needsResponseOnLast, senderHasDoubt, dnrPubSub, dnrPTP, ugaPubSub, ugaPTP, preq, prep);
		}

		public IMgram buildConnectionSyncMgram(AutoVec v)
		{
			return MgramCreator.buildConnectionSyncMgram(v);
		}
	}
}
