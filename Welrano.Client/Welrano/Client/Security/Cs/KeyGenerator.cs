/*
 * Derives key bytes from a password through PasswordDeriveBytes. init stores the password and
 * builds the deriver with the salt, optionally setting its hash name and iteration count. Until
 * init has run, the salt, hash and iteration accessors and both getBytes methods do nothing or
 * return null or 0. The two static methods build their own deriver on each call: generateKey with
 * random salts, and generateKey2 with salts taken from the password's SHA-1 hash.
 */
using System;
using System.Security.Cryptography; 
using System.Text;

namespace Welrano.Client.Security.Cs
{
  public class KeyGenerator : IPBKDF1KeyGenerator, IKeyGenerator
  {
    public static IKeyGenerator getInstance()
    {
      return new KeyGenerator();
    }
 private RandomNumberGenerator m_rng = null;
  private PasswordDeriveBytes m_pwdDerive = null;
  private string m_password = null;

	private void initBlock(String pswd, byte [] salt, String hash, int iterations)
	{
	  m_rng = new RNGCryptoServiceProvider();

	  setSecret(pswd);
	  m_pwdDerive = new PasswordDeriveBytes(m_password, salt);
	  if (m_pwdDerive == null)
		return;

	   // A null hash or an iteration count of 0 or less keeps the deriver's defaults.
	   if(hash != null)
		m_pwdDerive.HashName = hash;

	  if(iterations > 0)
		m_pwdDerive.IterationCount = iterations;
	}

	public byte [] getSecret()
	{
	    // Encoding.Default depends on the platform, so the returned bytes can differ between
	    // systems.
	    byte [] temp = Encoding.Default.GetBytes(m_password);
	    return temp;
	}

 public bool setSecret(byte [] pswd)
	{
	  // Byte secrets are not taken: the stored password stays as it is and the call returns false.
	  return false;
	}

 public bool setSecret(String pswd)
	{
	  m_password = pswd;
	  return true;
	}

	public void init(String pswd, byte [] salt, String hash, int iterations)
	{ 
	  setSecret(pswd);
	  initBlock(m_password, salt, hash, iterations);
	}

    public void init(String pswd, byte[] salt)
	{ 
	  setSecret(pswd);
	  initBlock(m_password, salt, null, 0);
	}

	public byte[] getSalt()
	{
	  if (m_pwdDerive != null)
		return m_pwdDerive.Salt;
	  else
		return null;
	}

	public void setSalt(byte[] salt)
	{
	  if(m_pwdDerive == null) return;

	  m_pwdDerive.Salt = salt;
	}

	public String getHash()
	{
	  if (m_pwdDerive != null)
		return m_pwdDerive.HashName;
	  else
		return null;
	}

	public void setHash(String hash)
	{
	  if(m_pwdDerive == null) return;

	  m_pwdDerive.HashName = hash;
	}

	public int getIterations()
	{
	  if (m_pwdDerive != null)
		return m_pwdDerive.IterationCount;
	  else
		return 0;
	}

    public void setIterations(int iterations)
	{
	  if(m_pwdDerive == null) return;

	  m_pwdDerive.IterationCount = iterations;
	}

    public void getBytes(ref byte [] bytes)
	{
	  if (m_pwdDerive == null) return;

	  // Fills the caller's array over its full length.
	  byte [] temp = m_pwdDerive.GetBytes(bytes.Length);

      Array.Copy(temp,0,bytes,0,bytes.Length);
	}

	/// <summary>
	/// Computes the key for this instance and returns it.
	/// </summary>
    public byte [] getBytes(int keysizeBits)
	{
	  if (m_pwdDerive == null) 
        return null;

	  // The key size is in bits, so 256 gives 32 bytes; integer division truncates sizes that are
	  // not multiples of 8, so 100 gives 12.
	  return m_pwdDerive.GetBytes(keysizeBits / 8);
	}

	public static byte[] generateKey(String pswd, int keysize, String algorithm, String digest)
	{
	  RandomNumberGenerator rng = new RNGCryptoServiceProvider();

	  // generate salt vectors
	  byte[] salt1 = new byte[8];
	  byte[] salt2 = new byte[8];
	  // Because the salts are random, each call returns a different key for the same password.
	  rng.GetBytes(salt1); rng.GetBytes(salt2);

	  // Generate key
	  PasswordDeriveBytes pwdDerive = new PasswordDeriveBytes(pswd, salt1);

	    // salt2 is passed as the IV argument of CryptDeriveKey.
	    return pwdDerive.CryptDeriveKey(algorithm, digest, keysize, salt2);
    }

    public static byte[] generateKey2(String pswd, int keysize, String algorithm, String digest, int iters)
    {
        byte[] pswdBytes = Encoding.Default.GetBytes(pswd);

        RandomNumberGenerator rng = new RNGCryptoServiceProvider(pswdBytes);

        // generate salt vectors
        byte[] salt1 = new byte[8];
        byte[] salt2 = new byte[8];
        byte[] seed = SHA1.Create().ComputeHash(pswdBytes);
        // The salts are bytes 0–7 and 8–15 of the password's SHA-1 hash. So the same password,
        // digest, iteration count and key size always give the same key.
        Array.Copy(seed, 0, salt1, 0, 8); Array.Copy(seed, 8, salt2, 0, 8);

        // Generate key
        PasswordDeriveBytes pwdDerive = new PasswordDeriveBytes(pswd, salt1);
        pwdDerive.HashName = digest;
        pwdDerive.IterationCount = iters;

        return pwdDerive.GetBytes(keysize / 8);
    }
}
}
