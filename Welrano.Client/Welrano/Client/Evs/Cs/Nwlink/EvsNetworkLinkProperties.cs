/*
 * Collects the string keys of the link property table used by EvsNetworkLinkFactory and the links
 * it builds, plus the string forms of numeric values. The keys group by layer: local and remote
 * socket addressing, socket options, SSL certificate store and verification, and HTTP transport,
 * proxy and authentication. Values are strings too, so a number such as a protocol is stored as
 * its decimal text.
 */
namespace Welrano.Client.Evs.Cs.Nwlink
{
    /// <summary>
    /// Names of the network link properties (keys of the link property table, string values)
    /// and the values the links parse (socket protocol and certificate settings are integers).
    /// </summary>
    public sealed class EvsNetworkLinkProperties
    {
        public const string PROPNAME_LOCAL_IP_ADDR = "LOCAL_IP_ADDR";
        public const string PROPNAME_LOCAL_IP_PORT = "LOCAL_IP_PORT";
        public const string PROPNAME_LOCAL_PASSIVE_IP_ADDR = "LOCAL_PASSIVE_IP_ADDR";
        public const string PROPNAME_LOCAL_PASSIVE_IP_PORT = "LOCAL_PASSIVE_IP_PORT";
        public const string PROPNAME_REMOTE_IP_ADDR = "REMOTE_IP_ADDR";
        public const string PROPNAME_REMOTE_IP_PORT = "REMOTE_IP_PORT";
        /// <summary>
        /// Read by the "socket" link class, which gets no protocol from the factory; the tcp, ssl
        /// and tls classes pass their protocol directly.
        /// </summary>
        public const string PROPNAME_SOCKET_PROTOCOL = "SOCKET_PROTOCOL";
        public const string PROPNAME_SOCKET_BACKLOG = "SOCKET_BACKLOG";
        public const string PROPNAME_SOCKET_SENDBUFFER_SIZE = "SOCKET_SENDBUFFER_SIZE";
        public const string PROPNAME_SOCKET_RECVBUFFER_SIZE = "SOCKET_RECVBUFFER_SIZE";
        public const string PROPNAME_SOCKET_LINGER = "SOCKET_LINGER";
        public const string PROPNAME_SOCKET_LINGERTIME = "SOCKET_LINGERTIME";
        public const string PROPNAME_TCP_KEEPALIVE = "TCP_KEEPALIVE";
        public const string PROPNAME_TCP_NODELAY = "TCP_NODELAY";
        public const string PROPNAME_SSL_CERTIFICATE_STORE_TYPE = "SSL_CERTIFICATE_STORE_TYPE";
        public const string PROPNAME_SSL_CERTIFICATE_STORE_NAME = "SSL_CERTIFICATE_STORE_NAME";
        public const string PROPNAME_SSL_CERTIFICATE_STORE_SYSTEM_LOCATION = "SSL_CERTIFICATE_STORE_SYSTEM_LOCATION";
        public const string PROPNAME_SSL_CERTIFICATE_STORE_PFXFILE_PASSWORD = "SSL_CERTIFICATE_STORE_PFXFILE_PASSWORD";
        public const string PROPNAME_SSL_CERTIFICATE_SEARCH_POLICY = "SSL_CERTIFICATE_SEARCH_POLICY";
        public const string PROPNAME_SSL_CERTIFICATE_SEARCH_DATA = "SSL_CERTIFICATE_SEARCH_DATA";
        public const string PROPNAME_SSL_CERTIFICATE_PVKFILE_NAME = "SSL_CERTIFICATE_PVKFILE_NAME";
        public const string PROPNAME_SSL_CERTIFICATE_PVKFILE_PASSWORD = "SSL_CERTIFICATE_PVKFILE_PASSWORD";
        public const string PROPNAME_SSL_CERIFICATE_VERIFY = "SSL_CERTIFICATE_VERIFY";
        public const string PROPNAME_SSL_MUTUAL_AUTHENTICATION = "SSL_MUTUAL_AUTHENTICATION";
        public const string PROPNAME_SSL_PEER_COMMON_NAME = "SSL_PEER_COMMON_NAME";
        /// <summary>
        /// EvsNetworkLinkFactory sets this key to "ssl" for the https and https-proxy classes when
        /// it is absent; the http and http-proxy classes leave it as given.
        /// </summary>
        public const string PROPNAME_HTTP_TRANSPORT = "HTTP_TRANSPORT";
        public const string PROPNAME_HTTP_PROXY_IP_ADDR = "HTTP_PROXY_IP_ADDR";
        public const string PROPNAME_HTTP_PROXY_IP_PORT = "HTTP_PROXY_IP_PORT";
        public const string PROPNAME_HTTP_PROXY_TUNNEL = "HTTP_PROXY_TUNNEL";
        public const string PROPNAME_HTTP_PING_INTERVAL = "HTTP_PING_INTERVAL";
        public const string PROPNAME_HTTP_CONNECTION_KEEP_ALIVE_TIMEOUT = "HTTP_CONNECTION_KEEP_ALIVE_TIMEOUT";
        /// <summary>
        /// Basic and NTLM credential keys exist both for the HTTP peer and, under the PROXY names,
        /// for the proxy.
        /// </summary>
        public const string PROPNAME_HTTP_AUTH_BASIC_CREDENTIALS = "HTTP_AUTH_BASIC_CREDENTIALS";
        public const string PROPNAME_HTTP_AUTH_NTLM_CREDENTIALS = "HTTP_AUTH_NTLM_CREDENTIALS";
        public const string PROPNAME_HTTP_PROXY_AUTH_BASIC_CREDENTIALS = "HTTP_PROXY_AUTH_BASIC_CREDENTIALS";
        public const string PROPNAME_HTTP_PROXY_AUTH_NTLM_CREDENTIALS = "HTTP_PROXY_AUTH_NTLM_CREDENTIALS";

        // EvsSocketNetworkLink.PROTOCOL_*
        public const string PROPVAL_SOCKET_PROTOCOL_TCP = "1";
        /// <summary>
        /// Stored as text under SOCKET_PROTOCOL, e.g. "2" rather than the integer 2.
        /// </summary>
        public const string PROPVAL_SOCKET_PROTOCOL_SSL3 = "2";
        public const string PROPVAL_SOCKET_PROTOCOL_TLS1 = "3";

        // CertificateLoader.STORE_TYPE_* and SEARCH_CERT_*
        public const string PROPVAL_SSL_CERTIFICATE_STORE_TYPE_FILE = "1";
        /// <summary>
        /// Only these two store types are named here; "1" and "3" are the texts to place under
        /// SSL_CERTIFICATE_STORE_TYPE.
        /// </summary>
        public const string PROPVAL_SSL_CERTIFICATE_STORE_TYPE_PFXFILE = "3";
        /// <summary>
        /// Text for SSL_CERTIFICATE_SEARCH_POLICY.
        /// </summary>
        public const string PROPVAL_SSL_CERTIFICATE_SEARCH_FIRST = "0";
    }
}
