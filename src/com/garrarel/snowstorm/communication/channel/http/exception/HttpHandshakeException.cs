using System;
using System.Net;

namespace com.garrarel.snowstorm.communication.channel.http.exception
{
	/// <summary>
	/// A handshake that the server answered with an HTTP error status.
	/// </summary>
	public class HttpHandshakeException : Exception
	{
		public HttpStatusCode Status { get; private set; }

		public HttpHandshakeException(HttpStatusCode status, string message) : base(message)
		{
			this.Status = status;
		}
	}
}
