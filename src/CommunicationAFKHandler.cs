/*
 * Detects an idle user and, on a timeout, disconnects every registered channel that is connected
 * or connecting, then raises OnUserAFK. A System.Timers.Timer ticks every second on a worker
 * thread and only stores its event args in a shared volatile field. Update, on Unity's main
 * thread, takes and clears that field and then runs the timeout check, so channel calls and the
 * event run on the main thread. A key press or touch seen in Update calls OnInput, which resets
 * the idle clock and re-enables the timer.
 */
using System;
using System.Linq;
using System.Timers;
using UnityEngine;
using System.Collections.Generic;

using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.driver;

public class CommunicationAFKHandler : MonoBehaviour
{
	#region Constants

	public const double TIMER_DELAY = 1000; // 1 sec

	#endregion

	#region Attributes

	public int maximumAFKTimeSeconds;

	public event Action OnUserAFK;

	private DateTime lastInputUtc;

	private Action emptyCallback = () => {};

	private HashSet<AbstractChannel> registeredChannels = new HashSet<AbstractChannel>();

	private Timer timer = new Timer(TIMER_DELAY);

	/// <summary>
	/// Hand-off slot between the timer thread and Update; null means no tick is pending, and a
	/// newer tick simply overwrites an unhandled one.
	/// </summary>
	private volatile ElapsedEventArgs elapsed;

	#endregion

	#region Properties

	public DateTime LastInputUTC { get { return this.lastInputUtc; } private set { this.lastInputUtc = value; } }

	public TimeSpan TimeSinceLastInput
	{
		get
		{
			return DateTime.UtcNow - LastInputUTC;
		}
	}

	#endregion

	#region Methods

	public void RegisterChannel(AbstractChannel channel)
	{
		registeredChannels.Add(channel);
	}
	
	public void UnregisterChannel(AbstractChannel channel)
	{
		registeredChannels.Remove(channel);
	}

	private void Start()
	{
		// Only zero is rejected; a negative value passes and makes every tick after the first
		// elapsed second count as AFK.
		if (maximumAFKTimeSeconds == 0) throw new InvalidOperationException("Script is useless without any AFK value. Please set 'maximumAFKTimeSeconds' to a value > 0.");

		timer.Elapsed += (sender, e) => this.elapsed = e;
		timer.Start();
		OnInput(); // Mutates LastInputUTC.
	}

	private void OnApplicationQuit()
	{
		if (timer != null)
		{
			timer.Stop();
		}
	}

	private void OnDestroy()
	{
		timer.Dispose();
	}

	/// <summary>
	/// Runs from Update on Unity's main thread, once the timer has ticked.
	/// </summary>
	private void timer_Elapsed(object sender, ElapsedEventArgs e)
	{
		// The comparison is strict: with a limit of 60, idle time must pass 60 seconds, so the
		// first tick after that point triggers it.
		if (TimeSinceLastInput.TotalSeconds > this.maximumAFKTimeSeconds)
		{
			// Stops further ticks so disconnects and the event happen once per idle period, until
			// OnInput re-enables the timer.
			timer.Enabled = false;
			foreach (AbstractChannel channel in this.registeredChannels.Where(channel => channel.Connected || channel.Connecting))
			{
				channel.Disconnect(emptyCallback);
			}

			Action handler = this.OnUserAFK;
			if (handler != null)
			{
				handler();
			}
		}
	}

	private void Update()
	{
		if (this.timer != null)
		{
			if (Input.anyKeyDown || Input.touchCount > 0)
			{
				OnInput();
			}
			ElapsedEventArgs e = this.elapsed;
			if (e != null)
			{
				// Cleared before handling, so a tick that lands during the check is kept for the
				// next frame.
				this.elapsed = null;
				timer_Elapsed(this.timer, e);
			}
		}
	}

	public void OnInput()
	{
		this.LastInputUTC = DateTime.UtcNow;
		this.timer.Enabled = true;
	}

	#endregion

}
