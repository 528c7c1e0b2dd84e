namespace Welrano.Client.Evs.Cs.Nwlink.Http.Auth
{
	using System;
	using System.Collections;
	using Welrano.Client.Sys;
	using Welrano.Client.Evs.Cs.Nwlink;
	using Welrano.Client.Evs.Cs.Nwlink.Http;
	using Welrano.Client.Evs.Cs.Nwlink.Http.IO;
	
	/// <summary> This class defines a superclass for the different authenticator classes used to
	/// authenticate the HTTP network link with a proxy or web server via one of the supported
	/// HTTP authentication schemes (currently Basic and NTLM).
	/// 
	/// </summary>
	abstract public class EvsHTTPAuthenticator : EvsNetworkLinkObject
	{
		public static readonly System.String AUTH_SCHEME_BASIC = "Basic";
		public static readonly System.String AUTH_SCHEME_NTLM = "NTLM";
		/* ################################################## STATIC METHODS ################################################## */
		/* ----------------- PRIVATE ---------------- */
		/* This method intersects two collections, and returns those objects that are common to both collections.
		* Note that these collections are not order dependent.
		* If the schemes are null, then an empty list is returned.
		*/
		private static ArrayList filterChallenges(ArrayList challenges, System.String[] schemes)
		{
			// challenges must not be null. The output keeps the input order of the challenges that
			// are kept. For example, ["NTLM", "Basic realm=x"] with schemes {"basic"} keeps only
			// the Basic challenge.
			ArrayList filteredChallenges = new ArrayList();
			
			if (schemes != null)
			{
				System.Collections.IEnumerator e = challenges.GetEnumerator();
				while (e.MoveNext())
				{
					System.String challenge = (System.String) e.Current;
					System.String scheme = getAuthSchemeFromChallenge(challenge);
					int i;
					for (i = 0; i < schemes.Length; i++)
					{
						// The comparison ignores case, so "ntlm" in a property matches an "NTLM"
						// challenge.
						if (System.String.Compare((System.String) schemes[i], (System.String) scheme, true) == 0)
						{
							filteredChallenges.Add(challenge.ToString());
							// Stop at the first match so that a challenge is added only once, even
							// when schemes lists its name twice.
							break;
						}
					}
				}
			}
			return filteredChallenges;
		}
		
		/* ----------------- PROTECTED ---------------- */
		/* This method returns the scheme portion of a challenge string.
		* The challenge supplied would be the one located in an HTTP 401 Unauthorized, or 407 Proxy Authentication Required
		* response.
		*/
		protected static System.String getAuthSchemeFromChallenge(System.String challenge)
		{
			System.String scheme = null;
			// Only a space ends the scheme. For example, "Basic realm=x" gives "Basic", and a bare
			// "NTLM" is returned whole. A leading space gives an empty scheme.
			int pos = challenge.IndexOf((System.Char) ' ', 0);
			if (pos != - 1)
			{
				scheme = challenge.Substring(0, (System.Int32) pos);
			}
			else
			{
				scheme = (System.String) challenge;
			}
			return scheme;
		}
		
		/* ----------------- PUBLIC ---------------- */
		
		/* This method is a factory style method that returns an authenticator object suitable for the passed
		* scheme.  Currently "Basic" and "NTLM" schemes are supported.
		* If an unsupported scheme is passed, then an ArgumentException will be raised.
		*/
		public static EvsHTTPAuthenticator create(System.String scheme)
		{
			// A null scheme compares unequal to both names, so it also ends in the
			// ArgumentException.
			if (System.String.Compare(scheme, (System.String) AUTH_SCHEME_BASIC, true) == 0)
			{
				return EvsHTTPBasicAuthenticator.create();
			}
			else if (System.String.Compare(scheme, (System.String) AUTH_SCHEME_NTLM, true) == 0)
			{
				return EvsHTTPNTLMAuthenticator.create();
			}
			else
			{
				throw new System.ArgumentException("Invalid authentication scheme");
			}
		}
		
		/* This method is a factory style method that returns an authenticator object suitable for responding
		* to the authentication challenges returned from a proxy or web server.
		* Certain processing is performed by this method assuming that the Basic and NTLM schemes are supported.
		* If schemes other than the two are required in the future, these rules will need to be amended.
		* 
		* Rule 1: In choosing the most preferred authentication scheme from the challenges returned 
		* (which will be the challenge used to create the returned authenticator), NTLM is preferred over Basic
		* Rule 2: Scheme names for authenticator and challenges not considered in any way case sensitive 
		* 
		* A return boolean indicates if the passed challenges and authScheme combination is suitable for creating an 
		* authenticator.
		* This boolean should be checked before retrieving an authenticator if a false outcome is likely.
		* 
		* Using the combination of input arguments, the parameters are verified for correctness and suitability for 
		* performing authentication.
		* If suitable, the authenticator prepares the response, which is stored in the headers.
		*/
		public static bool prepareChallengeResponse(ArrayList challenges, bool challengedByProxy, System.String[] authSchemes, System.Object[] credentialList, ref EvsHTTPAuthenticator authenticator, ref System.Collections.Hashtable headers)
		{
			bool creatingAuthenticator = false;
			
			// Filter any authentication challenges that aren't deemed suitable (we
			// consider schemes unsupported that have been disabled by a property)
			
			challenges = filterChallenges(challenges, authSchemes);
			
			// Sort the schemes
			challenges.Sort(new ChallengeComparer());
			
			// If there are any schemes to process, process them.
			if (challenges.Count > 0)
			{
				// The chosen challenge is the first challenge in the (now ordered) set
				System.String challenge = (System.String) ((System.String) challenges.ToArray()[0]);
				System.String scheme = getAuthSchemeFromChallenge(challenge);
				
				// If an authenticator not passed, create one with the correct scheme
				if (authenticator == null)
				{
					// A caller-supplied authenticator is reused as is. NTLM depends on this,
					// because its second round must run on the same instance that produced the
					// first.
					authenticator = create(scheme);
				}
				
				// Find the credentials associated with this authenticator
				System.Object credentials = null;
				int i;
				// authSchemes is non-null here, because a null list leaves no challenges after
				// filtering. There is no break, so if a scheme is listed twice, the last matching
				// credential is used.
				for (i = 0; i < authSchemes.Length; i++)
				{
					if (System.String.Compare((System.String) authSchemes[i], (System.String) authenticator.getAuthScheme(), true) == 0)
					{
						credentials = credentialList[i];
					}
				}
				
				// If the top challenge changes scheme between rounds (NTLM, then only Basic), the
				// reused authenticator no longer matches. That case is thrown as an internal error
				// and no new negotiation is started.
				if (System.String.Compare(scheme, (System.String) authenticator.getAuthScheme(), true) != 0)
				{
					throw new System.SystemException("Internal error : Scheme for authenticator (" + authenticator.getAuthScheme() + ") in authentication session different from received challenge scheme (" + scheme + ")!");
				}
				else if (credentials == null)
				{
					throw new System.SystemException("Internal error : Credentials list does not contain a credential for the authenticator scheme!");
				}
				else
				{
					// Prepare the response using the credentials
					System.String response = authenticator.prepareChallengeResponse(challenge, credentials);
					
					// The table is created only when the caller passed none. Existing entries are
					// kept, and only the one authorization header is written.
					if (headers == null)
					{
						headers = new System.Collections.Hashtable();
					}
					
					// A proxy challenge is answered in the proxy header. This leaves any server
					// Authorization entry in the same table untouched.
					if (challengedByProxy)
					{
						headers[EvsHTTP.HTTP_HEADER_PROXY_AUTHORIZATION] = (System.String) response;
					}
					else
					{
						headers[EvsHTTP.HTTP_HEADER_AUTHORIZATION] = (System.String) response;
					}
					
					creatingAuthenticator = true;
				}
			}
			// False only when no challenge survived filtering. Every other failure throws.
			return creatingAuthenticator;
		}
		
		/* ################################################## CLASS INNARDS ################################################## */
		/* Comparer for two authentication challenge strings that returns the one that is considered the best negotiation choice.
		* The only true defining preference currently is NTLM over Basic.
		*/
		private class ChallengeComparer : EvsNetworkLinkObject, System.Collections.IComparer
		{
			/* Returns -1, if object1 is considered a better negotiation choice than object2.
			* Returns 0, if object1 is considered a equal negotiations choice to object2.
			* Returns 1, if object1 is considered a worse negotiation choice than object2.
			*/
			public int Compare(System.Object object1, System.Object object2)
			{
				System.String challenge1 = (System.String) ((System.String) object1);
				System.String challenge2 = (System.String) ((System.String) object2);
				
				System.String scheme1 = EvsHTTPAuthenticator.getAuthSchemeFromChallenge(challenge1);
				System.String scheme2 = EvsHTTPAuthenticator.getAuthSchemeFromChallenge(challenge2);
				
				if (System.String.Compare(scheme1, EvsHTTPAuthenticator.AUTH_SCHEME_BASIC, true) == 0)
				{
					if (System.String.Compare(scheme2, EvsHTTPAuthenticator.AUTH_SCHEME_BASIC, true) == 0)
						return 0;
					else if (System.String.Compare(scheme2, EvsHTTPAuthenticator.AUTH_SCHEME_NTLM, true) == 0)
						return 1;
					else
						return - 1;
				}
				else if (System.String.Compare(scheme1, EvsHTTPAuthenticator.AUTH_SCHEME_NTLM, true) == 0)
				{
					if (System.String.Compare(scheme2, EvsHTTPAuthenticator.AUTH_SCHEME_NTLM, true) == 0)
						return 0;
					else if (System.String.Compare(scheme2, EvsHTTPAuthenticator.AUTH_SCHEME_BASIC, true) == 0)
						return - 1;
					else
						return - 1;
				}
				else
				{
					/* We don't recognise the scheme so we treat them as equal */
					return 0;
				}
			}
		}
		
		/// <summary>
		/// The value returned here selects the matching credential from credentialList and must
		/// equal the scheme of the challenges this authenticator answers.
		/// </summary>
		abstract public System.String getAuthScheme();
		/// <summary>
		/// Returns the full header value, scheme prefix included. Each call is one negotiation
		/// round, and a call with no round left throws EEvsHTTPAuthenticationFailedException.
		/// </summary>
		abstract public System.String prepareChallengeResponse(System.String challenge, System.Object credentials);
	}
}
