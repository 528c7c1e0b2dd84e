/*
 * Derives a digest key, a session key and an IV from a pre-master secret and two nonces. init
 * stores a copy of the secret and the nonces joined as a seed, and clears any earlier block. The
 * first getter call then runs PRF once, which XORs an MD5-based and a SHA-based stream; p_hash
 * builds each stream from chained HMAC calls over the shared m_sha and m_md5 objects. The block is
 * cached, and the three instance getters slice it in the order digest key, session key, IV.
 */
using System;

namespace Welrano.Client.Security.Cs
{
public class KeyGen
{

  private int m_sessionKeySize;
  private int m_digestKeySize;
  private int m_ivSize;
  private byte [] m_keyBlock;
  private byte [] m_masterSecret;

  private byte [] m_seed;
  private IMessageDigest m_sha, m_md5;
  private static byte[] s_activeNonce, s_passiveNonce;

  private static int HASH_SHA, HASH_MD5;

  public KeyGen()
  {
    InitBlock();
  }
   private void  InitBlock()
  {
    MessageDigestFactory mdf = MessageDigestFactory.getMessageDigestFactory();
    m_sha = mdf.createMessageDigest("SHA");
    m_md5 = mdf.createMessageDigest("MD5");
  }

   public virtual void  init(String transformation, byte[] activeNonce, byte[] passiveNonce, byte[] preMasterSecret)
  {
    // Clearing the cached block makes the next getter rebuild it from the new secret and seed.
    m_keyBlock = null;

    // The sizes are assigned only when transformation is null, and each then equals the secret
    // length; otherwise they keep their current values, which start at 0.
    if (transformation == null)
    {
      m_sessionKeySize = preMasterSecret.Length;
      m_digestKeySize = preMasterSecret.Length;
      m_ivSize = preMasterSecret.Length;
    }

    // The seed is the active nonce followed by the passive nonce.
    m_seed = new byte[activeNonce.Length + passiveNonce.Length];
    Array.Copy(activeNonce, 0, m_seed, 0, activeNonce.Length);
    Array.Copy(passiveNonce, 0, m_seed, activeNonce.Length, passiveNonce.Length);

    m_masterSecret = new byte[preMasterSecret.Length];
    Array.Copy(preMasterSecret, 0, m_masterSecret, 0, preMasterSecret.Length);
  }

  public virtual byte[] getDigestKey()
  {
	  if (m_keyBlock == null)
	  {
        generateKeyBlock();
	  }

    byte[] digestKey = new byte[m_digestKeySize];
    Array.Copy(m_keyBlock, 0, digestKey, 0, m_digestKeySize);
    return digestKey;
  }

public virtual byte[] getSessionKey()
{
  if (m_keyBlock == null)
  {
    generateKeyBlock();
  }

  byte[] sessionKey = new byte[m_sessionKeySize];
  // The session key starts right after the digest key.
  Array.Copy(m_keyBlock, m_digestKeySize, sessionKey, 0, m_sessionKeySize);
  return sessionKey;
}

public virtual byte[] getIV()
{
  if (m_keyBlock == null)
  {
    generateKeyBlock();
  }

  byte[] iv = new byte[m_ivSize];
  // The IV follows both keys: with all sizes at 16 the block is 48 bytes and the IV is bytes 32 to
  // 47.
  Array.Copy(m_keyBlock, m_digestKeySize + m_sessionKeySize, iv, 0, m_ivSize);
  return iv;
}

public static byte[] getIV(byte[] keyMaterial)
{
	KeyGen keyGen = new KeyGen();
    // With the fixed nonces from the static constructor and a null transformation, the same key
    // material always yields the same IV: the last keyMaterial.Length bytes of a block three times
    // that long.
    keyGen.init(null, s_activeNonce, s_passiveNonce, keyMaterial);
	return keyGen.getIV();
}

private void generateKeyBlock()
{
    m_keyBlock = PRF(m_masterSecret, "key expansion", m_seed, m_sessionKeySize+m_digestKeySize+m_ivSize);
}

public virtual byte[] PRF(byte[] secret, String label, byte[] seed, int size)
{
  int len = secret.Length;
  // even is len % 2, so it is 1 for an odd length, and the halves then share the middle byte. With
  // 5 bytes, s1 is bytes 0–2 and s2 is bytes 2–4; with 4 bytes, s1 is bytes 0–1 and s2 is bytes
  // 2–3.
  int even = (len % 2);
  int half = (len / 2) + even;

  byte[] s1 = new byte[half];
  byte[] s2 = new byte[half];

  Array.Copy(secret, 0, s1, 0, s1.Length);
  if (even == 0)
  {
    Array.Copy(secret, half, s2, 0, s2.Length);
  }
  else
  {
    Array.Copy(secret, half-1, s2, 0, s2.Length);
  }

  // The ASCII label bytes come before the seed in the hashed input.
  byte[] byteLabel = System.Text.Encoding.ASCII.GetBytes(label);
  byte[] a = new byte[byteLabel.Length + seed.Length];
  Array.Copy(byteLabel, 0, a, 0, byteLabel.Length);
  Array.Copy(seed, 0, a, byteLabel.Length, seed.Length);

  // Both streams are exactly size bytes long, so the XOR loop stays within bounds.
  byte[] md5Hash = p_MD5(s1, a, size);
  byte[] shaHash = p_SHA(s2, a, size);

  byte[] result = new byte[size];
  for (int i=0;i < size;i++)
  {
    result[i] = (byte)(md5Hash[i] ^ shaHash[i]);
  }
	return result;
}

private byte[] p_SHA(byte[] secret, byte[] seed, int size)
{
  return p_hash(secret, seed, size, HASH_SHA);
}

private byte[] p_MD5(byte[] secret, byte[] seed, int size)
{
  return p_hash(secret, seed, size, HASH_MD5);
}

private byte[] p_hash(byte[] secret, byte[] seed, int size, int hash)
{
  // Any value other than HASH_SHA selects MD5.
  int hashLen = (hash == HASH_SHA) ? MessageDigest.SHA_HASH_LENGTH : MessageDigest.MD5_HASH_LENGTH;
  byte[] buf = new byte[size];
  byte[] ai = new byte[hashLen+seed.Length];
  byte[] seedA = seed;

  int i=0;
  // Each round sets A to HMAC(secret, previous A), starting from the seed, then emits HMAC(secret,
  // A + seed). ai fits because A is always hashLen bytes. The last round copies only what is left:
  // size 40 with MD5 takes 16, 16 and then 8 bytes.
  while (i < size)
  {
    seedA = ((hash == HASH_SHA) ? HMAC_SHA(secret, seedA) : HMAC_MD5(secret, seedA));
    Array.Copy(seedA, 0, ai, 0, seedA.Length);
    Array.Copy(seed, 0, ai, seedA.Length, seed.Length);

    byte[] output = ((hash == HASH_SHA) ? HMAC_SHA(secret, ai) : HMAC_MD5(secret, ai));
    Array.Copy(output, 0, buf, i, Math.Min(output.Length, size-i));

    i += output.Length;
  }
  return buf;
}

private byte[] HMAC_SHA(byte[] secret, byte[] seed)
{
  return HMAC(secret, seed, HASH_SHA);
}

private byte[] HMAC_MD5(byte[] secret, byte[] seed)
{
  return HMAC(secret, seed, HASH_MD5);
}

/// <summary>
/// Computes hash(secret + hash(secret + seed)). The second round depends on digest() emptying the
/// shared object's buffer after each call.
/// </summary>
private byte[] HMAC(byte[] secret, byte[] seed, int hash)
{
  var temp = hash == HASH_SHA ? m_sha : m_md5;
  temp.update(secret, 0, secret.Length);
  temp.update(seed, 0, seed.Length);
  byte[] A0 = temp.digest();

  temp.update(secret, 0, secret.Length);
  temp.update(A0, 0, A0.Length);
  return temp.digest();
}
 /// <summary>
 /// Sets the hash selectors and the fixed ASCII nonces that the static getIV uses.
 /// </summary>
 static KeyGen()
{
    HASH_SHA = 0;
    HASH_MD5 = 1;
    s_activeNonce = System.Text.Encoding.ASCII.GetBytes("active nonce");
    s_passiveNonce = System.Text.Encoding.ASCII.GetBytes("passive nonce");
}
}
}
