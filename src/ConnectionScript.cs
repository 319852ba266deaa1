/*
 * Builds the client communication stack on Start and handles the connection lifecycle. Start
 * creates an update-loop driver and a TCP channel that uses an AMF codec, configured from the
 * inspector fields, and publishes both as Communication.MainDriver and MainChannel. Connect first
 * runs an HTTP handshake on handshakePort and connects the TCP channel only after an OK status
 * with no exception, passing each stage's result to the caller's handlers. The driver is updated
 * here only when updateDriverEachFrame is set; otherwise, its updates are left to other code that
 * reads Communication.MainDriver.
 */
using System;
using System.Net;
using UnityEngine;

using allalor.common.log;

using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.channel.tcp;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.channel.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.session;

using Application = com.garrarel.snowstorm.communication.application.Application;

public class ConnectionScript : MonoBehaviour
{
	#region Attributes

	private UpdateLoopCommunicationDriver communicationsDriver;
	public string applicationName = "snowstorm";
	public string applicationVersion = "0.0.1";
	
	public bool connectOnStart;

	/// <summary>
	/// Poll rate, write timeout and heartbeat values are copied unchanged into the channel builder
	/// in GetChannelConfiguration.
	/// </summary>
	public int connectionPollRate = 15;
	/// <summary>
	/// Used as the channel's WriteTimeout, not as a connect timeout.
	/// </summary>
	public int connectionTimeOut = 10000;

	public bool enableMessageLogging = true;

	public int handshakePort = 9339;

	public int heartbeatDelay = 30000;
	public int heartbeatTimeout = 15000;

	private TcpChannel gameCommunicationsChannel;

	public bool keepOutgoingMessageStackTraces = true;
	/// <summary>
	/// Milliseconds, converted to a TimeSpan for the driver's MaximumUpdateLoopTime.
	/// </summary>
	public int maximumUpdateLoopTime = 10;

	/// <summary>
	/// Host for the HTTP handshake, used together with handshakePort.
	/// </summary>
	public string serverDNS = "192.168.0.0";
	
	public bool updateDriverEachFrame = false;
	#endregion

	#region Properties

	public bool IsConnected
	{
		get
		{
			return gameCommunicationsChannel != null && gameCommunicationsChannel.Connected;
		}
	}

	public bool IsConnecting
	{
		get
		{
			return gameCommunicationsChannel != null && gameCommunicationsChannel.Connecting;
		}
	}

	#endregion
	#region Methods

	private void Start()
	{
		// Driver...
		UpdateLoopDriverConfiguration driverConfiguration = this.GetDriverConfiguration();
		this.communicationsDriver = new UpdateLoopCommunicationDriver(driverConfiguration);

		TcpChannelConfiguration channelConfiguration = this.GetChannelConfiguration();

		Application application = new Application(this.applicationName, this.applicationVersion);

		AMFCodec codec = new AMFCodec();
		this.gameCommunicationsChannel = new TcpChannel(communicationsDriver, application, codec, channelConfiguration, this.enableMessageLogging);

		// Start must run before Connect or Disconnect, because both rely on the channel created
		// here.
		Communication.MainDriver = this.communicationsDriver;
		Communication.MainChannel = this.gameCommunicationsChannel;

		if (this.connectOnStart)
		{
			this.Connect(null, null);
		}
	}

	private UpdateLoopDriverConfiguration GetDriverConfiguration()
	{
		UpdateLoopDriverConfiguration.Builder builder = new UpdateLoopDriverConfiguration.Builder();
		builder.KeepOutgoingMessageStackTraces = keepOutgoingMessageStackTraces;
		builder.MaximumUpdateLoopTime = TimeSpan.FromMilliseconds(maximumUpdateLoopTime);

		return builder.Build();
	}

	private TcpChannelConfiguration GetChannelConfiguration()
	{
		TcpChannelConfiguration.Builder builder = new TcpChannelConfiguration.Builder();
		builder.ConnectionPollRate = connectionPollRate;
		builder.WriteTimeout = connectionTimeOut;
		// The casts to uint wrap negative values; for example, a heartbeatDelay of -1 becomes
		// 4294967295.
		builder.HeartbeatDelay = (uint)heartbeatDelay;
		builder.HeartbeatTimeout = (uint)heartbeatTimeout;

		return builder.Build();
	}

	private void OnApplicationQuit()
	{
		// The driver is disposed only while connected, so a connection still in progress at quit
		// is left as it is.
		if (IsConnected)
		{
			Log.Debug("Application exiting, disconnecting server connection(s).");
			this.communicationsDriver.Dispose();
		}
	}

	/// <summary>
	/// Authenticates to the server, and connect to it once we're authenticated.
	/// 
	/// If the connection is already active in some way or another, this call has no effect since 'connected' and 'connecting' are mutually exclusive. 
	/// </summary>
	/// <param name="reuseExistingSession"></param>
	/// <returns></returns>
	public bool Connect(Action<HttpStatusCode, Exception, SessionAuthenticationResponse> authenticationHandler, Action<Exception> connectionHandler, bool reuseExistingSession = true)
	{
		// Before Start, the channel is null, so both checks are false and the Authenticate call
		// below would throw a NullReferenceException.
		if (this.IsConnected || this.IsConnecting)
		{
			return false;
		}

		// A new authenticator is created on each call and attaches its handshake component to this
		// GameObject.
		UnitySessionAuthenticator authenticator = new UnitySessionAuthenticator(gameObject, serverDNS, handshakePort);
		gameCommunicationsChannel.Authenticate(authenticator, (status, authException, authResponse) => {
			// "Callback" handler. ('authentication handler')
			if (authenticationHandler != null)
			{
				// The caller's authentication handler runs first, for failures as well as
				// successes.
				authenticationHandler(status, authException, authResponse);
			}

			// Don't throw exceptions with unity authenticator, only react to success or not.
			if (status == HttpStatusCode.OK && authException == null)
			{
				Log.Debug("Authentified correctly to server.");
				gameCommunicationsChannel.Connect((connectionException) => {
					if (connectionHandler != null)
					{
						connectionHandler(connectionException);
					}

					if (connectionException == null)
					{
						Log.Debug("Connection to server established.");
					}
					else
					{
						Log.Error("Failed to connect to server, cause='{0}'.", connectionException);
					}
				});
			}
			else
			{
				Log.Error("Failed to authentify to server :: status='{0}', exception='{1}', response='{2}'.", status, authException, authResponse);
			}
		}, reuseExistingSession);

		// True means the attempt was started, not that it succeeded; results arrive through the
		// handlers.
		return true;
	}

	/// <summary>
	/// Attempts to disconnect from the server.
	/// </summary>
	/// <returns> 'true' if the disconnection was requested, 'false' if we were already disconnected.</returns>
	public bool Disconnect(Action disconnectionHandler)
	{
		// While a connection is still in progress, this returns false and requests nothing.
		if (IsConnected)
		{
			gameCommunicationsChannel.Disconnect(disconnectionHandler);
			return true;
		}
		return false;
	}

	private void Update()
	{
		if (updateDriverEachFrame)
		{
			this.communicationsDriver.Update();
		}
	}

	#endregion
}
