// Stand-in for the AutoFade script (a fade to a colour around a scene load): nothing is drawn, but
// the load waits out the fade-out in real time, and a new fade is refused until the fade-in ends.
using System.Collections;
using UnityEngine;

public class AutoFade : MonoBehaviour
{
	static AutoFade instance;
	bool fading;

	static AutoFade Instance
	{
		get { return instance != null ? instance : (instance = new GameObject("AutoFade").AddComponent<AutoFade>()); }
	}

	public static bool Fading
	{
		get { return instance != null && instance.fading; }
	}

	void Awake()
	{
		DontDestroyOnLoad(this);
	}

	public static void LoadLevel(string levelName, float fadeOutTime, float fadeInTime, Color color)
	{
		if (Fading)
			return;
		Instance.fading = true;
		Instance.StartCoroutine(Instance.Fade(levelName, fadeOutTime, fadeInTime));
	}

	IEnumerator Fade(string levelName, float fadeOutTime, float fadeInTime)
	{
		yield return new WaitForSeconds(fadeOutTime);
		Application.LoadLevel(levelName);
		yield return new WaitForSeconds(fadeInTime);
		fading = false;
	}
}
