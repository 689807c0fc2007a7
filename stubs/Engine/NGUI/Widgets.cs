// Stand-in for NGUI's drawn widgets: UIRect, UIWidget, UILabel, UISprite, UIPanel, and the UIAtlas
// and UIFont assets they refer to. Nothing is drawn: they hold their text, sprite name, colour and
// alpha for the game and for the Player's `show`.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}
}

public class UILabel : UIWidget
{
	public string text = "";
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientMiddle = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
	public Color effectColor = Color.black;
	UIFont mFont;
	Object mAmbigiousFont;

	/// <summary>The label's bitmap font (a UIFont).</summary>
	public UIFont bitmapFont
	{
		get { return mFont; }
		set { mFont = value; }
	}

	/// <summary>NGUI's font of either kind (bitmap or dynamic).</summary>
	public Object ambigiousFont
	{
		get { return mAmbigiousFont; }
		set { mAmbigiousFont = value; }
	}

	/// <summary>The printed width in pixels, as a label resizing to its text has it: at font size
	/// 16, half the size for a narrow (ASCII) character, the full size for any other.</summary>
	public int width
	{
		get
		{
			int w = 0;
			foreach (char c in text ?? "")
				w += c < 128 ? 8 : 16;
			return w;
		}
	}
}

public class UISprite : UIWidget
{
	public string spriteName = "";
	UIAtlas mAtlas;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	/// <summary>Would size the widget to its sprite's pixels; nothing is drawn here.</summary>
	public void MakePixelPerfect()
	{
	}
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	public Vector2 clipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}

public class UIAtlas : MonoBehaviour
{
}

public class UIFont : MonoBehaviour
{
}
