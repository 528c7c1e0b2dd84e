/*
 * Wraps a negotiated CipherSuite to give symmetric encryption and decryption, hashing and a keyed
 * MAC for messages. The constructor copies the suite's parameters and prepares a sizing cipher,
 * the digest and the MAC pads. Public init then builds the session cipher that
 * encryptWithSessionKey, decryptWithSessionKey, update, updateEx and doFinal use, so it must run
 * before them. generateSessionKey takes the front of a master secret as the cipher key, and
 * generateDigestKey takes the next m_secretKeyLength bytes. The list-based encrypt and decrypt
 * build a new cipher on each call and pass every segment of a CryptoInfoLinkedList through it as
 * one stream, then write the results back into the segments. The digest, MAC, list and session-key
 * operations lock on the instance because they share m_digest, m_tempMacBuffer and m_cipher.
 */
using Welrano.Client.Security;
using Welrano.Client.Util;
using System;
using System.Security.Cryptography;

namespace Welrano.Client.Security.Cs
{
	/// <summary>
	/// A class encapsulating all message protection related functions.
	/// </summary>	
	public sealed class MessageProtection:IMessageProtection
	{
		private string m_digestAlgorithm;
		/// <summary>
		/// Size in bytes of the digest output; it sets the pad lengths, the MAC scratch buffer and
		/// how many bytes verifyMac compares.
		/// </summary>
		private int m_hashLength;
		private string m_cipherTransformation;
		private string m_cipherAlgorithm;
		/// <summary>
		/// Length in bytes of cipher keys; generateSessionKey and generateDigestKey each return
		/// exactly this many bytes.
		/// </summary>
		private int m_secretKeyLength;
		private bool m_isKeySizeSupplied;
		/// <summary>
		/// Static, so each new instance overwrites the value that every instance sees.
		/// </summary>
		public static int m_blockSize;
		/// <summary>
		/// Session cipher; it stays null until the public init runs, and each later init call
		/// replaces it.
		/// </summary>
		private ICipher m_cipher=null;
		//used by other threads
		private ICipher m_dummyCipher = null;
		/// <summary>
		/// One digest object that digest, both mac overloads and both verifyMac overloads share;
		/// the locks keep their update sequences from interleaving.
		/// </summary>
		private IMessageDigest m_digest = null;
		/// <summary>
		/// Filled with 0x36 by initMAC and hashed after the key in the inner MAC pass.
		/// </summary>
		private byte[] m_pad_1;//used by mac
		/// <summary>
		/// Filled with 0x5c by initMAC and hashed after the key in the outer MAC pass.
		/// </summary>
		private byte[] m_pad_2;//used by mac
		/// <summary>
		/// Holds the inner MAC hash between the two passes, and in verifyMac it also receives the
		/// computed MAC.
		/// </summary>
		private byte[] m_tempMacBuffer = null;//act as a temporary holder for mac		
		private CipherSuite m_cipherSuite=null;
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="cipherSuite"></param>
		public MessageProtection(CipherSuite cipherSuite)
		{
			m_cipherSuite=cipherSuite;
			m_cipherTransformation = cipherSuite.getCipherTransformation();
			m_cipherAlgorithm = cipherSuite.getCipherAlgorithm();
			m_secretKeyLength = cipherSuite.getSecretKeyLength();
			m_blockSize = cipherSuite.getBlockSize();
			m_digestAlgorithm = cipherSuite.getDigestAlgorithm();
			m_hashLength = cipherSuite.getHashLength();
			// Copies the suite's flag into this instance.
			if (cipherSuite.m_isKeySizeSupplied)
			{
				m_isKeySizeSupplied = true;
			}
			else
			{
				m_isKeySizeSupplied = false;
			}
			try
			{
				// The sizing cipher gets a filler key of m_secretKeyLength bytes. Passing it to
				// the internal init keys it only when the suite is ECB, and getOutputSize uses it
				// afterwards.
				m_dummyCipher = m_cipherSuite.createNewCipher(m_cipherTransformation);
				byte[] tempKey = new byte[m_secretKeyLength];
				for(int i = 0;i < tempKey.Length;i ++)
				{
					tempKey[i] = (byte)'f';
				}
				this.init(m_dummyCipher,IMessageProtection_Fields.ENCRYPT_MODE, tempKey);
			}
			catch (EInvalidCipherSuiteException e)
			{
				throw e;
			}
			try
			{
				// Failures from creating the digest or the pads are rethrown as
				// EInvalidCipherSuiteException, so the caller sees only one exception type.
				m_digest = m_cipherSuite.createNewMessageDigest(m_digestAlgorithm);
				initMAC();
			}
			catch (System.Security.SecurityException e)
			{
				throw new EInvalidCipherSuiteException("SecurityException. " + e.Message);
			}
			catch (System.Exception e)
			{
				throw new EInvalidCipherSuiteException("NoSuchAlgorithmException. Cannot create a MessageDigest. " + e.Message);
			}
		}
		public int getSecretKeyLength()
		{
			return m_secretKeyLength;
		}
		public int getHashSize()
		{
			return m_hashLength;
		}
		/// <summary> Initialize the session key for the given operation. The
		/// length of the key depends on the negotiated cipher suite.
		///
		/// 
		/// </summary>
		public void init(int operation, byte[] sessionKey)
		{
			try
			{
				// A null cipher tells the internal init to build a fresh m_cipher and not to key a
				// cipher the caller passed in.
				init(null, operation, sessionKey);
			}
			catch (EInvalidCipherSuiteException)
			{
				throw;
			}
		}
		
		/// <summary>
		/// With a null cipher, a new m_cipher is created and keyed for the requested direction, and
		/// ECB suites also get PaddingMode.None. With a non-null cipher, only ECB suites key it,
		/// and m_cipher stays unchanged. Any operation other than ENCRYPT_MODE or DECRYPT_MODE
		/// throws EAssertFailure. The three catches all rethrow as EInvalidCipherSuiteException,
		/// and the last one catches System.Exception, so that is the only exception type that
		/// leaves this method.
		/// </summary>
		internal void init(ICipher cipher, int operation, byte[] sessionKey)
		{
			byte[] tempKey = sessionKey;
			
			try
			{
				if (operation == IMessageProtection_Fields.ENCRYPT_MODE)
				{
					if (cipher == null)
					{ 
						m_cipher = m_cipherSuite.createNewCipher(
							m_cipherTransformation);
						if (m_cipherSuite.isCipherModeECB())
						{
							m_cipher.init(Cipher.ENCRYPT_MODE, tempKey);
							m_cipher.setPaddingMode(PaddingMode.None);
						}
						else
						{
							m_cipher.init(Cipher.ENCRYPT_MODE, tempKey);
						}
					}
					else if (m_cipherSuite.isCipherModeECB())
					{
						cipher.init(Cipher.ENCRYPT_MODE, tempKey);
					}
				}
				else
				if (operation == IMessageProtection_Fields.DECRYPT_MODE)
				{
					if (cipher == null)
					{
						m_cipher = m_cipherSuite.createNewCipher(
							m_cipherTransformation);
						if (m_cipherSuite.isCipherModeECB())
						{
							m_cipher.init(Cipher.DECRYPT_MODE, tempKey);
							m_cipher.setPaddingMode(PaddingMode.None);
						}
						else
						{
							m_cipher.init(Cipher.DECRYPT_MODE, tempKey);
						}
					}
					else if (m_cipherSuite.isCipherModeECB())
					{
						cipher.init(Cipher.DECRYPT_MODE, tempKey);
					}
				}
				// should never goes here
				else
				{
					String s = prAccessor.getString("STR034");
					throw new EAssertFailure(s);
				}
			}
			catch (EInvalidCipherSuiteException e)
			{
				throw new EInvalidCipherSuiteException("CipherSuite error. " + e.Message);
			}
			catch (System.SystemException e)
			{
				throw new EInvalidCipherSuiteException("doFinal error. " + e.Message);
			}
			catch (System.Exception e)
			{
				throw new EInvalidCipherSuiteException("Key generation error. " + e.Message);
			}

		}
		private void initMAC()
		{
			// The pads fill a 64-byte block together with the hash: with a 20-byte hash each pad
			// is 44 bytes, and with a 16-byte hash each pad is 48 bytes.
			int padLen = 64 - m_hashLength;
			m_pad_1 = new byte[padLen];
			m_pad_2 = new byte[padLen];
			for (int x = 0; x<padLen; x++)
			{
				m_pad_1[x] = 0x36;
				m_pad_2[x] = 0x5c;
			}
			m_tempMacBuffer = new byte[m_hashLength];
		}

		/// <summary>The front of the master secret; generateDigestKey takes the part after it.</summary>
		public byte[] generateSessionKey(byte[] masterSecret, int bits)
		{
			// If masterSecret is shorter than m_secretKeyLength, the trailing key bytes stay zero;
			// the bits argument does not affect the result.
			byte[] key = new byte[m_secretKeyLength];
			System.Array.Copy(masterSecret, 0, key, 0, System.Math.Min(key.Length, masterSecret.Length));
			return key;
		}

		public byte[] generateDigestKey(byte[] masterSecret)
		{			
			byte[] masterAndPad;
			// A short master secret is first extended to 2 * m_secretKeyLength bytes by repeating
			// it. Example with key length 16 and a 10-byte secret: the 32-byte buffer gets the
			// secret at offsets 0, 10 and 20, then its first 2 bytes at 30, and bytes 16..31 are
			// returned.
			if (masterSecret.Length< m_secretKeyLength *2)
			{
				masterAndPad = new byte[m_secretKeyLength * 2];

				System.Array.Copy(masterSecret, 0, masterAndPad, 0, masterSecret.Length);
				int destOffset = masterSecret.Length;
				// len counts the bytes still to fill; the last copy takes only len bytes and ends
				// the loop.
				for (int len = masterAndPad.Length - masterSecret.Length; len > 0 ; len-=masterSecret.Length)
				{
					if (len < masterSecret.Length)
					{
						System.Array.Copy(masterSecret, 0, masterAndPad, destOffset, len);
						break;
					}
					System.Array.Copy(masterSecret, 0, masterAndPad, destOffset, masterSecret.Length);
					destOffset += masterSecret.Length;
				}
				masterSecret = masterAndPad;
			}
			//take the bytes from secretkeylength to 2*secretkeylength
			byte[] rawKey = new byte[m_secretKeyLength];
			System.Array.Copy(
				masterSecret, m_secretKeyLength, rawKey, 0, m_secretKeyLength);
			return rawKey;
		}

		public int encrypt(byte[] key, byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset)
		{
			// This key-and-buffer overload always throws; the list-based overload or
			// encryptWithSessionKey does the encrypting here.
			throw new ESecurityGeneralException("This operation is not supported for MessageProtection class.");
		}

		//it is used by sending_stack
		//using cryptolist
		public byte[] encrypt(byte[] rawKey, CryptoInfoLinkedList cryptoInfoList)
		{

			//build a cipher with the rawkey

			byte[] outStack = null;
			lock (this)
			{
				ICipher tempCipher = null;
				try
				{
					// A new cipher is keyed with rawKey on every call, so this path neither uses
					// nor changes m_cipher.
					tempCipher = m_cipherSuite.createNewCipher(
						m_cipherTransformation);
					if (m_cipherSuite.isCipherModeECB())
					{
						tempCipher.init(Cipher.ENCRYPT_MODE, rawKey);
					}
					else
					{
						tempCipher.init(Cipher.ENCRYPT_MODE, rawKey);
					}
				}
				catch (System.Exception e)
				{

					throw new ESecurityGeneralException("InvalidKeyException. Wrong key/key type used init the cipher. " + e.Message);
				}
				try
				{
					// The first pass adds up the segment lengths so that one output buffer can
					// hold the encryption of the whole list, padding included.
					int dataLength = 0;
					System.Collections.IEnumerator cryptoInfoIterator = cryptoInfoList.listIterator();
					while (cryptoInfoIterator.MoveNext())
					{
						object o = cryptoInfoIterator.Current;
						if (o != null)
						{
							CryptoInfo cryptoInfo = (CryptoInfo)o;
							dataLength+=cryptoInfo.getMessageLength();
						}
					}
					//get the output length
					int outLen = tempCipher.getOutputSize(dataLength);
					int outcofs = 0;
					byte[] tempOut = new byte[outLen];
					cryptoInfoIterator = cryptoInfoList.listIterator();
					int totallen=0;
					while (cryptoInfoIterator.MoveNext())
					{
						object o = cryptoInfoIterator.Current;
						if (o != null)
						{
							CryptoInfo cryptoInfo = (CryptoInfo)o;
							// Segments are fed in list order into one cipher stream; outcofs
							// advances by the bytes each update actually produced.
							int outcofsLocal = tempCipher.update(cryptoInfo.getBuffer(), cryptoInfo.getOffset(), cryptoInfo.getMessageLength(), tempOut, outcofs);
							totallen+=outcofsLocal;
							outcofs += outcofsLocal;
						}
					}
					int outcofsLocal_1 = tempCipher.doFinal(tempOut, outcofs);
					totallen+=outcofsLocal_1;
					//refill the cryptolist
					outStack = refillCryptInfo(cryptoInfoList, tempOut, 0, tempOut.Length);

					return outStack;
				}
				catch (System.Security.SecurityException e)
				{
					throw new EInvalidCipherSuiteException("SecurityException. " + e.Message);
				}
				catch (System.SystemException e)
				{
					throw new ESecurityGeneralException("IllegalStateException. " + e.Message);
				}
			}

		}

		/// <summary> Writes the processed data back into the crypto info buffers.
		/// 
		/// </summary>
		/// <param name="cryptoInfoList">The crypto information list</param>
		/// <param name="src">The byte[] buffer</param>
		/// <param name="srcOffset">The offset of buffer</param>
		/// <param name="srcLen">the data length</param>
		/// <returns></returns>
		private byte[] refillCryptInfo(CryptoInfoLinkedList cryptoInfoList, byte[] src, int srcOffset, int srcLen)
		{
			// remainSrcLen counts the output bytes not yet placed, and remindSrcOffset is where
			// the next copy in src starts.
			int remainSrcLen = srcLen - srcOffset;
			int remindSrcOffset=0;
			System.Collections.IEnumerator cryptoInfoIterator = cryptoInfoList.listIterator();
			while (cryptoInfoIterator.MoveNext())
			{
				object o = cryptoInfoIterator.Current;
				byte[] tempOut=null;
				if ((o != null) && (remainSrcLen > 0))
				{
						CryptoInfo cryptoInfo = (CryptoInfo)o;
					int cryptoInfoLen = cryptoInfo.getMessageLength();
					//src buffer is longer or equal to cryptoinfo length
					if (remainSrcLen >= cryptoInfoLen)
					{
						tempOut = new byte[cryptoInfoLen];
						System.Array.Copy(src, remindSrcOffset, tempOut, 0, cryptoInfoLen);
						remindSrcOffset += cryptoInfoLen;
						remainSrcLen-=cryptoInfoLen;
						//fill the cryptoinfo one time//change the original buffer
						byte[] oldCryptoBuffer = cryptoInfo.getBuffer();
						System.Array.Copy(tempOut, 0, oldCryptoBuffer, cryptoInfo.getOffset(), tempOut.Length);
						cryptoInfo.setBuffer(oldCryptoBuffer,cryptoInfo.getOffset(),tempOut.Length);
					}
					else
					if (remainSrcLen < cryptoInfoLen)
					{
						//assign as much as remainSrcLen
						tempOut = new byte[remainSrcLen];
						System.Array.Copy(src, remindSrcOffset, tempOut, 0, remainSrcLen);
						remindSrcOffset+=remainSrcLen;

						byte[] oldCryptoBuffer = cryptoInfo.getBuffer();
						//remain buffer length to hold
						int remainBufferLen = oldCryptoBuffer.Length - (cryptoInfo.getMessageLength()-remainSrcLen);
						//make  a temp buffer
						byte[] newTempCryptoBuffer = new byte[remainBufferLen];	
						//fill the remain buffer				
						System.Array.Copy(oldCryptoBuffer, 0, newTempCryptoBuffer, 0, cryptoInfo.getOffset());
						System.Array.Copy(tempOut, 0, newTempCryptoBuffer, cryptoInfo.getOffset(), tempOut.Length);
						System.Array.Copy(oldCryptoBuffer, cryptoInfo.getOffset() + cryptoInfo.getMessageLength(), newTempCryptoBuffer, cryptoInfo.getOffset()+tempOut.Length, oldCryptoBuffer.Length - cryptoInfo.getOffset()- cryptoInfo.getMessageLength());
						cryptoInfo.setBuffer(newTempCryptoBuffer,cryptoInfo.getOffset(),tempOut.Length);
						// Once the output is used up, later segments fail the remainSrcLen > 0
						// test and keep their contents.
						remainSrcLen = 0;

					}
				}
			}
			//p.s notice that this function return the left of the refill buffer
			byte[] left = null;
			// Returns null when every output byte fitted into the segments, otherwise a copy of
			// the leftover bytes.
			if (remainSrcLen > 0)
			{
				left = new byte[remainSrcLen];
				System.Array.Copy(src, remindSrcOffset, left, 0, remainSrcLen);
			}
			return left;
		}


		//used by send/receve operation
		public int encryptWithSessionKey(byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset)
		{
			lock (this)
			{
				try
				{
					// Uses the session cipher from init; a null m_cipher means init has not been
					// called.
					int ret  = m_cipher.doFinal(input, inputOffset, inputLen, output, outputOffset);
					return ret;
				}
				catch (System.Security.SecurityException e)
				{
					throw new EInvalidCipherSuiteException("SecurityException. " + e.Message);
				}
				catch (System.SystemException e)
				{
					throw new ESecurityGeneralException("IllegalStateException. " + e.Message);
				}
			}
		}



		/// <summary> Decrypts with a new cipher built from the raw key.
		/// Returns the input length.
		/// </summary>
		public int decrypt(byte[] key, byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset)
		{
			// Builds and keys a new cipher on each call, leaving m_cipher untouched.
			Cipher cipher = (Cipher) m_cipherSuite.createNewCipher(m_cipherTransformation);
			if (m_cipherSuite.isCipherModeECB())
			{
				cipher.init(Cipher.DECRYPT_MODE, key);
				cipher.setPaddingMode(PaddingMode.None);
			}
			else
			{
				cipher.init(Cipher.DECRYPT_MODE, key);
			}
			cipher.doFinal(input, inputOffset, inputLen, output, outputOffset);
			// Returns inputLen whatever length doFinal produced.
			return inputLen;
		}

		//new method for decrypting a cryptoinfo stack
		public void decrypt(byte[] rawKey, CryptoInfoLinkedList cryptoInfoList)
		{
			lock (this)
			{
				//build a cipher with the rawkey

				ICipher tempCipher=null;
				try
				{
					tempCipher = m_cipherSuite.createNewCipher(m_cipherTransformation);
					if (m_cipherSuite.isCipherModeECB())
					{
						tempCipher.init(Cipher.DECRYPT_MODE, rawKey);
					}
				}
				catch (System.Exception e)
				{
					throw new ESecurityGeneralException("InvalidKeyException. Wrong key/key type used init the cipher. " + e.Message);
				}

				try
				{
					// Decryption uses the same two-pass pattern as the list-based encrypt: sum the
					// lengths, size the buffer, then update each segment in order and finish with
					// doFinal.
					int dataLength = 0;
					System.Collections.IEnumerator cryptoInfoIterator = cryptoInfoList.listIterator();
					while (cryptoInfoIterator.MoveNext())
					{
						object o = cryptoInfoIterator.Current;
						if (o != null)
						{
							CryptoInfo cryptoInfo = (CryptoInfo)o;
							dataLength+=cryptoInfo.getMessageLength();
						}
					}
					//get the output length
					int outLen = tempCipher.getOutputSize(dataLength);
					int outcofs = 0;
					byte[] tempOut = new byte[outLen];
					cryptoInfoIterator = cryptoInfoList.listIterator();
					int totallen=0;
					while (cryptoInfoIterator.MoveNext())
					{
						object o = cryptoInfoIterator.Current;
						if (o != null)
						{
							CryptoInfo cryptoInfo = (CryptoInfo)o;
							int outcofsLocal = tempCipher.update(cryptoInfo.getBuffer(), cryptoInfo.getOffset(), cryptoInfo.getMessageLength(),tempOut, outcofs);
							totallen+=outcofsLocal;
							outcofs += outcofsLocal;
						}
					}
					int outcofsLocal_1 = tempCipher.doFinal(tempOut, outcofs);
					totallen += outcofsLocal_1;
					//refill the cryptolist
					refillCryptInfo(cryptoInfoList, tempOut, 0, totallen);
				}
				catch (System.Security.SecurityException e)
				{
					throw new EInvalidCipherSuiteException("SecurityException. " + e.Message);
				}
				catch (System.SystemException e)
				{
					throw new ESecurityGeneralException("IllegalStateException. " + e.Message);
				}
			}
		}
		
		//used by send/receve operation
		public int decryptWithSessionKey(byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset)
		{
			lock (this)
			{
				try
				{
					int ret = m_cipher.doFinal(input, inputOffset, inputLen, output, outputOffset);
					return ret;
				}
				catch (System.Security.SecurityException e)
				{
					throw new EInvalidCipherSuiteException("SecurityException. " + e.Message);
				}
				catch (System.SystemException e)
				{
					throw new ESecurityGeneralException("IllegalStateException. " + e.Message);
				}
			}
		}

		public int getOutputSize(int inputSize)
		{
			int outputSize;
			lock (this)
			{
				outputSize = 0;
				// Sizes come from the cipher built in the constructor for ENCRYPT_MODE, not from
				// m_cipher, so this works before init.
				outputSize = m_dummyCipher.getOutputSize(inputSize);
			}
			return outputSize;

		}
		
		/// <summary> Synchronized method, to be called by other threads.
		/// digest the buffer and return the hash value
		/// </summary>
		public int digest(byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset, int outputLen)
		{
			lock (this)
			{
				// The input is hashed into the shared digest while the lock is held, so a
				// concurrent mac call cannot interleave its updates.
				m_digest.update(input,inputOffset,inputLen);
				int length = 0;

				length = 0;
				try
				{
					length = m_digest.digest(output, outputOffset, outputLen);
				}
				catch (System.Security.SecurityException e)
				{
					throw new EInvalidCipherSuiteException(
						"SecurityException. " + e.Message);
				}
				catch (System.Exception e)
				{
					throw new ESecurityGeneralException(
						"DigestException. Unable to digest the buffer. " + e.Message);
				}
				return length;
			}
		}

		/// <summary>
		/// A two-pass keyed hash: the inner pass hashes key, pad_1 and message into
		/// m_tempMacBuffer; the outer pass hashes key, pad_2 and that inner result into macBuffer.
		/// The return value is the length of the outer digest.
		/// </summary>
		public int mac(byte[] keyBuffer, int keyOffset, int keyLength, byte[] messageBuffer, int messageOffset, int messageLength, byte[] macBuffer, int macOffset, int macLength)
		{
			lock (this)
			{
				int length = 0;
				try
				{
					m_digest.update(keyBuffer, keyOffset, keyLength);
					m_digest.update(m_pad_1, 0, m_pad_1.Length);
					m_digest.update(messageBuffer, messageOffset, messageLength);
					length = m_digest.digest(m_tempMacBuffer, 0, m_hashLength);
					m_digest.update(keyBuffer, keyOffset, keyLength);
					m_digest.update(m_pad_2, 0, m_pad_2.Length);
					// The outer pass reads m_tempMacBuffer before the outer digest runs. This is
					// why verifyMac can pass that same buffer as the output.
					m_digest.update(m_tempMacBuffer, 0, m_hashLength);
					length = m_digest.digest(macBuffer, macOffset, macLength);
				}
				catch (System.Security.SecurityException e)
				{
					throw new EInvalidCipherSuiteException(
						"SecurityException. " + e.Message);
				}
				catch (System.Exception e)
				{
					throw new ESecurityGeneralException(
						"DigestException. Unable to digest the buffer. " + e.Message);
				}
				return length;
			}
		}

		public int mac(byte[] keyBuffer, int keyOffset, int keyLength, CryptoInfoLinkedList cryptoInfo, byte[] macBuffer, int macOffset, int macLength)
		{
			lock (this)
			{
				int length = 0;
				CryptoInfo td;
				m_digest.update(keyBuffer, keyOffset, keyLength);
				m_digest.update(m_pad_1, 0, m_pad_1.Length);

				// The list is drained by removeFirst, so the caller's CryptoInfoLinkedList is
				// empty afterwards, even if the digest then throws.
				while ((td = cryptoInfo.removeFirst()) != null)
				{
					m_digest.update(td.getBuffer(), td.getOffset(), td.getMessageLength());
				}
				try
				{
					length = m_digest.digest(m_tempMacBuffer, 0, m_hashLength);
				}
				catch (System.Security.SecurityException e)
				{
					throw new EInvalidCipherSuiteException(
						"SecurityException. " + e.Message);
				}
				catch (System.Exception e)
				{
					throw new ESecurityGeneralException(
						"DigestException. Unable to digest the buffer. " + e.Message);
				}
				m_digest.update(keyBuffer, keyOffset, keyLength);
				m_digest.update(m_pad_2, 0, m_pad_2.Length);
				m_digest.update(m_tempMacBuffer, 0, m_hashLength);
				try
				{
					length = m_digest.digest(macBuffer, macOffset, macLength);
				}
				catch (System.Security.SecurityException e)
				{
					throw new EInvalidCipherSuiteException(
						"SecurityException. " + e.Message);
				}
				catch (System.Exception e)
				{
					throw new ESecurityGeneralException(
						"DigestException. Unable to digest the buffer. " + e.Message);
				}
				return length;
			}
		}

		public bool verifyMac(byte[] keyBuffer, int keyOffset, int keyLength, byte[] messageBuffer, int messageOffset, int messageLength, byte[] macBuffer, int macOffset, int macLength)
		{
			lock (this)
			{
				// The computed MAC goes into m_tempMacBuffer. The nested lock inside mac is taken
				// by the same thread, so it does not block.
				mac(
					keyBuffer,
					keyOffset,
					keyLength,
					messageBuffer,
					messageOffset,
					messageLength,
					m_tempMacBuffer,
					0,
					m_hashLength);

				bool ret = true;
				int diff = 0;
				// Compares all m_hashLength bytes without stopping at the first difference;
				// differing bits are ORed into diff, so the result is true only when every byte
				// matches. macLength is not used in the comparison.
				for (int i = 0; i < m_hashLength; i++)
				{
					diff |= macBuffer[macOffset + i] ^ m_tempMacBuffer[i];
				}
				ret = (diff == 0);
				return ret;
			}
		}

		public bool verifyMac(byte[] keyBuffer, int keyOffset, int keyLength, CryptoInfoLinkedList macStack, byte[] macBuffer, int macOffset, int macLength)
		{
			lock (this)
			{
				// Computing the MAC drains macStack, just as the list overload of mac does.
				mac(
					keyBuffer,
					keyOffset,
					keyLength,
					macStack,
					m_tempMacBuffer,
					0,
					m_hashLength);

				bool ret = true;
				int diff = 0;
				for (int i = 0; i < m_hashLength; i++)
				{
					diff |= macBuffer[macOffset + i] ^ m_tempMacBuffer[i];
				}
				ret = (diff == 0);
				return ret;
			}
		}

		public byte[] update(byte[] input, int offset, int len)
		{
			byte[] output = null;
			// Passes data through the session cipher with no lock; init must have set m_cipher
			// first.
			output = ((Cipher) m_cipher).update(input, offset, len);
			return output;
		}

		// Its use to update the cipher - Immediate encryption w/o buffering
		// This is for PSM
		public byte[] update(Cipher cipher, byte[] input, int offset, int len)
		{
			byte[] output = null;
			// Works on the caller's cipher, not on m_cipher.
			output = cipher.update(input, offset, len);
			return output;
		}
		// This is for PSM
		public byte[] updateEx(Cipher cipher, byte[] input, int offset, int len)
		{
			byte[] output = null;
			output = cipher.updateEx(input, offset, len);
			return output;
		}

		public byte[] updateEx(byte[] input, int offsetin, int inlen)
		{
			byte[] output = null;
			output = ((Cipher) m_cipher).updateEx(input, offsetin, inlen);
			return output;
		}

		public byte[] doFinal(byte[] input, int offset, int len)
		{
			try
			{
				// Finishes the session cipher with a final block of input; the same exception
				// mapping as encryptWithSessionKey is used.
				byte[] output = m_cipher.doFinal(input, offset, len);
				return output;
			}
			catch (System.Security.SecurityException e)
			{
				throw new EInvalidCipherSuiteException(
					"SecurityException. " + e.Message);
			}
			catch (System.SystemException e)
			{
				throw new ESecurityGeneralException(
					"IllegalStateException. " + e.Message);
			}
		}

		public byte[] doFinal(Cipher cipher, byte[] input, int offset, int len)
		{
			try
			{
				byte[] output = cipher.doFinal(input, offset, len);
				return output;
			}
			catch (System.Security.SecurityException e)
			{
				throw new EInvalidCipherSuiteException(
					"SecurityException. " + e.Message);
			}
			catch (System.SystemException e)
			{
				throw new ESecurityGeneralException(
					"IllegalStateException. " + e.Message);
			}
		}

		public byte[] doFinal()
		{
			try
			{
				// Only SecurityException is mapped here, so other exceptions from doFinal reach
				// the caller unchanged.
				byte[] ret = m_cipher.doFinal();
				return ret;
			}
			catch (System.Security.SecurityException e)
			{
				throw new EInvalidCipherSuiteException(
					"SecurityException. " + e.Message);
			}
		}

		public byte[] doFinal(Cipher cipher)
		{
			try
			{
				byte[] ret = cipher.doFinal();
				return ret;
			}
			catch (System.Security.SecurityException e)
			{
				throw new EInvalidCipherSuiteException(
					"SecurityException. " + e.Message);
			}
			catch (System.SystemException e)
			{
				throw new ESecurityGeneralException(
					"IllegalStateException. " + e.Message);
			}
		}

		/// <summary> return the ciphersuite used for this Message Protection</summary>
		public CipherSuite getCipherSuite()
		{
			return m_cipherSuite;
		}
		public bool needsPadding()
		{
			// Case-insensitive match of the suite's provider name against the default provider.
			if (string.Compare(m_cipherSuite.m_cipherProviderName, DefaultCipherSuiteProperties.PROVIDER, true) == 0)
			{
				return true;
			}
			return false;
		}
		public void setPadding()
		{
			// Switches the current session cipher to zero padding, so it must follow init; a later
			// init creates a new cipher without this setting.
			m_cipher.setPaddingMode(PaddingMode.Zeros);
		}

	}
}
