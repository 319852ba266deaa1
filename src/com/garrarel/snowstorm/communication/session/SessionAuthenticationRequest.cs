using com.garrarel.snowstorm.communication.application;

namespace com.garrarel.snowstorm.communication.session
{
	/// <summary>
	/// What a handshake sends: the application, and the session to reuse, if any.
	/// </summary>
	public abstract class SessionAuthenticationRequest
	{
		public SessionAuthenticationResponse ExistingSession { get; set; }
		public Application Application { get; set; }
	}
}
