// Stand-in for the game's audio player (SoundManager): it plays nothing, it keeps what plays. Music
// (Play) stays in `playing` until Stop; one-shots only go to `history`. The player's settings
// muteBgm / muteSound (PlayerPrefs, set in the lobby's options) silence Play / PlayShot.
using System.Collections.Generic;
using UnityEngine;

public class SoundManager
{
	static SoundManager singleton;

	/// <summary>The music playing now, in start order.</summary>
	public readonly List<string> playing = new List<string>();

	/// <summary>What happened, oldest first (the last 100): "play NAME", "stop NAME", "shot NAME".</summary>
	public readonly List<string> history = new List<string>();

	public static SoundManager GetSingleton()
	{
		return singleton ?? (singleton = new SoundManager());
	}

	public void Play(string name, bool loop = false)
	{
		if (PlayerPrefs.GetInt("muteBgm", 0) == 1)
			return;
		if (!playing.Contains(name))
			playing.Add(name);
		Log("play " + name);
	}

	public void Stop(string name)
	{
		if (playing.Remove(name))
			Log("stop " + name);
	}

	public void PlayShot(string name)
	{
		if (PlayerPrefs.GetInt("muteSound", 0) != 1)
			Log("shot " + name);
	}

	void Log(string entry)
	{
		history.Add(entry);
		if (history.Count > 100)
			history.RemoveAt(0);
	}
}
