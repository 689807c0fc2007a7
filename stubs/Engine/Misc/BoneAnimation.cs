// Stand-in for SmoothMoves' BoneAnimation (bone-animated characters and effects): it draws nothing,
// it records the clip that plays; a clip plays until another one is played or it is stopped.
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

		public void Play()
		{
			Play("");
		}

		public void Play(string name)
		{
			clip = name;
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
