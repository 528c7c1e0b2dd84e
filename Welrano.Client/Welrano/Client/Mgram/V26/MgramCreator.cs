using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Welrano.Client.Xa;
using Welrano.Client.Util;
using Welrano.Client.Security.Cs;
using Welrano.Client.Mgram;

namespace Welrano.Client.Mgram.V26
{
	/// <summary>
	/// Class Summary: This utility class contains several methods to create the standard Mgram's.
	/// </summary>
	public class MgramCreator : IMgramConverter
	{
		/// <summary>
		/// The templates below are built once in the static constructor and shared across all
		/// instances and threads. Builders copy the arrays or clone the mgrams before changing
		/// anything, so the templates themselves are never changed after setup.
		/// </summary>
		private static Mgram m_guarAckMgram = null;
		private static byte[] m_ackStaticHeader;
		private static byte[] m_ackDynamicHeader;
		private static byte[] m_windowAckStaticHeader;
		private static byte[] m_flowControlStaticHeader;
		private static byte[] m_flowControlDynamicHeader;
		private static byte[] m_flowControlPayload;
		private static Mgram m_pingRequest;
		private static Mgram m_pingReply;
		private static Mgram m_flowControl;
		
		private byte[] m_buffer = null;
		private ISecureInputStream m_sis = null;		// Used for sequential decryption
		private ISecureOutputStream m_sos = null;		// Used for sequential encryption
		private SecurityContext m_csc = null;
		private IMessageProtection m_mp = null;
		private IMgramStatusListener m_listener = null;
		private bool m_isTTEttlConvert = false;
		private StreamUtilCounter m_counter = null;
		private byte[] m_encryptedMessageKey = null;
		
		private bool m_ignoreEncryption = false;
		
		private static int TXN_REQUEST_BODY_LENGTH = 18;
		/// <summary>
		/// 2-byte status + 4-byte tracking + 4-byte next tid = 10 bytes, the layout written by
		/// buildTxnReply.
		/// </summary>
		private static int TXN_REPLY_BODY_LENGTH = 10;
		/// <summary>
		/// 2-byte status + 4-byte tracking + 8-byte ttl + 4-byte next tid = 18 bytes, the layout
		/// written by buildTxnActiveReply.
		/// </summary>
		private static int TXN_ACTIVE_REPLY_BODY_LENGTH = 18;

		public MgramCreator () { }

		/// <summary>
		/// This method initializes the converter.
		/// This method must be called before any of the other deserialize
		/// or serialize methods are be called.
		/// </summary>
		/// <param name="properties">The properties object that contains the
		/// following properties.
		/// 1)CLIENT_SECURITY_CONTEXT
		/// 2)SECURE_INPUT_STREAM
		/// 3)SECURE_OUTPUT_STREAM
		/// 4)MESSAGE_PROTECTION
		/// 5)MGRAM_STATUS_LISTENER
		/// 6)TTE_TTL_CONVERT
		/// </param>
		public virtual void initializeConverter (Hashtable properties) 
		{
			// This must run before any read or write, because every other instance method uses
			// these fields. m_counter is also created only here; readMgram checks it for null so
			// it can run without it.
			m_csc = (SecurityContext) properties[MgramConstants.CLIENT_SECURITY_CONTEXT];
			m_sis = (ISecureInputStream) properties[MgramConstants.SECURE_INPUT_STREAM];
			m_sos = (ISecureOutputStream) properties[MgramConstants.SECURE_OUTPUT_STREAM];
			m_mp = (IMessageProtection) properties[MgramConstants.MESSAGE_PROTECTION];
			m_listener = (IMgramStatusListener) properties[MgramConstants.MGRAM_STATUS_LISTENER];
			bool p = (bool)properties[MgramConstants.TTE_TTL_CONVERT];
			if (p != null)
				m_isTTEttlConvert = p;
			// IGNORE_SECURITY is optional. Any exception while reading it is swallowed and
			// m_ignoreEncryption stays false.
			try {
				bool ignoreEncrypt = (bool)properties[MgramConstants.IGNORE_SECURITY];
				if (ignoreEncrypt != null)
					m_ignoreEncryption = ignoreEncrypt;
			} catch (Exception) {}
			m_counter = new StreamUtilCounter(true);
		}
		
		/// <summary>
		/// Constructs an IMgram object from the stream, is_, of byte data. 
		/// This code decrypts the data, according to the security level,prior
		/// to constructing the object. This method blocks on the stream until 
		/// the full bytes representing a message is read. If the sender of 
		/// a message sent bytes to represent the message size bytes and
		/// incorrect # of bytes are sent, this method may never return.
		/// </summary>
		/// <param name="is_">The stream touched by this object.</param>
		/// <returns>IMgram object constructed from is_.</returns>
		public virtual IMgram createMgram (Stream is_) 
		{
			return createMgram(is_, false);
		}
	
		/// <summary>
		/// Constructs an IMgram object from the stream, is_, of bytes. 
		/// This code decrypts the data, according to the security level,prior
		/// to constructing the object. This method blocks on the stream until 
		/// the full bytes representing a message is read. If the sender of 
		///  a message sent bytes to represent the message size bytes and
		/// incorrect # of bytes are sent, this method may never return.
		/// </summary>
		/// <param name="is_">The stream touched by this object.</param>
		/// <param name="ignoreSecurity">if true, no encryption is applied to the
		/// the newly created mgram.</param>
		/// <returns>IMgram object constructed from is_.</returns>
		private IMgram createMgram (Stream is_, bool ignoreSecurity) 
		{
			// The unversioned entry point always parses with security (false), whatever
			// IGNORE_SECURITY says. Only the versioned public overload uses m_ignoreEncryption.
			IMgram m = readMgram(is_, false, (sbyte) 0, ignoreSecurity);
			readOperationMgrams(m, is_, false, (sbyte) 0, ignoreSecurity);
			return m;
		}

		/// <summary>
		/// Reads a single mgram from the stream, without the mgrams that belong to its operation handle.
		/// </summary>
		private IMgram readMgram (Stream is_, bool versioned, sbyte version, bool ignoreSecurity) 
		{
			// The counter is reset for each mgram, so it measures one mgram at a time, including
			// each nested child.
			if (m_counter != null) 
				m_counter.resetCounter();
		
			IMgram m = null;
			// The non-secure parse gets no input stream, protection or context. Only the listener,
			// counter and TTE flag are passed.
			if (!ignoreSecurity) {
				if (versioned)
					m = Mgram.createMgram(version,
						is_, m_sis, m_mp, m_csc, m_listener, m_counter, m_isTTEttlConvert);
				else
					m = Mgram.createMgram(is_, m_sis, m_mp, m_csc, m_listener, m_counter, m_isTTEttlConvert);
			} else {
				if (versioned)
					m = Mgram.createMgramNonSecure(version, is_, m_listener, m_counter, m_isTTEttlConvert); // non-secure case
				else
					m = Mgram.createMgramNonSecure(is_, m_listener, m_counter, m_isTTEttlConvert); // non-secure case
			}
			return m;
		}

		/// <summary>
		/// Reads the mgrams of the operation handle of m, including nested ones, without recursion.
		/// </summary>
		private void readOperationMgrams (IMgram m, Stream is_, bool versioned, sbyte version, bool ignoreSecurity) 
		{
			if (!m.supportsOperationHandle())
				return;
			Stack<IMgram> parents = new Stack<IMgram>();
			Stack<int> remaining = new Stack<int>();
			parents.Push(m);
			remaining.Push(readOperationMgramCount(is_));
			while (parents.Count > 0) {
				// The count is popped and pushed back as left - 1 before the child is read, so a
				// nested parent pushed below sits on top of the right remaining entry. A count of
				// zero or less is treated as "no children". For example, -3 closes the parent at
				// once without reading anything.
				int left = remaining.Pop();
				if (left <= 0) {
					// A finished parent is attached to its own parent only now, after all of its
					// children are read. Because the stream holds the whole subtree before the
					// next sibling, the parent list keeps stream order. The root m is never added
					// to anything; the caller gets it back.
					IMgram done = parents.Pop();
					if (parents.Count > 0)
						parents.Peek().getOperationHandle().addMgram(done);
					continue;
				}
				remaining.Push(left - 1);
				IMgram m2 = readMgram(is_, versioned, version, ignoreSecurity);
				// A child with its own operation handle becomes the new top parent, and its count
				// is read straight away. Read it later and the next child's first bytes would be
				// taken as the count.
				if (m2.supportsOperationHandle()) {
					parents.Push(m2);
					remaining.Push(readOperationMgramCount(is_));
				} else {
					parents.Peek().getOperationHandle().addMgram(m2);
				}
			}
		}

		/// <summary>
		/// The count is a 4-byte int taken with StreamUtil.readInt. If checkIfAvailable reports
		/// fewer than 4 bytes, the read fails with EMgramUnknownBufferSizeException and leaves the
		/// partly built tree unattached.
		/// </summary>
		private int readOperationMgramCount (Stream is_) 
		{
			if (MgramUtil.checkIfAvailable(is_,4)) {
				return Welrano.Client.Util.StreamUtil.readInt(is_);
			}
			throw new EMgramUnknownBufferSizeException("unknown buffer size");
		}
	
		/// <summary>
		/// Constructs an IMgram object from the stream, is_, of bytes. This object is built using the specified
		/// message version. This code decrypts the data, according to the security 
		/// level, prior to constructing the object.
		/// This method blocks on the stream until 
		/// the full bytes representing a message is read. If the sender of 
		/// a message sent bytes to represent the message size bytes and
		/// incorrect # of bytes are sent, this method may never return.
		/// </summary>
		/// <param name="is_">The stream touched by this object.</param>
		/// <returns>IMgram object constructed from is_.</returns>
		/// <param name="version"> the version has to be valid.  It cannot be 0x80</param>
		/// <exception cref="EBufferTooSmallException"></exception>
		/// <exception cref="EIOException"></exception>
		/// <exception cref="EMgramChecksumMismatchException"></exception>
		/// <exception cref="EMgramVersionMismatchException"></exception>
		/// <exception cref="ENetworkSecurityException"></exception>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException"></exception>
		public virtual IMgram createMgram (byte version, Stream is_) 
		{
			// The byte is reinterpreted as signed. For example, 0x1A stays 26, and 0x80 becomes
			// -128.
			return createMgram((sbyte) version, is_, m_ignoreEncryption);
		}
		/// <summary>
		/// Constructs an IMgram object from the stream, is_, of bytes. This object is built using the specified
		/// message version. This code decrypts the data, according to the security 
		/// level, prior to constructing the object.
		/// This method blocks on the stream until 
		/// the full bytes representing a message is read. If the sender of 
		/// a message sent bytes to represent the message size bytes and
		/// incorrect # of bytes are sent, this method may never return.
		/// </summary>
		/// <param name="is_">The stream touched by this object.</param>
		/// <returns>IMgram object constructed from is_.</returns>
		/// <param name="version"> the version has to be valid, can be 0x80</param>
		/// <param name="ignoreSecurity">if true, no encryption is applied to the
		/// the newly created mgram.</param>
		/// <exception cref="EBufferTooSmallException"></exception>
		/// <exception cref="EIOException"></exception>
		/// <exception cref="EMgramChecksumMismatchException"></exception>
		/// <exception cref="EMgramVersionMismatchException"></exception>
		/// <exception cref="ENetworkSecurityException"></exception>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException"></exception>
		private IMgram createMgram (sbyte version, Stream is_, bool ignoreSecurity) 
		{
			IMgram m = readMgram(is_, true, version, ignoreSecurity);
			// Children are read with the versioned parser, and their settings are passed
			// separately from the top-level mgram's.
			readOperationMgrams(m, is_, true, (sbyte) -1, m_ignoreEncryption);
			return m;
		}
	
		/// <summary>
		/// This method writes the output for a specified Mgram to stream.
		/// </summary>
		/// <param name="m">The Mgram to write to the output stream.</param>
		/// <param name="os">The output stream.</param>
		/// <exception cref="EMgramInternalException"></exception>
		/// <exception cref="ENetworkSecurityException"></exception>
		private void writeMgramToNetworkStream(IMgram m, Stream os) 
		{
			m.writeMgramToNetworkStream(os, m_csc, m_sos, m_mp); 
		}
	
		/// <summary>
		/// This method delivers the specified Mgram to the specified output stream.
		/// </summary>
		/// <param name="m">The Mgram to deliver.</param>
		/// <param name="os">The output stream used to write the specified Mgram.</param>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">Thrown when XA error occurs.</exception>
		/// <exception cref="ENetworkSecurityException">This exception servers as a main exception thrown
		/// whenever the underlying connection/session is closed unexpectedly or the broker closes the connection.
		/// <exception cref="EMgramObjectFlowAlreadySentException"></exception>
		/// </exception>
		public virtual void deliver (IMgram m, Stream os) 
		{
			deliver(m, -1, os);
		}

		/// <summary>
		/// This method delivers the specified Mgram to the specified output stream.
		/// </summary>
		/// <param name="m">The Mgram to deliver.</param>
		/// <param name="channel">The specified channel number.</param>
		/// <param name="os">The output stream used to write the specified Mgram.</param>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">Thrown when XA error occurs.</exception>
		/// <exception cref="ENetworkSecurityException">This exception servers as a main exception thrown
		/// whenever the underlying connection/session is closed unexpectedly or the broker closes the connection.
		/// <exception cref="EMgramObjectFlowAlreadySentException"></exception>
		/// </exception>
		public virtual void deliver (IMgram m, int channel, Stream os) 
		{
			m.writeMgramToNetworkStream(os, channel, m_csc, m_sos, m_mp);
			if (m.supportsOperationHandle()) {
				MsgSupport.ListCollectionSupport list = m.getOperationHandle().getMgramList();
				// A null list still writes a count of 0. Without it the reader would take the next
				// mgram's bytes as the count.
				if (list != null) {
					StreamUtil.writeInt(list.Count, os);
					for (int i=0; i<list.Count; i++) {
						// m is reassigned to each child here, so after this loop m no longer
						// refers to the mgram passed in. Any code added after the loop must not
						// use m.
						m = (IMgram) list[i];
						deliver(m,channel,os);
					}
				} else {
					StreamUtil.writeInt(0,os);
				}
			}
		}
	
		/// <summary>
		/// This method delivers the specified Mgram to the specified output stream.
		/// </summary>
		/// <param name="m">The Mgram to deliver.</param>
		/// <param name="csc">The client's session context.</param>
		/// <param name="os">The output stream used to write the specified Mgram.</param>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">Thrown when XA error occurs.</exception>
		/// <exception cref="ENetworkSecurityException">This exception servers as a main exception thrown
		/// whenever the underlying connection/session is closed unexpectedly or the broker closes the connection.
		/// <exception cref="EMgramObjectFlowAlreadySentException"></exception>
		/// </exception>
		public virtual  void secureDeliver(IMgram m, SecurityContext csc, Stream os) 
		{
			secureDeliver(m, csc, os, false);
		}
	
		/// <summary>
		/// This method delivers the specified Mgram to the specified output stream.
		/// </summary>
		/// <param name="m">The Mgram to deliver.</param>
		/// <param name="csc">The client's session context.</param>
		/// <param name="os">The output stream used to write the specified Mgram.</param>
		/// <param name="ignoreSecurity">if true, no encryption is applied to the Mgram.</param>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">Thrown when XA error occurs.</exception>
		/// <exception cref="ENetworkSecurityException">This exception servers as a main exception thrown
		/// whenever the underlying connection/session is closed unexpectedly or the broker closes the connection.
		/// <exception cref="EMgramObjectFlowAlreadySentException"></exception>
		/// </exception>
		private void secureDeliver(IMgram m, SecurityContext csc, Stream os, bool ignoreSecurity) 
		{
			// Dispatch order: message-key security (MKey MAC header or MKey digest) is checked
			// first, then session-key security (SKey digest or SKey encryption), and anything else
			// falls to the plain write below. When ignoreSecurity is true both sliced paths are
			// skipped even for a secure mgram.
			if (m.getSecure()) {
				if (SecurityLogic.isMKeyMacHeader(m.getSecurity()) ||
					SecurityLogic.isMKeyDigest(m.getSecurity())) {
					if (!ignoreSecurity) {
						messageKeySlicedDelivery(m, m.getChannel(), csc, os);
						// The sliced delivery methods write the operation children themselves
						// through deliverSecureOperationPayloads. Returning here keeps the
						// children from being written a second time by the call at the bottom.
						return;
					}
				}
			}
			if (m.getSecure()) {
				if (SecurityLogic.isSKeyDigest(m.getSecurity()) ||
					SecurityLogic.isSKeyEncryption(m.getSecurity())) {
					if (!ignoreSecurity) {
						sessionKeySlicedDelivery(m, m.getChannel(), csc, os);
						return;
					}
				}
			}

			// Non-secure writes pass true as the last argument. Secure writes go through the
			// network-stream path with this instance's m_sos and m_mp.
			if (ignoreSecurity)
				m.writeMgramToStreamNonSecure(os, m.getChannel(), true);
			else
				m.writeMgramToNetworkStream(os, m.getChannel(), csc, m_sos, m_mp);
			// Same count-then-children layout as deliver(). Each child goes back through
			// secureDeliver, so it picks its own path from its own security bits.
			deliverSecureOperationPayloads(m, m.getChannel(), csc, os, false);
		}
	
		/// <summary>
		/// This method delivers the specified Mgram to the specified output stream.
		/// </summary>
		/// <param name="m">The Mgram to deliver.</param>
		/// <param name="channel">The channel number.</param>
		/// <param name="csc">The client's session context.</param>
		/// <param name="os">The output stream used to write the specified Mgram.</param>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">Thrown when XA error occurs.</exception>
		/// <exception cref="ENetworkSecurityException">This exception servers as a main exception thrown
		/// whenever the underlying connection/session is closed unexpectedly or the broker closes the connection.
		/// <exception cref="EMgramObjectFlowAlreadySentException"></exception>
		/// </exception>
		private void messageKeySlicedDelivery(IMgram m, int channel, SecurityContext csc, Stream os) 
		{
			// Header and payload are written by hand here instead of through
			// writeMgramToNetworkStream. The order is static header, then dynamic header (which
			// carries the encrypted message key), then payload, then operation children.
			IMgramConverterHandle mcH = m.getMgramConverterHandle();
		
			// The pad is recalculated against m_mp before any header bytes are written. This keeps
			// the headers consistent with the payload that follows.
			mcH.recalculatePad(m_mp);

			// The buffer is allocated on the first call, sized by m_mp's output size for its
			// secret key length, and reused for every later message on this instance. Each call
			// overwrites it with the current message key.
			if (m_encryptedMessageKey == null) {
				m_encryptedMessageKey = new byte[m_mp.getOutputSize(m_mp.getSecretKeyLength())];
			}
			m.getBrokerHandle().encryptMessageKey(m_encryptedMessageKey, m_mp);
		
			StaticHeader.writeToStream(os, mcH.getInternalStaticHeader(), channel, true);
			// The message-key path passes the encrypted key and no MAC. The session-key path below
			// does the reverse.
			mcH.getInternalDynamicHeader().writeToStream(os, m_mp, m_encryptedMessageKey, null);
			// The payload is written with a null secure stream, so here it does not go through
			// m_sos. Compare sessionKeySlicedDelivery, which passes m_sos.
			m.writePayloadToStream(os, null);

			deliverSecureOperationPayloads(m, channel, csc, os, false);
		}
		
		/// <summary>
		/// This method delivers the specified Mgram to the specified output stream.
		/// </summary>
		/// <param name="m">The Mgram to deliver.</param>
		/// <param name="channel">The channel number.</param>
		/// <param name="csc">The client's session context.</param>
		/// <param name="os">The output stream used to write the specified Mgram.</param>
		/// <param name="ignoreSecurity">if true, no encryption is applied to the Mgram.</param>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">Thrown when XA error occurs.</exception>
		/// <exception cref="ENetworkSecurityException">This exception servers as a main exception thrown
		/// whenever the underlying connection/session is closed unexpectedly or the broker closes the connection.
		/// <exception cref="EMgramObjectFlowAlreadySentException"></exception>
		/// </exception>
		private void deliverSecureOperationPayloads(IMgram m, int channel, 
			SecurityContext csc, Stream os, bool ignoreSecurity) 
		{
			// Children are written with the same 4-byte count prefix as deliver(), and a null list
			// writes 0.
			if (m.supportsOperationHandle()) {
				MsgSupport.ListCollectionSupport list = m.getOperationHandle().getMgramList();
				if (list != null) {
					StreamUtil.writeInt(list.Count,os);
					for (int i=0; i<list.Count; i++) {
						m = (IMgram) list[i];
						secureDeliver(m, csc, os, ignoreSecurity);
					}
				} else {
					StreamUtil.writeInt(0,os);
				}
			}
		}
	
		/// <summary>
		/// This method delivers the specified Mgram to the specified output stream.
		/// </summary>
		/// <param name="m">The Mgram to deliver.</param>
		/// <param name="channel">The channel number.</param>
		/// <param name="csc">The client's session context.</param>
		/// <param name="os">The output stream used to write the specified Mgram.</param>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">Thrown when XA error occurs.</exception>
		/// <exception cref="ENetworkSecurityException">This exception servers as a main exception thrown
		/// whenever the underlying connection/session is closed unexpectedly or the broker closes the connection.
		/// <exception cref="EMgramObjectFlowAlreadySentException"></exception>
		/// </exception>
		private void sessionKeySlicedDelivery(IMgram m, int channel, SecurityContext csc, Stream os) 
		{
			// Same write order as messageKeySlicedDelivery: static header, dynamic header,
			// payload, children.
			IMgramConverterHandle mcH = m.getMgramConverterHandle();
		
			mcH.recalculatePad(m_mp);
		
			// A MAC is computed only for SKey digest, using the session digest key. For SKey
			// encryption alone, mac stays null and the dynamic header is written without one.
			byte[] mac = null;
			if (SecurityLogic.isSKeyDigest(m.getSecurity()))
				mac = mcH.calculateMac(csc.getDigestKey(), m_mp);
		
			StaticHeader.writeToStream(os, mcH.getInternalStaticHeader(), channel, true);
			mcH.getInternalDynamicHeader().writeToStream(os, m_mp, null, mac);
			// The payload goes through m_sos, so sequential encryption state in that stream
			// advances with every message written this way.
			m.writePayloadToStream(os, m_sos);
			deliverSecureOperationPayloads(m, channel, csc, os, false);
		}
		
		/// <summary>
		/// This method writes the mgram to the output stream. No encryption or decryption will be applied 
		/// to write the Mgram.
		/// </summary>
		/// <param name="os">The output stream to write to</param>
		/// <param name="m">the mgram to write</param>
		/// <param name="tteTTLConvert">If this is true, it modifies the TTE if the handaler supports the TTE and
		/// converts the TTL to TTE.</param>
		/// <exception cref="EMgramException">A general Mgram exception.</exception>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">This exception is thrown when an error has
		///  occurred that might not be handled transparently to the conversion person. </exception>
		public virtual  void writeMgramToStreamNonSecure(Stream os, IMgram m, bool tteTTLConvert)
		{
			// Uses the same count-then-children layout as deliver(), but with no security applied
			// at any level. tteTTLConvert is passed down to every child.
			m.writeMgramToStreamNonSecure(os, tteTTLConvert);
			if (m.supportsOperationHandle()) {
				IOperationHandle opH = m.getOperationHandle();
				MsgSupport.ListCollectionSupport mList = opH.getMgramList();
				if (mList != null) {
					int noOfMesgs = mList.Count;
					StreamUtil.writeInt(noOfMesgs, os);
					IEnumerator enumerator = mList.GetEnumerator();
					while(enumerator.MoveNext())
					{
						IMgram next = (IMgram)enumerator.Current;
						writeMgramToStreamNonSecure(os, next, tteTTLConvert);
					}
				} else {
					StreamUtil.writeInt(0, os);
				}
			}
		}

		/// <summary>
		/// This method creates a mgram object from the byte array.
		/// </summary>
		/// <param name="data">The byte array.</param>
		/// <returns>The cereated IMgram object.</returns>
		/// <exception cref="EBufferTooSmallException">The array doesn't have enough bytes to construct a mgram.</exception>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">This exception is thrown when an error has
		///  occured that might not be handled transparently to the conversion person. </exception>
		public virtual IMgram createMgram (byte [] data) 
		{
			IMgram m = new Mgram(data);
			return m;
		}
	
		/// <summary>
		/// This method creates a mgram object.
		/// </summary>
		/// <param name="initialize">The fag indicating whether the mgram should be initialized or not.</param>
		/// <returns>The cereated IMgram object.</returns>
		/// <exception cref="EBufferTooSmallException">The array doesn't have enough bytes to construct a mgram.</exception>
		/// <exception cref="Welrano.Client.Xa.xaerrors.XAException">This exception is thrown when an error has
		///  occured that might not be handled transparently to the conversion person. </exception>
		public virtual IMgram createMgram (bool initialize) 
		{
			IMgram m = new Mgram(initialize);
			return m;
		}
		
		// Static methods

		/// <summary>
		/// This method creates an acknowledgement message.
		/// </summary>
		/// <param name="tracking">Tracking # of the message to be acknowledged.</param>
		/// <param name="clientID">The client id of the client that created the message to be acknowledged.</param>
		/// <param name="err">The encoded error of the message to be acknowledged.</param>
		/// <param name="channel">The Channel used to deliver this message.</param>
		/// <returns>The created ack message</returns>
		public static IMgram buildAck(long tracking, long clientID, short err, int channel) 
		{
			return buildAck(tracking, clientID, err, false, 0, false, 0, channel);
		}

		/// <summary>
		/// This method creates an acknowledgement message.
		/// </summary>
		/// <param name="msgTracking">The message tracking number</param>
		/// <param name="clientID">The client ID.</param>
		/// <param name="err">The error code double byte.</param>
		/// <param name="guaranteed">Flag to indicate guaranteed status.</param>
		/// <param name="ackTracking">The ack tracking number</param>
		/// <param name="txn">Flag to indicate transwelmezo status.</param>
		/// <param name="tid">Transaction id.</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new ack message</returns>
		public static IMgram buildAck(long msgTracking, long clientID, short err, bool guaranteed,
			long ackTracking, bool txn, int tid, int channel) 
		{
			Mgram m = null;
			m = new Mgram(false);
		
			// Each ack gets its own copies of the header templates. setChannel and the flag
			// setters below then write into the copies, never into the shared static arrays.
			byte[] sHeader = new byte[m_ackStaticHeader.Length];
			Array.Copy(m_ackStaticHeader, 0, sHeader, 0, m_ackStaticHeader.Length);
			byte[] dHeader = new byte[m_ackDynamicHeader.Length];
			Array.Copy(m_ackDynamicHeader, 0, dHeader, 0, m_ackDynamicHeader.Length);

			StaticHeader.setChannel(channel, sHeader);
			m.setStaticHeader(sHeader);
			m.setDynamicHeaderCache(dHeader);

			m.setType(MgramConstants.MGRAM_ACK_V2);
			byte[] payload =  AckPayload.createPayload(
				msgTracking, clientID, err, guaranteed, ackTracking, txn, tid);

			// The length comes from the real payload and replaces the 16 placed in the template by
			// the static constructor.
			DefaultDynamicHeader.setMessageLength(payload.Length, dHeader);
		
			// The template has default flags, so guaranteed and txn are written only when true; a
			// false argument leaves the template value.
			if (guaranteed) {
				StaticHeader.setGuarenteed(guaranteed, sHeader);
			}

			if (txn) {
				StaticHeader.setTxn(txn, sHeader);
			}

			m.setPayloadCache(payload);
		
			return m;
		}
	
		/// <summary>
		/// This method creates a Q flow control acknowledgement message.
		/// </summary>
		/// <param name="msgTracking">The tracking number of the message being acknowledged.</param>
		/// <param name="clientID">The client ID.</param>
		/// <param name="err">The Error code double byte.</param>
		/// <param name="guaranteed">The flag to indicate guaranteed status.</param>
		/// <param name="ackTracking">The ack tracking number</param>
		/// <param name="txn">The flag to indicate transwelmezo status.</param>
		/// <param name="tid">The transaction id.</param>
		/// <param name="channel">The channel number.</param>
		/// <returns>The newly created ack message</returns>
		public static IMgram buildQAck(long msgTracking, long clientID, short err, bool guaranteed,
			long ackTracking, bool txn, int tid, int channel) 
		{
			IMgram res = null;
			res = buildAck(msgTracking, clientID, err, guaranteed, ackTracking, txn, tid, channel);
			// A Q ack uses the same layout and payload as a normal ack; only the type byte
			// differs.
			res.setType(MgramConstants.MGRAM_QUEUE_SESSION_FLOW_CONTROL);
			return res;
		}
	
		/// <summary>
		/// This method creates a window ack message.
		/// </summary>
		/// <param name="receiptTracking">The receipt tracking of the message being acknowledged.</param>
		/// <param name="storageTracking">The storage tracking of the message</param>
		///  being acknowledged.
		/// <param name="err">The Error code double byte.</param>
		/// <param name="guaranteed">The flag to indicate guaranteed status.</param>
		/// <param name="ackTracking">The ack tracking number</param>
		/// <param name="txn">The flag to indicate transwelmezo status.</param>
		/// <param name="tid">The transaction id.</param>
		/// <param name="channel">The channel number.</param>
		/// <returns>The newly created window ack message</returns>
		public static IMgram buildWindowAck(long receiptTracking, long storageTracking, short err,
			bool guaranteed, long ackTracking, bool txn, int tid, int channel) 
		{
			Mgram m = new Mgram(false);
			// The type comes from the window-ack static template, so there is no setType call
			// here. The dynamic header template is the same one used for plain acks, and its
			// length is replaced below.
			byte[] sHeader = new byte[m_windowAckStaticHeader.Length];
			Array.Copy(m_windowAckStaticHeader, 0, 
				sHeader, 0, m_windowAckStaticHeader.Length);
			byte[] dHeader = new byte[m_ackDynamicHeader.Length];
			Array.Copy(m_ackDynamicHeader, 0, 
				dHeader, 0, m_ackDynamicHeader.Length);

			StaticHeader.setChannel(channel, sHeader);
			m.setStaticHeader(sHeader);
			m.setDynamicHeaderCache(dHeader);

			byte[] payload =  AckPayload.createWindowAckPayload(
				receiptTracking, storageTracking, err, guaranteed, ackTracking, txn, tid);
		
			DefaultDynamicHeader.setMessageLength(payload.Length, dHeader);
		
			if (guaranteed) {
				StaticHeader.setGuarenteed(guaranteed, sHeader);
			}

			if (txn) {
				StaticHeader.setTxn(txn, sHeader);
			}

			m.setPayloadCache(payload);

			return m;
		}

		/// <summary>
		/// This method creates an ack list meassage.
		/// </summary>
		/// <returns>An ack list mgram.</returns>
		public static IMgram buildAckList() 
		{
			Mgram m = new Mgram(false);
			m.setStaticHeader(StaticHeader.getDefaultByteArray());
			m.setDynamicHeader(new DefaultDynamicHeader(m));
			m.setPayload(new AckListPayload(m));
			m.setType(MgramConstants.MGRAM_ACKLIST);
			m.setPriority(MgramConstants.ACK_PRIORITY);
			return m;
		}

		/// <summary>
		/// This method creates a queuing GetRequest mgram.
		/// </summary>
		/// <param name="secure">indicates if the mgram need be secured.</param>
		/// <param name="channel">The mgram channel.</param>
		/// <param name="receiveType">Receive type.</param>
		/// <param name="prefetchCount">The prefetch count.</param>
		/// <param name="subject">The subject.</param>
		/// <returns>A GetRequest mgram.</returns>
		public static IMgram buildQueueGetRequestMgram(bool secure, int channel,
			short receiveType, int prefetchCount, String subject) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_QUEUE);
			m.setChannel(channel);
			m.setSubject(subject);
			m.setDestinationAddressFormat(Mgram.SubjectBased);
			// The destination vector is computed from the subject with a "$Q." prefix, while
			// setSubject keeps the unprefixed name. For subject "orders", the vector is computed
			// from "$Q.orders".
			var val = SubjectUtil.computeMatchVector("$Q." + subject);
			m.setDestinationAddress(ArrayUtil.IntToByte(val));
		
			// Body layout: receiveType as a 2-byte short at offset 0, then prefetchCount as a
			// 4-byte int at offset 2; 2 + 4 = 6 bytes.
			byte[] b = new byte[6];
			int pos = 0;
			ArrayUtil.writeShort(b, pos, receiveType);
			pos += 2;
			ArrayUtil.writeInt(b, pos, prefetchCount);

			m.setBody(b);
			// Marking secure sets a null security and attribute 0. The actual protection is chosen
			// when the mgram is delivered.
			if (secure == true) {
				m.setMgramSecure(null);
				m.setSecurityAttribute(0);
			}
			// sync() runs after every field is set, so the serialized form reflects all of them.
			m.sync();
			return m;
		}
	
		/// <summary>
		/// This method creates a queuing RemoteReceiver open mgram.
		/// </summary>
		/// <param name="secure">indicates if the mgram need be secured.</param>
		/// <param name="channel">The mgram channel.</param>
		/// <param name="subject">The queue's subject.</param>
		/// <param name="msgSelector">The message selector string</param>
		/// <returns>An opening RemoteReceiver mgram.</returns>
		public static IMgram buildQueueOpenRemoteReceiverMgram(bool secure, int channel,
			String subject, String msgSelector) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_OPEN_REMOTE_RECEIVER);
			m.setChannel(channel);
			m.setSubject(subject);
			m.setDestinationAddressFormat(Mgram.SubjectBased);
			var val = SubjectUtil.computeMatchVector("$Q." + subject);
			m.setDestinationAddress(ArrayUtil.IntToByte(val));
			m.setRouteLimit(1);
			byte[] b = null;
			MemoryStream os = new MemoryStream();
			try {
				// A null selector is written as an empty string, so the body always holds a string
				// entry. If the write throws, the error is logged and the body is whatever bytes
				// reached os.
				StreamUtil.writeUTF((msgSelector == null ? "" : msgSelector), os);
			}
			catch (IOException e) 
			{
				MsgSupport.WriteStackTrace(e, Console.Error);
			}
			b = os.ToArray();
		
			m.setBody(b);
			if (secure == true) {
				m.setMgramSecure(null);
				m.setSecurityAttribute(0);
			}
			m.sync();
			return m;
		}
	
		/// <summary>
		/// This method creates a queuing RemoteReceiver close mgram.
		/// </summary>
		/// <param name="secure">indicates if the mgram need be secured.</param>
		/// <param name="channel">The mgram channel.</param>
		/// <param name="subject">The queue's subject.</param>
		/// <param name="msgSelector">The message selector string</param>
		/// <returns>A closing RemoteReceiver mgram.</returns>
		public static IMgram buildQueueCloseRemoteReceiverMgram(bool secure, int channel,
			String subject, String msgSelector) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_CLOSE_REMOTE_RECEIVER);
			m.setChannel(channel);
			m.setSubject(subject);
			m.setDestinationAddressFormat(Mgram.SubjectBased);
			var val = SubjectUtil.computeMatchVector("$Q." + subject);
			m.setDestinationAddress(ArrayUtil.IntToByte(val));
			m.setRouteLimit(1);
			byte[] b = null;
			MemoryStream os = new MemoryStream();
			try {
				// Same body rule as the open mgram: a null selector is written as an empty string,
				// and a failed write is logged, not thrown.
				StreamUtil.writeUTF((msgSelector == null ? "" : msgSelector), os);
			}
			catch (IOException e) 
			{
				MsgSupport.WriteStackTrace(e, Console.Error);
			}
			b = os.ToArray();
		
			m.setBody(b);
			if (secure == true) {
				m.setMgramSecure(null);
				m.setSecurityAttribute(0);
			}
			m.sync();
			return m;
		}
	
		/// <summary>
		/// This method creates a ping request message.
		/// </summary>
		/// <param name="payload"> The payload.</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>A ping request mgram.</returns>
		public static IMgram buildPingRequest(byte[] payload, int channel) 
		{
			IMgram m = null;
			try {
				// The mgram is built by cloning the prebuilt template, so only the channel and
				// body set below differ from it.
				m = (IMgram)m_pingRequest.Clone();
			} catch (Exception) {}
			m.setChannel(channel);
			m.setBody(payload);
			return m;
		}
	
		/// <summary>
		/// This method creates a ping repply message.
		/// </summary>
		/// <param name="m">The Mgram to send.</param>
		/// <returns>A ping reply mgram.</returns>
		public static IMgram buildPingReply(IMgram m) 
		{
			IMgram replyMsg = null;
			try {
				// The reply copies the request's channel and raw body, so the peer gets back
				// exactly the payload it sent.
				replyMsg = (IMgram)m_pingReply.Clone();
			} catch (Exception) {}
			replyMsg.setChannel(m.getChannel());
			replyMsg.setBody(m.getRawBody());
			return replyMsg;
		}
	
		/// <summary>
		/// This method creates a disconnect request message.
		/// </summary>
		/// <param name="channel">The channel.</param>
		/// <param name="forceDisconnect">The flag.</param>
		/// <returns>A disconnect request mgram.</returns>
		public static IMgram buildDisconnectRequest(int channel, bool forceDisconnect) {
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_DISCONNECT);
			m.setPriority(0);
			m.setRequestReplyType((short)MgramConstants.EASY_REQUEST_REPLY);
			m.setChannel(channel);
			m.setReplyToAddressFormat(Mgram.ChannelBased);
			// One-byte body: 1 asks for a forced disconnect, 0 for a normal one.
			byte [] b = new byte[1]; b[0] = (byte)(forceDisconnect? 1: 0);
			m.setBody(b);
			return m;
		}

		/// <summary>
		/// This method creates a flow control message.
		/// </summary>
		/// <param name="minPriority">Specifies the lowest priority that the client will 
		/// accept at this time. Any message received on the the client's ingress stream
		/// with a hi-byte priority lower than this value must not be delivered to the client
		/// by the Broker. A value of zero means all messages. A value of 5 means ttl and above.
		/// </param>
		/// <param name="channel">Channel number</param>
		/// <returns>The newly created flow control mgram.</returns>
		public static IMgram buildFlowControlMgram(byte minPriority, int channel) 
		{
			Mgram m = new Mgram(false);
		
			// All three templates are copied before minPriority and the channel are written, so
			// the shared arrays never change. The dynamic header keeps the fixed message length of
			// 1 set in the static constructor.
			byte [] payload = new byte[m_flowControlPayload.Length];
			Array.Copy(m_flowControlPayload, 0, 
				payload, 0, m_flowControlPayload.Length);
			byte [] dHeader = new byte[m_flowControlDynamicHeader.Length];
			Array.Copy(m_flowControlDynamicHeader, 0, 
				dHeader, 0, m_flowControlDynamicHeader.Length);
			byte [] sHeader = new byte[m_flowControlStaticHeader.Length];
			Array.Copy(m_flowControlStaticHeader, 0, 
				sHeader, 0, m_flowControlStaticHeader.Length);
		
			FlowControlPayload.setMinPriority(minPriority, payload);
			StaticHeader.setChannel(channel, sHeader);

			m.setStaticHeader(sHeader);
			m.setDynamicHeaderCache(dHeader);
			m.setPayloadCache(payload);
			return m;
		}
	
		/// <summary>
		/// This method creates a Generic version message.
		/// </summary>
		/// <param name="channel">The mgram channel.</param>
		/// <param name="version">version of the message.</param>
		/// <returns>A Version mgram.</returns>
		public static IMgram buildVersionMgram(int channel, byte version) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_VERSION);
			m.setVersion(version);
			m.setChannel(channel);
			m.setPostV22();// Always let the client's mgram be v23 format.
			return m;
		}
	
		/// <summary>
		/// This method creates a Generic version message with a session version number.
		/// </summary>
		/// <param name="channel">The mgram channel.</param>
		/// <param name="version">The message version.</param>
		/// <param name="sessionVer">The session version.</param>
		/// <returns>A Version mgram.</returns>
		public static IMgram buildVersionMgram(int channel, byte version, byte sessionVer) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_VERSION);
			m.setVersion(version);
			m.setChannel(channel);
			m.setPostV22();// Always let the client's mgram be v23 format.
			m.setSessionVer(sessionVer);
			return m;
		}
	
		/// <summary>
		/// This method creates a connect mgram.
		/// </summary>
		/// <param name="payload">The payload of connect message.</param>
		/// <param name="channel">The message channel.</param>
		/// <returns>A Connect mgram.</returns>
		public static IMgram buildConnectMgram(byte[] payload, int channel) 
		{
			Mgram m = new Mgram(true);
			m.setType(1);
			m.setRequestReplyType((short)MgramConstants.REQUEST_NOREPLY);
			m.setChannel(channel);
			m.setBody(payload);
			return m;
		}

		/// <summary>
		/// This method creates an ErrorMgram.
		///
		/// If m == null,
		/// + error.type = -1
		/// + error.body
		///   = new Error(0, errcode).toByteArray()
		/// Else if m.request() == true
		/// + error.type = -1
		/// + error.body
		///   = new Error(m.getType(), errcode).toByteArray()
		/// Else if m.isReply() == true
		/// + error.type = -1
		/// + error.body
		///   = new Error(m.type, errcode) + "\n" + m.body
		/// </summary>
		/// <param name="errcode">The error code.</param>
		/// <param name="errinfo">The error info.</param>
		/// <param name="m">The Mgram that needs to be converted to an error Mgram.
		/// </param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The newly create Error Mgram.</returns>
		public static IMgram buildErrorMgram(
			int errcode,
			int errinfo,
			IMgram m,
			int channel)
		{
			Mgram errorMsg = new Mgram(false);
			errorMsg.setStaticHeader(StaticHeader.getDefaultByteArray());
			errorMsg.setDynamicHeader(new DefaultDynamicHeader(errorMsg));
			errorMsg.setPayload(new ErrorPayload(errorMsg));
			// The ID is copied only when the source mgram has one. A null m produces an error
			// mgram with no ID.
			if (m != null && m.hasID()) {
				errorMsg.setID(m.getID());
			}
			// Type -1 makes getPayloadObject rebuild an ErrorPayload when this mgram is read back.
			errorMsg.setType(-1);
			errorMsg.setChannel(channel);
			errorMsg.getErrorHandle().setErrCode(errcode);
			errorMsg.getErrorHandle().setErrInfo(errinfo);
		
			return errorMsg;
		}

		/// <summary>
		/// This method builds the Transaction Request for the default Tx type of Commit. 
		/// This will allow for the Chained or Un-chained use of this command.
		/// </summary>
		/// <param name="chained">Flag to indicate chained or unchained txns.</param>
		/// <param name="tid">The transaction ID</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="clientId">The production client's 64-bit addresss</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new Transaction Request mgram.</returns>
		public static IMgram buildTxnRequest (
			bool chained, 
			int tid, 
			int tracking, 
			long clientId,
			int channel) 
		{
			// Unused fields get placeholders: -1 for lifespan and channel status, null for the
			// transaction and channel IDs.
			return buildGenericTxnRequest (
				MgramConstants.TX_REQUEST_COMMIT_SUBTYPE, false, chained, tid, tracking, clientId, channel, null, -1, false, -1, null);
		}

		/// <summary>
		/// This method builds the Transaction Request for a Commit. This method sets the Xo Flag and is 
		/// used to issue a "Transaction One Shot" Txn. This means that the entire message is contained 
		/// within this one packet.
		/// </summary>
		/// <param name="xo">Flag to indicate one-shot transaction.</param>
		/// <param name="chained">Flag to indicate chained or unchained txns.</param>
		/// <param name="tid">The transaction ID</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="clientId">The production client's 64-bit addresss</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new Transaction Request mgram.</returns>
		public static IMgram buildCommitTxnRequest (
			bool xo,
			bool chained, 
			int tid, 
			int tracking, 
			long clientId,
			int channel) 
		{
			return buildGenericTxnRequest (
				MgramConstants.TX_REQUEST_COMMIT_SUBTYPE, xo, chained, tid, tracking, clientId, channel, null, -1, false, -1, null);
		}

		/// <summary>
		/// This method builds the Transaction Request for a Commit with no duplicates. This method sets the 
		/// appropriate structure so that when the broker recieves the Txn, it will scan the currnet 
		/// transaction log file for a previous instance of itself and not commit if found.
		/// </summary>
		/// <param name="xo">Flag to indicate one-shot transaction.</param>
		/// <param name="chained">Flag to indicate chained or unchained txns.</param>
		/// <param name="tid">The transaction ID</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="clientId">The production client's 64-bit addresss</param>
		/// <param name="channel">Channel number.</param>
		/// <param name="transactionId">The UTID for the transaction.</param>
		/// <param name="lifespan">The span of time for which the Connection Service should wait before 
		/// closing the connection if it does not receive a response or request right after 
		/// sending the last one.</param>
		/// <returns>The new Transaction Request mgram.</returns>
		public static IMgram buildNoDupCommitTxnRequest (
			bool xo,
			bool chained, 
			int tid, 
			int tracking, 
			long clientId,
			int channel,
			String transactionId,
			long lifespan)
		{
			return buildGenericTxnRequest (
				MgramConstants.TX_REQUEST_COMMIT_NO_DUP_SUBTYPE, xo, chained, tid, tracking, clientId, channel, transactionId, lifespan, false, -1, null);
		}

		/// <summary>
		/// This method builds the Transaction Request for a Channel Commit with no duplicates. 
		/// This method sets the appropriate structure so that when the broker recieves this, it will scan the 
		/// current transaction log file for a previous instance of itself and not commit if found.
		/// </summary>
		/// <param name="xo">Flag to indicate one-shot transaction.</param>
		/// <param name="chained">Flag to indicate chained or unchained txns.</param>
		/// <param name="tid">The transaction ID</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="clientId">The production client's 64-bit addresss</param>
		/// <param name="channel">Channel number.</param>
		/// <param name="transactionId">The UTID for the transaction.</param>
		/// <param name="lifespan">The span of time for which the Connection Service should wait before 
		/// closing the connection if it does not receive a response or request right after 
		/// sending the last one.</param>
		/// <param name="channelStatus">The flag to start, stop, or verify the channel</param>
		/// <param name="channelID">The fully-qualified channel ID</param>
		/// <returns>The new Transaction Request mgram.</returns>
		public static IMgram buildNoDupChannelCommitTxnRequest (
			bool xo,
			bool chained, 
			int tid, 
			int tracking, 
			long clientId,
			int channel,
			String transactionId,
			long lifespan,
			int channelStatus,
			String channelID) 
		{
			return buildGenericTxnRequest (
				MgramConstants.TX_REQUEST_COMMIT_CHANNEL_NO_DUP_SUBTYPE, xo, chained, tid, tracking, clientId, 
				channel, transactionId, lifespan, true, channelStatus, channelID);
		}

		/// <summary>
		/// This method builds the Transaction Request for a Channel Delete with no duplicates. 
		/// This method sets the appropriate structure so that when the broker recieves this, it will scan the 
		/// current transaction log file for a previous instance of itself and not commit if found.
		/// </summary>
		/// <param name="xo">Flag to indicate one-shot transaction.</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="clientId">The production client's 64-bit addresss</param>
		/// <param name="channel">Channel number.</param>
		/// <param name="transactionId">The UTID for the transaction.</param>
		/// <param name="channelID">The fully-qualified channel ID</param>
		/// <returns>The new Transaction Request mgram.</returns>
		public virtual IMgram buildNoDupChannelDeleteTxnRequest (
			bool xo, 
			int tracking, 
			long clientId,
			int channel,
			String transactionId,
			String channelID) 
		{
			// Delete passes tid -1, chained false, lifespan 0 and channel status -1; only the
			// channel ID and transaction ID carry data.
			return buildGenericTxnRequest (
				MgramConstants.TX_REQUEST_DELETE_CHANNEL_NO_DUP_SUBTYPE, xo, false, -1, tracking, clientId, 
				channel, transactionId, 0, true, -1, channelID);
		}

		/// <summary>
		/// This method builds the Transaction Request for a Channel Update with no duplicates. 
		/// This method sets the appropriate structure so that when the broker recieves this, it will scan the 
		/// current transaction log file for a previous instance of itself and not commit if found.
		/// </summary>
		/// <param name="xo">Flag to indicate one-shot transaction.</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="clientId">The production client's 64-bit addresss</param>
		/// <param name="channel">Channel number.</param>
		/// <param name="transactionId">The UTID for the transaction.</param>
		/// <param name="lifespan">The span of time for which the Connection Service should wait before 
		/// closing the connection if it does not receive a response or request right after 
		/// sending the last one.</param>
		/// <param name="channelStatus">The flag to start, stop, or verify the channel</param>
		/// <param name="channelID">The fully-qualified channel ID</param>
		/// <returns>The new Transaction Request mgram.</returns>
		public virtual IMgram buildNoDupChannelUpdateTxnRequest (
			bool xo, 
			int tracking, 
			long clientId,
			int channel,
			String transactionId,
			long lifespan, 
			int channelStatus,
			String channelID) 
		{
			return buildGenericTxnRequest (
				MgramConstants.TX_REQUEST_UPDATE_CHANNEL_NO_DUP_SUBTYPE, xo, false, -1, tracking, clientId, 
				channel, transactionId, lifespan, true, channelStatus, channelID);
		}
		
		/// <summary>
		/// This method builds the Transaction Request for a Begin. This method sets the Xo Flag and 
		/// is mainly used to begin a transaction that will be extended to mulitple messages before committing.
		/// </summary>
		/// <param name="xo">Flag to indicate one-shot transaction.</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="clientId">The production client's 64-bit addresss</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new Transaction Request mgram.</returns>
		public static IMgram buildBeginTxnRequest (bool xo, int tracking, long clientId, int channel) {
			return buildGenericTxnRequest (
				MgramConstants.TX_REQUEST_BEGIN_SUBTYPE, xo, false, -1, 
				tracking, clientId, channel, null, -1, false, -1, null);
		}

		/// <summary>
		/// This method builds the Transaction Request for an Abort. This method sets the Xo Flag and is mainly 
		/// used to abort a currently open transaction. 
		/// Uses for the TID and Chained fields are the same in the above method.
		/// </summary>
		/// <param name="xo">Flag to indicate one-shot transaction.</param>
		/// <param name="chained">Flag to indicate chained or unchained txns.</param>
		/// <param name="tid">The transaction ID</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="clientId">The production client's 64-bit addresss</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new Transaction Request mgram.</returns>
		public static IMgram buildAbortTxnRequest (
			bool xo, 
			bool chained, 
			int tid, 
			int tracking, 
			long clientId,
			int channel) 
		{
			return buildGenericTxnRequest (
				MgramConstants.TX_REQUEST_ABORT_SUBTYPE, xo, chained, tid, tracking, clientId, channel, null, -1, false, -1, null);
		}
		
		/// <summary>
		/// This method builds the generic Transaction Request. 
		/// Calls to this method will generally set the Xo Flag and should be of type COMMIT, ABORT or BEGIN.
		/// </summary>
		/// <param name="typ">Type of transaction request.</param>
		/// <param name="xo">Flag to indicate one-shot transaction.</param>
		/// <param name="chained">Flag to indicate chained or unchained txns.</param>
		/// <param name="tid">The transaction ID</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="clientId">The production client's 64-bit addresss</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new Transaction Request mgram.</returns>
		public static IMgram buildGenericTxnRequest (
			short typ, 
			bool xo, 
			bool chained, 
			int tid, 
			int tracking, 
			long clientId,
			int channel,
			String transactionId, 
			long lifespan,
			bool isChannel,
			int channelStatus,
			String channelID) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_TXN_REQUEST);
			m.setRequestReplyType((short)MgramConstants.REQUEST_NOREPLY);
			m.setPriority(0);
			m.setChannel(channel);
			// The payload must be set before getTXNRequestHandle, because the handle belongs to
			// this payload.
			m.setPayload(new TXNRequestPayload(m));
		
			ITXNRequestHandle txnBodyH = m.getTXNRequestHandle();
			txnBodyH.setType(typ);
			txnBodyH.setXonce(xo);
			txnBodyH.setChained(chained);
			txnBodyH.setTID(tid);
			txnBodyH.setReplyTracking(tracking);
			txnBodyH.setClientId(clientId);
			txnBodyH.setTransactionId(transactionId);
			txnBodyH.setLifespan(lifespan);
			txnBodyH.setChannelState(channelStatus);
			txnBodyH.setChannelID(channelID);
		
			// sync() comes last so every handle field set above is reflected in the mgram.
			m.sync();
			return m;
		}

		/// <summary>
		/// This method builds a transaction reply.
		/// </summary>
		/// <param name="status">The status code.</param>
		/// <param name="nextTid">The transaction id.</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new Transaction Reply mgram.</returns>
		public static IMgram buildTxnReply(short status, int nextTid, int tracking, int channel) 
		{
			Mgram m = new Mgram(true);
			// The reply uses the request type with REPLY_ACK. On read, getPayloadObject gives it a
			// DefaultPayload, so the fields live only in this raw body.
			m.setType(MgramConstants.MGRAM_TXN_REQUEST);
			m.setRequestReplyType((short)MgramConstants.REPLY_ACK);
			m.setPriority(MgramConstants.HIGH_PRIORITY);
			m.setChannel(channel);
			byte[] b = new byte[TXN_REPLY_BODY_LENGTH];
			int pos = 0;
			// Offsets: status 0..1, tracking 2..5, nextTid 6..9, 10 bytes in total.
			ArrayUtil.writeShort(b, pos, status);
			pos += 2;
			ArrayUtil.writeInt(b, pos, tracking);
			pos += 4;
			ArrayUtil.writeInt(b, pos, nextTid);
			pos += 4;
			m.setBody(b);
			return m;
		}

		/// <summary>
		/// This method builds a transaction reply that is sent in responce to a transaction ttl Set Mgram.
		/// </summary>
		/// <param name="ttl">The transaction ttl.</param>
		/// <param name="nextTid">The transaction id.</param>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new Transaction Reply mgram.</returns>
		public static IMgram buildTxnActiveReply(
			long ttl, 
			int nextTid, 
			int tracking, 
			int channel) 
		{

			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_TXN_REQUEST);
			m.setRequestReplyType((short)(MgramConstants.REPLY_ACK));
			m.setPriority(MgramConstants.HIGH_PRIORITY);
			m.setChannel(channel);
			byte[] b = new byte[TXN_ACTIVE_REPLY_BODY_LENGTH];
			int pos = 0;
			// Offsets: status 0..1, tracking 2..5, ttl 6..13, nextTid 14..17, 18 bytes in total.
			ArrayUtil.writeShort(b, pos, 13); 
			pos += 2;
			ArrayUtil.writeInt(b, pos, tracking); 
			pos += 4;
			ArrayUtil.writeLong(b, pos, ttl); 
			pos += 8;
			ArrayUtil.writeInt(b, pos, nextTid); 
			pos += 4;
			m.setBody(b);
			return m;
		}
	
		/// <summary>
		/// This method builds the Transaction Extended Request.
		/// </summary>
		/// <param name="xo">Flag to indicate one-shot transaction.</param>
		/// <param name="chained"> A true indicates Chained Transaction else a Unchained Transaction.</param>
		/// <param name="tid"> Transaction ID. </param>
		/// <param name="tracking"> the tracking number for the transaction </param>
		/// <param name="clientId"> the Broker 64-bit client ID, which comes from th ConnecAck.</param>
		/// <param name="channel"> channel to receive the conenct retort mgram</param>
		/// <param name="xid"> This is the XID of the transaction</param>
		/// <param name="op"> operation to be performed</param>
		/// <returns>The new Extended Transaction Request mgram.</returns>
		public virtual IMgram buildExtendedTxnRequest(
			bool xo, 
			bool chained, 
			int tid, 
			int tracking,
			long clientId,
			int channel, 
			XidImpl xid, 
			int op) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_EXTENDED_TXN_REQUEST);
			m.setRequestReplyType((short) MgramConstants.REQUEST_NOREPLY);
			m.setPriority(0);
			m.setChannel(channel);
			// As with the basic request, the payload is set before its handle is fetched, and
			// sync() runs last.
			m.setPayload(new ExtendedTXNRequestPayload(m));

			IExtendedTXNRequestHandle ert = m.getExtendedTXNRequestHandle();
			ert.setOp(op);
			ert.setXonce(xo);
			ert.setChained(chained);
			ert.setTID(tid);
			ert.setReplyTracking(tracking);
			ert.setClientId(clientId);
			ert.setXid(xid);

			m.sync();
			return m;
		}

		/// <summary>
		/// This method Send a CONVERT message from the backup, back to the 
		/// primary, indicating that it should finish up its work and become passive,
		/// and that the backup should . send CONVERT_ACK message, and then take over.
		/// </summary>
		/// <param name="code"> Three values, 0x0000 0x8000 0x4000 requires a switch-over.</param>
		/// <param name="clientid"> not used. </param>
		/// <param name="channel">The mgram channel.</param>
		/// <param name="token"> This token value is the token received during the negotiation for
		/// the certificate</param>
		/// <returns>A GRConvert mgram.</returns>
		public static IMgram buildGRConvertMgram(long code, long clientid, int channel, long token) 
		{
			// Client doesn't have a broaker
			throw new EAssertFailure("Cannot create GR convert mgram without broker");
		}

		/// <summary>
		/// This method will create the assert mgram for Failover notification.
		/// </summary>
		/// <param name="state">The failover state.</param>
		/// <param name="localURLs">The list of local URLs.</param>
		/// <param name="standbyURLs">The list of standby URLs.</param>
		/// <returns>Failover status notification mgram.</returns>
		public virtual IMgram buildFailoverStatusNotification(
			int state,
			String[] localURLs,
			String[] standbyURLs) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_FAILOVER_STATUS_NOTIFICATION);
			m.setPriority(MgramConstants.HIGH_PRIORITY);
			// Channel 0 and a route limit of 1; the mgram is always non-secure whatever the
			// connection's security level.
			m.setChannel(0);
			m.setRouteLimit(1);
			m.setMgramNonSecure();
			m.setPayload(new FailoverStatusNotificationPayload(m));
			IFailoverStatusNotificationHandle fsnHandle = m.getFailoverStatusNotificationHandle();
			fsnHandle.setState(state);
			fsnHandle.setLocalURLs(localURLs);
			fsnHandle.setStandbyURLs(standbyURLs);
			m.sync();
			return m;
		}
		
		/// <summary>
		/// Creates a batch message from the given mgram.  
		/// The message list in the first message can point to 
		/// another batch of messages. This is useful for batching
		/// when bodies are lazy.
		/// </summary>
		/// <param name="firstMgram">the first mgram in the batch.</param>
		/// <returns>a new batch mgram.</returns>
		public static IMgram buildBatchMgram(IMgram firstMgram) 
		{
			Mgram m = new Mgram(false);
			m.setStaticHeader(StaticHeader.getDefaultByteArray());
			m.setDynamicHeader(new DefaultDynamicHeader(m));
			BatchPayload p = new BatchPayload(m);
			m.setPayload(p);
			m.setType(MgramConstants.MGRAM_BATCH);
			p.setFirstMgram(firstMgram);
			return m;
		}

		/// <summary>
		/// Creates a batch message from the given mgram.  The message list 
		/// in the first message can point to another batch of messages. 
		/// This is useful for batching when bodies are lazy. Also sets 
		/// the tid on the mgram.
		/// </summary>
		/// <param name="firstMgram">First mgram in the list.</param>
		/// <param name="tid">The transaction ID.</param>
		/// <returns>A new batch mgram.</returns>
		public static IMgram buildTxnBatchMgram(IMgram firstMgram, int tid) 
		{
			Mgram m = new Mgram(false);
			m.setStaticHeader(StaticHeader.getDefaultByteArray());
			m.setDynamicHeader(new DefaultDynamicHeader(m));
			BatchPayload p = new BatchPayload(m);
			m.setPayload(p);
			m.setType(MgramConstants.MGRAM_BATCH);
			p.setFirstMgram(firstMgram);
			// Unlike buildBatchMgram, this batch carries a tid and is marked atomic.
			p.setTid(tid);
			p.setAtomic(true);
			return m;
		}

		/// <summary>
		/// This method builds a wrapper Mgram.  The wrapper mgram can 
		/// be recognized by the IOperationHandle.isWrapperMessage method.
		/// </summary>
		/// <param name="operationType">The supported IOperationHandle_Fields value.</param>
		/// <returns>The operation mgram.</returns>
		public static IMgram buildOperationMgram(int operationType) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_OPERATION);
			// The type is set first so that getOperationHandle applies to an operation mgram.
			m.getOperationHandle().setOperationType(operationType);
			return m;
		}
	
		/// <summary>
		/// This method builds the IDR ack message.
		/// </summary>
		/// <returns>The new IDR ack mgram.</returns>
		public static IMgram buildIDRAckMgram() 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_INTERNAL_DELIVERY_RECEIPT);
			m.setPriority(MgramConstants.MAX_PRIORITY);
			m.setRouteLimit(1);
			m.setMgramNonSecure();
			m.setPayload(new IDRPayload(m));
			IIDRHandle idrh = m.getIDRHandle();
			idrh.setSubType(IIDRHandle_Constants.IDR_SUB_TYPE_ACK);
			m.sync();
			return m;
		}

		/// <summary>
		/// This method builds the IDR mgram.
		/// </summary>
		///
		/// <param name="isRequest"> if message is to be used as a request as opposed to a
		///                   response. </param>
		/// <param name="needsResponseOnLast"> indicates if the current message requires a response
		///                           message or not.</param>
		/// <param name="senderHasDoubt"> indicates if the message has doubt about any mesages.</param>
		/// <param name="dnrPubSub"> Destination-Not-Recognized pub/sub</param>
		/// <param name="dnrPTP"> Destination-Not-Recognized ptp</param>
		/// <param name="ugaPubSub"> Undeliverable-GAP pub/sub</param>
		/// <param name="ugaPTP"> Undeliverable-GAP ptp</param>
		/// <param name="preq"> IDP-request block</param>
		/// <param name="prep"> IDP-response blocks</param>
		/// <returns> A list containing the one generated IDR mgram.</returns>
		public static ArrayList buildIDRMgramList(
			bool isRequest,
			bool needsResponseOnLast,
			bool senderHasDoubt,
			ArrayList dnrPubSub, 
			ArrayList dnrPTP,
			ArrayList ugaPubSub,
			ArrayList ugaPTP,
			ArrayList preq,
			ArrayList prep) 
		{
			// The list always holds exactly one mgram, and setMore(false) below marks it as the
			// last.
			ArrayList mList = new ArrayList(10);
			byte subType = (isRequest == true ?
				IIDRHandle_Constants.IDR_SUB_TYPE_REQUEST : 
				IIDRHandle_Constants.IDR_SUB_TYPE_RESPONSE);
		
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_INTERNAL_DELIVERY_RECEIPT);
			m.setPriority(MgramConstants.MAX_PRIORITY);
			m.setRouteLimit(1);
			m.setMgramNonSecure();
			m.setPayload(new IDRPayload(m));
			IIDRHandle idrh = m.getIDRHandle();
			idrh.setSubType(subType);
			idrh.setMore(false);
			idrh.setSenderHasDoubt(senderHasDoubt);
			idrh.setResponseRequired(needsResponseOnLast);
			idrh.setDNRPTP(dnrPTP);
			idrh.setDNRPubSub(dnrPubSub);
			idrh.setUGAPTP(ugaPTP);
			idrh.setUGAPubSub(ugaPubSub);
			idrh.setPREP(prep);
			idrh.setPREQ(preq);
			m.sync();
		
			mList.Add(m);
			return mList;
		}

		/// <summary>
		/// This method creates a connection sync mgram.
		/// </summary>
		/// <param name="v">The connection sync data.</param>
		/// <returns>The connection sync mgram.</returns>
		public static IMgram buildConnectionSyncMgram(AutoVec v) 
		{
			Mgram m = new Mgram(true);
			m.setType(MgramConstants.MGRAM_CONNECTION_SYNC);
			m.setPriority(MgramConstants.MAX_PRIORITY);
			m.setRouteLimit(1);
			m.setMgramNonSecure();
			m.setPayload(new ConnectionSyncPayload(m));
			IConnectionSyncHandle csh = m.getConnectionSyncHandle();
			csh.setConnectionSyncData(v);
			m.sync();
			return m;
		}

		/// <summary>
		/// This method is used to send a single target message notification.
		/// </summary>
		/// <param name="clientID">The client ID.</param>
		/// <returns>The first message notification mgram.</returns>
		public static IMgram buildFirstMessageNotification(long clientID) 
		{
			IMgram m = buildOperationMgram(
				IOperationHandle_Fields.FIRST_MSG_NOTIFICATION);
			try {
				// The client ID is written to the payload stream. On IOException the error is
				// logged and the mgram is still returned without it.
				m.getPayloadOutputStreamHandle().Write(clientID);
			} catch (IOException e) {
				MsgSupport.WriteStackTrace(e, Console.Error);
			}
			return m;
		}
		
		/// <summary>
		/// This method is used to send a delivery finished notification.
		/// </summary>
		/// <param name="clientID">The client ID.</param>
		/// <returns>The Delivery finished mgram</returns>
		public static IMgram buildDeliveryFinished(long clientID) 
		{
			IMgram m = buildOperationMgram(
				IOperationHandle_Fields.DELIVERY_FINISHED);
			try {
				m.getPayloadOutputStreamHandle().Write(clientID);
			} catch (IOException e) {
				MsgSupport.WriteStackTrace(e, Console.Error);
			}
			return m;
		}
		
		/// <summary>
		/// This method is used to send a last message notification.
		/// </summary>
		/// <param name="clientID">The client ID.</param>
		/// <returns>The Last Message notifictaion mgram.</returns>
		public static IMgram buildLastMessageNotification(long clientID) 
		{
			IMgram m = buildOperationMgram(
				IOperationHandle_Fields.LAST_MSG_NOTIFICATION);
			try {
				m.getPayloadOutputStreamHandle().Write(clientID);
			} catch (IOException e) {
				MsgSupport.WriteStackTrace(e, Console.Error);
			}
			return m;
		}

		/// <summary>
		/// This method is used to send a single target message.
		/// </summary>
		/// <param name="clientID">The client ID.</param>
		/// <param name="msg">The message to deliver.</param>
		/// <returns>The delvier single message mgram.</returns>
		public static IMgram buildSingleTargetMessage(long clientID, IMgram msg) 
		{
			IMgram m = buildOperationMgram(
				IOperationHandle_Fields.SINGLE_TARGET_MSG);
			try {
				// If the write throws, the wrapped mgram is not added and its priority,
				// discardable flag and TTE are not copied.
				m.getPayloadOutputStreamHandle().Write(clientID);
				m.getOperationHandle().addMgram(msg);
				// The wrapper takes the priority, discardable flag and TTE of the message it
				// carries, so it is scheduled and expired like that message.
				m.setPriority(msg.getPriority());
				m.setDiscardable(msg.isDiscardable());
				m.setTTE(msg.getTTE());
			} catch (IOException e) {
				MsgSupport.WriteStackTrace(e, Console.Error);
			}
			return m;
		}

		/// <summary>
		/// This method is used to wrap the mgram.
		/// </summary>
		/// <param name="mgram">The mgram to deliver.</param>
		/// <returns>The new wrapped mgram.</returns>
		public static IMgram buildGuarFormatMgram(IMgram mgram) 
		{
			IMgram m = buildOperationMgram(
				IOperationHandle_Fields.WRAPPED_GUAR_FORMAT_MGRAM);
			// The wrapper copies the inner mgram's guaranteed tracking number. If the inner mgram
			// is not guaranteed, the wrapper is marked reliable.
			if (!mgram.isGuarenteed()) {
				m.setReliable();
			} else {
				m.setGuarenteed(mgram.getGuarenteedTrackingNum());
			}
			m.getOperationHandle().addMgram(mgram);
			return m;
		}

		/// <summary>
		/// This method is used to build a disconnect reply mgram.
		/// </summary>
		/// <param name="channel">The channel number.</param>
		/// <param name="reject">The flag to indicate whether this is a reject or not.</param>
		/// <returns>The disconect reply mgram.</returns>
		public static IMgram buildDisconnectReply(int channel, bool reject) 
		{
			// Clients don't have broker
			throw new EAssertFailure("Cannot create DisconnectReply without broker");
		}

		/// <summary>
		/// This method is used to build a TXN End of File marking mgram.
		/// </summary>
		/// <returns>Never returns; the client cannot create this mgram.</returns>
		public static IMgram buildTxnEOFMarker() 
		{
			// Client does not have broker
			throw new EAssertFailure("Cannot create TxnEOFMarker without broker");
		}

		/// <summary>
		/// This method is used to build a Transaction save point marking mgram.
		/// </summary>
		/// <returns>Never returns; the client cannot create this mgram.</returns>
		public static IMgram buildTxnSavePointMarker() 
		{
			// Client does not have broker
			throw new EAssertFailure("Cannot create TxnSavePointMarker without broker");
		}
		
		/// <summary>
		/// This method is used to build the phases done mgram, which is sent 
		/// before routing is re-started and the remote restore phases have been completed.
		/// </summary>
		/// <param name="clientID">The message target client id.</param>
		/// <returns>The remote restore phases done mgram.</returns>
		public static IMgram buildRemoteRestorePhasesDoneMgram(long clientID) 
		{
			IMgram m = buildOperationMgram(
				IOperationHandle_Fields.REMOTE_RESTORE_PHASES_DONE);
			try {
				m.getPayloadOutputStreamHandle().Write(clientID);
			} catch (IOException e) {
				MsgSupport.WriteStackTrace(e, Console.Error);
			}
			return m;
		}

		/// <summary>
		/// This method is used to build a resume mgram.
		/// </summary>
		/// <param name="channel">The channel to receive the message.</param>
		/// <param name="utfDestination">The UTF destination.</param>
		/// <param name="utfLength">The length of the destination.</param>
		/// <param name="routing">The flag whether the destination is Routing or remote.</param>
		/// <returns>The new Resume mgram.</returns>
		public static IMgram buildResumeMgram(
			int channel, 
			byte [] utfDestination,
			int utfLength,
			bool routing) 
		{
			// Client does not have broker
			throw new EAssertFailure("Cannot create Resume without broker");
		}

		/// <summary>
		/// This method is used to build a block mgram.
		/// </summary>
		/// <param name="channel">The channel number.</param>
		/// <param name="utfDestination">The destination.</param>
		/// <param name="utfLength">The length of the destination.</param>
		/// <param name="routing">The flag whether the destination is Routing or remote.</param>
		/// <returns>The new Block mgram.</returns>
		public static IMgram buildBlockMgram(
			int channel,
			byte [] utfDestination,
			int utfLength,
			bool routing) 
		{
			// Client does not have broker
			throw new EAssertFailure("Cannot create Block without broker");
		}

		/// <summary>
		/// This method builds the Nack mgram.
		/// </summary>
		/// <param name="tracking">Message tracking number.</param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new Nak mgram.</returns>
		public static IMgram buildNack(
			long tracking,  
			int channel) 
		{
			// Client does not have broker
			throw new EAssertFailure("Cannot create Nack without broker");
		}

		/// <summary>
		/// This method builds the Route Request mgram.
		/// </summary>
		/// <param name="channel">Channel number.</param>
		/// <param name="requestType">The request type.</param>
		/// <param name="requestTime">The time of the request.</param>
		/// <param name="infoCount">This number specifies how many route blocks are 
		/// in routeInfo array</param>
		/// <param name="routeInfo">Route block data.</param>
		/// <returns> The route request mgram</returns>
		public static IMgram buildRouteRequest(
			int channel,
			int requestType,
			long requestTime,
			int infoCount,
			byte[] routeInfo) 
		{
			// Client does not have broker
			throw new EAssertFailure("Cannot create Route Request without broker");
		}
		

		/// <summary>
		/// This method builds the IBConvert Response Mgram 
		/// </summary>
		/// <param name="token">
		/// The token is used as a challenge. That is the only purpose it is.
		/// </param>
		/// <param name="channel">Channel number.</param>
		/// <returns>The new IB Convert mgram.</returns>
		public static IMgram buildIBConvertMgram(long token, int channel) 
		{
			// Client does not have broker
			throw new EAssertFailure("Cannot create IB Convert without broker");
		}
		
		/// <summary>
		/// This method build a state event message to be replicated.
		/// </summary>
		/// <param name="event"> The event.</param>
		/// <param name="tteTTLConvert"> If true, converts TTL to TTE if TTE is supported.</param>
		/// <returns> The newly created state event mgram.</returns>
		public static IMgram buildStateEventMgram(IStateEvent @event, bool tteTTLConvert) 
		{
			// Client does not have broker
			throw new EAssertFailure("Cannot create StateEvent without broker");
		}
		
		/// <summary>
		/// This method returns the mgram for the replicated operation.
		/// </summary>
		/// <param name="op">The replicate operation.</param>
		/// <returns>The newly created database mgram.</returns>
		public static IMgram buildDatabaseMgram(ISaverOp op) 
		{
			// Client does not have broker
			throw new EAssertFailure("Cannot create DatabaseMgram without broker");
		}

		/// <summary>
		/// This method builds a new replicated mgram.
		/// </summary>
		/// <param name="replicatedMgram">The mgram representing the original mgram.</param>
		/// <param name="tteTTLConvert"> If true, converts TTL to TTE if TTE is supported.</param>
		/// <returns> The newly created replicated mgram.</returns>
		public static IMgram buildReplicatedMgram(IMgram replicatedMgram, bool tteTTLConvert) 
		{
			//Client doesn't support backup mode
			throw new EAssertFailure("Cannot create ReplicatedMgram without broker");
		}
		
		/// <summary>
		/// This method builds a side band handle.
		/// </summary>
		/// <returns>The newly created sideband data object.</returns>
		public static ISidebandData buildSidebandData() 
		{
			return new SidebandData();
		}
		
		/// <summary>
		/// This method returns the appropriate new payload object.
		/// </summary>
		/// <param name="type">The type of the mgram.</param>
		/// <param name="m">The mgram.</param>
		/// <returns>The newly created payload object, or null for a version mgram.</returns>
		public static Payload getPayloadObject(byte type, Mgram m) 
		{
			// The switch works on the signed value, so a type byte of 0xFF matches case -1, since
			// (sbyte)255 == -1. This is the type buildErrorMgram sets.
			Payload res = null;
		
			switch ((sbyte) type)
			{
				// A version mgram is the only type that returns null from this method. All other
				// unmatched or null results fall back to DefaultPayload below.
				case MgramConstants_Fields.MGRAM_VERSION:
					return null;
				case MgramConstants_Fields.MGRAM_ACK_V2:
				case MgramConstants_Fields.MGRAM_QUEUE_SESSION_FLOW_CONTROL:
				case MgramConstants_Fields.MGRAM_WINDOW_ACK_V2:
					res = new AckPayload(m);
					break;
				case -1:
					res = new ErrorPayload(m);
					break;
				case MgramConstants_Fields.MGRAM_FLOW_CONTROL:
					res = new FlowControlPayload(m);
					break;
				case MgramConstants_Fields.MGRAM_NACK:
					res = new NackPayload(m);
					break;
				case 18:
				case 19:
					res = new QueueFlowControlPayload(m);
					break;
				case MgramConstants_Fields.MGRAM_TXN_REQUEST:
				{
					// Only requests get the structured payload. A reply of the same type, as built
					// by buildTxnReply and buildTxnActiveReply, falls through to DefaultPayload
					// and keeps its raw body.
					if (!m.isReply())
						res = new TXNRequestPayload(m);
					else
						res = null;
				}
				break;
				case MgramConstants_Fields.MGRAM_EXTENDED_TXN_REQUEST:
				{
					if (!m.isReply())
						res = new ExtendedTXNRequestPayload(m);
					else
						res = null;
				}
				break;
				case MgramConstants_Fields.MGRAM_FAILOVER_STATUS_NOTIFICATION:
					res = new FailoverStatusNotificationPayload(m);
					break;
				case MgramConstants_Fields.MGRAM_INTERNAL_DELIVERY_RECEIPT:
				{
					res = new IDRPayload(m);
				}
				break;
				case MgramConstants_Fields.MGRAM_BATCH:
				{
					res = new BatchPayload(m);
				}
				break;
				case MgramConstants_Fields.MGRAM_CONNECTION_SYNC:
					res =new ConnectionSyncPayload(m);
					break;
				case MgramConstants_Fields.MGRAM_ACKLIST:
					res = new AckListPayload(m);
					break;
				default:
					break;
			}
			// Unknown types, and replies left null above, are carried as a DefaultPayload rather
			// than rejected.
			if (res == null)
				res = new DefaultPayload(m);
		
			return res;
		}

		/// <summary>
		/// Retrieves the current mgram version.
		/// </summary>
		/// <returns>The version.</returns>
		public virtual byte getVersion() 
		{
			return Mgram.CURR_VERSION;
		}

		static MgramCreator() 
		{
			// AckStatic
			m_ackStaticHeader = StaticHeader.getDefaultByteArray();
			// The length of 16 is a placeholder. buildAck and buildWindowAck overwrite it with the
			// real payload length.
			DynamicHeader ackDyHeader = new DefaultDynamicHeader((Mgram) null);
			ackDyHeader.setMessageLength(16);
			m_ackDynamicHeader = ackDyHeader.toByteArray();
			StaticHeader.setType(MgramConstants.MGRAM_ACK_V2, m_ackStaticHeader);
			StaticHeader.setPriority(
				MgramConstants.ACK_PRIORITY, m_ackStaticHeader);

			m_guarAckMgram = new Mgram(false);
			m_guarAckMgram.setStaticHeader(StaticHeader.getDefaultByteArray());
			m_guarAckMgram.setDynamicHeader(new DefaultDynamicHeader(m_guarAckMgram));
			m_guarAckMgram.setPayload(new AckPayload(m_guarAckMgram));
			m_guarAckMgram.setGuarenteed(0);
			m_guarAckMgram.setType(MgramConstants.MGRAM_ACK_V2);
			m_guarAckMgram.setPriority(MgramConstants.ACK_PRIORITY);
			m_guarAckMgram.sync();
			// WindowAckStatic
			m_windowAckStaticHeader = StaticHeader.getDefaultByteArray();
			StaticHeader.setType(
				MgramConstants.MGRAM_WINDOW_ACK_V2, m_windowAckStaticHeader);
			StaticHeader.setPriority(
				MgramConstants.ACK_PRIORITY, m_windowAckStaticHeader);
		
			// Ping Request Mgram
			m_pingRequest = new Mgram(false);
			m_pingRequest.setStaticHeader(StaticHeader.getDefaultByteArray());
			DynamicHeader prDhead = new DefaultDynamicHeader(m_pingRequest);
			m_pingRequest.setDynamicHeader(prDhead);
			DefaultPayload prPayload = new DefaultPayload(m_pingRequest);
			prPayload.setReplyToAddressFormat(Mgram.ChannelBased);
			m_pingRequest.setPayload(prPayload);
			m_pingRequest.setType(0);
			m_pingRequest.setPriority(MgramConstants.PING_PRIORITY);
			m_pingRequest.setRequestReplyType(
				(short)MgramConstants.EASY_REQUEST_REPLY);
			m_pingRequest.sync();
		
			// Ping Reply mgram.
			m_pingReply = new Mgram(false);
			m_pingReply.setStaticHeader(StaticHeader.getDefaultByteArray());
			m_pingReply.setDynamicHeader(new DefaultDynamicHeader(m_pingReply));
			DefaultPayload d = new DefaultPayload(m_pingReply);
			d.setReplyToAddressFormat(Mgram.ChannelBased);
			m_pingReply.setPayload(d);
			m_pingReply.setType(0);
			m_pingReply.setPriority(MgramConstants.PING_PRIORITY);
			m_pingReply.setRequestReplyType(
				(short)MgramConstants.REPLY_ACK);
			m_pingReply.sync();

			m_flowControl = new Mgram(false);
			m_flowControlStaticHeader = StaticHeader.getDefaultByteArray();
			DynamicHeader flDhead = new DefaultDynamicHeader((Mgram) null);
			// This length of 1 is kept in every flow-control mgram, because buildFlowControlMgram
			// does not recompute it.
			flDhead.setMessageLength(1);
			m_flowControlDynamicHeader = flDhead.toByteArray();
			StaticHeader.setType(
				MgramConstants.MGRAM_FLOW_CONTROL, m_flowControlStaticHeader);
			StaticHeader.setPriority(
				MgramConstants.FLOW_CONTROL_PRIORITY, m_flowControlStaticHeader);
			StaticHeader.setRequestReplyType(
				(short)MgramConstants.REQUEST_NOREPLY, m_flowControlStaticHeader);

			// The payload template is serialized once here; buildFlowControlMgram copies it and
			// writes minPriority into the copy.
			m_flowControlPayload = new FlowControlPayload(null).toByteArray();
		}
	}
}
