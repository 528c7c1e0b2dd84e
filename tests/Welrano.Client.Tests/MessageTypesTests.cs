/*
 * Sends one message of each body kind (bytes, stream, serialized object, XML and multipart)
 * through a topic on a broker process and checks that properties, correlation and message IDs, and
 * bodies all arrive intact. It then sends the multipart message again, once as built and once as
 * received, and checks that both still unpack. Point is the object carried by the object message.
 */
using System;
using System.Runtime.Serialization;
using Welrano.Jms;
using MultipartMessage = Welrano.Jms.Ext.MultipartMessage;
using Part = Welrano.Jms.Ext.Part;
using XMLMessage = Welrano.Jms.Ext.XMLMessage;
using Xunit;

namespace Welrano.Client.Tests
{
	public class MessageTypesTests
	{
		/// <summary>
		/// Serialization goes through GetObjectData and the protected constructor, which must use
		/// the same "x" and "y" keys.
		/// </summary>
		[Serializable]
		public class Point : ISerializable
		{
			public int x, y;

			public Point(int x, int y)
			{
				this.x = x;
				this.y = y;
			}

			protected Point(SerializationInfo info, StreamingContext context)
			{
				x = info.GetInt32("x");
				y = info.GetInt32("y");
			}

			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("x", x);
				info.AddValue("y", y);
			}
		}

		[Fact]
		public void everyBodyKindArrivesWithItsHeadersAndProperties()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				Connection connection = new Welrano.Jms.Cf.Impl.ConnectionFactory("localhost:" + port).createConnection("alice", "password");
				Welrano.Jms.Ext.Session session = (Welrano.Jms.Ext.Session) connection.createSession(false, SessionMode.AUTO_ACKNOWLEDGE);
				Topic topic = session.createTopic("Bodies");
				MessageConsumer consumer = session.createConsumer(topic);
				MessageProducer producer = session.createProducer(topic);
				// A receive before connection.start gets nothing and returns null after 200 ms.
				// The 10 s Wait makes a hang fail the test instead of blocking it.
				System.Threading.Tasks.Task<Message> early = System.Threading.Tasks.Task.Run(() => consumer.receive(200));
				Assert.True(early.Wait(10000));
				Assert.Null(early.Result);
				connection.start();

				BytesMessage bytes = session.createBytesMessage();
				bytes.writeInt(7);
				bytes.writeUTF("seven");
				StreamMessage stream = session.createStreamMessage();
				stream.writeString("s");
				stream.writeDouble(2.5);
				stream.writeBoolean(true);
				ObjectMessage obj = session.createObjectMessage(new Point(3, 4));
				XMLMessage xml = session.createXMLMessage("<a><b>text</b></a>");
				MultipartMessage multi = session.createMultipartMessage();
				// The content ID "p1" is what lets getPart("p1") find this part below.
				Part part = multi.createPart("plain part", "text/plain");
				part.getHeader().setContentId("p1");
				part.getHeader().setHeaderField("X-Note", "n1");
				multi.addPart(part);
				multi.addPart(multi.createMessagePart(session.createTextMessage("inner")));
				BytesMessage innerBytes = session.createBytesMessage();
				innerBytes.writeInt(9);
				// These properties belong to the inner message and have to survive being wrapped
				// in a part.
				innerBytes.setIntProperty("n", 7);
				innerBytes.setLongProperty("l", 5L);
				multi.addPart(multi.createMessagePart(innerBytes));

				// The array position is also the "index" property, so the receive loop relies on
				// the topic keeping send order.
				Message[] sent = { bytes, stream, obj, xml, multi };
				for (int i = 0; i < sent.Length; i++)
				{
					sent[i].setIntProperty("index", i);
					sent[i].setDoubleProperty("weight", i + 0.5);
					sent[i].setBooleanProperty("flag", true);
					sent[i].setStringProperty("name", "m" + i);
					sent[i].setJMSCorrelationID("c" + i);
					// Sending sets the message ID on sent[i], which the loop below compares with
					// the received copy.
					producer.send(sent[i]);
				}
				Message[] received = new Message[sent.Length];
				for (int i = 0; i < sent.Length; i++)
				{
					// On timeout this returns null, and the next line then throws instead of
					// asserting.
					received[i] = consumer.receive(10000);
					Assert.Equal(i, received[i].getIntProperty("index"));
					Assert.Equal(i + 0.5, received[i].getDoubleProperty("weight"));
					Assert.True(received[i].getBooleanProperty("flag"));
					Assert.Equal("m" + i, received[i].getStringProperty("name"));
					Assert.Equal("c" + i, received[i].getJMSCorrelationID());
					Assert.Equal(sent[i].getJMSMessageID(), received[i].getJMSMessageID());
				}

				BytesMessage b = (BytesMessage) received[0];
				Assert.Equal(7, b.readInt());
				Assert.Equal("seven", b.readUTF());
				// A result of -1 means the body held only the int and the UTF string.
				Assert.Equal(-1, b.readBytes(new byte[4]));
				StreamMessage s = (StreamMessage) received[1];
				Assert.Equal("s", s.readString());
				Assert.Equal(2.5, s.readDouble());
				Assert.True(s.readBoolean());
				Point p = (Point) ((ObjectMessage) received[2]).getObject();
				Assert.Equal(3, p.x);
				Assert.Equal(4, p.y);
				Assert.Equal("text", ((XMLMessage) received[3]).getDocument().DocumentElement.InnerText);
				MultipartMessage m = (MultipartMessage) received[4];
				// The three parts are the plain text part, the wrapped text message and the
				// wrapped bytes message, in the order they were added.
				Assert.Equal(3, m.getPartCount());
				Assert.Equal("plain part", m.getPart("p1").getContent());
				Assert.Equal("text/plain", m.getPart(0).getHeader().getContentType());
				Assert.Equal("n1", m.getPart(0).getHeader().getHeaderField("X-Note"));
				Assert.Equal("inner", ((TextMessage) m.getMessageFromPart(1)).getText());
				BytesMessage partBytes = (BytesMessage) m.getMessageFromPart(2);
				Assert.Equal(7, partBytes.getIntProperty("n"));
				Assert.Equal(5L, partBytes.getLongProperty("l"));
				Assert.Equal(9, partBytes.readInt());
				// The order is the built message first and then the received one, and the two
				// receives on the next line take them in that order.
				producer.send(multi);
				producer.send(m);
				MultipartMessage resent = (MultipartMessage) consumer.receive(10000), forwarded = (MultipartMessage) consumer.receive(10000);
				// Part 1's raw content must have the same length whether the message was resent as
				// built or sent again after being received.
				Assert.Equal(m.getPart(1).getContentBytes().Length, resent.getPart(1).getContentBytes().Length);
				Assert.Equal("inner", ((TextMessage) forwarded.getMessageFromPart(1)).getText());
				connection.close();
			}
		}
	}
}
