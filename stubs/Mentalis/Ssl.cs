// Replacement for the Mentalis.org Security Library (no package registry serves it):
// a socket that is plain TCP until given security options, then TLS through SslStream.
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Org.Mentalis.Security.Certificates;

namespace Org.Mentalis.Security.Ssl
{
	[Flags]
	public enum SecureProtocol { None = 0, Ssl3 = 1, Tls1 = 2 }
	public enum ConnectionEnd { Client, Server }
	public enum CredentialVerification { Auto, Manual }
	[Flags]
	public enum SecurityFlags { None = 0, MutualAuthentication = 1 }
	public enum SslAlgorithms { ALL }

	public class VerifyEventArgs : EventArgs
	{
		public bool Valid;
	}

	public class RequestEventArgs : EventArgs
	{
		public Certificate Certificate;
	}

	public delegate void CertVerifyEventHandler(SecureSocket socket, Certificate remote, CertificateChain chain, VerifyEventArgs e);
	public delegate void CertRequestEventHandler(SecureSocket socket, DistinguishedNameList acceptable, RequestEventArgs e);

	public class SecurityOptions
	{
		public SecureProtocol Protocol;
		public Certificate Certificate;
		public string CommonName;
		public ConnectionEnd Entity;
		public SecurityFlags Flags;
		/// <summary>
		/// This stub never reads AllowedAlgorithms, and its SslAlgorithms has only ALL, so the
		/// cipher suites are whatever SslStream and the system negotiate. The Mentalis library
		/// limits the handshake to the algorithms listed here.
		/// </summary>
		public SslAlgorithms AllowedAlgorithms;
		public CredentialVerification VerificationType;
		public CertVerifyEventHandler Verifier;
		public CertRequestEventHandler RequestHandler;

		public SecurityOptions(SecureProtocol protocol)
		{
			Protocol = protocol;
		}
	}

	/// <summary>A TCP socket; with security options, the connection is wrapped in TLS once it is made.
	/// The TLS version is left to the system (Ssl3/Tls1 are no longer offered).</summary>
	public class SecureSocket
	{
		private readonly Socket socket;
		private SecurityOptions options;
		private SslStream ssl;
		private int sending;

		public SecureSocket(AddressFamily family, SocketType type, ProtocolType protocol) : this(family, type, protocol, null)
		{
		}

		public SecureSocket(AddressFamily family, SocketType type, ProtocolType protocol, SecurityOptions options)
			: this(new Socket(family, type, protocol), options)
		{
		}

		private SecureSocket(Socket socket, SecurityOptions options)
		{
			this.socket = socket;
			this.options = options;
		}

		public EndPoint LocalEndPoint { get { return socket.LocalEndPoint; } }
		public string CommonName { get { return options == null ? null : options.CommonName; } }

		public void Bind(EndPoint ep) { socket.Bind(ep); }
		public void Listen(int backlog) { socket.Listen(backlog); }
		public void SetSocketOption(SocketOptionLevel level, SocketOptionName name, int value) { socket.SetSocketOption(level, name, value); }
		public void SetSocketOption(SocketOptionLevel level, SocketOptionName name, object value) { socket.SetSocketOption(level, name, value); }

		public IAsyncResult BeginConnect(EndPoint ep, AsyncCallback callback, object state) { return socket.BeginConnect(ep, callback, state); }

		public void EndConnect(IAsyncResult r)
		{
			socket.EndConnect(r);
			if (options != null)
				startTls();
		}

		public IAsyncResult BeginAccept(AsyncCallback callback, object state) { return socket.BeginAccept(callback, state); }

		public SecureSocket EndAccept(IAsyncResult r)
		{
			SecureSocket s = new SecureSocket(socket.EndAccept(r), options);
			if (options != null)
				s.startTls();
			return s;
		}

		public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state)
		{
			return ssl != null ? ssl.BeginRead(buffer, offset, size, callback, state) : socket.BeginReceive(buffer, offset, size, flags, callback, state);
		}

		public int EndReceive(IAsyncResult r)
		{
			return ssl != null ? ssl.EndRead(r) : socket.EndReceive(r);
		}

		public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags flags, AsyncCallback callback, object state)
		{
			if (ssl == null)
				return socket.BeginSend(buffer, offset, size, flags, callback, state);
			sending = size;
			return ssl.BeginWrite(buffer, offset, size, callback, state);
		}

		public int EndSend(IAsyncResult r)
		{
			if (ssl == null)
				return socket.EndSend(r);
			ssl.EndWrite(r);
			return sending;
		}

		/// <summary>Turns the connected plain socket into a TLS one.</summary>
		public void ChangeSecurityProtocol(SecurityOptions options)
		{
			this.options = options;
			startTls();
		}

		public void Close()
		{
			if (ssl != null)
				ssl.Dispose();
			socket.Close();
		}

		private void startTls()
		{
			ssl = new SslStream(new NetworkStream(socket, false), false, verify, select);
			if (options.Entity == ConnectionEnd.Client)
				ssl.AuthenticateAsClient(options.CommonName ?? "", null, SslProtocols.None, false);
			else
				ssl.AuthenticateAsServer(options.Certificate == null ? null : options.Certificate.X509,
					(options.Flags & SecurityFlags.MutualAuthentication) != 0, SslProtocols.None, false);
		}

		private bool verify(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
		{
			if (options.VerificationType == CredentialVerification.Auto || options.Verifier == null)
				return errors == SslPolicyErrors.None
					|| (errors == SslPolicyErrors.RemoteCertificateNameMismatch && options.CommonName == null)
					|| (cert == null && (options.Flags & SecurityFlags.MutualAuthentication) == 0);
			VerifyEventArgs e = new VerifyEventArgs();
			X509Certificate2 c = cert == null ? null : new X509Certificate2(cert);
			options.Verifier(this, c == null ? null : new Certificate(c), c == null ? null : new CertificateChain(c), e);
			return e.Valid;
		}

		private X509Certificate select(object sender, string host, X509CertificateCollection local, X509Certificate remote, string[] issuers)
		{
			if (options.RequestHandler == null)
				return options.Certificate == null ? null : options.Certificate.X509;
			DistinguishedNameList names = new DistinguishedNameList();
			if (issuers != null)
				names.AddRange(issuers);
			RequestEventArgs e = new RequestEventArgs();
			options.RequestHandler(this, names, e);
			return e.Certificate == null ? null : e.Certificate.X509;
		}
	}
}
