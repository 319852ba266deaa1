/*
 * Runs session authentication through a UnitySessionAuthenticatorScript component.
 * AuthenticateImpl queues work onto the channel driver's update loop. That work adds a new script
 * to the given GameObject, builds the form from the channel's application and, when reuse is
 * requested and the driver has a session, that session. It then starts the handshake against
 * BuildRequestAddress with the channel's protocol. The completion destroys that component before
 * forwarding the result, so each handshake adds and removes its own component.
 */
using System;
using System.Net;
using com.garrarel.snowstorm.communication.channel;
using UnityEngine;
using allalor.common.log;

namespace com.garrarel.snowstorm.communication.session
{
	public class UnitySessionAuthenticator : SessionAuthenticator
	{

		#region Attributes

		protected GameObject scriptAttachPoint;

		#endregion

		#region Constructors

		public UnitySessionAuthenticator(GameObject scriptAttachPoint, string handshakeHost, int handshakePort, bool useSSL = false) : base(handshakeHost, handshakePort, useSSL)
		{
			// Checked here because AuthenticateImpl later adds a component to this object.
			if (scriptAttachPoint == null) throw new ArgumentNullException("scriptAttachPoint");
			this.scriptAttachPoint = scriptAttachPoint;
		}

		#endregion

		#region Methods

		protected override void AuthenticateImpl(AbstractChannel channel, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> resultHandler, bool reuseExistingSession)
		{
			// Unity <-> WWW dependency forces us to perform it on the main thread.
			channel.Driver.QueueToUpdateLoop(() => {
				UnitySessionAuthenticatorScript authScript = scriptAttachPoint.AddComponent<UnitySessionAuthenticatorScript>();

				UnitySessionAuthenticationRequest request = new UnitySessionAuthenticationRequest();
				if (reuseExistingSession && channel.Driver.Session != null)
				{
					request.ExistingSession = channel.Driver.Session;
				}
				request.Application = channel.Application;

				WWWForm form = request.Build();
				authScript.Authenticate(
					BuildRequestAddress(),
					form,
					channel.Protocol,
					(status, exception, response) => {
						// Unity defers the actual destruction of the component until the end of
						// the frame, and the handler still runs immediately after this call.
						UnityEngine.Object.Destroy(authScript); resultHandler(status, exception, response);
					}
					);
			});
		}

		#endregion

	}
}
