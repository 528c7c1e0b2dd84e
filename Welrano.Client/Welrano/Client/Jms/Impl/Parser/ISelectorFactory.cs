/*
 * Turns a selector string into an IMessageSelector that matches messages.
 */
namespace Welrano.Client.Jms.Impl.Parser
{
  public interface ISelectorFactory 
  {
    IMessageSelector createMessageSelector( string messageSelector );
  }
}
