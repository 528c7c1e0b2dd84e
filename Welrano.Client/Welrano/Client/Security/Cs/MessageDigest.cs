/*
 * Wraps a .NET HashAlgorithm, chosen by name through CryptoConfig, behind an update/digest
 * interface. Each update appends to an in-memory buffer. digest hashes the whole buffer at once,
 * then wipes and resets it, so one object can run many hashes in turn.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Welrano.Client.Security.Cs
{
public class MessageDigest : IMessageDigest
{
	public static readonly int SHA_HASH_LENGTH = 20;
	public static readonly int SHA_DATA_LENGTH = 64;

	public static readonly int MD5_HASH_LENGTH = 16;
	public static readonly int MD5_DATA_LENGTH = 64;

  private string m_algorithm = null;
  private string m_providername = null;
  private Provider m_provider = null;
  private Object m_digest = null;
  private System.Security.Cryptography.HashAlgorithm m_hash = null;
  private int m_digestLength = 0;

	int m_dataLength = 0;
	byte [] m_data = null;

  public static IMessageDigest getInstance(String digest, String providername)
  {
    return new MessageDigest(digest, providername);

	}
  public static IMessageDigest getInstance(String digest)
  {
	 return new MessageDigest(digest, null);
  }

  private MessageDigest(String hash_algo, String providername)
  {
    m_providername = providername;
    m_algorithm = hash_algo;

		setalgorithm();
  }
	void setalgorithm()
	{
	   if(m_algorithm == null) return;

      // CryptoConfig.CreateFromName returns null for an unknown name; m_hash is then null and
      // digest() returns null.
      m_digest = CryptoConfig.CreateFromName(m_algorithm);
      m_hash = m_digest as HashAlgorithm;
	}

  public Provider getProvider()
  {
    return m_provider;
  }

  public int getDigestLength()
  {
    return m_digestLength;
  }

  public HashAlgorithm algorithm
  {
    get { return m_hash;}
    set { m_hash = value;}
  }

  public String HashName
  {
    get { return m_algorithm;}
  }
  
	public void update(String str)
	{
	  byte[] barr = Encoding.Default.GetBytes(str);
	  update(barr);
	}

	public void update(byte [] inbuf)
	{
	 if (m_dataLength == 0)
	 {
	   // The first input is cloned, so later changes to the caller's array do not reach the
	   // buffer.
	   m_data = (byte[])inbuf.Clone();
	   m_dataLength = inbuf.Length;

	   return;
	 }

	 byte [] temp = m_data;

	 // Each later call reallocates and copies the whole buffer, so the cost grows with the total
	 // data buffered.
	 m_data = new byte[inbuf.Length + m_dataLength];
	 temp.CopyTo(m_data, 0);
	 inbuf.CopyTo(m_data, temp.Length);

	 m_dataLength = m_data.Length;
  }
  
	public void update(byte[] inbuf, int inoffset, int inlen)
	{
	  byte [] temp = new byte[inlen];

	  Array.Copy(inbuf,inoffset,temp,0,inlen);

	  update(temp);
	}
  public void reset()
	{
	  m_data = null;
	  m_dataLength = 0;
	}
  public override String ToString()
  {
    if (m_digest != null) return m_digest.ToString();
    return null;
  }

	public int digest(byte[] outbuf, int outoffset, int outlen)
	{
	  byte [] digestbuf = digest();

	  // At most outlen bytes are copied: with outlen 16 and a 20-byte hash, 16 bytes are written
	  // and 16 is returned.
	  int len = outlen < digestbuf.Length ? outlen : digestbuf.Length;

	  Array.Copy(digestbuf,0,outbuf,outoffset,len);

	  return len;
	}

	public byte[] digest()
	{
	  if (m_hash == null)
            return null;

       // With nothing buffered, the hash of empty input is returned.
       if(m_data == null) update("");

       byte [] hash = m_hash.ComputeHash(m_data);
	  // Zeroing wipes the buffered input from memory, and reset makes the next update start a new
	  // message.
	  Array.Clear(m_data, 0, m_data.Length);
	  reset();
      return hash;
	}
	public byte[] digest(byte[] inbuf)
	{
	  update(inbuf);
	  return digest();
	}

	public byte[] digest(String str)
	{
	  update(str);
	  return digest();
	}

}
}
