// Stand-in for NGUI's controls: UIButtonColor and UIButton (state, isEnabled, normalSprite),
// UIToggle, UIInput (its value shows in its label), UIProgressBar, UIPopupList and UIViewport.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Pressed,
		Disabled,
	}

	protected State mState = State.Normal;

	public State state
	{
		get { return mState; }
		set { mState = value; }
	}

	/// <summary>The touch NGUI sends: pressed while held.</summary>
	protected virtual void OnPress(bool isPressed)
	{
		if (mState != State.Disabled)
			state = isPressed ? State.Pressed : State.Normal;
	}
}

public class UIButton : UIButtonColor
{
	[SerializeField] string mNormalSprite;

	public bool isEnabled
	{
		get { return enabled && mState != State.Disabled; }
		set { state = value ? State.Normal : State.Disabled; }
	}

	/// <summary>The sprite shown in the normal state: setting it shows it on this object's UISprite.</summary>
	public string normalSprite
	{
		get
		{
			UISprite sprite = GetComponent<UISprite>();
			return mNormalSprite ?? (sprite != null ? sprite.spriteName : null);
		}
		set
		{
			mNormalSprite = value;
			UISprite sprite = GetComponent<UISprite>();
			if (sprite != null && mState == State.Normal)
				sprite.spriteName = value;
		}
	}
}

public class UIToggle : MonoBehaviour
{
	public bool startsActive;
	bool mIsActive, mStarted;

	/// <summary>Before Start it is startsActive (setting it sets that), as in NGUI.</summary>
	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (mStarted)
				mIsActive = value;
			else
				startsActive = value;
		}
	}

	void Start()
	{
		mStarted = true;
		mIsActive = startsActive;
	}

	void OnClick()
	{
		if (enabled)
			value = !value;
	}
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	[SerializeField] string mValue = "";

	/// <summary>The typed text; setting it shows it in the label.</summary>
	public string value
	{
		get { return mValue; }
		set
		{
			mValue = value ?? "";
			FindLabel().text = mValue;
		}
	}

	void Awake()
	{
		FindLabel();
	}

	/// <summary>The label field, else a UILabel on this object (one is added if there is none).</summary>
	UILabel FindLabel()
	{
		if (label == null)
			label = GetComponent<UILabel>() ?? gameObject.AddComponent<UILabel>();
		return label;
	}
}

public class UIProgressBar : MonoBehaviour
{
	[SerializeField] float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

public class UIPopupList : MonoBehaviour
{
	/// <summary>The chosen item.</summary>
	public string value;
}

public class UIViewport : MonoBehaviour
{
	/// <summary>The zoom factor AABB.ResizeOrthographic gives the viewport.</summary>
	public float fullSize = 1f;
}
