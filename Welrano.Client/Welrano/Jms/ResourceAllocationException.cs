/*
 * JMSException for a resource that could not be allocated, with an optional error code.
 */
namespace Welrano.Jms {
  public class ResourceAllocationException : JMSException 
  {
    public ResourceAllocationException(string reason, string errorCode) 
      : base(reason, errorCode) 
    {
    }

    public ResourceAllocationException(string reason) : base(reason) 
    {
    }
  }
}
