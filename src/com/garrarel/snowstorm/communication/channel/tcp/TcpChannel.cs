using System;
using System.Net.Sockets;

using allalor.common.log;

using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.protocol;
using com.garrarel.snowstorm.communication.session;

namespace com.garrarel.snowstorm.communication.channel.tcp
{
	/// <summary>
	/// A channel over a TCP connection to the host and port of the driver's session.
	/// </summary>
	public class TcpChannel : AbstractChannel
	{
		#region Attributes

		private static readonly Protocol TCP_PROTOCOL = new Protocol("tcp");

		private TcpChannelConfiguration configuration;
		private DateTime nextPollUtc;
		private object stateLock = new object();
		private volatile bool connecting;
		private volatile Socket socket;

		#endregion

		#region Properties

		public override Protocol Protocol { get { return TCP_PROTOCOL; } }
		public override bool Connected { get { return this.socket != null && !this.connecting; } }
		public override bool Connecting { get { return this.connecting; } }

		#endregion

		#region Methods

		public TcpChannel(CommunicationDriverBase driver, Application application, AMFCodec codec, TcpChannelConfiguration configuration, bool enableMessageLogging) : base(driver, application, codec, enableMessageLogging)
		{
			this.configuration = configuration;
		}

		/// <summary>
		/// Opens the connection without blocking; the handler gets null or the exception from the
		/// update loop.
		/// </summary>
		public override void Connect(Action<Exception> connectionHandler)
		{
			SessionAuthenticationResponse session = this.Driver.Session;
			Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
			socket.SendTimeout = this.configuration.WriteTimeout;
			lock (this.stateLock)
			{
				this.connecting = true;
				this.socket = socket;
			}
			socket.BeginConnect(session.Host, session.Port, result => {
				Exception exception = null;
				try
				{
					socket.EndConnect(result);
				}
				catch (Exception e)
				{
					exception = e;
					this.Close(socket);
				}
				lock (this.stateLock)
				{
					if (this.socket == socket)
					{
						this.connecting = false;
					}
				}
				this.Driver.QueueToUpdateLoop(() => connectionHandler(exception));
			}, null);
		}

		/// <summary>
		/// Closes the connection from any thread; the handler, if any, runs from the update loop.
		/// </summary>
		public override void Disconnect(Action disconnectionHandler)
		{
			Socket socket = this.socket;
			if (socket != null)
			{
				this.Close(socket);
			}
			if (disconnectionHandler != null)
			{
				this.Driver.QueueToUpdateLoop(disconnectionHandler);
			}
		}

		/// <summary>
		/// Notices, at most once per ConnectionPollRate, a connection that the server closed.
		/// </summary>
		public override void Poll()
		{
			if (!this.Connected || DateTime.UtcNow < this.nextPollUtc)
			{
				return;
			}
			this.nextPollUtc = DateTime.UtcNow.AddMilliseconds(this.configuration.ConnectionPollRate);
			lock (this.stateLock)
			{
				Socket socket = this.socket;
				if (socket != null && socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
				{
					Log.Debug("Connection closed by the server.");
					this.Close(socket);
				}
			}
		}

		private void Close(Socket socket)
		{
			lock (this.stateLock)
			{
				if (this.socket == socket)
				{
					this.socket = null;
					this.connecting = false;
				}
				socket.Close();
			}
		}

		#endregion
	}
}
