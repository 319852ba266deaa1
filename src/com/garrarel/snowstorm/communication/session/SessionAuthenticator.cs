/*
 * Wraps a subclass's handshake so that an answer with status OK and no exception becomes the
 * session of the channel's driver, where TcpChannel.Connect later finds the host and port.
 */
using System;
using System.Net;

using com.garrarel.snowstorm.communication.channel;

namespace com.garrarel.snowstorm.communication.session
{
	/// <summary>
	/// Carries out the HTTP handshake with the server; a response that comes back OK becomes the
	/// session of the channel's driver.
	/// </summary>
	public abstract class SessionAuthenticator
	{
		#region Attributes

		protected string handshakeHost;
		protected int handshakePort;
		protected bool useSSL;

		#endregion

		#region Methods

		protected SessionAuthenticator(string handshakeHost, int handshakePort, bool useSSL)
		{
			this.handshakeHost = handshakeHost;
			this.handshakePort = handshakePort;
			this.useSSL = useSSL;
		}

		public void Authenticate(AbstractChannel channel, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler, bool reuseExistingSession)
		{
			this.AuthenticateImpl(channel, (status, exception, response) => {
				// Any other result leaves the earlier session in place; the caller's handler runs
				// in every case, after the session is stored.
				if (status == HttpStatusCode.OK && exception == null)
				{
					channel.Driver.Session = response;
				}
				resultHandler(status, exception, response);
			}, reuseExistingSession);
		}

		protected abstract void AuthenticateImpl(AbstractChannel channel, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler, bool reuseExistingSession);

		protected string BuildRequestAddress()
		{
			return string.Format("{0}://{1}:{2}/", this.useSSL ? "https" : "http", this.handshakeHost, this.handshakePort);
		}

		#endregion
	}
}
