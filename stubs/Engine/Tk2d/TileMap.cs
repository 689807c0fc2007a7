// Stand-in for 2D Toolkit's tile map (tk2dTileMap, its sprite collection and tk2dRuntime.TileMap's
// LayerInfo/TileInfo), read from a plain text file instead of Unity's serialized asset.
//
// Map file: Resources/Maps/map/<name>.txt, one statement a line; blank lines and lines from '#' are
// skipped, tokens are split on spaces/tabs. Resources.Load("Maps/map/<name>") gives a prefab
// GameObject "<name>" carrying a tk2dTileMap.
//   size W H                    the map's width and height in tiles
//   sprites NAME0 NAME1 ...     the sprite collection: a sprite's id is its index (more lines add on)
//   layer NAME                  a layer (indexes in file order from 0), followed by H rows of W tile
//                               ids, the first row being y = 0; a tile id is a sprite id, -1 or '.' empty
//   data TILE key=value ...     the TileInfo of a tile id (TILE: an id or a sprite name); keys
//                               customData=INT intVal=INT
//   prefab X Y LAYER TYPE [NAME] [FIELD=VALUE ...]  a map object at tile (X,Y): a placeholder
//                               GameObject NAME (default TYPE), child of the map, carrying the component
//                               class TYPE (found by name in the loaded assemblies), each FIELD of it set
//                               to VALUE (a number, true/false or an enum name), as the prefab's
//                               inspector would; LAYER (an index or a layer name) is the third value
//                               GetTilePrefabsListItem gives
// MapManager reads layer 0 as the floor (-1: none), layer 2 for "wall", the layer named "start" for
// tile_start and for tile_c1..tile_c10 (checkpoints; customData = checkpoint number; CheckPointCheck
// reads them on layer 3); list every sprite name it asks for, since an unknown name gives -1 (empty).
// Tile (x,y) sits at (0.82 x + 0.41 on odd rows, 0.3 y) in the map's space, the staggered isometric
// layout of MapManager.GetTileCenterPos/GetIsoTilePos (which add the half-height offset themselves).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using tk2dRuntime.TileMap;

namespace tk2dRuntime.TileMap
{
	[Serializable]
	public class LayerInfo
	{
		public string _name;
		public int[] tiles;
	}

	[Serializable]
	public class TileInfo
	{
		public int customData;
		public int intVal;
	}
}

[Serializable]
public class tk2dSpriteCollectionData
{
	public string[] spriteNames = new string[0];

	/// <summary>The sprite's id (its index), -1 for a name not in the collection.</summary>
	public int GetSpriteIdByName(string name)
	{
		return Array.IndexOf(spriteNames, name);
	}
}

public class tk2dTileMap : MonoBehaviour
{
	[Serializable]
	public class TilePrefab
	{
		public int x, y, layer;
		public GameObject instance;
	}

	const float TileWidth = 0.82f, RowHeight = 0.3f;

	public int width, height;
	public tk2dSpriteCollectionData SpriteCollectionInst = new tk2dSpriteCollectionData();
	public LayerInfo[] Layers = new LayerInfo[0];
	public TileInfo[] tileInfo = new TileInfo[0];
	public List<TilePrefab> tilePrefabsList = new List<TilePrefab>();

	/// <summary>The map data, here the map itself (src reads _tileMap.Layers).</summary>
	public tk2dTileMap _tileMap { get { return this; } }

	/// <summary>The tile id at (x,y) on a layer; -1 when empty or outside the map or the layers.</summary>
	public int GetTile(int x, int y, int layer)
	{
		if (layer < 0 || layer >= Layers.Length || x < 0 || y < 0 || x >= width || y >= height)
			return -1;
		return Layers[layer].tiles[y * width + x];
	}

	/// <summary>A tile id's data line (a blank TileInfo for an id without one).</summary>
	public TileInfo GetTileInfoForTileId(int tileId)
	{
		return tileId >= 0 && tileId < tileInfo.Length && tileInfo[tileId] != null ? tileInfo[tileId] : new TileInfo();
	}

	public int GetTilePrefabsListCount()
	{
		return tilePrefabsList.Count;
	}

	public void GetTilePrefabsListItem(int index, out int x, out int y, out int layer, out GameObject instance)
	{
		TilePrefab p = tilePrefabsList[index];
		x = p.x;
		y = p.y;
		layer = p.layer;
		instance = p.instance;
	}

	// Runs as the engine library loads, so maps load before anything touches this class.
#pragma warning disable CA2255
	[ModuleInitializer]
	internal static void Hook()
	{
		Resources.TileMapLoader = Load;
	}
#pragma warning restore CA2255

	/// <summary>Resources.Load's builder of a map prefab from a map file's text (see the top).</summary>
	static GameObject Load(string path, string text)
	{
		GameObject go = new GameObject(Path.GetFileName(path));
		go.AddComponent<tk2dTileMap>().Parse(path, text);
		return go;
	}

	void Parse(string path, string text)
	{
		List<LayerInfo> layers = new List<LayerInfo>();
		List<string> names = new List<string>();
		string[] lines = text.Split('\n');
		for (int n = 0; n < lines.Length; n++)
		{
			string[] t = Tokens(lines[n]);
			if (t.Length == 0)
				continue;
			try
			{
				switch (t[0])
				{
					case "size":
						width = int.Parse(t[1]);
						height = int.Parse(t[2]);
						break;
					case "sprites":
						for (int i = 1; i < t.Length; i++)
							names.Add(t[i]);
						SpriteCollectionInst.spriteNames = names.ToArray();
						break;
					case "layer":
						int[] tiles = new int[width * height];
						for (int y = 0; y < height; y++)
						{
							string[] row = Tokens(lines[++n]);
							if (row.Length != width)
								throw new FormatException("row " + y + " of layer " + t[1] + " has " + row.Length + " tiles, not " + width);
							for (int x = 0; x < width; x++)
								tiles[y * width + x] = row[x] == "." ? -1 : int.Parse(row[x], CultureInfo.InvariantCulture);
						}
						layers.Add(new LayerInfo { _name = t[1], tiles = tiles });
						Layers = layers.ToArray();
						break;
					case "data":
						int id = Id(t[1], SpriteCollectionInst.spriteNames);
						if (tileInfo.Length <= id)
							Array.Resize(ref tileInfo, id + 1);
						TileInfo info = tileInfo[id] ?? (tileInfo[id] = new TileInfo());
						for (int i = 2; i < t.Length; i++)
						{
							string[] kv = t[i].Split('=');
							if (kv[0] == "customData")
								info.customData = int.Parse(kv[1], CultureInfo.InvariantCulture);
							else if (kv[0] == "intVal")
								info.intVal = int.Parse(kv[1], CultureInfo.InvariantCulture);
							else
								throw new FormatException("unknown key " + kv[0]);
						}
						break;
					case "prefab":
						int named = t.Length > 5 && !t[5].Contains("=") ? 6 : 5;
						Component c = AddPrefab(int.Parse(t[1]), int.Parse(t[2]), Id(t[3], Array.ConvertAll(Layers, l => l._name)), t[4], named == 6 ? t[5] : t[4]);
						for (int i = named; i < t.Length; i++)
							SetField(c, t[i].Split('='));
						break;
					default:
						throw new FormatException("unknown statement " + t[0]);
				}
			}
			catch (Exception e)
			{
				throw new FormatException(path + " line " + (n + 1) + ": " + e.Message, e);
			}
		}
	}

	Component AddPrefab(int x, int y, int layer, string typeName, string objName)
	{
		GameObject obj = new GameObject(objName);
		obj.isPlaceholder = true;
		obj.transform.parent = transform;
		obj.transform.localPosition = new Vector3(TileWidth * x + (y % 2 != 0 ? TileWidth / 2f : 0f), RowHeight * y, 0f);
		Type type = FindType(typeName);
		if (type == null)
			throw new FormatException("no component class " + typeName);
		Component c = obj.AddComponent(type);
		tilePrefabsList.Add(new TilePrefab { x = x, y = y, layer = layer, instance = obj });
		return c;
	}

	static void SetField(Component c, string[] kv)
	{
		FieldInfo f = c.GetType().GetField(kv[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (f == null || kv.Length != 2)
			throw new FormatException("no field " + kv[0] + " on " + c.GetType().Name);
		f.SetValue(c, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, kv[1]) : Convert.ChangeType(kv[1], f.FieldType, CultureInfo.InvariantCulture));
	}

	static Type FindType(string name)
	{
		foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type t = a.IsDynamic ? null : a.GetType(name, false);
			if (t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
				return t;
		}
		return null;
	}

	static int Id(string token, string[] names)
	{
		int id;
		if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
			return id;
		id = Array.IndexOf(names, token);
		if (id < 0)
			throw new FormatException("unknown name " + token);
		return id;
	}

	static string[] Tokens(string line)
	{
		int hash = line.IndexOf('#');
		if (hash >= 0)
			line = line.Substring(0, hash);
		return line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
	}
}

