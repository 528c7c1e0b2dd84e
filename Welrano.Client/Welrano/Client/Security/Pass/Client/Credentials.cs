using System;
using ILogin = Sonic.Security.Pass.Client.ILogin;
using IPasswordUser = Sonic.Security.Pass.Client.IPasswordUser;
using EInauthenticClient = Welrano.Client.SonicSystem.EInauthenticClient;

namespace Welrano.Client.Security.Pass.Client
{
    /// <summary> General purpose class to hold the user's username and password, and optionally
    /// the transformed password returned by an external login service provider.
    /// </summary>

    public sealed class Credentials : Username
    {
        public string getPassword()
        {
            return m_password;
        }
        private System.String m_password;
        private byte[] m_passwordTransformed;
        public byte[] getTransformedPassword()
        {
            return m_passwordTransformed;
        }

        /// <summary> This constructor sets the given login and plain text password without an
        /// external login service provider.
        /// </summary>
        public Credentials(System.String login, System.String password) : this(login, password, null)
        { }

        /// <summary> This constructor sets the given login and password.</summary>
        /// <param name="login">  The user's login
        /// 
        /// </param>
        /// <param name="password">The plain text  password
        /// 
        /// </param>
        /// <param name="loginSPI">the instance of the Sonic.Security.Pass.Client.ILogin interface to handle
        /// aquiring the login and password (or any other method)
        /// </param>
        public Credentials(System.String login, System.String password, ILogin loginSPI) : base(login)
        {
            // The plain password is always kept, even when the login SPI later supplies a
            // transformed one.
            m_password = password;

            // if one presents a service provider we will use the one they present
            // to aquire the username and password
            if (loginSPI != null)
            { // else use the already existing username and password.

                // The SPI receives the original login and password before login() is called.
                loginSPI.setUserName(login);
                loginSPI.setPassword(m_password);

                bool success = false;
                try
                {
                    success = loginSPI.login();
                }
                catch (System.Exception x)
                {
                    // Any exception from login() becomes EInauthenticClient with id -25, keeping
                    // only the message text.
                    throw new EInauthenticClient(-25, "Login SPI External Authentication failed " + x.Message);
                }

                // A false result fails with the same id, so callers cannot tell the two cases
                // apart by id.
                if (!success)
                {
                    throw new EInauthenticClient(-25, "Login SPI External Authentication failed ");
                }
                IPasswordUser credential = loginSPI.getCredential();
                if (credential != null)
                {
                    // Name and transformed password are replaced only for a non-null name and a
                    // non-empty password. Otherwise the name stays the login and the transformed
                    // password stays null.
                    if (credential.getName() != null && credential.getPassword() != null && credential.getPassword().Length > 0)
                    {
                        //update our encapsulated username
                        setName(credential.getName());
                        m_passwordTransformed = credential.getPassword();
                    }
                }
            }
        }

        /// <summary>
        /// Equality compares name and plain password only; the transformed password is ignored.
        /// </summary>
        public override bool Equals(System.Object o)
        {
            if (o is Credentials)
            {
                Credentials credentials = (Credentials)o;
                if (credentials.getName().Equals(getName()) && credentials.getPassword().Equals(m_password))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
