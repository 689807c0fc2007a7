// Stand-in for Unity's Resources and TextAsset: Resources.Load reads the files under Resources/
// beside the built game (Unity's Assets/Resources); a csv or txt file there is a TextAsset.
using System;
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

		public static Object Load(string path)
		{
			foreach (string ext in new[] { ".csv", ".txt" })
			{
				string file = Path.Combine(Root, path + ext);
				if (File.Exists(file))
					return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
			}
			return null;
		}
	}
}
