using System;
using UnityEngine;

public static class AABB
{
	public static void ResizeOrthographic()
	{
		GameObject gameObject = GameObject.Find("/UI Root");
		GameObject gameObject2 = gameObject.transform.FindChild("Camera").gameObject;
		Camera component = gameObject2.GetComponent<Camera>();
		float num = (float)Screen.width / (float)Screen.height;
		float num2 = 1.6666666f;
		// Adds zoom only for screens narrower than 5:3, e.g. 4:3 gives 1 + 1.667 - 1.333 = 1.333.
		num = 1f + num2 - num;
		if (num < 1f)
		{
			num = 1f;
		}
		// Multiplies the current size, so each further call compounds the zoom.
		component.orthographicSize *= num;
		UIViewport component2 = component.GetComponent<UIViewport>();
		if (null != component2)
		{
			component2.ayb = num;
		}
	}

	public static bool Colliding(GameObject mainObject, GameObject otherObject)
	{
		Rect rect = mainObject.BoxToRect();
		// An all-zero rect is the no-collider result of BoxToRect, treated as never colliding.
		if (0f == rect.x && 0f == rect.y && 0f == rect.width && 0f == rect.height)
		{
			return false;
		}
		Rect rect2 = otherObject.BoxToRect();
		if (0f == rect2.x && 0f == rect2.y && 0f == rect2.width && 0f == rect2.height)
		{
			return false;
		}
		return AABB.Intersect(rect, rect2);
	}

	public static bool Intersect(Rect a, Rect b)
	{
		bool result;
		AABB.FlipNegative(ref a);
		AABB.FlipNegative(ref b);
		// Strict comparisons, so boxes that only touch at an edge do not intersect.
		bool flag = a.xMin < b.xMax;
		bool flag2 = a.xMax > b.xMin;
		bool flag3 = a.yMin < b.yMax;
		bool flag4 = a.yMax > b.yMin;
		result = (flag && flag2 && flag3 && flag4);
		return result;
	}

	public static float calcDistance(float cX, float cY, float vX, float vY, float pX, float pY)
	{
		Vector2 vector = new Vector2(cX, cY);
		Vector2 v = new Vector2(vX, vY);
		Vector2 v2 = new Vector2(pX, pY);
		Vector2 lhs = v - vector;
		// A zero-length line (c equal to v) leaves a zero direction, and the result becomes the
		// distance from c to p.
		lhs.Normalize();
		Vector2 rhs = v2 - vector;
		// Projection onto the infinite line through c and v, not clamped to the segment.
		Vector2 v3 = vector + Vector2.Dot(lhs, rhs) * lhs;
		return Vector2.Distance(v3, v2);
	}

	private static Rect BoxToRect(this GameObject obj)
	{
		BoxCollider2D component = obj.GetComponent<BoxCollider2D>();
		if (!component)
		{
			return new Rect(0f, 0f, 0f, 0f);
		}
		// Uses localPosition, so both objects must share a parent space for the test to hold.
		Vector2 vector = obj.transform.localPosition.V2();
		vector += component.center;
		vector.x -= component.size.x / 2f;
		vector.y += component.size.y / 2f;
		// Top-left origin with a negative height; FlipNegative turns it back into a positive rect.
		return new Rect(vector.x, vector.y, component.size.x, -component.size.y);
	}

	public static void FlipNegative(ref Rect self)
	{
		if (self.width < 0f)
		{
			float x = self.x;
			float num = self.width *= -1f;
			self.x = x - num;
		}
		if (self.height < 0f)
		{
			float y = self.y;
			float num2 = self.height *= -1f;
			self.y = y - num2;
		}
	}

	public static Vector2 V2(this Vector3 self)
	{
		return new Vector2(self.x, self.y);
	}
}
