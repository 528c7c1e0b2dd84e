namespace Sonic.Security.Pass.Client
{
    /// <summary> A user name with its (transformed) password.</summary>
    public interface IPasswordUser
    {
        string getName();
        /// <summary>
        /// These bytes are the transformed password, not the characters the user typed.
        /// </summary>
        byte[] getPassword();
    }
}
