/*
 * Queue that can be removed with delete once it is no longer needed.
 */
namespace Welrano.Jms {
  public interface TemporaryQueue : Queue, Destination 
	{
    void delete();
  }
}
