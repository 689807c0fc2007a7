// Stand-in for Unity's Time (on the real clock), Input (keys fed in by Input.PressKey),
// Screen, Application (scene loading, Quit, OpenURL), Debug and print (standard output), the
// on-screen keyboard (finished by TouchScreenKeyboard.Finish), the SerializeField attribute and
// the platform enums.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float frameTime, frameDelta, fixedTime;
		static bool inFixedStep;

		/// <summary>Seconds of game time at the start of this frame (a frame counting at most
		/// maximumDeltaTime); in FixedUpdate, the time of that fixed step.</summary>
		public static float time { get { return inFixedStep ? fixedTime : frameTime; } }
		/// <summary>This frame's seconds; in FixedUpdate, fixedDeltaTime.</summary>
		public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 1f / 3f;
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void Advance(float realDelta)
		{
			frameCount++;
			frameDelta = Math.Min(Math.Max(realDelta, 0f), maximumDeltaTime);
			frameTime += frameDelta;
		}

		/// <summary>Enters the next fixed step that game time has reached, as Unity runs FixedUpdate once
		/// per fixedDeltaTime passed; false (and out of fixed steps) when none is due.</summary>
		internal static bool NextFixedStep()
		{
			if (inFixedStep)
				fixedTime += fixedDeltaTime;
			inFixedStep = fixedTime <= frameTime;
			return inFixedStep;
		}

		internal static void Reset()
		{
			frameTime = frameDelta = fixedTime = 0f;
			inFixedStep = false;
			frameCount = 0;
		}
	}

	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		A = 97,
		D = 100,
		S = 115,
		W = 119,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), wasHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> presses = new HashSet<KeyCode>();

		/// <summary>Not Unity's: a key pressed for the next frame only (GetKeyDown and GetKey true
		/// then).</summary>
		public static void PressKey(KeyCode key)
		{
			presses.Add(key);
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return held.Contains(key) && !wasHeld.Contains(key); }

		internal static void NextFrame()
		{
			wasHeld.Clear();
			wasHeld.UnionWith(held);
			held.Clear();
			held.UnionWith(presses);
			presses.Clear();
		}

		internal static void Clear()
		{
			held.Clear();
			wasHeld.Clear();
			presses.Clear();
		}
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public enum SystemLanguage
	{
		English = 10,
	}

	public static class Application
	{
		internal static string levelName = "";

		/// <summary>Not Unity's: set by Quit, read by the Player.</summary>
		public static bool isQuitting { get; internal set; }

		public static string loadedLevelName { get { return levelName; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		/// <summary>Loads the scene at the end of the frame: its objects go (not DontDestroyOnLoad
		/// ones) and /SceneMaker with the "name in lower case"_sceneMaker component comes.</summary>
		public static void LoadLevel(string name)
		{
			Engine.pendingScene = name;
		}

		public static void Quit()
		{
			isQuitting = true;
			Console.WriteLine("Application.Quit");
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("Application.OpenURL " + url);
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }
		public static void LogError(object message) { Log("Error: " + message); }
		public static void LogException(Exception exception) { Log(exception); }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public enum TouchScreenKeyboardType
	{
		Default = 0,
	}

	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard current;

		public string text;
		public bool done;

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false)
		{
			current = new TouchScreenKeyboard { text = text };
			return current;
		}

		/// <summary>Not Unity's: the user typed text and pressed done on the open keyboard
		/// (false when no keyboard is open).</summary>
		public static bool Finish(string text)
		{
			TouchScreenKeyboard k = current;
			if (k == null)
				return false;
			current = null;
			k.text = text;
			k.done = true;
			return true;
		}
	}
}
