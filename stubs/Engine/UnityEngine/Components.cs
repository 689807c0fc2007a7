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
		public Color startColor = Color.white;

		public void Play() { }
		public void Stop() { }
	}
}
