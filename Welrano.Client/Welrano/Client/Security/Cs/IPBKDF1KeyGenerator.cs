/*
 * Derives key bytes from a password, salt, hash name and iteration count given to init or set one
 * by one.
 */
namespace Welrano.Client.Security.Cs
{
    public interface IPBKDF1KeyGenerator : IKeyGenerator
    {
        void init(string pswd, byte[] salt, string hash, int iterations);

        /// <summary>
        /// This init takes only password and salt; setHash and setIterations set the other two
        /// inputs.
        /// </summary>
        void init(string pswd, byte[] salt);

        byte[] getSalt();

        void setSalt(byte[] salt);

        string getHash();

        void setHash(string hash);

        int getIterations();

        void setIterations(int iterations);

	/// <summary>
	/// One getBytes fills an array passed by ref; the other takes a key size in bits and returns a
	/// new array.
	/// </summary>
	void getBytes(ref byte[] bytes);


        byte[] getBytes(int keysizeBits);
    }
}
