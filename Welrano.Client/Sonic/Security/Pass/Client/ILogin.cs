namespace Sonic.Security.Pass.Client
{
    /// <summary> A login service provider: it is given the user's login and password,
    /// performs the login and returns the credential to send to the broker.
    /// </summary>
    public interface ILogin
    {
        void setUserName(string userName);
        void setPassword(string password);
        bool login();
        void logout();
        /// <summary>
        /// The credential returned here is the one sent to the broker once login() has run.
        /// </summary>
        IPasswordUser getCredential();
        ILogin getLoginSPI();
    }
}
