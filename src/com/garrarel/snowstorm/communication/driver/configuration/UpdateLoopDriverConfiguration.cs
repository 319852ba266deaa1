using System;

namespace com.garrarel.snowstorm.communication.driver.configuration
{
	/// <summary>
	/// Settings of an UpdateLoopCommunicationDriver, made by its Builder.
	/// </summary>
	public class UpdateLoopDriverConfiguration
	{
		#region Properties

		public bool KeepOutgoingMessageStackTraces { get; private set; }
		public TimeSpan MaximumUpdateLoopTime { get; private set; }

		#endregion

		/// <summary>
		/// Collects the settings, then builds the configuration.
		/// </summary>
		public class Builder
		{
			public bool KeepOutgoingMessageStackTraces { get; set; }
			public TimeSpan MaximumUpdateLoopTime { get; set; }

			public UpdateLoopDriverConfiguration Build()
			{
				UpdateLoopDriverConfiguration configuration = new UpdateLoopDriverConfiguration();
				configuration.KeepOutgoingMessageStackTraces = this.KeepOutgoingMessageStackTraces;
				configuration.MaximumUpdateLoopTime = this.MaximumUpdateLoopTime;
				return configuration;
			}
		}
	}
}
