/*
 * Declares a broker connection that carries a client ID, metadata and an exception listener,
 * creates sessions, and is started, stopped and closed.
 */
namespace Welrano.Jms {
  public interface Connection 
  {
    string getClientID();
    void setClientID(string clientID);
    ConnectionMetaData getMetaData();
    ExceptionListener getExceptionListener();
    void setExceptionListener(ExceptionListener listener);
    Session createSession(bool transacted, int acknowledgeMode);
    void start();
    void stop();
    void close();
  }
}
