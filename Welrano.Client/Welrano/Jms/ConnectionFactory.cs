/*
 * Declares a factory that opens connections, either with no arguments or with a user name and
 * password.
 */
namespace Welrano.Jms {
  public interface ConnectionFactory 
  {
    Connection createConnection();
    Connection createConnection(string userName, string password);
  }
}
