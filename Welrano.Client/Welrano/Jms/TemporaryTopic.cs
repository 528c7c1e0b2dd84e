/*
 * Topic that can be removed with delete once it is no longer needed.
 */
namespace Welrano.Jms {
  public interface TemporaryTopic : Topic, Destination 
	{
    void delete();
  }
}
