using System;

using com.garrarel.snowstorm.communication.driver.configuration;

namespace com.garrarel.snowstorm.communication.driver
{
	/// <summary>
	/// A driver whose Update stops taking queued actions once MaximumUpdateLoopTime is spent; the
	/// rest wait for the next Update.
	/// </summary>
	public class UpdateLoopCommunicationDriver : CommunicationDriverBase
	{
		private UpdateLoopDriverConfiguration configuration;

		protected override TimeSpan MaximumUpdateTime { get { return this.configuration.MaximumUpdateLoopTime; } }

		public UpdateLoopCommunicationDriver(UpdateLoopDriverConfiguration configuration)
		{
			this.configuration = configuration;
		}
	}
}
