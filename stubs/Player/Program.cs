// Stand-in for the Unity player: starts the engine stand-in, opens the game's first scene ("Start"),
// then reads typed commands from standard input, one per line, running frames in real time between
// them (the README lists the commands). It does Unity's part only: the game's own code does the rest.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
	static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

	public static void Main(string[] args)
	{
		Console.OutputEncoding = Encoding.UTF8;
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		// Unity loads the game's scripts before the first scene.
		Assembly.Load("Game");
		Application.LoadLevel(args.Length > 0 ? args[0] : "Start");
		while (!Application.isQuitting)
		{
			string line;
			if (lines.TryTake(out line, 16))
			{
				Console.WriteLine("> " + line);
				if (!Run(line.Trim()))
					break;
			}
			else if (lines.IsCompleted)
				break;
			Engine.Frame();
		}
	}

	// One command; false ends the Player.
	internal static bool Run(string line)
	{
		string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return true;
		string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
		try
		{
			switch (words[0])
			{
			case "scene":
				Application.LoadLevel(rest);
				break;
			case "click":
				Click(rest);
				break;
			case "press":
			case "release":
				Find(rest).SendMessage("OnPress", words[0] == "press");
				break;
			case "type":
				TypeText(rest);
				break;
			case "drag":
				Drag(rest);
				break;
			case "key":
				Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
				break;
			case "move":
				string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				CNJoystick.Feed(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
				break;
			case "wait":
				Engine.Run(float.Parse(rest, CultureInfo.InvariantCulture));
				break;
			case "show":
				Console.WriteLine("scene " + Application.loadedLevelName);
				foreach (GameObject g in Engine.Objects)
					if (g.transform.parent == null)
						Show(g, 0);
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine("commands: scene NAME, click METHOD [/PATH], click SCRIPT /PATH, click /PATH, press /PATH, release /PATH, type [/PATH] TEXT, drag /PATH DX DY, key KEY, move X Y, wait SECONDS, show, quit");
				break;
			}
		}
		catch (Exception e)
		{
			Console.WriteLine(e.GetType().Name + ": " + e.Message);
		}
		return true;
	}

	// "click /PATH" sends OnClick to that object; "click METHOD [/PATH]" calls an NGUI button's target,
	// a public method: the scene maker's, given the object at PATH where it takes one, or else that of
	// a script on the object at PATH; "click SCRIPT /PATH" clicks the game's button script SCRIPT on
	// the scene object at PATH (a placeholder gets it, as the scene would hold it).
	static void Click(string rest)
	{
		if (rest.StartsWith("/"))
		{
			Find(rest).SendMessage("OnClick");
			return;
		}
		string[] words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string path = words.Length > 1 ? words[1].Trim() : null;
		Component owner = SceneMaker();
		MethodInfo method = Target(owner, words[0]);
		Type script = method == null && path != null ? owner.GetType().Assembly.GetType(words[0]) : null;
		if (script != null && typeof(MonoBehaviour).IsAssignableFrom(script))
		{
			Find(path).GetComponent(script).SendMessage("OnClick");
			return;
		}
		if (method == null && path != null)
			foreach (MonoBehaviour mb in Find(path).GetComponents<MonoBehaviour>())
				if ((method = Target(mb, words[0])) != null)
				{
					owner = mb;
					break;
				}
		if (method == null)
			throw new ArgumentException("no public method " + words[0] + " on " + owner.GetType().Name + (path != null ? " or at " + path : "") + ": a button's target is a public method");
		object[] args = null;
		if (method.GetParameters().Length > 0)
		{
			GameObject target = Find(path ?? throw new ArgumentException(words[0] + " takes the object at a /PATH"));
			Type type = method.GetParameters()[0].ParameterType;
			args = new object[] { type == typeof(GameObject) ? (object)target : target.GetComponent(type) };
		}
		object result = method.Invoke(owner, args);
		if (result is System.Collections.IEnumerator)
			((MonoBehaviour)owner).StartCoroutine((System.Collections.IEnumerator)result);
	}

	// The public method a button can target on a script (NGUI's OnClick list offers no other).
	static MethodInfo Target(Component script, string name)
	{
		return script.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public);
	}

	// "drag /PATH DX DY" presses the object at PATH, drags it by (DX, DY) and lets go, as NGUI's
	// OnPress, OnDrag and OnPress messages tell it.
	static void Drag(string rest)
	{
		string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		GameObject target = Find(string.Join(" ", words, 0, words.Length - 2));
		Vector2 delta = new Vector2(float.Parse(words[words.Length - 2], CultureInfo.InvariantCulture), float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture));
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}

	// "type /PATH TEXT" sets that UIInput's value; "type TEXT" finishes the open on-screen keyboard.
	static void TypeText(string rest)
	{
		if (rest.StartsWith("/"))
		{
			// The path is the longest start of the line with an object there (a path may hold spaces).
			string[] words = rest.Split(' ');
			int n = words.Length;
			while (n > 1 && !Exists(string.Join(" ", words, 0, n)))
				n--;
			string path = string.Join(" ", words, 0, n);
			UIInput input = Find(path).GetComponent<UIInput>() ?? throw new ArgumentException("no UIInput at " + path);
			input.value = string.Join(" ", words, n, words.Length - n);
		}
		else if (!TouchScreenKeyboard.Finish(rest))
			Console.WriteLine("no keyboard is open");
	}

	static MonoBehaviour SceneMaker()
	{
		foreach (MonoBehaviour mb in Find("/SceneMaker").GetComponents<MonoBehaviour>())
			if (mb.GetType().Name.EndsWith("_sceneMaker"))
				return mb;
		throw new ArgumentException("no scene maker");
	}

	// The scene object at a path as `show` prints it, such as /UI Root/Panel/Button[1], inactive ones
	// too; a path with no object there is an error.
	internal static GameObject Find(string path)
	{
		string[] names = path.Trim('/').Split('/');
		foreach (GameObject g in Engine.Objects)
		{
			if (g.transform.parent != null || Named(g) != names[0])
				continue;
			Transform t = Shown(g.transform);
			for (int i = 1; i < names.Length && t != null; i++)
				t = Shown(Child(t, names[i]));
			if (t != null)
				return t.gameObject;
		}
		throw new ArgumentException("no object at " + path);
	}

	static bool Exists(string path)
	{
		try
		{
			return Find(path) != null;
		}
		catch (ArgumentException)
		{
			return false;
		}
	}

	// The child as `show` names it: NAME, or NAME[N] where siblings share the name.
	static Transform Child(Transform parent, string name)
	{
		for (int i = 0; i < parent.childCount; i++)
			if (Named(parent.GetChild(i).gameObject) == name)
				return parent.GetChild(i);
		return null;
	}

	// How `show` names an object: NAME[N] (N from 0) where others beside it (its siblings, or the
	// other roots) share its name, else NAME.
	static string Named(GameObject g)
	{
		IEnumerable<GameObject> beside = g.transform.parent == null
			? Engine.Objects.Where(o => o.transform.parent == null)
			: g.transform.parent.Cast<Transform>().Select(t => t.gameObject);
		List<GameObject> same = beside.Where(o => o.name == g.name).ToList();
		return same.Count > 1 ? g.name + "[" + same.IndexOf(g) + "]" : g.name;
	}

	// A field's placeholder sits alone in a holder of its name; `show` prints the field itself.
	static Transform Shown(Transform t)
	{
		while (t != null && t.gameObject.isPlaceholder && t.childCount == 1 && t.GetChild(0).name == t.name)
			t = t.GetChild(0);
		return t;
	}

	// The active objects, named as Find reads them, with their labels' text and sprite names and their
	// toggles' state.
	static void Show(GameObject g, int depth, string name = null)
	{
		if (!g.activeSelf)
			return;
		name = name ?? Named(g);
		if (Shown(g.transform) != g.transform)
		{
			Show(g.transform.GetChild(0).gameObject, depth, name);
			return;
		}
		StringBuilder line = new StringBuilder(new string(' ', depth * 2)).Append(name);
		UILabel label = Get<UILabel>(g);
		if (label != null && !string.IsNullOrEmpty(label.text))
			line.Append("  \"").Append(label.text.Replace("\n", "\\n")).Append('"');
		UISprite sprite = Get<UISprite>(g);
		if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName))
			line.Append("  [").Append(sprite.spriteName).Append(']');
		tk2dTextMesh text = Get<tk2dTextMesh>(g);
		if (text != null && !string.IsNullOrEmpty(text.text))
			line.Append("  \"").Append(text.text).Append('"');
		tk2dBaseSprite sprite2d = Get<tk2dBaseSprite>(g);
		if (sprite2d != null && !string.IsNullOrEmpty(sprite2d.spriteName))
			line.Append("  [").Append(sprite2d.spriteName).Append(']');
		// Where a thing stands in the world: the objects at the root (units, markers) and the map's.
		Transform parent = g.transform.parent;
		if ((parent == null || Get<tk2dTileMap>(parent.gameObject) != null) && g.transform.position != Vector3.zero)
			line.Append(string.Format(CultureInfo.InvariantCulture, "  @ ({0:0.00}, {1:0.00})", g.transform.position.x, g.transform.position.y));
		if (Hidden(g))
			line.Append("  (hidden)");
		UIToggle toggle = Get<UIToggle>(g);
		if (toggle != null)
			line.Append(toggle.value ? "  (on)" : "  (off)");
		Console.WriteLine(line);
		for (int i = 0; i < g.transform.childCount; i++)
			Show(g.transform.GetChild(i).gameObject, depth + 1);
	}

	// Not seen though active, as a unit in a bush or under the transparent item: its renderer is
	// off, or its colour fully transparent.
	static bool Hidden(GameObject g)
	{
		Renderer renderer = Get<Renderer>(g);
		UIWidget widget = Get<UIWidget>(g);
		tk2dBaseSprite sprite = Get<tk2dBaseSprite>(g);
		tk2dTextMesh text = Get<tk2dTextMesh>(g);
		SmoothMoves.BoneAnimation bones = Get<SmoothMoves.BoneAnimation>(g);
		return (renderer != null && !renderer.enabled) || (widget != null && widget.alpha == 0f) || (sprite != null && sprite.color.a == 0f)
			|| (text != null && text.color.a == 0f) || (bones != null && bones.mMeshColor.a == 0f);
	}

	// A component the object has; unlike GetComponent, it adds none to a placeholder.
	static T Get<T>(GameObject g) where T : class
	{
		T[] all = g.GetComponents<T>();
		return all.Length > 0 ? all[0] : null;
	}
}
