// Stand-in for Unity's Resources and TextAsset: Resources.Load reads the files under Resources/
// beside the built game (Unity's Assets/Resources). A csv or txt file there is a TextAsset; a map
// file under Maps/map/ is a prefab built by TileMapLoader (the 2D Toolkit stand-in sets it); any
// other path is a blank placeholder prefab named after its last part. Loads are cached per path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Not Unity's: builds the prefab of a tile map from (path, file text); every
		/// GameObject made while it runs is a prefab, outside the scene. When unset, the map file
		/// loads as a TextAsset.</summary>
		public static Func<string, string, GameObject> TileMapLoader;

		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object found;
			if (!cache.TryGetValue(path, out found) || Object.IsNull(found))
				cache[path] = found = LoadAsset(path);
			return systemTypeInstance.IsInstanceOfType(found) ? found : null;
		}

		static Object LoadAsset(string path)
		{
			string name = Path.GetFileName(path);
			foreach (string ext in new[] { ".csv", ".txt" })
			{
				string file = Path.Combine(Root, path + ext);
				if (!File.Exists(file))
					continue;
				string text = File.ReadAllText(file);
				if (ext == ".txt" && path.StartsWith("Maps/map/") && TileMapLoader != null)
				{
					bool was = Engine.creatingAssets;
					Engine.creatingAssets = true;
					try
					{
						return TileMapLoader(path, text);
					}
					finally
					{
						Engine.creatingAssets = was;
					}
				}
				return new TextAsset { name = name, text = text };
			}
			GameObject prefab = new GameObject(name, true);
			prefab.isPlaceholder = true;
			return prefab;
		}
	}
}
