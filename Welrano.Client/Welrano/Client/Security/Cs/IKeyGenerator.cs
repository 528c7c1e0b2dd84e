/*
 * Holds a secret that can be set from bytes or a string; the PBKDF1 and SSL key generators extend
 * it.
 */
namespace Welrano.Client.Security.Cs
{
    public interface IKeyGenerator
    {
        byte[] getSecret();

        bool setSecret(byte[] msecret);

        bool setSecret(string msecret);

    }
}
