using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Servers;
using UnityEngine;

// The game as the Player starts it, against the server stand-ins serving on loopback: started once,
// with a new player record for each test.
static class Stage
{
	public static WebApi Web;
	public static MatchHost Match;
	public static int MatchPort;	// for a test's other players in a room

	public static void Reset()
	{
		GameState.Reset();
		if (Web == null)
		{
			Start();
		}
		Web.Record = new PlayerRecord();
	}

	static void Start()
	{
		int webPort = FreePort();
		int matchPort = MatchPort = FreePort();
		Servers.Program.Start(webPort, matchPort, out Web, out Match);
		Environment.SetEnvironmentVariable("GAME_WEB_SERVER", "127.0.0.1:" + webPort);
	}

	static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	// The first scene logs in and opens the lobby.
	public static slobby_sceneMaker Lobby()
	{
		Application.LoadLevel("Start");
		return Scene<slobby_sceneMaker>("SLobby");
	}

	// Waits for the scene to be open, its fade over and its Start run.
	public static T Scene<T>(string name) where T : Component
	{
		Until(() => Application.loadedLevelName == name && !AutoFade.Fading);
		Engine.Frame();
		return Maker<T>();
	}

	public static T Maker<T>() where T : Component
	{
		return GameObject.Find("/SceneMaker").GetComponent<T>();
	}

	// A line typed at the Player; what it printed.
	public static string Say(string command)
	{
		StringWriter output = new StringWriter();
		TextWriter was = Console.Out;
		Console.SetOut(output);
		try
		{
			Program.Run(command);
		}
		finally
		{
			Console.SetOut(was);
		}
		return output.ToString();
	}

	public static void Until(Func<bool> done, float seconds = 10f)
	{
		if (!Engine.RunUntil(done, seconds))
			throw new TimeoutException("the game did not get there in " + seconds + " s");
	}
}
