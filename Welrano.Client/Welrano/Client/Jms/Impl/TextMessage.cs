using System;

using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl
{
	/// <summary>TextMessageImpl wraps the Mgram implementation and provides an interface streaming functions.
	/// <p>
    /// A TextMessage is used to send a message containing a String.
    /// </p></summary>
	/// <see cref="Message"/>
	public class TextMessage : Message, Welrano.Jms.TextMessage
	{
		protected String m_text;

		public TextMessage():base((short) 6)
		{
		}
		
		public TextMessage(short type):base(type)
		{
		}
		
		/// <param name="text">Constructor used to initialize the message with text.</param>
		public TextMessage(String text):base((short) 6)
		{
			m_text = text;
		}

		/// <summary>Construct the message from an Mgram object.</summary>
		/// <param name="m">The Mgram to use to initialize this message.</param>
		public TextMessage(IMgram m):base((short) 6, m)
		{
			// A message rebuilt from an Mgram starts with a read-only body, so setText throws
			// MessageNotWriteableException.
			m_bodyReadOnly = true;

			// will create sideband if it needs it
			ISonicDataInput payloadIn = m.getPayloadInputStreamHandle();
			// A null raw body means no payload was written, because convertToMgram skips null
			// text, so the text stays null instead of being read.
			if (m.getRawBody() != null)
				m_text = payloadIn.ReadUTF();
			else
				m_text = null;
		}
		
		/// <summary>Construct the message from an Mgram object.</summary>
		/// <param name="type">The message type.</param>
		/// <param name="m">The Mgram to use to initialize this message.</param>
		public TextMessage(short type, IMgram m):base(type, m)
		{
			// Subclasses that pass their own type code still share this body layout and the
			// read-only rule.
			m_bodyReadOnly = true;

			// will create sideband if it needs it
			ISonicDataInput payloadIn = m.getPayloadInputStreamHandle();
			if (m.getRawBody() != null)
				m_text = payloadIn.ReadUTF();
			else
				m_text = null;
		}
		
		/// <summary>Returns the message as a string.</summary>
		/// <returns> Message as a string.</returns>
		public String getText()
		{
			return m_text;
		}
		
		/// <summary>Sets the message to be sent.</summary>
		/// <param name="text">Message to send.</param>
		/// <exception cref="Sonic.Jms.MessageNotWriteableException">Thrown if the message  is read-only.
		/// </exception>
		public void setText(String text)
		{
			if (m_bodyReadOnly) throw new Welrano.Jms.MessageNotWriteableException("");
			m_text = text;
		}
		
		/// <summary>Converts the message to an Mgram.</summary>
		/// <param name="mgram"> The Mgram to convert this message to.</param>
		public void convertToMgram(IMgram mgram)
		{
			// The base class writes its part of the Mgram first, and the text payload is then
			// written after it.
			base.convertToMgram(mgram);

			// will create sideband if it needs it
			ISonicDataOutput payloadOut = mgram.getPayloadOutputStreamHandle();

			// we don't want to write it out for delegated JMS objects
			if (m_text != null)
				payloadOut.WriteUTF(m_text);
		}
		
		public override int getBodySize()
		{
			if (m_bodySizeNotSet)
			{
				// The size is found by serializing into a scratch Mgram and measuring its raw
				// body, and it is then cached behind m_bodySizeNotSet.
				IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
				convertToMgram(mgram);
				m_bodySize = mgram.getRawBody().Length;
				m_bodySizeNotSet = false;
			}
			return m_bodySize;
		}

		public override void clearBody()
		{
			base.clearBody();
			// With null text, convertToMgram writes no payload for this message.
			m_text = null;
		}
	}
}
