using Welrano.Jms;

namespace Welrano.Client.Jms.Impl.Parser
{
  /// <summary>
  /// Evaluates a parsed selector against a message to decide whether it matches.
  /// </summary>
  public interface IMessageSelector 
  {
    bool match(Welrano.Jms.Message m);
		
    //Display useful information for debugging
    void display();
  }
}
