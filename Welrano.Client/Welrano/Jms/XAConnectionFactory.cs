/*
 * Factory for XA connections, with or without a user name and password.
 */
namespace Welrano.Jms {
  public interface XAConnectionFactory 
  {
    XAConnection createXAConnection();
    XAConnection createXAConnection(string userName, string password);
  }
}
