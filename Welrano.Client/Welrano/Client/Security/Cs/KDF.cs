/*
 * Names four key-derivation schemes: SSL, TLS, PBKDF1 and PBKDF2.
 */
namespace Welrano.Client.Security.Cs
{
    public enum KDF
    {
        SSL,
        TLS,
        PBKDF1,
        PBKDF2
    }
}
