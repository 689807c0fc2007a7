// Stand-in for the part of the game's scene files that no scene maker field names (a field's object is
// a blank placeholder, see Engine): per scene, the few objects the game's scripts look for there, made
// when the scene loads, right after its scene maker. A line "PATH: TYPE, TYPE" is the object at PATH
// (from a root; a part missing on the way is a blank placeholder) with those components in that order.
using System.Collections.Generic;

namespace UnityEngine
{
	static class SceneContent
	{
		static readonly Dictionary<string, string[]> scenes = new Dictionary<string, string[]>
		{
			// The chat log's lines.
			{ "Ready", new[] {
				"/SceneMaker/chatGrid/chatGrid/line0: UILabel",
				"/SceneMaker/chatGrid/chatGrid/line1: UILabel",
				"/SceneMaker/chatGrid/chatGrid/line2: UILabel",
				"/SceneMaker/chatGrid/chatGrid/line3: UILabel" } },
		};

		internal static void Build(string scene)
		{
			string[] lines;
			if (!scenes.TryGetValue(scene, out lines))
				return;
			foreach (string line in lines)
				Make(line);
		}

		static void Make(string line)
		{
			string[] pathAndTypes = line.Split(": ");
			string[] parts = pathAndTypes[0].Trim('/').Split('/');
			Transform parent = null;
			for (int i = 0; i < parts.Length - 1; i++)
				parent = Child(parent, parts[i]);
			GameObject g = Child(parent, parts[parts.Length - 1]).gameObject;
			foreach (string type in pathAndTypes[1].Split(", "))
				g.AddComponent(Engine.FindType(type));
		}

		// The child of that name (a root when parent is null), inactive ones too, or a new placeholder.
		static Transform Child(Transform parent, string name)
		{
			foreach (GameObject o in Engine.objects)
				if (!o.destroyed && o.name == name && o.transform.parent == parent)
					return o.transform;
			GameObject g = new GameObject(name, false);
			g.isPlaceholder = true;
			g.transform.Attach(parent);
			return g.transform;
		}
	}
}
