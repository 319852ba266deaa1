using com.garrarel.snowstorm.communication.channel.config;

namespace com.garrarel.snowstorm.communication.channel.tcp.config
{
	/// <summary>
	/// Settings of a TcpChannel, made by its Builder; times in milliseconds.
	/// </summary>
	public class TcpChannelConfiguration : ChannelConfiguration
	{
		#region Properties

		public int ConnectionPollRate { get; private set; }
		public int WriteTimeout { get; private set; }

		#endregion

		/// <summary>
		/// Collects the settings, then builds the configuration.
		/// </summary>
		public class Builder
		{
			public int ConnectionPollRate { get; set; }
			public int WriteTimeout { get; set; }
			public uint HeartbeatDelay { get; set; }
			public uint HeartbeatTimeout { get; set; }

			public TcpChannelConfiguration Build()
			{
				TcpChannelConfiguration configuration = new TcpChannelConfiguration();
				configuration.ConnectionPollRate = this.ConnectionPollRate;
				configuration.WriteTimeout = this.WriteTimeout;
				configuration.HeartbeatDelay = this.HeartbeatDelay;
				configuration.HeartbeatTimeout = this.HeartbeatTimeout;
				return configuration;
			}
		}
	}
}
