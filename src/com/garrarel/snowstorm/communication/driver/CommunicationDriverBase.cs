using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.session;

namespace com.garrarel.snowstorm.communication.driver
{
	/// <summary>
	/// Runs actions queued from any thread on the thread that calls Update, then lets its channels poll.
	/// </summary>
	public abstract class CommunicationDriverBase : IDisposable
	{
		#region Attributes

		private ConcurrentQueue<Action> updateLoopQueue = new ConcurrentQueue<Action>();
		private List<AbstractChannel> channels = new List<AbstractChannel>();

		#endregion

		#region Properties

		/// <summary>
		/// The last handshake response that came back OK; null before one.
		/// </summary>
		public SessionAuthenticationResponse Session { get; set; }

		/// <summary>
		/// How long one Update may run queued actions.
		/// </summary>
		protected virtual TimeSpan MaximumUpdateTime { get { return TimeSpan.MaxValue; } }

		#endregion

		#region Methods

		public void AddChannel(AbstractChannel channel)
		{
			this.channels.Add(channel);
		}

		public void QueueToUpdateLoop(Action action)
		{
			this.updateLoopQueue.Enqueue(action);
		}

		public void Update()
		{
			Stopwatch watch = Stopwatch.StartNew();
			Action action;
			while (watch.Elapsed < this.MaximumUpdateTime && this.updateLoopQueue.TryDequeue(out action))
			{
				action();
			}
			foreach (AbstractChannel channel in this.channels)
			{
				channel.Poll();
			}
		}

		public void Dispose()
		{
			foreach (AbstractChannel channel in this.channels)
			{
				if (channel.Connected || channel.Connecting)
				{
					channel.Disconnect(null);
				}
			}
		}

		#endregion
	}
}
