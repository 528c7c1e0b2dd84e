// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): XA branches.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;
using Welrano.Client.Xa;

namespace Welrano.Broker
{
	/// <summary>XA branches (EXTENDED_TXN_REQUEST): start gives the branch a tid whose batches the
	/// connection's transactions hold; prepare takes them into the branch, which any connection may then
	/// list (getPreparedGlobalTransactions), commit or roll back.</summary>
	internal sealed class GlobalTransactions
	{
		private const int START = 0, PREPARE = 2, COMMIT = 3, ROLLBACK = 7;
		private const short PREPARED = 3;

		private sealed class Branch
		{
			internal int tid;
			internal List<IMgram> batches;
		}

		private static readonly Dictionary<XidImpl, Branch> s_branches = new Dictionary<XidImpl, Branch>();

		private readonly Transactions m_transactions;

		internal GlobalTransactions(Transactions transactions)
		{
			m_transactions = transactions;
		}

		/// <summary>Answers with a TXN reply: status, reply tracking, the branch's tid.</summary>
		internal IMgram request(IMgram request)
		{
			IExtendedTXNRequestHandle txn = request.getExtendedTXNRequestHandle();
			XidImpl xid = txn.getXid();
			Branch b;
			lock (s_branches)
			{
				if (txn.getOp() == START)
					s_branches[xid] = new Branch { tid = Interlocked.Increment(ref Transactions.s_lastTid) };
				if (!s_branches.TryGetValue(xid, out b))
					return MgramCreator.buildTxnReply(Transactions.TXN_NOT_FOUND, 0, txn.getReplyTracking(), request.getChannel());
				if (txn.getOp() == PREPARE)
					b.batches = m_transactions.take(b.tid);
				else if (txn.getOp() == COMMIT || txn.getOp() == ROLLBACK)
					s_branches.Remove(xid);
			}
			if (txn.getOp() == COMMIT || txn.getOp() == ROLLBACK)
				foreach (IMgram batch in b.batches ?? m_transactions.take(b.tid))
					if (txn.getOp() == COMMIT)
						m_transactions.publish(batch);
			return MgramCreator.buildTxnReply(Transactions.TXN_SUCCESS, b.tid, txn.getReplyTracking(), request.getChannel());
		}

		/// <summary>The prepared branches, each as the client reads it (DeserializedTxnInfo.readFirst): the
		/// fields of a serialized Xid (bqual length, format, gtrid length, bqual, gtrid) between skipped
		/// bytes, then the status and the tid.</summary>
		internal void writePrepared(ISonicDataOutput output)
		{
			lock (s_branches)
			{
				List<KeyValuePair<XidImpl, Branch>> prepared = s_branches.Where(e => e.Value.batches != null).ToList();
				output.WriteInt(prepared.Count);
				foreach (KeyValuePair<XidImpl, Branch> e in prepared)
				{
					byte[] bqual = e.Key.getBranchQualifier(), gtrid = e.Key.getGlobalTransactionId();
					output.Write(new byte[184]);
					output.WriteInt(bqual.Length);
					output.WriteInt(e.Key.getFormatId());
					output.WriteInt(gtrid.Length);
					output.Write(new byte[19]);
					output.WriteInt(bqual.Length);
					output.Write(bqual);
					output.Write(new byte[6]);
					output.WriteInt(gtrid.Length);
					output.Write(gtrid);
					output.WriteShort(PREPARED);
					output.WriteInt(e.Value.tid);
				}
			}
		}
	}
}
