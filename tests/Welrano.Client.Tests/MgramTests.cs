/*
 * Builds mgrams with MgramFactory, writes each to bytes with a version 26 converter, and parses it
 * back. roundTrip, used by every test, already asserts that type and channel survive. Each test
 * then checks the fields particular to its mgram kind.
 */
using System.Collections;
using System.IO;
using Welrano.Client.Mgram;
using Xunit;

namespace Welrano.Client.Tests
{
	/// <summary>
	/// Each kind of mgram the client sends, built as JIOChannel/IOBrokerConnection build it, written
	/// with the converter's deliver and parsed back from the bytes with the converter's createMgram.
	/// </summary>
	public class MgramTests
	{
		private static IMgram roundTrip(IMgram m)
		{
			// The 26 given here is the version the handshake test reads back from the version
			// mgram.
			IMgramConverter c = MgramFactory.getMgramConverter(26);
			c.initializeConverter(new Hashtable { { MgramConstants.TTE_TTL_CONVERT, false } });
			MemoryStream os = new MemoryStream();
			c.deliver(m, os);
			// Parsing uses a new stream over the written bytes, because the writing stream's
			// position is at its end.
			IMgram r = c.createMgram(new MemoryStream(os.ToArray()));
			Assert.Equal(r.getType(), m.getType());
			Assert.Equal(r.getChannel(), m.getChannel());
			return r;
		}

		private static MgramFactory factory = MgramFactory.getMgramFactory();

		[Fact]
		public void handshakeMgrams()
		{
			IMgram v = roundTrip(factory.buildVersionMgram(0));
			Assert.Equal(26, v.getVersion());
			Assert.Equal(27, v.getSessionVersion());

			byte[] hello = { 1, 27 };
			// buildConnectMgram must carry the given bytes unchanged as its raw body.
			Assert.Equal(hello, roundTrip(factory.buildConnectMgram(hello, 0)).getRawBody());
		}

		[Fact]
		public void publishAndQueueSend()
		{
			IMgram m = factory.createMgram(true);
			m.setType(2);
			m.setChannel(3);
			m.setSubject("chat.topic");
			m.setJMSPersistent(true);
			m.setPriority(4);
			// Sideband data is created before getSidebandData is used to set properties.
			m.createSidebandDataIfNeeded();
			Hashtable p = new Hashtable { { "who", "ann" }, { "n", 7 } };
			m.getSidebandData().setProperties(p);
			m.setBody(new byte[] { 1, 2, 3 });
			m.setGuarenteed(9);
			IMgram r = roundTrip(m);
			Assert.Equal("chat.topic", r.getSubject());
			Assert.True(r.isJMSPersistent());
			Assert.Equal(4, r.getPriority());
			Assert.Equal(9, r.getGuarenteedTrackingNum());
			Assert.Equal("ann", r.getSidebandData().getProperties()["who"]);
			// Boxed 7 only equals an int, so this also checks the property kept its type.
			Assert.Equal(7, r.getSidebandData().getProperties()["n"]);
			Assert.Equal(new byte[] { 1, 2, 3 }, r.getRawBody());

			// The same mgram is reused with type 12 and a $Q.-prefixed subject to check that this
			// subject form round trips too.
			m.setType(12);
			m.setSubject("$Q.SampleQ1");
			Assert.Equal("$Q.SampleQ1", roundTrip(m).getSubject());
		}

		[Fact]
		public void acks()
		{
			// Tracking number 5 and client ID 77 come back through the ack handle; the other
			// arguments are not checked.
			IAckHandle a = roundTrip(factory.buildAck(5, 77, 0, true, 6, false, 0, 2)).getAckHandle();
			Assert.Equal(5, a.getTrackingNumber());
			Assert.Equal(77, a.getClientID());
			IMgram q = roundTrip(factory.buildQAck(8, 77, 0, false, 0, false, 0, 2));
			Assert.Equal(8, q.getAckHandle().getTrackingNumber());
		}

		[Fact]
		public void transactionRequests()
		{
			ITXNRequestHandle t = roundTrip(factory.buildBeginTxnRequest(false, 11, 77, 4)).getTXNRequestHandle();
			Assert.Equal(11, t.getReplyTracking());
			Assert.Equal(77, t.getClientId());
			Assert.Equal(1, t.getType());
			// The second argument set comes back as TID 12, transaction ID txn-1 and lifespan
			// 1000.
			t = roundTrip(factory.buildNoDupCommitTxnRequest(false, true, 12, 13, 77, 4, "txn-1", 1000)).getTXNRequestHandle();
			Assert.Equal(12, t.getTID());
			Assert.Equal("txn-1", t.getTransactionId());
			Assert.Equal(1000, t.getLifespan());
		}

		[Fact]
		public void transactedBatch()
		{
			IMgram first = factory.createMgram(true);
			first.setType(2);
			first.setSubject("chat.topic");
			first.setBody(new byte[] { 1 });
			// The batch takes first's subject; second is added through the operation handle.
			IMgram b = factory.buildTxnBatchMgram(first, 21);
			IMgram second = factory.createMgram(true);
			second.setType(2);
			second.setBody(new byte[] { 2 });
			b.getOperationHandle().addMgram(second);
			IMgram r = roundTrip(b);
			Assert.Equal("chat.topic", r.getSubject());
			// Both mgrams survive in order; the second is identified by its body byte 2.
			Assert.Equal(2, r.getOperationHandle().getMgramList().Count);
			Assert.Equal(new byte[] { 2 }, ((IMgram) r.getOperationHandle().getMgramList()[1]).getRawBody());
		}
	}
}
