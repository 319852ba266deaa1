namespace com.garrarel.snowstorm.communication.channel.config
{
	/// <summary>
	/// Settings that every channel has; delays in milliseconds.
	/// </summary>
	public class ChannelConfiguration
	{
		public uint HeartbeatDelay { get; protected set; }
		public uint HeartbeatTimeout { get; protected set; }
	}
}
