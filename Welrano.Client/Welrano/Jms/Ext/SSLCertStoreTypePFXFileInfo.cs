/*
 * Holds the password for the PFX file certificate store type.
 */
namespace Welrano.Jms.Ext
{
    public sealed class SSLCertStoreTypePFXFileInfo
    {
        private string pfxFilePassword;

        public SSLCertStoreTypePFXFileInfo(string pfxFilePassword)
        {
            // A null password throws NullReferenceException from ToString.
            this.pfxFilePassword = pfxFilePassword.ToString();
        }

        public string getPfxFilePassword()
        {
            return pfxFilePassword;
        }
    }
}
