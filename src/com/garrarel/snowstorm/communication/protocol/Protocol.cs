namespace com.garrarel.snowstorm.communication.protocol
{
	/// <summary>
	/// The transport protocol of a channel, sent by name with the handshake.
	/// </summary>
	public class Protocol
	{
		public string Name { get; private set; }

		public Protocol(string name)
		{
			this.Name = name;
		}
	}
}
