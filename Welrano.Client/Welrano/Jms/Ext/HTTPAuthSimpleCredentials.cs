/*
 * Holds a user name, password and optional domain as a credentials object for HTTP authentication;
 * the fields are set only in the constructor.
 */
namespace Welrano.Jms.Ext
{
    public sealed class HTTPAuthSimpleCredentials
    {
        private string userName;
        private string password;
        private string domain;

        public HTTPAuthSimpleCredentials(string userName, string password, string domain)
        {
            // userName and password must not be null, because ToString on null throws
            // NullReferenceException; only domain may be null, and then it stays null.
            this.userName = userName.ToString();
            this.password = password.ToString();

            if (domain != null)
            {
                this.domain = domain.ToString();
            }

        }

        public string getUserName()
        {
            return userName;
        }

        public string getPassword()
        {
            return password;
        }

        public string getDomain()
        {
            return domain;
        }

    }

}
