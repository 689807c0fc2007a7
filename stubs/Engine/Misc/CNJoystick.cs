// Stand-in for CN Controls' on-screen joystick: Feed (the Player's `move X Y`) moves every live
// joystick; like the real one it reports the direction every frame while held, and (0,0) lifts the finger.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CNJoystick : MonoBehaviour
{
	static readonly List<CNJoystick> live = new List<CNJoystick>();
	static Vector3 direction;
	static bool held;

	public event Action<Vector3> JoystickMovedEvent;
	public event Action FingerLiftedEvent;

	/// <summary>Not CN Controls': the stick pushed to (x,y), or released at (0,0).</summary>
	public static void Feed(float x, float y)
	{
		direction = new Vector3(x, y, 0f);
		held = x != 0f || y != 0f;
		foreach (CNJoystick j in live.ToArray())
			if (!held && j.FingerLiftedEvent != null)
				j.FingerLiftedEvent();
			else
				j.Update();
	}

	void Awake()
	{
		live.Add(this);
	}

	void OnDestroy()
	{
		live.Remove(this);
	}

	void Update()
	{
		if (held && JoystickMovedEvent != null)
			JoystickMovedEvent(direction);
	}
}
