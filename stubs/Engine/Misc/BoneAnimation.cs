// Stand-in for SmoothMoves' BoneAnimation (bone-animated characters and effects): it draws nothing,
// it records the clip that plays; a clip plays until another one is played or it is stopped.
using System.Collections.Generic;
using UnityEngine;

namespace SmoothMoves
{
	public class BoneAnimation : MonoBehaviour
	{
		public bool playAutomatically = true;
		public bool updateColors;
		public Color mMeshColor = Color.white;

		/// <summary>Not SmoothMoves': the clip playing now ("" for the default clip), null when none.</summary>
		public string clip;

		/// <summary>Not SmoothMoves': the clips played, oldest first (the last 50).</summary>
		public readonly List<string> played = new List<string>();

		public void Play()
		{
			Play("");
		}

		public void Play(string name)
		{
			clip = name;
			played.Add(name);
			if (played.Count > 50)
				played.RemoveAt(0);
		}

		public bool IsPlaying(string name)
		{
			return clip == name;
		}

		public void Stop(string name)
		{
			if (clip == name)
				clip = null;
		}

		public void Rewind()
		{
		}

		public void Rewind(string name)
		{
		}

		public void SetMeshColor(Color color)
		{
			mMeshColor = color;
		}
	}
}
