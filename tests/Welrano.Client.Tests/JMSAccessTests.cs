/*
 * Drives JMSAccess through a fake display against a broker process. One test sends a MessageRoot
 * and checks what comes back to the listener; the other kills the broker and checks that the
 * failure reaches the display. JMSAccess reads its settings from the display's Props hashtable.
 * Whatever reaches the display's message, exception or connection-state methods is recorded in a
 * locked list. Display.waitFor blocks on that list and wakes each time an entry is added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using mirador.garnovex.utilities;
using Xunit;

namespace Welrano.Client.Tests
{
	/// <summary>JMSAccess driven as the MessageGenerator form drives it.</summary>
	public class JMSAccessTests
	{
		/// <summary>The form's side: the properties it fills and the events it is raised.</summary>
#pragma warning disable 67
		private sealed class Display : IJMSAccessDisplay
		{
			/// <summary>
			/// Holds messages, exceptions and states in arrival order. It is locked for every
			/// access and is also the monitor that waitFor sleeps on.
			/// </summary>
			internal readonly List<object> events = new List<object>();
			public Hashtable Props { get; set; }
			public event EventHandler<JMSMessageEventArgs> JMSMessage;
			public event EventHandler<JMSExceptionEventArgs> JMSException;
			public event EventHandler<JMSConnectionStateEventArgs> JMSConnectionState;
			public event EventHandler<WriteTraceEventArgs> WriteTrace;
			public event EventHandler<TraceExceptionEventArgs> TraceException;

			public void ProcessJMSMessage(object sender, JMSMessageEventArgs e) { add(e.Message); }
			public void ProcessJMSException(object sender, JMSExceptionEventArgs e) { add(e.JMSException); }
			public void ProcessJMSConnectionState(object sender, JMSConnectionStateEventArgs e) { add(e.State); }
			public void RaiseJMSMessage(object sender, JMSMessageEventArgs e) { ProcessJMSMessage(sender, e); }
			public void RaiseJMSException(object sender, JMSExceptionEventArgs e) { ProcessJMSException(sender, e); }
			public void RaiseJMSConnectionState(object sender, JMSConnectionStateEventArgs e) { ProcessJMSConnectionState(sender, e); }
			/// <summary>
			/// Trace calls are dropped; the tests check only messages, exceptions and states.
			/// </summary>
			public void ProcessWriteTrace(object sender, WriteTraceEventArgs e) { }
			public void ProcessTraceException(object sender, TraceExceptionEventArgs e) { }
			public void RaiseWriteTrace(object sender, WriteTraceEventArgs e) { }
			public void RaiseTraceException(object sender, TraceExceptionEventArgs e) { }

			private void add(object e)
			{
				lock (events)
				{
					events.Add(e);
					// PulseAll wakes a blocked waitFor so it rescans now instead of after its 100
					// ms wait.
					Monitor.PulseAll(events);
				}
			}

			/// <summary>
			/// Returns the first recorded entry of type T, earlier ones included, so an event
			/// raised before the call is still found. Monitor.Wait releases the lock while sleeping
			/// so add can run. After 30 seconds, Assert.True fails the test.
			/// </summary>
			internal T waitFor<T>()
			{
				lock (events)
				{
					DateTime end = DateTime.Now.AddSeconds(30);
					while (true)
					{
						foreach (object e in events)
							if (e is T)
								return (T) e;
						Assert.True(DateTime.Now < end, typeof(T).Name + " not raised");
						Monitor.Wait(events, 100);
					}
				}
			}
		}

		/// <summary>
		/// Fills every property the display offers; numeric settings are decimals. The queue flag
		/// sets both Queue and ListenQueue, so sending and listening use SampleQ1 as the same kind
		/// of destination.
		/// </summary>
		private static Hashtable props(int port, bool queue)
		{
			Hashtable props = new Hashtable();
			props["ConnectionURLs"] = "localhost:" + port;
			props["DefaultUser"] = "Administrator";
			props["DefaultPassword"] = "Administrator";
			props["ClientID"] = "";
			props["ConnectID"] = "";
			props["ClientTransactionBufferSize"] = 0M;
			props["DefaultTxnBatchSize"] = 100M;
			props["FaultTolerantReconnectTimeout"] = 60M;
			props["InitialConnectTimeout"] = 30M;
			props["MonitorInterval"] = 0M;
			props["PingInterval"] = 0M;
			props["PrefetchCount"] = 3M;
			props["PrefetchThreshold"] = 1M;
			props["FlowToDisk"] = FlowToDisk.USE_BROKER_SETTING;
			// Every flag in this list is off, fault tolerance included.
			foreach (string flag in new string[] { "DurableMessageOrder", "FaultTolerant", "LoadBalancing", "PersistentDelivery", "SelectorAtBroker", "Sequential", "DestChanged", "ListenDestChanged" })
				props[flag] = false;
			props["AckMode"] = JMSAckMode.AUTO_ACKNOWLEDGE;
			props["Queue"] = props["ListenQueue"] = queue;
			props["SelectedDest"] = props["SelectedListenDest"] = "SampleQ1";
			return props;
		}

		[Fact]
		public void aSentMessageRootComesBackToTheListener()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				Display display = new Display();
				display.Props = props(port, true);
				JMSAccess access = new JMSAccess(display, null);
				access.connect();
				// Ticks make the key differ on each run, and the space in the key matters for the
				// correlation ID check below.
				MessageRoot root = new MessageRoot("key 1-" + DateTime.Now.Ticks, "hello");
				StringBuilder buffer = new StringBuilder();
				// The serialized XML is passed to sendMessage and also kept to compare with the
				// received body.
				new XmlSerializer(typeof(MessageRoot)).Serialize(new StringWriter(buffer), root);
				access.sendMessage(root, buffer);

				// The listener uses the same SampleQ1, so the sent message comes back to this
				// display as a TextMessage.
				Welrano.Jms.TextMessage received = display.waitFor<Welrano.Jms.TextMessage>();
				Assert.Equal(buffer.ToString(), received.getText());
				Assert.Equal(root.Key, received.getStringProperty("MessageKey"));
				// The correlation ID is the key with spaces turned into '0'; for example, "key
				// 1-5" becomes "key01-5".
				Assert.Equal(root.Key.Replace(' ', '0'), received.getJMSCorrelationID());
				Assert.Equal("dev.Exit", ((Welrano.Jms.Topic) received.getJMSReplyTo()).getTopicName());
				access.cleanUp();
			}
		}

		[Fact]
		public void aBrokerThatGoesAwayIsRaisedToTheDisplay()
		{
			Display display = new Display();
			// access is created outside the using block so it outlives the broker process.
			JMSAccess access = new JMSAccess(display, null);
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				display.Props = props(port, false);
				access.connect();
			}
			// Killing the broker must reach the display as both a JMSException and a connection
			// state; scanning the whole list does not check their order.
			display.waitFor<Welrano.Jms.JMSException>();
			display.waitFor<JmsConnectionStates>();
			access.cleanUp();
		}
	}
}
