using System;
using System.IO;
using Welrano.Client.Mgram;
using Welrano.Client.Security;
using Welrano.Client.Security.Cs;




namespace Welrano.Client.IO.Evs
{
	/// <summary>
	/// Based on Javax.crypto.CipherInputStream
	/// </summary>
	public class SecureInputStream : MemoryStream, ISecureInputStream
	{
		// static member for tuning the buffer size 

		private static int MAX_BUFFER_MULTIPLIER = 1024;

		/// <summary>
		/// Cipher used to decrypt Message Key with.
		/// </summary>
		ICipher m_mkCipher = null;

		/// <summary>
		/// Ciphertext bytes passed to the cipher but not yet returned as plaintext.
		/// </summary>
		int m_bytesInCipher = 0;

		IMessageProtection m_mp = null;  //the underlying mp which will handle the actual decryption
		byte[] m_key = null;		    //Message Key to decrypt the message;
		Stream m_is = null;			    //The input stream which contains the encrypted data
		byte[] m_buffer = null;			//The buffer in which unencrypted data will be stored.
		/// <summary>
		/// A value of -1 means no block has been decrypted since construction or since
		/// bytesExpected.
		/// </summary>
		int m_location = -1;			//internal counter which tells the location within the stream we've read
		int m_blockSize = 0;			//The size of the base block the cipherSuite works with.
		int m_bufferSize = 0;			//The size of the unencrypted data in the current m_buffer stream
		int m_bytesExpected = -1;       // if it is -1, then tis not set, so we decide based on looking at
										// available() and buffer size

		// Member variables relevant to ISecureInputStream

		/// <summary>
		/// Returns the raw input stream for this instance. Callers are responsible
		/// for correctly setting the message key and managing the inbound message.
		/// </summary>
		public virtual Stream getInputStream()
		{
		    return this;
		}
		
		/// <summary>
		/// Override any message key present in the incoming message with the supplied value
		/// </summary>
		public virtual void setMessageKey(byte[] val)
		{
			m_key = val;

			CipherSuite cs = null;

			// m_mp must already be set by initSecureInputStream, or this call throws.
			cs = m_mp.getCipherSuite();//is the special cipherSuite object used by the
			// opaqueMessages.  It provides easy construction of a cipher object with the applicable 
			// transformations for a given cipher suite (Transform 'nop' will be returned by
			// getCipherTransformation, thus will cause a 'nop cipher'
			


			if(m_mkCipher == null)
			{
				String transformation = cs.getCipherTransformation();
				m_mkCipher = cs.createNewCipher(transformation);
			}
			m_mkCipher.init(Cipher.DECRYPT_MODE, m_key);

			if(cs.isCipherModeECB()) // need to create new cipher object for the phony initialization vector used in ECB mode.
			{
				String transformation = cs.getCipherTransformation(); 
				m_mkCipher = cs.createNewCipher(transformation);
				m_mkCipher.init(Cipher.DECRYPT_MODE, m_key);
			}

			// A new key starts with no ciphertext held in the cipher.
			m_bytesInCipher = 0;
		}


		/// <summary>
		/// Get the MessageProtection object for verifying digest.
		/// </summary>
		public virtual IMessageProtection getMessageProtection()
		{
		    return m_mp;
		}

		/// <summary>
		/// Creates a new secure input stream.
		/// </summary>
		public SecureInputStream() 
		{
			m_mp = null;
			m_is = null;
			m_key = null;
			m_blockSize = 0;
			m_buffer = null;
		}

		// keep this here for backwards compatability
		/// <summary>
		/// </summary>
		/// <param name="inputstream"></param>
		/// <param name="mp"></param>
		/// <param name="buffer"></param>
		public SecureInputStream(Stream inputstream, IMessageProtection mp, byte[] buffer) 
		{
		    initSecureInputStream(inputstream, mp, null);
		}

		/// <summary>
		/// </summary>
		/// <param name="inputstream"></param>
		/// <param name="mp"></param>
		/// <param name="buffer"></param>
		public virtual void initSecureInputStream(Stream inputstream, IMessageProtection mp, byte[] buffer) 
		{
			// mp must be a MessageProtection, or this cast throws.
			m_mp = (MessageProtection)mp;
			m_is = inputstream;
			m_key = null;
			// The output size of one input byte is taken as the block size. If 1 byte encrypts to
			// 16, blocks are 16 bytes.
			m_blockSize = m_mp.getOutputSize(1); //base block the cipherSuite works with.
			if(buffer == null) // allow user to overide the allocation
			{
				//buffer is arbitrarily set to be MAX_BUFFER_MULTIPLIER times the block size
				m_buffer = new byte[m_blockSize * SecureInputStream.MAX_BUFFER_MULTIPLIER];
			} 
			else 
			{
				m_buffer = buffer;
			}
		}


		/// <summary>
		/// Use the connection key instead of a message key.
		/// </summary>
		public void useSessionKey()
		{
			// Later blocks are decrypted through m_mp with its own key.
			m_key = null;
			m_bytesInCipher = 0;
		}

		/// <summary>
		/// Implementation of reads which decrypts received data if needed
		/// </summary>
		public override int ReadByte()
		{
			// The buffer is refilled when it is used up or was never filled. A stream that runs
			// out throws EndOfStreamException rather than returning -1.
			if(m_location >= m_bufferSize || m_location == -1)
			{
				readBlock();
			}
			return m_buffer[m_location++] & 0xFF;  // this turns a -1 valued byte into a 255 valued int
			// this is useful because it means the returned value cannot be (negative) 
			// -1 which is reserved as a marker of the end of the input stream.
		}

		/// <summary>
		/// Implementation of reads which decrypts received data if needed
		/// </summary>
		public int Read(byte[] b) 
		{
			return Read(b, 0, b.Length);
		}

		// Note - frame size must be a multiple of block size
		/// <summary>
		/// Implementation of reads which decrypts received data if needed
		/// </summary>
		public override int Read(byte[] b, int off, int len) 
		{
			if (b == null) throw new NullReferenceException();
			// The checks reject negative ranges, ranges past the end of b, and offset-plus-length
			// overflow.
			if (off < 0 || off > b.Length || len < 0 || off + len > b.Length || off + len < 0)
				throw new IndexOutOfRangeException();
			int totalrealbytes = 0;
			while(totalrealbytes < len) 
			{
				if(m_location == -1)
				{
					readBlock();
				}
				// The remaining request fits in the decrypted bytes, with at least one byte left
				// over.
				if(m_location + (len - totalrealbytes) < m_bufferSize) 
				{
					int target = off + totalrealbytes;
					int howmanybytes = len - totalrealbytes;
					System.Array.Copy(m_buffer, m_location, b, target, howmanybytes);
					m_location = m_location + len - totalrealbytes;
					totalrealbytes += len - totalrealbytes;
				} 
				else if(m_location + (len - totalrealbytes) >= m_bufferSize) 
				{
					int target = off + totalrealbytes;
					int howmanybytes = m_bufferSize - m_location;
					System.Array.Copy(m_buffer, m_location, b, target, howmanybytes);
					totalrealbytes += m_bufferSize - m_location;
					m_location = m_bufferSize;
					// The buffer is refilled only if more bytes are still needed, so a request
					// that ends exactly at the buffer's end leaves it drained.
					if(totalrealbytes < len) 
					{
						readBlock();
					}
				}
			}
			return totalrealbytes;
		}

		/// <summary>
		/// New from Java
		/// </summary>
		public long skip(long n) 
		{
			if(n < 0) 
			{
				return 0;
			}
			// Skipping can cross any number of blocks, each of which is decrypted.
			while(m_location + n > m_bufferSize) 
			{
				n -= m_bufferSize - m_location;
				readBlock();
			}
			m_location = (int)(m_location + n);
			return n;
		}

		/// <summary>
		/// Number of decrypted bytes left in the buffer.
		/// </summary>
		/// <returns></returns>
		public int available() 
		{
			// This counts decrypted bytes still in the buffer, not bytes left in the underlying
			// stream.
			return m_bufferSize - m_location;
		}

		public bool markSupported() 
		{
			return false;
		}

		/// <summary>
		/// implement without implementing.
		/// </summary>
		/// <param name="readAheadLimit"></param>
		public void mark(int readAheadLimit)
		{
			throw new NotSupportedException("Mark operation not supported on input stream");
		}

		public void reset()
		{
			throw new NotSupportedException("reset() operation not supported on input stream");
		}

		/// <summary>
		/// Closes the underlying stream.
		/// </summary>
		public override void Close()
		{
			m_is.Close();
		}
		
		public virtual void doFinal()
		{}
		
		/// <summary>
		/// Reads the next block from the underlying stream and decrypts it into the buffer.
		/// </summary>
		private void readBlock()
		{
			// The underlying stream must be an IOConnection.InputStream, or this cast throws.
			int bytestoread = ((IOConnection.InputStream)m_is).available();
			int bufferCapacity = m_buffer.Length;
			int blocksize;
			// A set expected count is read up to the buffer capacity.
			if(m_bytesExpected > 0)
			{
				if(bufferCapacity < m_bytesExpected)
				{
					blocksize = bufferCapacity;
				}
				else
				{
					blocksize = m_bytesExpected;
				}
			}
			else if(bytestoread > bufferCapacity)
			{
				blocksize = bufferCapacity;
			}
			else if(bytestoread < m_blockSize)
			{
				blocksize  = m_blockSize;
			}
			else
			{
				// Other reads round down to whole blocks. With 40 bytes available and 16-byte
				// blocks, 32 are read and 8 wait.
				int runtsize = bytestoread % m_blockSize;
				blocksize = bytestoread - runtsize;
			}

			//read what we determined we needed to
			int totalread = 0;
			int bytecount = 0;
			while (totalread < blocksize)
			{
				bytecount = m_is.Read(m_buffer,  totalread, blocksize - totalread);
				if (bytecount <= 0)
				{
					throw new EndOfStreamException();
				}
				totalread += bytecount;
			}

			byte[] tmp = null;
			if(m_key == null)	   //we have to do a full decrypt operation
			{
				// The last chunk of an expected count finishes the cipher, so plaintext held back
				// earlier is emitted too.
				if(m_bytesExpected == blocksize)
				{
					m_mp.update(m_buffer, 0, blocksize);
					tmp = m_mp.doFinal();
					Array.Copy(tmp, 0, m_buffer, 0, tmp.Length);
					m_bufferSize = Math.Max(blocksize + m_bytesInCipher, tmp.Length);
				}
				else
				{
					tmp = m_mp.updateEx(m_buffer, 0, blocksize);
					Array.Copy(tmp, 0, m_buffer, 0, tmp.Length);
					// The update may hold ciphertext back. If 32 bytes go in and 16 come out, 16
					// more are counted as held.
					m_bytesInCipher = m_bytesInCipher + blocksize - tmp.Length;
					m_bufferSize = tmp.Length;
				}
			}
			else
			{  //we have to decrypt the message key
				if(m_bytesExpected == blocksize)
				{
					m_mp.update((Cipher)m_mkCipher, m_buffer, 0, blocksize);
					byte[] tmp2 = m_mp.doFinal((Cipher)m_mkCipher);
					Array.Copy(tmp2, 0, m_buffer, 0, tmp2.Length);
					m_bufferSize = Math.Max(blocksize + m_bytesInCipher, tmp2.Length);
				}
				else
				{
					tmp = m_mp.updateEx((Cipher)m_mkCipher, m_buffer, 0, blocksize);
					Array.Copy(tmp, 0, m_buffer, 0, tmp.Length);
					m_bytesInCipher = m_bytesInCipher + blocksize - tmp.Length;
					m_bufferSize = tmp.Length;
				}
			}

			// The expected count only counts down when one was set.
			if(m_bytesExpected != -1)
			{
				m_bytesExpected  -= blocksize;
			}
			m_location = 0; //point to beginning of buffer
		}

		public void bytesExpected(int count)
		{
			m_bytesExpected = count;
			// Leftover decrypted bytes are discarded; the next read decrypts a fresh block.
			m_location = -1;
		}
	}
}
