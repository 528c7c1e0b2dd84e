namespace Welrano.Jms {
  using System;

  /**
   * This is the root exception for the JMS package. JMS providers are allowed
   * to extend from this exception.
   */
  public class JMSException : Exception 
  {
    /// <summary>
    /// Kept as a string. ErrorCodes.testException parses it, so a null or non-numeric code never
    /// matches a numeric constant.
    /// </summary>
    private string errorCode;
    /// <summary>
    /// Starts null and changes only through setLinkedException.
    /// </summary>
    private Exception linkedException;

    public JMSException(string reason, string errorCode) 
      : base(reason) 
    {
      this.errorCode = errorCode;
      this.linkedException = null;
    }

    public JMSException(string reason) 
      : base(reason) 
    {
      this.errorCode = null;
      this.linkedException = null;
    }

    public virtual string getErrorCode() 
    {
      return errorCode;
    }

    public virtual Exception getLinkedException() 
    {
      return linkedException;
    }

    public virtual void setLinkedException(Exception ex) 
    {
      lock (this) 
      {
        linkedException = ex;
      }
    }
  }
}
