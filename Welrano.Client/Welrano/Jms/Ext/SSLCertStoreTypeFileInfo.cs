/*
 * Holds the private key file name and its password for the file certificate store type.
 */
namespace Welrano.Jms.Ext
{
    public sealed class SSLCertStoreTypeFileInfo
    {
        private string pvkFileName;
        private string pvkFilePassword;

        public SSLCertStoreTypeFileInfo(string pvkFileName, string pvkFilePassword)
        {
            // Both arguments must be non-null, since ToString on null throws
            // NullReferenceException.
            this.pvkFileName = pvkFileName.ToString();
            this.pvkFilePassword = pvkFilePassword.ToString();
        }

        public string getPvkFileName()
        {
            return pvkFileName;
        }

        public string getPvkFilePassword()
        {
            return pvkFilePassword;
        }
    }
}
