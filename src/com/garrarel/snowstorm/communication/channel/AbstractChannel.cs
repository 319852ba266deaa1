/*
 * Base of the channels: the constructor registers each channel with its driver, whose Update then
 * calls Poll on it and whose Dispose disconnects it while Connected or Connecting. Authenticate
 * hands off to a SessionAuthenticator, which stores an answer with status OK as Driver.Session.
 * TcpChannel.Connect reads that session's host and port, so a handshake must succeed before
 * Connect.
 */
using System;
using System.Net;

using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.protocol;
using com.garrarel.snowstorm.communication.session;

namespace com.garrarel.snowstorm.communication.channel
{
	/// <summary>
	/// A connection of the application to the server, driven by its driver's update loop.
	/// </summary>
	public abstract class AbstractChannel
	{
		#region Attributes

		protected AMFCodec codec;
		protected bool enableMessageLogging;

		#endregion

		#region Properties

		public CommunicationDriverBase Driver { get; private set; }
		public Application Application { get; private set; }
		public abstract Protocol Protocol { get; }
		public abstract bool Connected { get; }
		public abstract bool Connecting { get; }

		#endregion

		#region Methods

		protected AbstractChannel(CommunicationDriverBase driver, Application application, AMFCodec codec, bool enableMessageLogging)
		{
			this.Driver = driver;
			this.Application = application;
			this.codec = codec;
			this.enableMessageLogging = enableMessageLogging;
			// Runs from the base constructor, before any subclass constructor body, so the driver
			// already holds the channel before fields such as TcpChannel's configuration are set.
			driver.AddChannel(this);
		}

		public void Authenticate(SessionAuthenticator authenticator, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler, bool reuseExistingSession)
		{
			authenticator.Authenticate(this, resultHandler, reuseExistingSession);
		}

		public abstract void Connect(Action<Exception> connectionHandler);

		public abstract void Disconnect(Action disconnectionHandler);

		/// <summary>
		/// Called by the driver's update loop.
		/// </summary>
		public abstract void Poll();

		#endregion
	}
}
