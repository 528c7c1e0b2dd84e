/*
 * Derives a digest key, session key and IV from a transformation name, two nonces and a pre-master
 * secret passed to init. PRF takes a secret, label, seed and output size.
 */
namespace Welrano.Client.Security.Cs
{
    public interface ISSLKeyGenerator : IKeyGenerator
    {
        byte[] getDigestKey();

        byte[] getSessionKey();

        byte[] getIV();

        byte[] PRF(byte[] secret, string label, byte[] seed, int size);

        void init(string transformation, byte[] activeNonce, byte[] passiveNonce, byte[] preMasterSecret);

    }
}
