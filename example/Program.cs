using System;
using System.Threading;
using UnityEngine;

using com.garrarel.snowstorm.communication;

/// <summary>
/// The host's part, as a Unity scene and player would play it: one GameObject with the scripts,
/// about 30 frames a second, and keys as input. Run: dotnet run --project example -- [serverHost] [afkSeconds]
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		GameObject host = new GameObject();
		ConnectionScript connection = host.AddComponent<ConnectionScript>();
		connection.serverDNS = args.Length > 0 ? args[0] : "127.0.0.1";
		connection.connectOnStart = true;
		host.AddComponent<CommunicationUpdaterScript>();
		CommunicationAFKHandler afkHandler = host.AddComponent<CommunicationAFKHandler>();
		afkHandler.maximumAFKTimeSeconds = args.Length > 1 ? int.Parse(args[1]) : 30;
		afkHandler.OnUserAFK += () => Console.WriteLine("Player is AFK.");

		PlayerLoop.Frame();
		afkHandler.RegisterChannel(Communication.MainChannel);
		Console.WriteLine("Keys: 'c' connects, 'd' disconnects, 'q' quits.");
		while (true)
		{
			Input.anyKeyDown = Console.KeyAvailable;
			if (Input.anyKeyDown)
			{
				char key = Console.ReadKey(true).KeyChar;
				if (key == 'c')
				{
					Console.WriteLine("Connect returned {0}", connection.Connect(null, null));
				}
				else if (key == 'd')
				{
					Console.WriteLine("Disconnect returned {0}", connection.Disconnect(null));
				}
				else if (key == 'q')
				{
					PlayerLoop.Quit();
					return;
				}
			}
			PlayerLoop.Frame();
			Thread.Sleep(33);
		}
	}
}
