/*
 * Describes a cipher: init sets an operation mode and key, with optional AlgorithmParametersSpec,
 * update processes input in pieces, and doFinal finishes. Key, IV and key size can be generated,
 * read or set, and each setter returns a bool result.
 */
namespace Welrano.Client.Security.Cs
{
    public interface ICipher
    {
        void init(int opmode, byte[] key);

        void init(int opmode, byte[] key, AlgorithmParametersSpec aps);

        int getBlocksize();

        byte[] generateKey();

        byte[] getKey();

        bool setKey(byte[] key);

        int getKeysize();

        bool setKeysize(int ks);

        int getDefaultKeysize();

        /// <summary>
        /// validateKeysize and getDefaultKeysize let a caller check or choose a size before
        /// setKeysize.
        /// </summary>
        bool validateKeysize(int ksz);

        byte[] generateIV();

        byte[] getIV();

        bool setIV(byte[] iv);

        /// <summary>
        /// getOutputSize lets a caller size the output array before calling the update or doFinal
        /// overloads that write into a caller array at an offset.
        /// </summary>
        int getOutputSize(int inlen);

        int update(byte[] input, int offsetin, int inlen, byte[] output, int offsetout);

        byte[] update(byte[] input, int offsetin, int inlen);

        byte[] doFinal();

        int doFinal(byte[] output, int offsetout);

        byte[] doFinal(byte[] input, int offsetin, int inlen);

        Provider getProvider();

        /// <summary>
        /// isSymmetric, isAsymmetric and isRSA let callers branch on the algorithm family.
        /// </summary>
        bool isSymmetric();

        bool isAsymmetric();

        bool isRSA();

		int doFinal(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset);

        /// <summary>
        /// Cipher and padding modes use the System.Security.Cryptography enums.
        /// </summary>
        void setCipherMode(System.Security.Cryptography.CipherMode cipherMode);

        void setPaddingMode(System.Security.Cryptography.PaddingMode paddingMode);
    }
}
