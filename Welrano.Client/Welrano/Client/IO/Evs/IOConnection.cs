using System;
using System.Collections;
using System.IO;
using Welrano.Client.Evs;
using Welrano.Client.Evs.Cs;
using Welrano.Client.Evs.Cs.Nwlink;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;
using Welrano.Client.Security.Cs;

namespace Welrano.Client.IO.Evs
{
	/// <summary>
	/// Mgram connection over an Evs network port. Inbound bytes are read through the port on the
	/// dispatcher given to read() and parsed into mgrams (mgrams are self-delimiting: a partial one
	/// stays buffered until more bytes arrive); outbound mgrams are serialized by write() and sent
	/// by flush().
	/// </summary>
	public abstract class IOConnection : IOObject, IIOConnection, IEvsPortEventHandler
	{
		/// <summary>
		/// Number of bytes the port may fill per posted read; it sizes readBuf once, in the
		/// constructor.
		/// </summary>
		public class Parameters
		{
			public int readBufferSize = 65536;
		}

		/// <summary> Received bytes not yet parsed into mgrams.</summary>
		public class InputStream : MemoryStream
		{
			public int available()
			{
				// Unparsed bytes, counted from the parse position to the end of the buffered data.
				return (int) (Length - Position);
			}

			internal void append(byte[] data, int len)
			{
				// The parse position is saved and restored, so new bytes land after any partial
				// mgram and parsing resumes where it stopped.
				long pos = Position;
				Seek(0, SeekOrigin.End);
				Write(data, 0, len);
				Position = pos;
			}

			// drops the parsed bytes
			internal void compact()
			{
				// Moves the unparsed tail to the front. For example, with Length 100 and Position
				// 60, the 40 remaining bytes become the whole stream and Position is 0.
				byte[] rest = new byte[available()];
				Read(rest, 0, rest.Length);
				SetLength(0);
				Write(rest, 0, rest.Length);
				Position = 0;
			}
		}

		private IEvsNetworkPort port;
		private Parameters parameters;
		private IMgramConverter converter;
		private Hashtable converterProperties = new Hashtable();
		private IMessageProtection senderProtection;

		private IEvsIOBuf readBuf;
		private IIOConnectionMgramHandler handler;
		private bool inboundOpen;
		private bool readPending;
		private InputStream input = new InputStream();

		private MemoryStream output = new MemoryStream();
		private object writeLock = new object();

		protected IOConnection(IEvsNetworkPort port, bool isThreaded, Parameters parameters) : base(isThreaded)
		{
			this.port = port;
			this.parameters = parameters == null ? new Parameters() : parameters;
			readBuf = EvsIOBuf.create(this.parameters.readBufferSize);
			// Set before any converter exists, so every converter that getConverter initializes
			// receives it.
			converterProperties[MgramConstants.TTE_TTL_CONVERT] = true;
		}

		private IEvsNetworkLink getLink()
		{
			// The port must be an EvsNetworkPort, or this cast throws.
			return ((EvsNetworkPort) port).link;
		}

		public bool isThreaded()
		{
			return q;
		}

		public IIOConnectionStatistics getStatistics()
		{
			return null;
		}

		/// <summary> Connects the network link, blocking until done.</summary>
		public virtual void connect()
		{
			try
			{
				IAsyncResult ar = null;
				// The link returns false while the connect is still pending and fills ar, so the
				// loop waits on it and asks again.
				while (!getLink().connect(ref ar))
					ar.AsyncWaitHandle.WaitOne();
			}
			catch (EEvsNetworkLinkException e)
			{
				throw new EIOIOException(e.Message);
			}
		}

		public IIOConnection accept(int timeout)
		{
			throw new NotSupportedException("accept: client connections are active only");
		}

		/// <summary> Starts delivering inbound mgrams to handler (handleMgram is called on dispatcher),
		/// or with a null handler stops reading: the inbound stream stays open until the pending
		/// read is cancelled on its dispatcher.</summary>
		public void read(IEvsDispatcher dispatcher, IIOConnectionMgramHandler handler)
		{
			// Only the first call with a handler posts a read; later calls just replace the
			// handler that mgrams are delivered to.
			this.handler = handler;
			if (handler == null)
			{
				// inboundOpen stays true here and is cleared only by the cancellation event in
				// handleEvent.
				if (readPending)
					port.readCancel(readBuf);
			}
			else if (!inboundOpen)
			{
				inboundOpen = true;
				postRead(dispatcher);
			}
		}

		private void postRead(IEvsDispatcher dispatcher)
		{
			// The buffer is reset before every post so that getPos counts only the bytes of this
			// read.
			readBuf.reset();
			readPending = true;
			port.readPost(readBuf, dispatcher, IEvsPortEventConstants.NORMAL_EVENT_PRIORITY, this, null, 0);
		}

		public void handleEvent(IEvsPortEvent evnt)
		{
			IEvsNetworkPortDataEvent data = (IEvsNetworkPortDataEvent) evnt;
			EEvsIOException status = data.getStatus();
			readPending = false;
			// A negative byte count means the peer closed the link.
			if (status != null || data.getBytesTransferred() < 0)
			{
				inboundOpen = false;
				// A cancellation caused by read(null) is not reported to the handler as an error.
				if (handler != null && !(status is EEvsIOCancelledException))
					handler.handleMgram(new EIOIOException(status == null ? "connection closed by peer" : status.Message), null);
				return;
			}
			input.append(((EvsIOBuf) readBuf).getUnderlyingBuffer(), readBuf.getPos());
			try
			{
				IMgram mgram;
				// The handler is rechecked on every pass, so a read(null) made from inside
				// handleMgram stops delivery before the next mgram.
				while (handler != null && (mgram = parseMgram()) != null)
					handler.handleMgram(null, mgram);
			}
			catch (EIOIOException e)
			{
				// A bad mgram ends inbound reading; no new read is posted.
				inboundOpen = false;
				handler.handleMgram(e, null);
				return;
			}
			// Parsed mgrams are dropped and only a trailing partial mgram stays buffered.
			input.compact();
			if (handler != null)
				postRead(evnt.getDispatcher());
			else
				inboundOpen = false;
		}

		// reads one mgram from the buffered bytes: the version byte selects the converter;
		// null (nothing consumed) if the bytes end before the mgram does (or a payload finds it too short)
		private IMgram parseMgram()
		{
			if (input.available() == 0)
				return null;
			long start = input.Position;
			try
			{
				byte version = (byte) input.ReadByte();
				return getConverter(version).createMgram(version, input);
			}
			catch (Exception e)
			{
				// A failure with bytes still unread that is not a buffer-size exception means
				// corrupt data. A failure that used up all the bytes counts as incomplete and is
				// rewound.
				if (input.Position < input.Length && !(e is EMgramUnknownBufferSizeException || e is EMgramNotEnoughBufferException))
					throw new EIOIOException("bad mgram: " + e.Message);
				input.Position = start;
				return null;
			}
		}

		private IMgramConverter getConverter(byte version)
		{
			// The converter is cached and is replaced only when the version byte changes; a new
			// one is initialized with the current properties.
			if (converter == null || converter.getVersion() != version)
			{
				converter = MgramFactory.getMgramConverter(version);
				converter.initializeConverter(converterProperties);
			}
			return converter;
		}

		/// <summary> Serializes mgram into the output buffer; flush() sends it.</summary>
		public void write(IMgram mgram, AsyncFlushContext flushContext)
		{
			// writeLock keeps serialization from interleaving with a flush that is copying and
			// clearing the output.
			lock (writeLock)
			{
				getConverter(mgram.getVersion()).deliver(mgram, output);
			}
			if (flushContext != null)
				flush(flushContext);
		}

		/// <summary> Sends the output buffer, blocking until it is written; a flush context is
		/// completed synchronously.</summary>
		public void flush(AsyncFlushContext flushContext)
		{
			lock (writeLock)
			{
				try
				{
					// The pending bytes are copied and the output is cleared before sending, so a
					// failed send does not resend them.
					int n = (int) output.Length;
					if (n > 0)
					{
						EvsByteBuffer buf = EvsByteBuffer.AllocateDirect(n);
						buf.PutBytes(output.GetBuffer(), 0, n);
						buf.Flip();
						output.SetLength(0);
						WriteBufferArray array = new WriteBufferArray(new EvsByteBuffer[] {buf}, 0);
						IAsyncResult ar = null;
						do
						{
							getLink().write(array, ref ar);
							if (ar != null)
								ar.AsyncWaitHandle.WaitOne();
						}
						while (ar != null || array.offset < array.array.Length);
					}
				}
				catch (EEvsNetworkLinkException e)
				{
					throw new EIOIOException(e.Message);
				}
				finally
				{
					// The context is marked completed even when the send throws.
					if (flushContext != null)
					{
						flushContext.syncCompletion = true;
						flushContext.inProgress = false;
					}
				}
			}
		}

		public bool isInboundStreamOpen()
		{
			return inboundOpen;
		}

		public void close()
		{
			port.close();
		}

		/// <summary> Protects the mgrams of this connection with the negotiated cipher suite and keys.</summary>
		public void setupSecurityContext(CipherSuite cipherSuite, byte[] sessionKey, byte[] digestKey)
		{
			senderProtection = cipherSuite.createNewMessageProtection();
			senderProtection.init(Cipher.ENCRYPT_MODE, sessionKey);
			IMessageProtection receiverProtection = cipherSuite.createNewMessageProtection();
			receiverProtection.init(Cipher.DECRYPT_MODE, sessionKey);
			// Both protections use the session key, one to encrypt and one to decrypt.
			converterProperties[MgramConstants.MESSAGE_PROTECTION] = senderProtection;
			converterProperties[MgramConstants.DECRYPT_MESSAGE_PROTECTION] = receiverProtection;
			converterProperties[MgramConstants.SECURE_INPUT_STREAM] = new SecureInputStream();
			converterProperties[MgramConstants.SECURE_OUTPUT_STREAM] = new SecureOutputStream();
			// The cached converter is re-initialized so it picks up the protections; converters
			// created later get them through getConverter.
			if (converter != null)
				converter.initializeConverter(converterProperties);
		}

		public IMessageProtection getSenderMessageProtection()
		{
			return senderProtection;
		}
	}
}
