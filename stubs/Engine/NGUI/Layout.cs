// Stand-in for NGUI's layout and scrolling: UIGrid (children in a row, cellWidth apart),
// UIScrollView, UIDragScrollView (a drag moves the panel above; on release the UICenterOnChild above
// recentres), UICenterOnChild and SpringPanel (the panel springs over the frames so a child comes to
// its centre, then onFinished), and NGUITools.AddChild.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;

	void Start()
	{
		Reposition();
	}

	/// <summary>The child transforms in order.</summary>
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
			list.Add(transform.GetChild(i));
		return list;
	}

	/// <summary>The child at index in GetChildList, or null; a placeholder grid makes children up to it.</summary>
	public Transform GetChild(int index)
	{
		if (gameObject.isPlaceholder && index >= 0)
			return transform.GetChild(index);
		List<Transform> list = GetChildList();
		return index >= 0 && index < list.Count ? list[index] : null;
	}

	public int GetIndex(Transform trans)
	{
		return GetChildList().IndexOf(trans);
	}

	/// <summary>Lays the children out in one row, cellWidth apart.</summary>
	public void Reposition()
	{
		List<Transform> list = GetChildList();
		for (int i = 0; i < list.Count; i++)
			list[i].localPosition = new Vector3(i * cellWidth, 0f, list[i].localPosition.z);
	}
}

public class UIScrollView : MonoBehaviour
{
	Vector3 mStartPos;
	Vector2 mStartOffset;

	void Awake()
	{
		UIPanel panel = GetComponent<UIPanel>();
		mStartPos = transform.localPosition;
		mStartOffset = panel != null ? panel.clipOffset : Vector2.zero;
	}

	/// <summary>Scrolls back to where the view started.</summary>
	public void ResetPosition()
	{
		UIPanel panel = GetComponent<UIPanel>();
		transform.localPosition = mStartPos;
		if (panel != null)
			panel.clipOffset = mStartOffset;
	}
}

public class UIDragScrollView : MonoBehaviour
{
	/// <summary>Moves the panel above by delta; its clipping stays where it is.</summary>
	void OnDrag(Vector2 delta)
	{
		UIPanel panel = Above<UIPanel>(transform);
		if (panel == null)
			return;
		SpringPanel sp = panel.GetComponent<SpringPanel>();
		if (sp != null)
			sp.enabled = false;
		panel.transform.localPosition = panel.transform.localPosition + (Vector3)delta;
		panel.clipOffset = panel.clipOffset - delta;
	}

	/// <summary>On release the UICenterOnChild above centres on the child nearest the panel's centre.</summary>
	void OnPress(bool pressed)
	{
		UICenterOnChild center = Above<UICenterOnChild>(transform);
		if (!pressed && center != null)
			center.Recenter();
	}

	internal static T Above<T>(Transform from) where T : Component
	{
		for (Transform t = from.parent; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null)
				return c;
		}
		return null;
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	public float springStrength = 8f;
	public OnCenterCallback onCenter;
	public SpringPanel.OnFinished onFinished;
	GameObject mCenteredObject;

	/// <summary>Springs the panel above so target comes to its centre (the panel's clipOffset);
	/// onCenter is told at once, onFinished when the spring ends (at once with no panel).</summary>
	public void CenterOn(Transform target)
	{
		UIPanel panel = UIDragScrollView.Above<UIPanel>(transform);
		mCenteredObject = target != null ? target.gameObject : null;
		if (target != null && panel != null)
		{
			Transform pt = panel.transform;
			Vector3 offset = pt.InverseTransformPoint(target.position) - (Vector3)panel.clipOffset;
			offset.z = 0f;
			SpringPanel.Begin(panel.gameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
		}
		if (onCenter != null)
			onCenter(mCenteredObject);
		if (target != null && panel == null && onFinished != null)
			onFinished();
	}

	/// <summary>Centres on the child nearest the panel's centre; nothing without a panel.</summary>
	public void Recenter()
	{
		UIPanel panel = UIDragScrollView.Above<UIPanel>(transform);
		if (panel == null)
			return;
		Transform closest = null;
		float best = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++)
		{
			Vector3 d = panel.transform.InverseTransformPoint(transform.GetChild(i).position) - (Vector3)panel.clipOffset;
			d.z = 0f;
			if (d.sqrMagnitude < best)
			{
				best = d.sqrMagnitude;
				closest = transform.GetChild(i);
			}
		}
		CenterOn(closest);
	}
}

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	/// <summary>Starts (or retargets) the spring moving go's local position to pos.</summary>
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Vector3 before = transform.localPosition;
		Vector3 after = before + (target - before) * (1f - (float)Math.Exp(-strength * Time.deltaTime));
		bool done = (target - after).sqrMagnitude < 1e-4f;
		if (done)
			after = target;
		transform.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
			panel.clipOffset = panel.clipOffset - (Vector2)(after - before);
		if (done)
		{
			enabled = false;
			if (onFinished != null)
				onFinished();
		}
	}
}

public static class NGUITools
{
	/// <summary>An instance of prefab made a child of parent, at its origin with unit scale.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
		}
		return go;
	}
}
