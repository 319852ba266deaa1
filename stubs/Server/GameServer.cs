// Stand-in for the game's server: answers the HTTP handshake and accepts game connections, on
// 127.0.0.1 only. Run: dotnet run --project stubs/Server -- [handshakePort] [gamePort]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

/// <summary>
/// Hands out session tokens on the handshake port and accepts TCP connections on the game port,
/// printing a line for each.
/// </summary>
public class GameServer : IDisposable
{
	#region Attributes

	private HttpListener handshakeListener = new HttpListener();
	private TcpListener gameListener;
	private HashSet<string> tokens = new HashSet<string>();

	#endregion

	#region Methods

	public GameServer(int handshakePort, int gamePort)
	{
		this.handshakeListener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", handshakePort));
		this.handshakeListener.Start();
		this.gameListener = new TcpListener(IPAddress.Loopback, gamePort);
		this.gameListener.Start();
		new Thread(this.AnswerHandshakes) { IsBackground = true }.Start();
		new Thread(this.AcceptConnections) { IsBackground = true }.Start();
		Console.WriteLine("Handshake on port {0}, game on port {1}", handshakePort, gamePort);
	}

	public static void Main(string[] args)
	{
		using (new GameServer(args.Length > 0 ? int.Parse(args[0]) : 9339, args.Length > 1 ? int.Parse(args[1]) : 9340))
		{
			Thread.Sleep(Timeout.Infinite);
		}
	}

	/// <summary>
	/// Gives back a token that it issued before, else a new one; an empty application or a
	/// protocol other than "tcp" gets 400.
	/// </summary>
	private void AnswerHandshakes()
	{
		while (this.handshakeListener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = this.handshakeListener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
			string application = form["application"];
			string token = form["token"];
			string protocol = context.Request.Headers["X-Manticore-Protocol"];
			Console.WriteLine("Handshake: application='{0}', version='{1}', token='{2}', protocol='{3}'", application, form["version"], token, protocol);
			if (string.IsNullOrEmpty(application) || protocol != "tcp")
			{
				context.Response.StatusCode = 400;
			}
			else
			{
				lock (this.tokens)
				{
					if (token == null || !this.tokens.Contains(token))
					{
						token = Guid.NewGuid().ToString("N");
						this.tokens.Add(token);
					}
				}
				byte[] body = Encoding.UTF8.GetBytes(string.Format("token={0}&host=127.0.0.1&port={1}", token, ((IPEndPoint)this.gameListener.LocalEndpoint).Port));
				context.Response.OutputStream.Write(body, 0, body.Length);
			}
			context.Response.Close();
		}
	}

	private void AcceptConnections()
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = this.gameListener.AcceptTcpClient();
			}
			catch (Exception)
			{
				return;
			}
			Console.WriteLine("Game connection opened from {0}", client.Client.RemoteEndPoint);
			new Thread(() => this.Drain(client)) { IsBackground = true }.Start();
		}
	}

	/// <summary>
	/// Reads what the client sends until it closes the connection.
	/// </summary>
	private void Drain(TcpClient client)
	{
		EndPoint remote = client.Client.RemoteEndPoint;
		try
		{
			while (client.GetStream().Read(new byte[1024], 0, 1024) > 0)
			{
			}
		}
		catch (IOException)
		{
		}
		Console.WriteLine("Game connection closed from {0}", remote);
		client.Close();
	}

	public void Dispose()
	{
		this.handshakeListener.Close();
		this.gameListener.Stop();
	}

	#endregion
}
