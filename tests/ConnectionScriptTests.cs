/*
 * Runs the connect, reconnect, disconnect, quit and AFK paths of ConnectionScript against a
 * GameServer on loopback, with frames driven by hand through PlayerLoop.Frame. Each test gets a
 * new instance, so the constructor adds the components and starts a server on fresh ports, and
 * Dispose sends OnApplicationQuit and stops the server.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.channel.http.exception;

/// <summary>
/// Runs ConnectionScript, with a CommunicationUpdaterScript, against the server stand-in.
/// </summary>
public class ConnectionScriptTests : IDisposable
{
	private GameServer server;
	private GameObject host = new GameObject();
	private ConnectionScript connection;

	public ConnectionScriptTests()
	{
		this.connection = this.host.AddComponent<ConnectionScript>();
		this.connection.serverDNS = "127.0.0.1";
		this.connection.handshakePort = FreePort();
		this.host.AddComponent<CommunicationUpdaterScript>();
		// Game port 0 lets the listener pick a port; GameServer puts the port it got into each
		// handshake answer.
		this.server = new GameServer(this.connection.handshakePort, 0);
	}

	/// <summary>
	/// Binds port 0 to get a port that is free at that moment, then releases it for the caller.
	/// </summary>
	private static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	private static void RunFramesUntil(Func<bool> condition)
	{
		// Runs at most 500 frames 10 ms apart, about five seconds; the final assert then fails the
		// test if the condition never held.
		for (int frame = 0; frame < 500 && !condition(); frame++)
		{
			PlayerLoop.Frame();
			Thread.Sleep(10);
		}
		Assert.True(condition());
	}

	private void Connect(bool reuseExistingSession)
	{
		// This first frame runs Start on the components added in the constructor, before Connect
		// is called.
		PlayerLoop.Frame();
		bool handled = false;
		Assert.True(this.connection.Connect(null, exception => handled = true, reuseExistingSession));
		RunFramesUntil(() => handled);
		Assert.True(this.connection.IsConnected);
	}

	[Fact]
	public void ConnectAuthenticatesThenOpensTheConnection()
	{
		PlayerLoop.Frame();
		HttpStatusCode status = 0;
		// Non-null starting values let the test tell a handler that reported null from one that
		// never ran.
		Exception authenticationException = new Exception();
		string token = null;
		Exception connectionException = new Exception();
		this.connection.Connect((s, e, response) => { status = s; authenticationException = e; token = response.AccessToken; }, e => connectionException = e);
		RunFramesUntil(() => connectionException == null);

		Assert.Equal(HttpStatusCode.OK, status);
		Assert.Null(authenticationException);
		Assert.NotEmpty(token);
		Assert.True(this.connection.IsConnected);
		Assert.False(this.connection.Connect(null, null));
	}

	[Fact]
	public void ReconnectReusesTheStoredSessionUnlessToldNot()
	{
		this.Connect(true);
		string token = Communication.MainDriver.Session.AccessToken;
		this.connection.Disconnect(null);
		this.Connect(true);
		// GameServer gives back a token it issued before when the form carries it, and issues a
		// new one otherwise.
		Assert.Equal(token, Communication.MainDriver.Session.AccessToken);

		this.connection.Disconnect(null);
		this.Connect(false);
		Assert.NotEqual(token, Communication.MainDriver.Session.AccessToken);
	}

	[Fact]
	public void DisconnectClosesTheConnectionOnce()
	{
		this.Connect(true);
		bool handled = false;
		Assert.True(this.connection.Disconnect(() => handled = true));
		Assert.False(this.connection.IsConnected);
		RunFramesUntil(() => handled);
		Assert.False(this.connection.Disconnect(null));
	}

	[Fact]
	public void QuitDisposesTheDriver()
	{
		this.Connect(true);
		PlayerLoop.Quit();
		Assert.False(Communication.MainChannel.Connected);
	}

	[Fact]
	public void HandshakeErrorsAreReportedAndNoConnectionIsTried()
	{
		this.connection.applicationName = string.Empty;
		PlayerLoop.Frame();
		foreach (HttpStatusCode expected in new HttpStatusCode[] { HttpStatusCode.BadRequest, HttpStatusCode.NotImplemented })
		{
			HttpStatusCode status = 0;
			Exception exception = null;
			bool connectionTried = false;
			this.connection.Connect((s, e, response) => { status = s; exception = e; }, e => connectionTried = true);
			RunFramesUntil(() => status != 0);
			// One more frame lets any queued connection attempt run before the assertions.
			PlayerLoop.Frame();

			Assert.Equal(expected, status);
			Assert.IsType(expected == HttpStatusCode.BadRequest ? typeof(HttpHandshakeException) : typeof(FormatException), exception);
			Assert.False(connectionTried || this.connection.IsConnecting || this.connection.IsConnected);
			// The next round's port has no listener; for that round the test expects
			// NotImplemented with a FormatException.
			this.connection.handshakePort = FreePort();
		}
	}

	[Fact]
	public void AFKHandlerDisconnectsIdlePlayersOnce()
	{
		this.Connect(true);
		CommunicationAFKHandler afkHandler = this.host.AddComponent<CommunicationAFKHandler>();
		afkHandler.maximumAFKTimeSeconds = 1;
		afkHandler.RegisterChannel(Communication.MainChannel);
		int afkEvents = 0, afkThread = 0;
		afkHandler.OnUserAFK += () => { afkEvents++; afkThread = Environment.CurrentManagedThreadId; };
		RunFramesUntil(() => afkEvents > 0);
		// The 1.5 s sleep, with no frames, checks that no other thread raises the event again.
		Thread.Sleep(1500);

		Assert.Equal(1, afkEvents);
		Assert.Equal(Environment.CurrentManagedThreadId, afkThread);
		Assert.False(this.connection.IsConnected);

		this.host.AddComponent<CommunicationAFKHandler>();
		// PlayerLoop.Send invokes with DoNotWrapExceptions, so the InvalidOperationException
		// expected from the second handler's first frame reaches the test unwrapped.
		Assert.Throws<InvalidOperationException>(() => PlayerLoop.Frame());
	}

	public void Dispose()
	{
		PlayerLoop.Quit();
		this.server.Dispose();
	}
}
