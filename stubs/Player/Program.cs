// Stand-in for the Unity player: starts the engine stand-in, opens the game's first scene ("Start"),
// then reads typed commands from standard input, one per line, running frames in real time between
// them (the README lists the commands). It does Unity's part only: the game's own code does the rest.
using System;
using System.Collections.Concurrent;
using System.Globalization;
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
	static bool Run(string line)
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
	// the method on the scene maker, given the object at PATH where it takes one, or else the method
	// of the object at PATH; "click SCRIPT /PATH" clicks the game's button script SCRIPT on the scene
	// object at PATH (a placeholder gets it, as the scene would hold it).
	static void Click(string rest)
	{
		if (rest.StartsWith("/"))
		{
			Find(rest).SendMessage("OnClick");
			return;
		}
		string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		MonoBehaviour maker = SceneMaker();
		MethodInfo method = maker.GetType().GetMethod(words[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		Type script = method == null && words.Length > 1 ? maker.GetType().Assembly.GetType(words[0]) : null;
		if (script != null && typeof(MonoBehaviour).IsAssignableFrom(script))
		{
			Find(rest.Substring(words[0].Length).Trim()).GetComponent(script).SendMessage("OnClick");
			return;
		}
		if (method == null && words.Length > 1)
		{
			// A button whose target is another component: that method of the object at PATH.
			Find(rest.Substring(words[0].Length).Trim()).SendMessage(words[0]);
			return;
		}
		if (method == null)
			throw new ArgumentException(maker.GetType().Name + " has no " + words[0]);
		object[] args = null;
		if (method.GetParameters().Length > 0)
		{
			GameObject target = Find(rest.Substring(words[0].Length).Trim());
			Type type = method.GetParameters()[0].ParameterType;
			args = new object[] { type == typeof(GameObject) ? (object)target : target.GetComponent(type) };
		}
		object result = method.Invoke(maker, args);
		if (result is System.Collections.IEnumerator)
			maker.StartCoroutine((System.Collections.IEnumerator)result);
	}

	// "drag /PATH DX DY" presses the object at PATH, drags it by (DX, DY) and lets go, as NGUI's
	// OnPress, OnDrag and OnPress messages tell it.
	static void Drag(string rest)
	{
		string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		GameObject target = Find(words[0]);
		Vector2 delta = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}

	// "type /PATH TEXT" sets that UIInput's value; "type TEXT" finishes the open on-screen keyboard.
	static void TypeText(string rest)
	{
		if (rest.StartsWith("/"))
		{
			string[] words = rest.Split(' ', 2);
			Find(words[0]).GetComponent<UIInput>().value = words.Length > 1 ? words[1] : string.Empty;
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

	// The scene object at a path such as /UI Root/Panel/Button[1], inactive ones too; below a
	// placeholder a missing child is made, as the engine does, else it is an error.
	static GameObject Find(string path)
	{
		string[] names = path.Trim('/').Split('/');
		foreach (GameObject g in Engine.Objects)
		{
			if (g.transform.parent != null || g.name != names[0])
				continue;
			Transform t = g.transform;
			for (int i = 1; i < names.Length && t != null; i++)
				t = Nth(t, names[i]) ?? (t.gameObject.isPlaceholder ? t.FindChild(names[i]) : Child(t, names[i]));
			if (t != null)
				return t.gameObject;
		}
		throw new ArgumentException("no object at " + path);
	}

	// "NAME[N]": the child N (from 0) of those named NAME, as a grid's cloned slots share a name.
	static Transform Nth(Transform parent, string part)
	{
		int at = part.LastIndexOf('[');
		int n;
		if (at <= 0 || !part.EndsWith("]") || !int.TryParse(part.Substring(at + 1, part.Length - at - 2), out n))
			return null;
		for (int i = 0; i < parent.childCount; i++)
			if (parent.GetChild(i).name == part.Substring(0, at) && n-- == 0)
				return parent.GetChild(i);
		throw new ArgumentException("no " + part);
	}

	static Transform Child(Transform parent, string name)
	{
		for (int i = 0; i < parent.childCount; i++)
			if (parent.GetChild(i).name == name)
				return parent.GetChild(i);
		return null;
	}

	// The active objects, with their labels' text and sprite names.
	static void Show(GameObject g, int depth)
	{
		if (!g.activeSelf)
			return;
		// A field's placeholder sits alone in a holder of its name: the field itself is shown.
		if (g.isPlaceholder && g.transform.childCount == 1 && g.transform.GetChild(0).name == g.name)
		{
			Show(g.transform.GetChild(0).gameObject, depth);
			return;
		}
		StringBuilder line = new StringBuilder(new string(' ', depth * 2)).Append(g.name);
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
		Console.WriteLine(line);
		for (int i = 0; i < g.transform.childCount; i++)
			Show(g.transform.GetChild(i).gameObject, depth + 1);
	}

	// A component the object has; unlike GetComponent, it adds none to a placeholder.
	static T Get<T>(GameObject g) where T : class
	{
		T[] all = g.GetComponents<T>();
		return all.Length > 0 ? all[0] : null;
	}
}
