// Stand-in for 2D Toolkit's sprites, text mesh, progress bar, camera, font data and the demo follow
// camera: plain components keeping the values src sets (nothing is drawn).
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public int SortingOrder;

	/// <summary>Not tk2d's: the name last given to SetSprite.</summary>
	public string spriteName;

	public bool SetSprite(string name)
	{
		spriteName = name;
		return true;
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dClippedSprite : tk2dBaseSprite
{
}

public class tk2dFontData : MonoBehaviour
{
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public int SortingOrder;
	tk2dFontData fontData;

	public tk2dFontData font
	{
		get { return fontData; }
		set { fontData = value; }
	}

	/// <summary>A box 0.1 wide per character and 0.2 high, centred on the origin.</summary>
	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		return new Bounds(Vector3.zero, new Vector3(0.1f * (str ?? "").Length, 0.2f, 0f));
	}
}

public class tk2dUIProgressBar : MonoBehaviour
{
	public tk2dClippedSprite clippedSpriteBar;
	public GameObject Foreground;
	[SerializeField]
	float percent;

	public float Value
	{
		get { return percent; }
		set { percent = Mathf.Clamp01(value); }
	}
}

public class tk2dCamera : MonoBehaviour
{
}

/// <summary>Keeps the camera over focusPoint (at once; the camera keeps its z).</summary>
public class tk2dTileMapDemoFollowCam : MonoBehaviour
{
	public Transform focusPoint;

	void LateUpdate()
	{
		if (focusPoint != null)
			transform.position = new Vector3(focusPoint.position.x, focusPoint.position.y, transform.position.z);
	}
}
