using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.driver;

namespace com.garrarel.snowstorm.communication
{
	/// <summary>
	/// The driver and channel that the game uses, published for the scripts that need them.
	/// </summary>
	public static class Communication
	{
		public static CommunicationDriverBase MainDriver { get; set; }
		public static AbstractChannel MainChannel { get; set; }
	}
}
