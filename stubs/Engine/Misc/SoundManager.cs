// Stand-in for the game's audio player (SoundManager), the audio device: it plays nothing.
public class SoundManager
{
	static SoundManager singleton;

	public static SoundManager GetSingleton()
	{
		return singleton ?? (singleton = new SoundManager());
	}

	public void Play(string name, bool loop = false)
	{
	}

	public void Stop(string name)
	{
	}

	public void PlayShot(string name)
	{
	}
}
