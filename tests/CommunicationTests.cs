/*
 * Checks the driver update on each frame, the time limit on queued actions and the handshake form.
 * The tests run one at a time because PlayerLoop's component list and Communication.MainDriver are
 * static and shared.
 */
using System;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.session;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CommunicationTests : IDisposable
{
	private static UpdateLoopCommunicationDriver NewDriver(int maximumUpdateLoopTime)
	{
		UpdateLoopDriverConfiguration.Builder builder = new UpdateLoopDriverConfiguration.Builder();
		builder.MaximumUpdateLoopTime = TimeSpan.FromMilliseconds(maximumUpdateLoopTime);
		return new UpdateLoopCommunicationDriver(builder.Build());
	}

	[Fact]
	public void UpdaterRunsTheMainDriverEachFrameUntilRemoved()
	{
		// A frame with no MainDriver must not throw; a queued action is expected to run on the
		// next frame, and not at all once RemoveDriver has taken the driver out.
		Communication.MainDriver = null;
		CommunicationUpdaterScript updater = new GameObject().AddComponent<CommunicationUpdaterScript>();
		PlayerLoop.Frame();
		Communication.MainDriver = NewDriver(10);
		PlayerLoop.Frame();
		int runs = 0;
		Communication.MainDriver.QueueToUpdateLoop(() => runs++);
		PlayerLoop.Frame();
		Assert.Equal(1, runs);

		updater.RemoveDriver(Communication.MainDriver);
		Communication.MainDriver.QueueToUpdateLoop(() => runs++);
		PlayerLoop.Frame();
		Assert.Equal(1, runs);
	}

	[Fact]
	public void DriverLeavesQueuedActionsPastMaximumUpdateLoopTimeForTheNextUpdate()
	{
		CommunicationDriverBase driver = NewDriver(10);
		int runs = 0;
		// With a 10 ms limit, the first action sleeps 20 ms, so the loop condition fails before
		// the second is dequeued and it waits for the next Update; the time is checked before each
		// dequeue, so the first action runs however long it takes.
		driver.QueueToUpdateLoop(() => { runs++; Thread.Sleep(20); });
		driver.QueueToUpdateLoop(() => runs++);
		driver.Update();
		Assert.Equal(1, runs);
		driver.Update();
		Assert.Equal(2, runs);
	}

	[Fact]
	public void HandshakeFormCarriesTheTokenOnlyForAnExistingSession()
	{
		UnitySessionAuthenticationRequest request = new UnitySessionAuthenticationRequest();
		Assert.Throws<InvalidOperationException>(() => request.Build());

		request.Application = new Application("snow storm", "0.0.1");
		Assert.Equal("application=snow%20storm&version=0.0.1", Encoding.UTF8.GetString(request.Build().data));

		// The builder unescapes a%2Bb to a+b; the form is expected to escape it back and to put
		// the token first.
		request.ExistingSession = new SessionAuthenticationResponse.Builder().Build("token=a%2Bb&host=127.0.0.1&port=9340");
		Assert.Equal("token=a%2Bb&application=snow%20storm&version=0.0.1", Encoding.UTF8.GetString(request.Build().data));
	}

	public void Dispose()
	{
		// Quit clears the static component list, so components from one test get no frames in the
		// next.
		PlayerLoop.Quit();
	}
}
