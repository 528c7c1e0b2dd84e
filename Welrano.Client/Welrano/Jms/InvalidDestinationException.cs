/*
 * JMSException for an unknown or unusable destination, with an optional error code.
 */
namespace Welrano.Jms {
  public class InvalidDestinationException : JMSException 
  {
    public InvalidDestinationException(string reason, string errorCode) 
      : base(reason, errorCode) 
    {
    }

    public InvalidDestinationException(string reason) : base(reason) 
    {
    }
  }
}
