namespace Welrano.Jms {
  /**
   * This interface is used by the user to setup an async message listener.
   * Please read the Session class for a description of the concurrency
   * model for message receipt.
   */
  public interface MessageListener 
  {
    /**
     * A message callback where the user is provided with a message that
     * has been received.
     * @param message the next message produced for this ConsumerClient.
     */
    void onMessage(Message message);
  }
}
