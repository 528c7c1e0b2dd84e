/*
 * Exception reporting that an HTTP server or proxy demands authentication, carrying the challenge
 * list and a reason, plus a host/port holder and two response flag constants. The message text is
 * built from the proxy flag and the reason.
 */
using System;
using System.Collections;
namespace Welrano.Client.Evs.Cs.Nwlink.Http
{
  public class EEvsHTTPAuthenticationNeededException : ApplicationException
  {
    private ArrayList challenges;
    private bool	  challengedByProxy;
    private string	  reason;
    // Create a String representation of this exception.
    public override string Message
    {
      // A proxy challenge with reason "x" reads "HTTP proxy requires authentication (x)".
      get { return ToString(); }
    }
    public EEvsHTTPAuthenticationNeededException(bool challengedByProxy,
                                                 ArrayList challenges,
                                                 string   reason)
    {
      this.challengedByProxy = challengedByProxy;
      // The list is kept by reference, so later changes by the caller show through getChallenges.
      this.challenges = challenges;
      // A null reason throws NullReferenceException here.
      this.reason = reason.ToString();
    }
    public ArrayList getChallenges()
    {
      return challenges;
    }
    public bool wasChallengedByProxy()
    {
      return challengedByProxy;
    }
    public override string ToString()
    {
      return "HTTP "
        +   (challengedByProxy?"proxy":"server")
        +   " requires authentication ("
        +   reason
        +   ")";
    }
  } // class
  public class EvsHTTPOriginServer
  {
    public string host;
    public int port;
    public EvsHTTPOriginServer(string host, int port)
    {
    	// A null host throws NullReferenceException here.
    	this.host = host.ToString();
    	this.port = port;
    }
  } // class EvsHTTPOriginServer
  public class EvsHTTPResponseFlags
  {
    public static int CONNECTION_CLOSE = 1;
    public static int RESEND_DATA = 2;
  } // class EvsHTTPResponseFlags
}
