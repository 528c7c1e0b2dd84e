// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): local transactions.
using System.Collections.Generic;
using System.Threading;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;

namespace Welrano.Broker
{
	/// <summary>The transactions of one connection: batches sent with a tid wait until the commit request
	/// publishes them, each as one mgram; the abort request drops them.</summary>
	internal sealed class Transactions
	{
		internal const short TXN_SUCCESS = 0, TXN_NOT_FOUND = 2;

		internal static int s_lastTid;

		private readonly Router m_router;
		private readonly Queues m_queues;
		private readonly Dictionary<int, List<IMgram>> m_batches = new Dictionary<int, List<IMgram>>();

		internal Transactions(Router router, Queues queues)
		{
			m_router = router;
			m_queues = queues;
		}

		/// <summary>A BATCH without txn bit is a whole transaction kept by the client: publish it now.</summary>
		internal void batch(IMgram batch)
		{
			if (!batch.hasTxn())
			{
				publish(batch);
				return;
			}
			List<IMgram> batches;
			if (!m_batches.TryGetValue(batch.getTxnId(), out batches))
				m_batches[batch.getTxnId()] = batches = new List<IMgram>();
			batches.Add(batch);
		}

		/// <summary>Begin, commit or abort; the reply carries the tid of the transaction that follows.
		/// Acknowledgements in a transaction (ACK_LIST) have no broker-side delivery to settle here:
		/// topic deliveries are not tracked, and the client itself redelivers on rollback.</summary>
		internal IMgram request(IMgram request)
		{
			ITXNRequestHandle txn = request.getTXNRequestHandle();
			List<IMgram> batches;
			if (m_batches.Remove(txn.getTID(), out batches) && (txn.getType() == MgramConstants.TX_REQUEST_COMMIT_SUBTYPE
				|| txn.getType() == MgramConstants.TX_REQUEST_COMMIT_NO_DUP_SUBTYPE))
			{
				foreach (IMgram batch in batches)
					publish(batch);
			}
			return MgramCreator.buildTxnReply(TXN_SUCCESS, Interlocked.Increment(ref s_lastTid), txn.getReplyTracking(), request.getChannel());
		}

		/// <summary>The batches held for a tid, no longer held.</summary>
		internal List<IMgram> take(int tid)
		{
			List<IMgram> batches;
			m_batches.Remove(tid, out batches);
			return batches ?? new List<IMgram>();
		}

		/// <summary>Topic subscribers get the batch whole, its children without guarantee (they take the
		/// batch's subject); a queue batch puts each child on the queue.</summary>
		internal void publish(IMgram batch)
		{
			batch.removeTxn();
			bool queue = batch.getSubject().StartsWith("$Q.");
			foreach (IMgram child in batch.getOperationHandle().getMgramList())
			{
				child.setReliable();
				if (queue)
				{
					child.setSubject(batch.getSubject());
					m_queues.send(child);
				}
			}
			if (!queue)
				m_router.publish(batch);
		}
	}
}
