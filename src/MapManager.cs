/*
 * A lazily created singleton for map handling. It chooses a map by player count from a weighted
 * table and loads the chosen tile map. From that map it builds a 128×128 walkability grid for
 * PathFinderFast and records the start and checkpoint tiles. It also converts between world
 * positions and isometric tile coordinates, where odd rows are shifted by half a tile. Call
 * LoadMap before FindPath, GetStartPos or GetCheckPointList. IsWay and CheckPointCheck read the
 * public tileMap field instead.
 */
using Algorithms;
using System;
using System.Collections.Generic;
using UnityEngine;
public class MapManager
{
	public struct MapData
	{
		public string NAME;

		public List<int> USER_COUNT;

		public int RATE;
	}

	private static MapManager inst;

	public GameObject mapObj;

	public GameObject map_effBg;

	public tk2dTileMap tileMap;

	public static int BLOCK_LAYER = 2;

	public static int START_LAYER = 1;

	public static int CHECKPOINT_LAYER = 3;

	public static float Z_OFFSET = 0.185f;

	public User tagger;

	public int wallId;

	private Dictionary<string, GameObject> mapObjCache;

	private Dictionary<int, List<Point>> checkPointDic;

	private List<Vector2> startPosList = new List<Vector2>();

	private List<int> cpTileIdList = new List<int>();

	private PathFinderFast pathFinder;

	private byte[,] map;

	private List<MapData> mapDatas;

	public MapManager()
	{
		mapObjCache = new Dictionary<string, GameObject>();
		checkPointDic = new Dictionary<int, List<Point>>();
		mapDatas = new List<MapData>();
		LoadMapCsv();
	}

	public static MapManager GetInst()
	{
		if (inst == null)
		{
			inst = new MapManager();
		}
		return inst;
	}

	/// <summary>
	/// Start tiles are numbered in LoadMap's scan order, row by row from row 0. An index past the
	/// count throws.
	/// </summary>
	public Vector2 GetStartPos(int idx)
	{
		return GetTileCenterPos((int)startPosList[idx].x, (int)startPosList[idx].y);
	}

	public void SetRandomSeed(int seed)
	{
		// This seeds Chemi.Random only. ChoiceMap draws from its own System.Random.
		Chemi.Random.InitRandom(seed);
	}

	private void LoadMapCsv()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Csv/map");
		string text = textAsset.text;
		string[] lines = text.Split('\n');
		Dictionary<string, int> fieldDic = SubUtil.SplitField(lines[0]);
		for (int i = 1; i < lines.Length; i++)
		{
			string[] values = lines[i].Split(';');
			if (values.Length != 0 && !(values[0].CompareTo(string.Empty) == 0))
			{
				if (values[values.Length - 1].EndsWith('\r'))
				{
					values[values.Length - 1] = values[values.Length - 1].Substring(0, values[values.Length - 1].Length - 1);
				}
				string name = values[fieldDic["name"]];
				int[] userCounts = SubUtil.GetIntArrayStr(values[fieldDic["user_count"]]);
				int rate = int.Parse(values[fieldDic["rate"]]);
				MapData mapData = default(MapData);
				mapData.RATE = rate;
				mapData.NAME = name;
				mapData.USER_COUNT = new List<int>();
				for (int j = 0; j < userCounts.Length; j++)
				{
					mapData.USER_COUNT.Add(userCounts[j]);
				}
				mapDatas.Add(mapData);
			}
		}
	}

	/// <summary>
	/// Weighted draw among maps listing this player count. With matching rates 3 and 1, the total
	/// is 4 and the draw is 1 to 4. Draws 1–3 choose the first map and 4 chooses the second. No
	/// match, or a zero total, returns "debug_map".
	/// </summary>
	public string ChoiceMap(int userCount)
	{
		List<MapData> list = new List<MapData>();
		foreach (MapData mapData in mapDatas)
		{
			if (mapData.USER_COUNT.Contains(userCount))
			{
				list.Add(mapData);
			}
		}
		int totalRate = 0;
		foreach (MapData mapData in list)
		{
			totalRate += mapData.RATE;
		}
		if (totalRate >= 1)
		{
			int draw = new System.Random().Next(1, totalRate + 1);
			foreach (MapData mapData in list)
			{
				draw -= mapData.RATE;
				if (draw <= 0)
				{
					return mapData.NAME;
				}
			}
		}
		return "debug_map";
	}

	public void SetTagger(User tagger)
	{
		this.tagger = tagger;
	}

	/// <summary>
	/// This is the inverse of ConvertIsoToOrthCoord. For example, (6,65) becomes y=1, x=(6+1)/2=3
	/// and y=6−1=5, giving iso (3,5) back.
	/// </summary>
	public Point ConvertOrthToIsoCoord(int x, int y)
	{
		y -= 64;
		int x2 = (x + y) / 2;
		int y2 = x - y;
		return new Point(x2, y2);
	}

	public Point ConvertIsoToOrthCoord(int x, int y)
	{
		// Example: iso (3,5) gives orthX = 2+1+3 = 6 and orthY = -2+3+64 = 65, so the result is
		// (6,65).
		int orthY = -(y / 2);
		// The 64 added to orthY keeps results non-negative for the 128×128 grid.
		int orthX = y / 2 + y % 2;
		orthY += x + 64;
		orthX += x;
		return new Point(orthX, orthY);
	}

	/// <summary>
	/// A first guess uses the nearest even row, then the point is tested against the four diamond
	/// edges of that tile. A point beyond an edge moves to the neighbouring odd row, and across a
	/// left edge also one column left. 0.73170733 equals 0.3 / 0.41, row height over half a tile
	/// width, so the test lines run along the diamond edges.
	/// </summary>
	public void GetIsoTilePos(Vector3 pos, out int oriX, out int oriY)
	{
		float tileWidth = 0.82f;
		float rowHeight = 0.3f;
		float rowPairHeight = rowHeight * 2f;
		float cellX = (pos.x + tileWidth / 2f) / tileWidth;
		float cellY = (pos.y + 0.08f) / rowPairHeight;
		float slope = 0.73170733f;
		oriX = (int)cellX;
		oriY = (int)cellY * 2;
		float dy = pos.y - oriY * rowHeight - Z_OFFSET;
		float dx = pos.x - oriX * tileWidth;
		if (dy < slope * dx - rowHeight)
		{
			oriY--;
		}
		else if (dy > 0f - slope * dx + rowHeight)
		{
			oriY++;
		}
		else if (dy < 0f - slope * dx - rowHeight)
		{
			oriY--;
			oriX--;
		}
		else if (dy > slope * dx + rowHeight)
		{
			oriY++;
			oriX--;
		}
	}

	/// <summary>
	/// This works like IsoLineFunc but uses an arbitrary centre tp and the given offset in place of
	/// the tile centre and row height. Directions other than 1, 3, 7 and 9 return 0.
	/// </summary>
	public float IsoLineFuncChar(int originDir, Vector3 tp, float offset, float x)
	{
		float slope = 0.73170733f;
		if (originDir == 3)
		{
			return slope * (x - tp.x) - offset + tp.y;
		}
		if (originDir == 9)
		{
			return 0f - slope * (x - tp.x) + offset + tp.y;
		}
		if (originDir == 1)
		{
			return 0f - slope * (x - tp.x) - offset + tp.y;
		}
		if (originDir == 7)
		{
			return slope * (x - tp.x) + offset + tp.y;
		}
		return 0f;
	}

	/// <summary>
	/// For example, tile (2,3) is an odd row, so x = 0.82×2 + 0.41 = 2.05 and y = 0.3×3 + 0.185 =
	/// 1.085.
	/// </summary>
	public Vector2 GetTileCenterPos(int x, int y)
	{
		float rowHeight = 0.3f;
		float tileWidth = 0.82f;
		float offsetX = 0f;
		if (y % 2 != 0)
		{
			offsetX = tileWidth / 2f;
		}
		return new Vector2(tileWidth * x + offsetX, rowHeight * y + Z_OFFSET);
	}

	/// <summary>
	/// Returns the y of one diamond edge line of tile (x,y) at curX. 3 is the lower-right edge, 1
	/// lower-left, 9 upper-right and 7 upper-left. Any other dir returns 0.
	/// </summary>
	public float IsoLineFunc(int dir, int x, int y, float curX)
	{
		float slope = 0.73170733f;
		float rowHeight = 0.3f;
		float tileWidth = 0.82f;
		float offsetX = 0f;
		if (y % 2 != 0)
		{
			offsetX = tileWidth / 2f;
		}
		if (dir == 3)
		{
			return slope * (curX - x * tileWidth - offsetX) - rowHeight + y * rowHeight + Z_OFFSET;
		}
		if (dir == 9)
		{
			return 0f - slope * (curX - x * tileWidth - offsetX) + rowHeight + y * rowHeight + Z_OFFSET;
		}
		if (dir == 1)
		{
			return 0f - slope * (curX - x * tileWidth - offsetX) - rowHeight + y * rowHeight + Z_OFFSET;
		}
		if (dir == 7)
		{
			return slope * (curX - x * tileWidth - offsetX) + rowHeight + y * rowHeight + Z_OFFSET;
		}
		return 0f;
	}

	/// <summary>
	/// Whether next, reached from start along dir, lies on a tile that is not a way (IsWay). The hit
	/// edge is the edge of that tile's diamond (IsoLineFunc) the move crosses last: normal is its
	/// outward unit normal, tangent the unit vector along it on dir's side. When start is not
	/// outside any edge, normal points back against dir and tangent is zero.
	/// </summary>
	public bool IsCollisionIsoBody(Vector3 start, Vector3 next, Vector3 dir, out Vector3 normal, out Vector3 tangent)
	{
		float slope = 0.73170733f;
		int oriX;
		int oriY;
		GetIsoTilePos(next, out oriX, out oriY);
		normal = -dir.normalized;
		tangent = Vector3.zero;
		if (IsWay(oriX, oriY))
		{
			return false;
		}
		int[] edgeDirs = new int[4] { 3, 1, 9, 7 };
		float crossRatio = -1f;
		foreach (int edgeDir in edgeDirs)
		{
			// The lower edges (3, 1) have the outside below their line, the upper edges (9, 7) above.
			float side = (edgeDir == 3 || edgeDir == 1) ? -1f : 1f;
			float startDist = side * (start.y - IsoLineFunc(edgeDir, oriX, oriY, start.x));
			float nextDist = side * (next.y - IsoLineFunc(edgeDir, oriX, oriY, next.x));
			if (startDist > 0f && nextDist <= 0f && startDist / (startDist - nextDist) > crossRatio)
			{
				crossRatio = startDist / (startDist - nextDist);
				normal = new Vector3((edgeDir == 3 || edgeDir == 9) ? slope : (0f - slope), side, 0f).normalized;
				tangent = new Vector3(0f - normal.y, normal.x, 0f);
				if (Vector3.Dot(tangent, dir) < 0f)
				{
					tangent = -tangent;
				}
			}
		}
		return true;
	}

	public List<PathFinderNode> FindPath(Point start, Point end)
	{
		// The path finder works on the orthogonal grid, with rows and columns swapped. So the
		// returned nodes hold orthogonal coordinates with x as the row.
		start = ConvertIsoToOrthCoord(start.X, start.Y);
		end = ConvertIsoToOrthCoord(end.X, end.Y);
		if (start == end)
		{
			// When start and end are the same, a single node is returned without a search.
			List<PathFinderNode> list = new List<PathFinderNode>();
			PathFinderNode item = default(PathFinderNode);
			item.x = start.Y;
			item.y = start.X;
			list.Add(item);
			return list;
		}
		List<PathFinderNode> path = pathFinder.FindPath(new Point(start.Y, start.X), new Point(end.Y, end.X));
		// A null path (no route) is printed as "Noway" and returned to the caller as null.
		// Otherwise its order is reversed.
		if (path == null)
		{
			MonoBehaviour.print("Noway");
		}
		else
		{
			path.Reverse();
		}
		return path;
	}

	public bool IsWay(int x, int y)
	{
		// Out-of-range coordinates, a tile with no base layer (-1), and a wall on the block layer
		// all count as not walkable.
		if (x < 0 || x > tileMap.width - 1 || y < 0 || y > tileMap.height - 1)
		{
			return false;
		}
		int baseTile = tileMap.GetTile(x, y, 0);
		int blockTile = tileMap.GetTile(x, y, BLOCK_LAYER);
		if (blockTile == wallId || baseTile == -1)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Outside an enabled tutorial this does nothing. Otherwise the tutorial gets the custom data
	/// of the checkpoint tile under the unit, or 0 when none is there.
	/// </summary>
	public void CheckPointCheck(Unit unit)
	{
		if (!Tutorial.GetInst().IsEnable())
		{
			return;
		}
		int oriX;
		int oriY;
		GetIsoTilePos(unit.netPos, out oriX, out oriY);
		int checkPointTile = tileMap.GetTile(oriX, oriY, CHECKPOINT_LAYER);
		bool isOnCheckPoint = false;
		foreach (int item in cpTileIdList)
		{
			if (checkPointTile == item)
			{
				tk2dRuntime.TileMap.TileInfo tileInfo = tileMap.GetTileInfoForTileId(item);
				if (Tutorial.GetInst().IsEnable())
				{
					Tutorial.GetInst().CheckPointIn(unit, tileInfo.customData);
				}
				isOnCheckPoint = true;
				break;
			}
		}
		if (!isOnCheckPoint && Tutorial.GetInst().IsEnable())
		{
			Tutorial.GetInst().CheckPointIn(unit, 0);
		}
	}

	public List<Point> GetCheckPointList(int key)
	{
		return checkPointDic[key];
	}

	public void LoadMap(string mapName)
	{
		// Start positions and checkpoints are reset so a new map does not inherit the previous
		// one's.
		checkPointDic.Clear();
		startPosList.Clear();
		if (!mapObjCache.ContainsKey(mapName))
		{
			mapObjCache[mapName] = (GameObject)Resources.Load("Maps/map/" + mapName);
		}
		mapObj = mapObjCache[mapName];
		tk2dTileMap tileMapComp = mapObj.GetComponent<tk2dTileMap>();
		int startTileId = tileMapComp.SpriteCollectionInst.GetSpriteIdByName("tile_start");
		wallId = tileMapComp.SpriteCollectionInst.GetSpriteIdByName("wall");
		cpTileIdList.Clear();
		// Checkpoint sprites are "tile_c1" to "tile_c10". Their ids are looked up once per load.
		for (int i = 0; i < 10; i++)
		{
			int cpTileId = tileMapComp.SpriteCollectionInst.GetSpriteIdByName("tile_c" + (i + 1));
			cpTileIdList.Add(cpTileId);
		}
		// Index of the layer named "start"; if none exists, startLayer ends past the last layer.
		int startLayer = 0;
		foreach (tk2dRuntime.TileMap.LayerInfo layer in tileMapComp._tileMap.Layers)
		{
			if (layer._name == "start")
			{
				break;
			}
			startLayer++;
		}
		// The same grid is stored in map and given to the path finder. Walls are 0 and every other
		// tile is 1, indexed [Y, X] in orthogonal coordinates.
		byte[,] grid = map = new byte[128, 128];
		for (int j = 0; j < tileMapComp.height; j++)
		{
			for (int k = 0; k < tileMapComp.width; k++)
			{
				int startLayerTile = tileMapComp.GetTile(k, j, startLayer);
				int blockTile = tileMapComp.GetTile(k, j, BLOCK_LAYER);
				Point point = ConvertIsoToOrthCoord(k, j);
				if (blockTile == wallId)
				{
					grid[point.Y, point.X] = 0;
				}
				else
				{
					grid[point.Y, point.X] = 1;
				}
				// Start and checkpoint tiles are read from the "start" layer and stored in iso
				// tile coordinates. Checkpoints are grouped by the custom data of their tile.
				if (startLayerTile == startTileId)
				{
					startPosList.Add(new Vector2(k, j));
				}
				else if (cpTileIdList.Contains(startLayerTile))
				{
					tk2dRuntime.TileMap.TileInfo tileInfo = tileMapComp.GetTileInfoForTileId(startLayerTile);
					if (!checkPointDic.ContainsKey(tileInfo.customData))
					{
						checkPointDic[tileInfo.customData] = new List<Point>();
					}
					checkPointDic[tileInfo.customData].Add(new Point(k, j));
				}
			}
		}
		pathFinder = new PathFinderFast(grid);
	}
}
