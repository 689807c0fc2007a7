/*
 * Helpers for fitting a UI camera to the screen and testing 2D box overlap. Colliding builds a
 * Rect from each object's BoxCollider2D via BoxToRect, treats an all-zero Rect (no collider) as no
 * hit, then Intersect flips negative sizes with FlipNegative and checks strict overlap.
 */
using System;
using UnityEngine;

public static class AABB
{
	public static void ResizeOrthographic()
	{
		GameObject uiRoot = GameObject.Find("/UI Root");
		GameObject cameraObj = uiRoot.transform.FindChild("Camera").gameObject;
		Camera camera = cameraObj.GetComponent<Camera>();
		float zoom = (float)Screen.width / (float)Screen.height;
		float wideAspect = 1.6666666f;
		// Example: a 4:3 screen gives 1 + 1.6667 - 1.3333 = 1.3333, while wider screens fall below
		// 1 and are clamped.
		zoom = 1f + wideAspect - zoom;
		if (zoom < 1f)
		{
			zoom = 1f;
		}
		// Multiplies the current size, so repeated calls compound.
		camera.orthographicSize *= zoom;
		UIViewport viewport = camera.GetComponent<UIViewport>();
		if (null != viewport)
		{
			viewport.fullSize = zoom;
		}
	}

	public static bool Colliding(GameObject mainObject, GameObject otherObject)
	{
		Rect mainRect = mainObject.BoxToRect();
		if (0f == mainRect.x && 0f == mainRect.y && 0f == mainRect.width && 0f == mainRect.height)
		{
			return false;
		}
		Rect otherRect = otherObject.BoxToRect();
		if (0f == otherRect.x && 0f == otherRect.y && 0f == otherRect.width && 0f == otherRect.height)
		{
			return false;
		}
		return AABB.Intersect(mainRect, otherRect);
	}

	public static bool Intersect(Rect a, Rect b)
	{
		AABB.FlipNegative(ref a);
		AABB.FlipNegative(ref b);
		// Strict comparisons mean rects that only share an edge do not count as intersecting.
		bool leftOverlap = a.xMin < b.xMax;
		bool rightOverlap = a.xMax > b.xMin;
		bool bottomOverlap = a.yMin < b.yMax;
		bool topOverlap = a.yMax > b.yMin;
		return (leftOverlap && rightOverlap && bottomOverlap && topOverlap);
	}

	public static float calcDistance(float cX, float cY, float vX, float vY, float pX, float pY)
	{
		Vector2 c = new Vector2(cX, cY);
		Vector2 v = new Vector2(vX, vY);
		Vector2 p = new Vector2(pX, pY);
		Vector2 dir = v - c;
		dir.Normalize();
		Vector2 toP = p - c;
		// Distance from p to the infinite line through c and v, via its projection; if c equals v,
		// dir stays zero and the result is the distance from c to p.
		Vector2 projected = c + Vector2.Dot(dir, toP) * dir;
		return Vector2.Distance(projected, p);
	}

	private static Rect BoxToRect(this GameObject obj)
	{
		BoxCollider2D box = obj.GetComponent<BoxCollider2D>();
		if (!box)
		{
			return new Rect(0f, 0f, 0f, 0f);
		}
		Vector2 corner = obj.transform.localPosition.V2();
		corner += box.center;
		corner.x -= box.size.x / 2f;
		corner.y += box.size.y / 2f;
		// The negative height makes the rect extend downward from its top-left corner, and
		// Intersect flips it back before comparing.
		return new Rect(corner.x, corner.y, box.size.x, -box.size.y);
	}

	public static void FlipNegative(ref Rect self)
	{
		if (self.width < 0f)
		{
			float x = self.x;
			float width = self.width *= -1f;
			self.x = x - width;
		}
		if (self.height < 0f)
		{
			float y = self.y;
			float height = self.height *= -1f;
			self.y = y - height;
		}
	}

	public static Vector2 V2(this Vector3 self)
	{
		return new Vector2(self.x, self.y);
	}
}
