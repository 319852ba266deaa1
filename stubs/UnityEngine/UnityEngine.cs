// Stand-in for the Unity engine: only the members the scripts call, and PlayerLoop, which plays
// Unity's frames and messages for a host that has no engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Base of engine objects; Destroy marks one, and the player loop drops it at the end of the frame.
	/// </summary>
	public class Object
	{
		internal bool destroyed;

		public static void Destroy(Object obj)
		{
			obj.destroyed = true;
		}
	}

	/// <summary>
	/// A part of a GameObject.
	/// </summary>
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	/// <summary>
	/// A scripted component: receives Start, Update and OnApplicationQuit, and runs coroutines.
	/// </summary>
	public class MonoBehaviour : Component
	{
		internal bool started;
		internal List<IEnumerator> coroutines = new List<IEnumerator>();

		public void StartCoroutine(IEnumerator routine)
		{
			this.coroutines.Add(routine);
		}
	}

	/// <summary>
	/// Holds components; each added one joins the player loop.
	/// </summary>
	public class GameObject : Object
	{
		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component = new T();
			component.gameObject = this;
			PlayerLoop.behaviours.Add(component);
			return component;
		}
	}

	/// <summary>
	/// Player input, set by the host.
	/// </summary>
	public static class Input
	{
		public static bool anyKeyDown { get; set; }
		public static int touchCount { get; set; }
	}

	/// <summary>
	/// Builds a form's fields as application/x-www-form-urlencoded data.
	/// </summary>
	public class WWWForm
	{
		private List<string> fields = new List<string>();

		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", this.fields)); } }

		public void AddField(string fieldName, string value)
		{
			this.fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value));
		}
	}

	/// <summary>
	/// Posts data in the background; isDone turns true once the answer or the error is in.
	/// </summary>
	public class WWW
	{
		private static readonly HttpClient client = new HttpClient();
		private volatile bool done;

		public string error { get; private set; }
		public string text { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; }
		public bool isDone { get { return this.done; } }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.responseHeaders = new Dictionary<string, string>();
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
			request.Content = new ByteArrayContent(postData);
			foreach (KeyValuePair<string, string> header in headers)
			{
				if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
				{
					request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			ThreadPool.QueueUserWorkItem(state => this.Post(request));
		}

		private void Post(HttpRequestMessage request)
		{
			try
			{
				HttpResponseMessage response = client.Send(request);
				this.responseHeaders["STATUS"] = string.Format("HTTP/{0} {1} {2}", response.Version, (int)response.StatusCode, response.ReasonPhrase);
				foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
				{
					this.responseHeaders[header.Key] = string.Join(", ", header.Value);
				}
				this.text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
				if (!response.IsSuccessStatusCode)
				{
					this.error = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
				}
			}
			catch (Exception e)
			{
				this.error = e.Message;
			}
			this.done = true;
		}
	}

	/// <summary>
	/// Plays Unity's player loop: Frame() starts the components added before it, updates them, steps
	/// their coroutines and drops destroyed ones; Quit() sends OnApplicationQuit.
	/// </summary>
	public static class PlayerLoop
	{
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

		public static void Frame()
		{
			MonoBehaviour[] current = behaviours.ToArray();
			foreach (MonoBehaviour behaviour in current)
			{
				if (!behaviour.started)
				{
					behaviour.started = true;
					Send(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in current)
			{
				if (!behaviour.destroyed)
				{
					Send(behaviour, "Update");
				}
			}
			foreach (MonoBehaviour behaviour in current)
			{
				foreach (IEnumerator routine in behaviour.coroutines.ToArray())
				{
					WWW www = routine.Current as WWW;
					if ((www == null || www.isDone) && !routine.MoveNext())
					{
						behaviour.coroutines.Remove(routine);
					}
				}
			}
			behaviours.RemoveAll(behaviour => behaviour.destroyed);
		}

		/// <summary>
		/// Sends OnApplicationQuit to every component, then empties the loop.
		/// </summary>
		public static void Quit()
		{
			foreach (MonoBehaviour behaviour in behaviours)
			{
				Send(behaviour, "OnApplicationQuit");
			}
			behaviours.Clear();
		}

		private static void Send(MonoBehaviour behaviour, string message)
		{
			MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null)
			{
				method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}
	}
}
