/*
 * Callback that a Connection holds through setExceptionListener, receiving errors as a
 * JMSException.
 */
namespace Welrano.Jms {
  public interface ExceptionListener 
  {
    void onException(JMSException exception);
  }
}
