// Stand-in for iTween (Bob Berkebile's tweening plug-in): MoveTo, MoveBy, ScaleTo and ValueTo add an
// iTween component to the target that moves, scales or counts over the frames (after "delay", for
// "time" seconds, eased by "easetype", looping by "looptype"), calls "onupdate" with each value of a
// ValueTo, and at the end calls "oncomplete" with "oncompleteparams": a method name sent like
// SendMessage to "oncompletetarget" (or the target), or a delegate. Stop and StopByName end them.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeOutExpo,
		easeInOutSine,
		easeOutBounce,
		easeOutElastic,
		linear,
	}

	public enum LoopType
	{
		none,
		pingPong,
	}

	Hashtable args;
	string type, method, tweenName;
	float time, startAt, runningTime;
	bool running, reverse, isLocal, stopped;
	EaseType ease;
	LoopType loop;
	Vector3 from, to;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	/// <summary>To "position" (or "x", "y", "z"), in local space with "islocal".</summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "move", "to");
	}

	/// <summary>By "amount" (or "x", "y", "z").</summary>
	public static void MoveBy(GameObject target, Hashtable args)
	{
		Launch(target, args, "move", "by");
	}

	/// <summary>localScale to "scale" (or "x", "y", "z").</summary>
	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "scale", "to");
	}

	/// <summary>A number from "from" to "to", handed to "onupdate" each frame.</summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "value", "float");
	}

	public static void Stop(GameObject target)
	{
		if (target != null)
			foreach (iTween t in target.GetComponents<iTween>())
				t.Kill();
	}

	public static void StopByName(GameObject target, string name)
	{
		if (target != null)
			foreach (iTween t in target.GetComponents<iTween>())
				if (t.tweenName == name)
					t.Kill();
	}

	static void Launch(GameObject target, Hashtable args, string type, string method)
	{
		iTween t = target.AddComponent<iTween>();
		t.args = args;
		t.type = type;
		t.method = method;
		t.tweenName = args["name"] as string;
		t.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		t.startAt = Time.time + (args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f);
		t.isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		t.ease = Parse(args["easetype"], EaseType.easeOutExpo);
		t.loop = Parse(args["looptype"], LoopType.none);
	}

	static T Parse<T>(object v, T fallback) where T : struct
	{
		T e;
		if (v is T)
			return (T)v;
		return v is string && Enum.TryParse((string)v, true, out e) ? e : fallback;
	}

	void Kill()
	{
		stopped = true;
		Destroy(this);
	}

	Vector3 Current
	{
		get { return type == "scale" ? transform.localScale : isLocal ? transform.localPosition : transform.position; }
		set
		{
			if (type == "scale")
				transform.localScale = value;
			else if (isLocal)
				transform.localPosition = value;
			else
				transform.position = value;
		}
	}

	/// <summary>Takes the start and end values when the delay is over, ending tweens of the same
	/// kind on this object (as iTween's conflict check does).</summary>
	void Begin()
	{
		running = true;
		if (type == "value")
		{
			from.x = Convert.ToSingle(args["from"]);
			to.x = Convert.ToSingle(args["to"]);
			return;
		}
		foreach (iTween other in GetComponents<iTween>())
			if (other != this && other.running && !other.stopped && other.type == type && other.method == method)
				other.Kill();
		from = Current;
		object whole = args[type == "scale" ? "scale" : method == "by" ? "amount" : "position"];
		Vector3 v = whole is Vector3 ? (Vector3)whole : method == "by" ? Vector3.zero : from;
		if (args.ContainsKey("x"))
			v.x = Convert.ToSingle(args["x"]);
		if (args.ContainsKey("y"))
			v.y = Convert.ToSingle(args["y"]);
		if (args.ContainsKey("z"))
			v.z = Convert.ToSingle(args["z"]);
		to = method == "by" ? from + v : v;
	}

	void Update()
	{
		if (stopped || args == null)
			return;
		if (!running)
		{
			if (Time.time < startAt)
				return;
			Begin();
		}
		runningTime += Time.deltaTime;
		float p = time > 0f ? Mathf.Clamp01(runningTime / time) : 1f;
		float e = Ease(reverse ? 1f - p : p);
		if (type == "value")
			Callback("onupdate", from.x + (to.x - from.x) * e);
		else
			Current = from + (to - from) * e;
		if (p < 1f)
			return;
		if (loop == LoopType.none)
			Kill();
		else
		{
			runningTime = 0f;
			reverse = !reverse;
		}
		Callback("oncomplete", args["oncompleteparams"]);
	}

	/// <summary>Calls the callback under key: a method name (SendMessage to key+"target" or this
	/// object) or a delegate.</summary>
	void Callback(string key, object arg)
	{
		object cb = args[key];
		if (cb is string)
		{
			GameObject target = args[key + "target"] as GameObject ?? gameObject;
			target.SendMessage((string)cb, arg, SendMessageOptions.DontRequireReceiver);
		}
		else if (cb is Action<float>)
			((Action<float>)cb)(Convert.ToSingle(arg));
		else if (cb is Action<object>)
			((Action<object>)cb)(arg);
		else if (cb is Delegate)
			((Delegate)cb).DynamicInvoke(arg);
	}

	float Ease(float t)
	{
		if (t >= 1f)
			return 1f;
		switch (ease)
		{
			case EaseType.linear:
				return t;
			case EaseType.easeInOutSine:
				return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case EaseType.easeOutElastic:
				return t <= 0f ? 0f : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - 0.075f) * 2f * Mathf.PI / 0.3f) + 1f;
			case EaseType.easeOutBounce:
				if (t < 1f / 2.75f)
					return 7.5625f * t * t;
				if (t < 2f / 2.75f)
					return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
				if (t < 2.5f / 2.75f)
					return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
				return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
			default:
				return 1f - Mathf.Pow(2f, -10f * t);
		}
	}
}
