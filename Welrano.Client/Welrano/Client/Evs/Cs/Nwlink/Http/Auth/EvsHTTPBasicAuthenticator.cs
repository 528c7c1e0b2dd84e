namespace Welrano.Client.Evs.Cs.Nwlink.Http.Auth
{
	using System;
	using Welrano.Client.Sys;
	
	/// <summary> This class provides support for HTTP basic authentication protocol processing.
	/// 
	/// </summary>
	sealed class EvsHTTPBasicAuthenticator : EvsHTTPAuthenticator
	{
		/*
		* The basic authenticator can only ever handle one response.  This is tracked
		* by having a new flag that is triggered after the first response is generated.
		*/
		private bool sentResponse;
		
		/* ###################### METHODS #############################*/
		/* ------------------ PRIVATE ------------------- */
		
		private EvsHTTPBasicAuthenticator():base()
		{
			// Tracing follows the HTTP network link trace level. The prefix tells Basic messages
			// apart from NTLM ones.
			trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWLINK_HTTP_TRACE_LEVEL);
			trace.updatePrefix("HTTP Basic Authenticator");
		}
		
		/* ------------------ INTERNAL ------------------ */
		
		/* This method returns a new HTTP basic authenticator. */
		internal static EvsHTTPBasicAuthenticator create()
		{
			return new EvsHTTPBasicAuthenticator();
		}
		
		/* ------------------ PUBLIC ------------------- */
		/* This method returns the authentication scheme AUTH_SCHEME_BASIC */
		override public System.String getAuthScheme()
		{
			return EvsHTTPAuthenticator.AUTH_SCHEME_BASIC;
		}
		
		/* This method constructs a proper response to a challenge string given credentials.
		* For Basic authentication this involves simply encoding the username:password in
		* Base64 encoding.
		* Throws a SystemException if the challenge cannot be associated with this
		* authenticator, and an EEvsHTTPAuthenticationFailedException if a response was already sent.
		*/
		override public System.String prepareChallengeResponse(System.String challenge, System.Object credentials)
		{
			if (System.String.Compare(getAuthScheme(), (System.String) EvsHTTPAuthenticator.getAuthSchemeFromChallenge(challenge), true) != 0)
			{
				throw new System.SystemException("Internal error : Basic authenticator asked to prepare response for '" + EvsHTTPAuthenticator.getAuthSchemeFromChallenge(challenge) + "' challenge");
			}
			
			// Any object other than EvsHTTPSimpleCredentials throws InvalidCastException here.
			EvsHTTPSimpleCredentials rCredentials = (EvsHTTPSimpleCredentials) credentials;
			
			System.String challengeResponse = null;
			
			// Basic has a single round. A second challenge means the credentials were refused, so
			// this fails and does not resend them.
			if (! sentResponse)
			{
				System.String creds = rCredentials.getUserName() + ":" + rCredentials.getPassword();
				// Example: user "u" with password "p" gives "u:p", which is sent as "Basic dTpw".
				// Encoding.ASCII turns non-ASCII characters into '?'.
				challengeResponse = getAuthScheme() + " " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(creds.ToCharArray()));
				
				sentResponse = true;
			}
			else
			{
				throw new EEvsHTTPAuthenticationFailedException("Proxy/server rejected credentials");
			}
			
			return challengeResponse;
		}
	}
}
