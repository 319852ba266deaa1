/*
 * Builds the handshake POST form from the inherited Application and ExistingSession. It always
 * adds the application name and version, adds a token field only when a session exists, and throws
 * if Application is unset.
 */
using System;
using com.garrarel.snowstorm.communication.application;
using UnityEngine;

namespace com.garrarel.snowstorm.communication.session
{
	public class UnitySessionAuthenticationRequest : SessionAuthenticationRequest
	{

		#region Public methods

		public WWWForm Build()
		{
			if (Application == null)
			{
				throw new InvalidOperationException("'Application' needs to be set before building the post form.");
			}

			WWWForm form = new WWWForm();
			if (ExistingSession != null)
			{
				form.AddField("token", ExistingSession.AccessToken);
			}
			form.AddField("application", Application.Name);
			form.AddField("version", Application.Version);
			return form;

		}

		#endregion

	}
}
