namespace Welrano.Jms {
  /**
   * The main consumer interface.  Can be used to do sync message receives or
   * to setup a MessageListener.
   */
  public interface MessageConsumer 
  {
    string getMessageSelector();
    MessageListener getMessageListener();
    void setMessageListener(MessageListener listener);
    /// <summary>
    /// receive() waits without limit; receive(timeout) waits up to timeout milliseconds;
    /// receiveNoWait returns null at once.
    /// </summary>
    Message receive();
    Message receive(long timeout);
    Message receiveNoWait();
    void close();
  }
}
