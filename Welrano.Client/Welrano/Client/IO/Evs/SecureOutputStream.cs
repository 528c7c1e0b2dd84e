/*
 * Wraps a destination stream so that each write is passed through a message-protection object.
 * When updateEx returns a result that is not null, that result goes straight to the destination,
 * and doFinal writes the final block. Nothing is kept in the inherited MemoryStream. The
 * two-argument constructor or initSecureOutputStream must run before any write, because the
 * parameterless constructor leaves the stream and the protection object unset.
 */
using System.IO;
using Welrano.Client.Mgram;
using Welrano.Client.Security;
using Welrano.Client.Security.Cs;



namespace Welrano.Client.IO.Evs
{
	// C# port of and OutputStream wrapper for the JDK cipher class
	// See Java API documentation for sample usage / details.

	public sealed class SecureOutputStream : MemoryStream, ISecureOutputStream
	{
		IMessageProtection m_mp;
		Stream m_os;
		public IMessageProtection getMessageProtection()
		{
			return m_mp;
		}

		public Stream getOutputStream()
		{
			return this;
		}

		public void setMessageKey(byte[] val)
		{
			m_key = val;
		}

		byte[] m_key = null;

		public SecureOutputStream()
		{
		}
		public SecureOutputStream(Stream os, IMessageProtection mp)
		{
			initSecureOutputStream(os, mp, null);
		}
	
		public void doFinal()
		{
			byte[] finalBlock = m_mp.doFinal();
			if(finalBlock != null)
			{
				m_os.Write(finalBlock, 0, finalBlock.Length);
			}
		}

		public void initSecureOutputStream(Stream os, IMessageProtection mp, byte[] buffer)
		{
			m_os = os;
			m_mp = mp;
		}
	
		public void useSessionKey()
		{
			if(m_key != null)
			{
				m_key = null;
			}
		}
	
		public override void Close()
		{
			// Close flushes and closes the destination but does not call doFinal, so any final
			// block must be written by calling doFinal before closing.
			Flush();
			m_os.Close();
		}

		public override void Flush()
		{
			m_os.Flush();
		}

		public override void Write(byte[] b, int off, int len)
		{
			byte[] encrypted = m_mp.updateEx(b, off, len);
			if (encrypted != null)
			{
				m_os.Write(encrypted, 0, encrypted.Length);
			}
		}

		public void Write(byte[] param1)
		{
			Write(param1, 0, param1.Length);
		}

		public void WriteByte(int b)
		{
			WriteByte((byte)b);
		}
	
		public override void WriteByte(byte b)
		{
			// A single byte takes the same updateEx path as an array, wrapped in a one-element
			// array.
			byte[] a = new byte[1];
			a[0] = b;
			Write(a, 0, 1);
		}
	}
}
