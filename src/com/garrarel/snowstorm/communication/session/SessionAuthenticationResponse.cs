using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

using com.garrarel.snowstorm.communication.channel.http.exception;

namespace com.garrarel.snowstorm.communication.session
{
	/// <summary>
	/// The session that a handshake gives: its token, and the host and port to connect to.
	/// </summary>
	public class SessionAuthenticationResponse
	{
		#region Properties

		public string AccessToken { get; private set; }
		public string Host { get; private set; }
		public int Port { get; private set; }

		#endregion

		/// <summary>
		/// Reads the handshake's answer, "token=...&amp;host=...&amp;port=...".
		/// </summary>
		public class Builder
		{
			/// <summary>
			/// Throws HttpHandshakeException for a text that starts with an HTTP status, as "404 Not
			/// Found", and FormatException for one that lacks a field.
			/// </summary>
			public SessionAuthenticationResponse Build(string text)
			{
				Match status = Regex.Match(text, @"^([0-9]{3})\b");
				if (status.Success)
				{
					throw new HttpHandshakeException((HttpStatusCode)int.Parse(status.Groups[1].Value), text);
				}
				Dictionary<string, string> fields = new Dictionary<string, string>();
				foreach (string pair in text.Split('&'))
				{
					string[] parts = pair.Split(new char[] { '=' }, 2);
					fields[parts[0]] = parts.Length == 2 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
				}
				if (!fields.ContainsKey("token") || !fields.ContainsKey("host") || !fields.ContainsKey("port"))
				{
					throw new FormatException(string.Format("Not a handshake response: '{0}'", text));
				}
				SessionAuthenticationResponse response = new SessionAuthenticationResponse();
				response.AccessToken = fields["token"];
				response.Host = fields["host"];
				response.Port = int.Parse(fields["port"]);
				return response;
			}
		}
	}
}
