/*
 * Lists the messages on a queue, optionally filtered by a selector, through a non-generic
 * enumerator.
 */
namespace Welrano.Jms {
  using System.Collections;

  public interface QueueBrowser 
  {
    Queue getQueue();
    string getMessageSelector();
    System.Collections.IEnumerator getEnumeration();
    void close();
  }
}
