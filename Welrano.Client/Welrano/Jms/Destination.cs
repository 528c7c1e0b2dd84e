namespace Welrano.Jms {
  /**
   * The parent interface of Queue and Topic.
   */
  public interface Destination
  {
  }
}
