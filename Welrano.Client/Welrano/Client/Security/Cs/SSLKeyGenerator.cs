/*
 * Expands a master secret and a seed made of two nonces into a key block, using a PRF. The PRF
 * splits the secret into two halves, stretches one with an MD5-based chain and the other with a
 * SHA-based chain, and XORs the results. init clears any earlier block and stores the sizes, the
 * seed and a copy of the secret. The first later call to getDigestKey, getSessionKey or getIV
 * builds the block, laid out as digest key, then session key, then IV. The static getIV runs that
 * path with fixed nonce strings and all three sizes set to the key material length.
 */
using System;
using Welrano.Client.Util;

namespace Welrano.Client.Security.Cs
{

	public class SSLKeyGenerator:ISSLKeyGenerator, IKeyGenerator
	{
		private void  InitBlock()
		{
			MessageDigestFactory hashFactory = MessageDigestFactory.getMessageDigestFactory();
			m_sha = hashFactory.createMessageDigest("SHA");
			m_md5 = hashFactory.createMessageDigest("MD5");
		}
		private IMessageDigest m_sha;
		private IMessageDigest m_md5;
		private int m_sessionKeySize = 0;
		private int m_digestKeySize = 0;
		private int m_ivSize = 0;
		private byte[] m_keyBlock = null;
		
		private byte[] m_masterSecret = null;
		private byte[] m_seed = null;
		
		/// <summary>
		/// Fixed nonces used only by the static getIV, so equal key material always yields the same
		/// IV.
		/// </summary>
		private static byte[] s_activeNonce = UtilSupport.ToByteArray("active nonce");
		private static byte[] s_passiveNonce = UtilSupport.ToByteArray("passive nonce");
		
		private static int HASH_SHA = 0;
		private static int HASH_MD5 = 1;

		public byte[] getSecret()
		{
			return m_masterSecret;
		}
		
		/// <summary>
		/// Sets the secret only when none is held and returns false otherwise; init replaces it
		/// regardless.
		/// </summary>
		public bool setSecret(byte[] msecret)
		{
			if (m_masterSecret != null)
				return false;
			m_masterSecret = msecret;
			return true;
		}
		
		public bool setSecret(System.String smsecret)
		{
			// Encoding.Default depends on the platform, so the same string can give different
			// bytes on different systems.
			byte[] msecret = System.Text.Encoding.Default.GetBytes(smsecret);
			return setSecret(msecret);
		}
			
		public virtual byte[] getDigestKey()
		{
			if (m_keyBlock == null)
				generateKeyBlock();
			byte[] retVal = new byte[m_digestKeySize];
			System.Array.Copy((System.Array) m_keyBlock, 0, (System.Array) retVal, 0, m_digestKeySize);
			return retVal;
		}
		
		public virtual byte[] getSessionKey()
		{
			if (m_keyBlock == null)
				generateKeyBlock();
			byte[] retVal = new byte[m_sessionKeySize];
			// The session key is the bytes that follow the digest key in the block.
			System.Array.Copy((System.Array) m_keyBlock, m_digestKeySize, (System.Array) retVal, 0, m_sessionKeySize);
			return retVal;
		}
		
		/// <param name="keyMaterial">byte[] keyMaterial used in alogrithm to compute's it's IV
		/// </param>
		public static byte[] getIV(byte[] keyMaterial)
		{
			// With a null transformation all three sizes equal keyMaterial.Length. For 8 bytes the
			// block is 24 bytes long, and the IV is bytes 16 to 23.
			SSLKeyGenerator sslKg = new SSLKeyGenerator();
			sslKg.init(null, SSLKeyGenerator.s_activeNonce, SSLKeyGenerator.s_passiveNonce, keyMaterial);
			return sslKg.getIV();
		}

		public SSLKeyGenerator()
		{
			InitBlock();
		}
		
		public static IKeyGenerator getInstance()
		{
			return new SSLKeyGenerator();
		}

		public virtual void  init(System.String transformation, byte[] activeNonce, byte[] passiveNonce, byte[] preMasterSecret)
		{
			// Dropping the old block makes the next getter rebuild it from the new inputs.
			m_keyBlock = null;
			// Sizes are set only for a null transformation; otherwise they keep their earlier
			// values, which start at 0.
			if (transformation == null)
			{
				m_sessionKeySize = preMasterSecret.Length;
				m_digestKeySize = preMasterSecret.Length;
				m_ivSize = preMasterSecret.Length;
			}
			
			m_seed = new byte[activeNonce.Length + passiveNonce.Length];
			System.Array.Copy((System.Array) activeNonce, 0, (System.Array) m_seed, 0, activeNonce.Length);
			System.Array.Copy((System.Array) passiveNonce, 0, (System.Array) m_seed, activeNonce.Length, passiveNonce.Length);
			
			m_masterSecret = new byte[preMasterSecret.Length];
			System.Array.Copy((System.Array) preMasterSecret, 0, (System.Array) m_masterSecret, 0, preMasterSecret.Length);
		}
		
		public virtual byte[] getIV()
		{
			if (m_keyBlock == null)
				generateKeyBlock();
			byte[] retVal = new byte[m_ivSize];
			System.Array.Copy((System.Array) m_keyBlock, m_digestKeySize + m_sessionKeySize, (System.Array) retVal, 0, m_ivSize);
			return retVal;
		}
		
		private void  generateKeyBlock()
		{
			m_keyBlock = PRF(m_masterSecret, "key expansion", m_seed, m_sessionKeySize + m_digestKeySize + m_ivSize);
		}
		
		/// <summary>
		/// Hashes secret then seed, then hashes secret then that first digest. The same digest
		/// object is reused for the second round right after digest().
		/// </summary>
		private byte[] HMAC(byte[] secret, byte[] seed, int hash)
		{
			IMessageDigest hash_function;
			
			if (hash == HASH_SHA)
				hash_function = m_sha;
			else
				hash_function = m_md5;
			
			hash_function.update(secret, 0, secret.Length);
			hash_function.update(seed, 0, seed.Length);
			byte[] tempArray = hash_function.digest();
			hash_function.update(secret, 0, secret.Length);
			hash_function.update(tempArray, 0, tempArray.Length);
			return hash_function.digest();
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
		/// Starts from A = seed, then each round computes A = HMAC(A) and appends HMAC(A || seed)
		/// until size bytes exist. For example, MD5 (16 bytes) with size 20 fills bytes 0 to 15,
		/// then copies 4 bytes and stops. buff assumes every HMAC output is len bytes long.
		/// </summary>
		private byte[] p_hash(byte[] secret, byte[] seed, int size, int hash)
		{
			int len = (hash == HASH_SHA)? MessageDigest.SHA_HASH_LENGTH: MessageDigest.MD5_HASH_LENGTH;
			
			byte[] output = new byte[size];
			byte[] buff = new byte[len + seed.Length];
			byte[] temp = seed;
			
			for (int ix = 0; ix < size; )
			{
				temp = (hash == HASH_SHA)?HMAC_SHA(secret, temp):HMAC_MD5(secret, temp);
				System.Array.Copy((System.Array) temp, 0, (System.Array) buff, 0, temp.Length);
				System.Array.Copy((System.Array) seed, 0, (System.Array) buff, temp.Length, seed.Length);
				byte[] temp2 = (hash == HASH_SHA)?HMAC_SHA(secret, buff):HMAC_MD5(secret, buff);
				System.Array.Copy((System.Array) temp2, 0, (System.Array) output, ix, System.Math.Min(temp2.Length, size - ix));
				ix += temp2.Length;
			}
			return output;
		}
		
		private byte[] p_SHA(byte[] secret, byte[] seed, int size)
		{
			return p_hash(secret, seed, size, HASH_SHA);
		}
		
		private byte[] p_MD5(byte[] secret, byte[] seed, int size)
		{
			return p_hash(secret, seed, size, HASH_MD5);
		}
		
		public virtual byte[] PRF(byte[] secret, System.String label, byte[] seed, int size)
		{
			// half is the secret length rounded up to an even split. For 8 bytes S1 is 0..3 and S2
			// is 4..7; for 5 bytes S1 is 0..2 and S2 is 2..4, so the middle byte is shared.
			int length = secret.Length % 2;
			int half = secret.Length / 2 + length;
			
			byte[] S1 = new byte[half];
			byte[] S2 = new byte[half];
			
			System.Array.Copy((System.Array) secret, 0, (System.Array) S1, 0, S1.Length);
			if (length == 0)
			{
				System.Array.Copy((System.Array) secret, half, (System.Array) S2, 0, S2.Length);
			}
			else
			{
				System.Array.Copy((System.Array) secret, half - 1, (System.Array) S2, 0, S2.Length);
			}
			
			// The label bytes are placed in front of the seed before both expansions.
			byte[] seeTru = UtilSupport.ToByteArray(label);
			byte[] seed2 = new byte[seeTru.Length + seed.Length];
			
			System.Array.Copy((System.Array) seeTru, 0, (System.Array) seed2, 0, seeTru.Length);
			System.Array.Copy((System.Array) seed, 0, (System.Array) seed2, seeTru.Length, seed.Length);
			
			byte[] md5 = p_MD5(S1, seed2, size);
			byte[] sha = p_SHA(S2, seed2, size);
			
			byte[] output = new byte[size];
			for (int x = 0; x < size; x++)
			{
				// Both expansions are exactly size bytes long, so the XOR covers every output
				// byte.
				output[x] = (byte) (md5[x] ^ sha[x]);
			}
			return output;
		}
		
		/// <summary>
		/// Runs getIV on 100000 random 8-byte inputs and reports failure when the IV equals its
		/// input byte for byte or indexing throws. It prints the elapsed time in milliseconds from
		/// Environment.TickCount.
		/// </summary>
		[STAThread]
		public static void  Main(System.String[] argv)
		{
			System.Random ran = new System.Random();
			
			byte[] test = new byte[8];
			long start = System.Environment.TickCount;
			
			System.Console.Out.WriteLine("Start time (ms)=" + start);
			
			for (int i = 0; i < 100000; i++)
			{
				ran.NextBytes(test);
				byte[] result = getIV(test);
				
				try
				{
					bool passed = true;
					
					for (int j = 0; j < test.Length; j++)
					{
						if (test[j] != result[j])
						{
							passed = false;
							break;
						}
					}
					
					if (passed)
					{
						System.Console.Out.WriteLine("FAILED on " + i + "th iteration");
						return ;
					}
				}
				catch (System.IndexOutOfRangeException e)
				{
					UtilSupport.WriteStackTrace(e, System.Console.Error);
					System.Console.Out.WriteLine("FAILED on " + i + "th iteration");
					return ;
				}
			}
			
			long end = System.Environment.TickCount;
			
			System.Console.Out.WriteLine("Ending time (ms)=" + end + ", elapsed=" + (end - start) + " ms");
			
			System.Console.Out.WriteLine("SUCCEEDED, elapse time for 1000,000 iterations = " + (end - start));
			
			System.Console.WriteLine("Hit any key to continue...");
			System.Console.Read();
			System.Console.Read();
		}
	}
}
