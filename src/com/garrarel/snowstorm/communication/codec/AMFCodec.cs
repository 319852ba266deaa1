namespace com.garrarel.snowstorm.communication.codec
{
	/// <summary>
	/// The AMF codec that a channel holds for its messages.
	/// </summary>
	public class AMFCodec
	{
	}
}
