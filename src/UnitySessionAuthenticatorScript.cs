/*
 * Sends the session handshake as an HTTP POST through Unity's WWW class. Authenticate stores the
 * url, form, protocol and callback and raises an atomic ready flag. The next Update clears the
 * flag and starts a coroutine that waits for the request, builds a SessionAuthenticationResponse
 * from the body, or from the error text on failure, reads the status code from the response
 * headers, and invokes the callback. Exceptions thrown while building the response reach the
 * callback together with a status instead of escaping the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;

using allalor.common.atomic;
using allalor.common.log;

using com.garrarel.snowstorm.communication;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.channel.http.exception;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.protocol;
using com.garrarel.snowstorm.communication.session;


public class UnitySessionAuthenticatorScript : MonoBehaviour
{
	#region Attributes

	protected Protocol communicationProtocol;
	protected Action<HttpStatusCode, Exception, SessionAuthenticationResponse> completionCallback;
	protected WWWForm postForm;
	protected AtomicBoolean ready = new AtomicBoolean(false);
	protected string url;

	#endregion

	#region Methods

	public void Authenticate(string url, WWWForm postForm, Protocol communicationProtocol, Action<HttpStatusCode, Exception, SessionAuthenticationResponse> completionCallback)
	{
		this.url = url;
		this.postForm = postForm;
		this.completionCallback = completionCallback;
		this.communicationProtocol = communicationProtocol;

		ready.SetValue(true);
	}

	private void Update()
	{
		// Because clearing and testing happen in one step, one Authenticate call starts one
		// coroutine; two calls before an Update overwrite the stored fields and send only the
		// second request.
		if (ready.CompareAndSet(true, false))
		{
			StartCoroutine(DoHandshake());
		}
	}

	private IEnumerator DoHandshake()
	{
		Dictionary<string, string> extraHeaders = new Dictionary<string, string>();
		extraHeaders.Add("Pragma", "no-cache");
		extraHeaders.Add("Content-Type", EContentType.UrlEncodedForm.HeaderRepresentation);
		extraHeaders.Add("X-Manticore-Protocol", this.communicationProtocol.Name); // Important !

		Log.Debug("Sending HTTP handshake to '{0}'", this.url);
		WWW www = new WWW(url, this.postForm.data, extraHeaders);
		yield return www;

		try
		{
			string responseText = string.Empty;
			if (string.IsNullOrEmpty(www.error))
			{
				responseText = www.text;
			}
			else
			{
				// The error text is handed to the response builder in place of a body.
				responseText = www.error;
				Log.Error("Received error from Unity WWW = '{0}'", responseText);
			}
			SessionAuthenticationResponse.Builder responseBuilder = new SessionAuthenticationResponse.Builder();
			SessionAuthenticationResponse response = responseBuilder.Build(responseText);
			// The status is parsed even after a WWW error, so the callback can still get OK with a
			// response built from the error text.
			HttpStatusCode status = ParseStatusCode(www);
			this.completionCallback(status, null, response);
		}
		catch (HttpHandshakeException hse)
		{
			// Needed in case the exception is being ignored.
			Log.Error("Failed to authenticate with the server. exception={0}", hse);
			this.completionCallback(hse.Status, hse, null);
		}
		catch (Exception e)
		{
			Log.Error("Failed to deserialize Handshake response. exception={0}", e);
			// Any other failure is reported as NotImplemented (501) together with the exception.
			this.completionCallback(HttpStatusCode.NotImplemented, e, null);
		}
    }

    /// <summary>
    /// Takes the status line from a "status" header or from the first-line "NULL" entry, with
    /// "status" winning when both exist. It returns the three digits after "HTTP/x.y", for example
    /// 404 (NotFound) from "HTTP/1.1 404 Not Found". When no line is found or nothing matches, it
    /// returns OK.
    /// </summary>
    private static HttpStatusCode ParseStatusCode(WWW www)
    {
        string statusString = null;
        if (www.responseHeaders.ContainsKey("NULL"))
        {
            // Sometimes that's where the HTTP response code string appears.
            string firstLine = www.responseHeaders["NULL"];
            if (Regex.IsMatch(firstLine, @"HTTP/[0-9\.]* ([0-9]{3}) [a-zA-Z]*")) statusString = firstLine;
        }
        foreach (KeyValuePair<string, string> headerPair in www.responseHeaders)
        {
            if (headerPair.Key.ToLower() == "status")
            {
                statusString = headerPair.Value;
                break;
            }
        }
        if (string.IsNullOrEmpty(statusString)) return HttpStatusCode.OK;
        var match = Regex.Match(statusString, @"HTTP/[0-9\.]* ([0-9]{3}) [a-zA-Z]*");
        // A successful match always has two groups: the whole match plus the code. The pattern
        // needs a space after the digits, so a bare "HTTP/1.1 500" fails to match and yields OK.
        if (!match.Success || match.Groups.Count != 2) return HttpStatusCode.OK;
        int statusCodeInt;
        if (int.TryParse(match.Groups[1].Value, out statusCodeInt))
        {
            return (HttpStatusCode)statusCodeInt;
        }
        return HttpStatusCode.OK;
    }

    #endregion
}
