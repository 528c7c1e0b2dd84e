using Welrano.Jms;

namespace Welrano.Client.Jms.Impl.Parser
{
  public interface IMessageSelector 
  {
    bool match(Message m);
		
    //Display useful information for debugging
    void display();
  }
}
