namespace Welrano.Jms {
	/**
	 * A queue is a specific Destination for the Point-to-Point model.
	 */
  public interface Queue : Destination 
	{
    string getQueueName();
    /// <summary>
    /// toString is its own method here, separate from object.ToString, because C# names are
    /// case-sensitive.
    /// </summary>
    string toString();
  }
}
