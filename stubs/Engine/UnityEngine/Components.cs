// Stand-in for Unity's built-in components the game touches: Renderer, Camera, BoxCollider,
// Collider2D/BoxCollider2D and ParticleSystem. Nothing is drawn or simulated; they keep the
// values set on them (OverlapPoint tests a box collider's rectangle).
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField]
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
	}

	public class Camera : Behaviour
	{
		public float depth;
		public float orthographicSize = 5f;

		/// <summary>The first enabled camera in the scene tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject g in Engine.objects)
					if (!g.destroyed && g.tag == "MainCamera" && g.activeInHierarchy)
						foreach (Component c in g.components)
							if (c is Camera && ((Camera)c).enabled)
								return (Camera)c;
				return null;
			}
		}
	}

	public class Collider : Component
	{
		[SerializeField]
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public class Collider2D : Behaviour
	{
		public virtual bool OverlapPoint(Vector2 point)
		{
			return false;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 center;
		public Vector2 size = new Vector2(1, 1);

		public override bool OverlapPoint(Vector2 point)
		{
			Vector3 p = transform.InverseTransformPoint(point) - (Vector3)center;
			return Math.Abs(p.x) <= size.x / 2f && Math.Abs(p.y) <= size.y / 2f;
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public Color startColor = Color.white;

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
}
