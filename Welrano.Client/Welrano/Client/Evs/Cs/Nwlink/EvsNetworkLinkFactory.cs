/*
 * Maps a link class name to a socket, HTTP or HTTP-proxy network link. It passes linkType and the
 * property table through unchanged, except for filling in the HTTP transport default.
 */
namespace Welrano.Client.Evs.Cs.Nwlink
{
    using System;
    using System.Collections;

    using Welrano.Client.Evs.Cs.Nwlink.Http;
    using Welrano.Client.Evs.Cs.Nwlink.Http.Proxy;
    using Welrano.Client.Evs.Cs.Nwlink.Socket;

    /// <summary>
    /// Creates the network link of a link class: "tcp", "ssl", "tls" (socket with that protocol),
    /// "socket" (protocol from the properties), "http", "https" (HTTP tunnelling over tcp / ssl),
    /// "http-proxy", "https-proxy" (through an HTTP proxy). A null class is "tcp".
    /// </summary>
    public sealed class EvsNetworkLinkFactory
    {
        public static IEvsNetworkLink create(String linkClass, int linkType, Hashtable properties)
        {
            // A null table becomes an empty one, so the creators and the https cases below can
            // index it.
            if (properties == null)
                properties = new Hashtable();
            // Matching ignores case, e.g. "SSL" picks the ssl case.
            switch (linkClass == null ? "tcp" : linkClass.ToLower())
            {
                case "tcp":
                    return EvsSocketNetworkLink.create(linkType, EvsSocketNetworkLink.PROTOCOL_TCP, properties);
                case "ssl":
                    return EvsSocketNetworkLink.create(linkType, EvsSocketNetworkLink.PROTOCOL_SSL3, properties);
                case "tls":
                    return EvsSocketNetworkLink.create(linkType, EvsSocketNetworkLink.PROTOCOL_TLS1, properties);
                case "socket":
                    // Unlike the tcp, ssl and tls cases, no protocol is passed here.
                    return EvsSocketNetworkLink.create(linkType, properties);
                case "https":
                    // Fills in ssl only when the caller set no transport. It writes into the
                    // caller's own table, so the value stays there after the call.
                    if (properties[EvsNetworkLinkProperties.PROPNAME_HTTP_TRANSPORT] == null)
                        properties[EvsNetworkLinkProperties.PROPNAME_HTTP_TRANSPORT] = "ssl";
                    return EvsHTTPNetworkLink.create(linkType, properties);
                case "http":
                    return EvsHTTPNetworkLink.create(linkType, properties);
                case "http-proxy":
                    return EvsHTTPProxyNetworkLink.create(linkType, properties);
                case "https-proxy":
                    if (properties[EvsNetworkLinkProperties.PROPNAME_HTTP_TRANSPORT] == null)
                        properties[EvsNetworkLinkProperties.PROPNAME_HTTP_TRANSPORT] = "ssl";
                    return EvsHTTPProxyNetworkLink.create(linkType, properties);
                default:
                    // The message quotes the class as it was given, not lowercased.
                    throw new ArgumentException("Unknown network link class '" + linkClass + "'");
            }
        }
    }
}
