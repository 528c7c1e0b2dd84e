namespace Welrano.Client.Evs.Cs.Nwlink.Http.Auth
{
	using System;
	using System.Net;
	using System.Threading;
	using Welrano.Client.Sys;
	
	/// <summary> This class provides support for HTTP NTLM authentication protocol processing.
	/// 
	/// Because all of the NTLM protocol negotiation is handled automatically by the Authentication Manager in
	/// the .NET framework, we need to provide enough information to the manager that will allow a complete negotiation
	/// pass.  To this end this authenticator class does the following for the Authentication Manager:
	/// 1) A web request sent to a local dummy listener
	/// 2) A Web Request object
	/// 3) The credentials for the for connecting to the web server/proxy
	/// 
	/// This information is required simply for the Authentication Manager to be able to run the NTLM protocol
	/// </summary>
	sealed class EvsHTTPNTLMAuthenticator : EvsHTTPAuthenticator
	{
		/// <summary>
		/// The first challenge yields the Type 1 message and the second yields Type 3. A third
		/// challenge means rejection.
		/// </summary>
		private const int STATE_NEGOTIATE = 0;
		private const int STATE_AUTHENTICATE = 1;
		private const int STATE_DONE = 2;
		
		private int state;
		/// <summary>
		/// This field is kept between calls so that both Authenticate calls get the same request
		/// and credentials.
		/// </summary>
		private WebRequest webRequest;
		
		private EvsHTTPNTLMAuthenticator():base()
		{
			state = STATE_NEGOTIATE;
			
			trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWLINK_HTTP_TRACE_LEVEL);
			trace.updatePrefix("HTTP NTLM Authenticator");
		}
		
		internal static EvsHTTPNTLMAuthenticator create()
		{
			return new EvsHTTPNTLMAuthenticator();
		}
		
		/* This method creates the dummy web request used by the Authentication Manager.
		* I.e.  The passive link that accepts the dummy web request from the Authentication Manager doesn't
		* send a response.  The dummy web request is generated first because otherwise the coupling between
		* asynchronous call to get response, and the blocking accept on the dummy link doesn't work.
		*/
		private void  createWebRequest(EvsHTTPSimpleCredentials credentials)
		{
			System.Collections.Hashtable props = new System.Collections.Hashtable();
			props[EvsNetworkLinkProperties.PROPNAME_LOCAL_PASSIVE_IP_ADDR] = (System.String) "localhost";
			// The URL below is built from whatever address and port props holds after the passive
			// link is created.
			props[EvsNetworkLinkProperties.PROPNAME_LOCAL_PASSIVE_IP_PORT] = (System.String) "0";
			
			IEvsNetworkLink pLink = EvsNetworkLinkFactory.create("tcp", IEvsNetworkLinkConstants.LINK_TYPE_PASSIVE, props);
			
			System.String lAddress = (System.String) props[EvsNetworkLinkProperties.PROPNAME_LOCAL_PASSIVE_IP_ADDR];
			int lPort = (System.Int32) int.Parse((System.String) props[EvsNetworkLinkProperties.PROPNAME_LOCAL_PASSIVE_IP_PORT]);
			
			System.String webRequestName = "http://" + lAddress + ":" + lPort + "/SC/New";
			
			webRequest = WebRequest.Create(webRequestName);
			// The request carries the NTLM credentials, and AuthenticationManager builds the
			// messages from this request.
			webRequest.PreAuthenticate = true;
			webRequest.Credentials = new NetworkCredential(credentials.getUserName(), credentials.getPassword(), credentials.getDomain());
			// The only time limit in this method is the 10000 ms wait on each pending accept
			// below.
			webRequest.Timeout = System.Threading.Timeout.Infinite;
			
			IAsyncResult result = webRequest.BeginGetResponse(null, null);
			
			IAsyncResult rr = null;
			IEvsNetworkLink gLink = null;
			while (true)
			{
				// A non-null rr means the accept is still pending. The loop waits up to 10 s for
				// it and then calls accept again. It stops when accept completes without a pending
				// result.
				gLink = pLink.accept(ref rr);
				if (rr == null)
				{
					break;
				}
				bool signalled = rr.AsyncWaitHandle.WaitOne(10000, false);
				if (! signalled)
				{
					throw new System.SystemException("Failed to receive authentication web request connection");
				}
			}
			
			// Close the network link
			gLink.close();
			pLink.close();
			
			// The following should always throw an exception - if not something is broken.  We don't care anyway!
			try
			{
				// EndGetResponse blocks until the dummy request has finished.
				webRequest.EndGetResponse(result);
				
				throw new System.SystemException("Response to authentication web request was unexpectedly successful!");
			}
			catch (WebException)
			{
			}
		}
		
		/* This method returns the authentication scheme AUTH_SCHEME_NTLM */
		override public System.String getAuthScheme()
		{
			return EvsHTTPAuthenticator.AUTH_SCHEME_NTLM;
		}
		
		/* This method constructs a proper response to a challenge string given credentials.
		* For NTLM authentication the .NET Authentication Manager prepares the response -
		*    1: Preparation of type 1 NTLM message (after creating the dummy web request)
		*    2: Preparation of type 3 NTLM message
		* 
		* Throws a SystemException if the challenge cannot be associated with this authenticator, and an
		* EEvsHTTPAuthenticationFailedException if the response cannot be prepared or the credentials were rejected.
		*/
		override public System.String prepareChallengeResponse(System.String challenge, System.Object credentials)
		{
			Authorization response = null;
			
			if (System.String.Compare(getAuthScheme(), (System.String) EvsHTTPAuthenticator.getAuthSchemeFromChallenge(challenge), true) != 0)
			{
				throw new System.SystemException("Internal error : NTLM authenticator asked to prepare response for '" + EvsHTTPAuthenticator.getAuthSchemeFromChallenge(challenge) + "' challenge");
			}
			
			EvsHTTPSimpleCredentials rCredentials = (EvsHTTPSimpleCredentials) credentials;
			
			// Each call moves the state forward by one step, so the same instance must handle
			// every round of one negotiation.
			switch (state)
			{
				case STATE_NEGOTIATE: 
					try
					{
						// The dummy request is created only on the first round. The Type 3 round
						// reuses it.
						createWebRequest(rCredentials);
					}
					catch (System.Exception e)
					{
						throw new EEvsHTTPAuthenticationFailedException("Internal error - web request create failed (" + e.Message + ")");
					}
					
					try
					{
						response = AuthenticationManager.Authenticate(challenge, webRequest, webRequest.Credentials);
					}
					catch (System.Exception e)
					{
						throw new EEvsHTTPAuthenticationFailedException(".NET Authentication Manager error in preparation of Type 1 message - (" + e.Message + ")");
					}
					
					state = STATE_AUTHENTICATE;
					break;
				
				case STATE_AUTHENTICATE: 
					try
					{
						response = AuthenticationManager.Authenticate(challenge, webRequest, webRequest.Credentials);
					}
					catch (System.Exception e)
					{
						throw new EEvsHTTPAuthenticationFailedException(".NET Authentication Manager error in preparation of Type 3 message - (" + e.Message + ")");
					}
					
					state = STATE_DONE;
					break;
				
				case STATE_DONE: 
					throw new EEvsHTTPAuthenticationFailedException("Proxy/server rejected credentials");
				
				default: 
					break;
				
			}
			// Message is the complete header value. The result is null if Authenticate returned
			// null, or if state held an unknown value.
			return (response != null) ? (System.String) response.Message : null;
		}
	}
}
