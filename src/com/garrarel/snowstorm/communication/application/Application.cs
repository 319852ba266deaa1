namespace com.garrarel.snowstorm.communication.application
{
	/// <summary>
	/// The name and version of the application that the handshake announces.
	/// </summary>
	public class Application
	{
		public string Name { get; private set; }
		public string Version { get; private set; }

		public Application(string name, string version)
		{
			this.Name = name;
			this.Version = version;
		}
	}
}
