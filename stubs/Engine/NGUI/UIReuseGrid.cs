// Stand-in for UIReuseGrid, an NGUI add-on list view that reuses its cells, with its cell base
// UIReuseScrollViewCell and its item interface IReuseCellData. Here every item added gets its own
// cell: an instance of cellPrefab, a child of the grid, carrying a UIReuseScrollViewCell subclass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public interface IReuseCellData
{
	int cellIdx { get; set; }
}

public abstract class UIReuseScrollViewCell : MonoBehaviour
{
	/// <summary>Shows the item in this cell.</summary>
	public abstract void UpdateData(IReuseCellData item);
}

public class UIReuseGrid : MonoBehaviour
{
	public GameObject cellPrefab;
	readonly List<IReuseCellData> items = new List<IReuseCellData>();
	readonly List<UIReuseScrollViewCell> cells = new List<UIReuseScrollViewCell>();
	static Type cellType;

	/// <summary>A blank stand-in prefab made under this grid is an asset, not shown in the scene.</summary>
	void Awake()
	{
		if (cellPrefab != null && cellPrefab.isPlaceholder && cellPrefab.transform.parent == transform)
			cellPrefab.SetActive(false);
	}

	/// <summary>Adds the item (its cellIdx is its index) and a cell for it; with refresh, every
	/// cell shows its item at once.</summary>
	public void AddItem(IReuseCellData item, bool refresh)
	{
		item.cellIdx = items.Count;
		items.Add(item);
		GameObject go = NGUITools.AddChild(gameObject, cellPrefab);
		go.SetActive(true);
		UIReuseScrollViewCell cell = go.GetComponent<UIReuseScrollViewCell>();
		if (cell == null && FindCellType() != null)
			cell = (UIReuseScrollViewCell)go.AddComponent(cellType);
		cells.Add(cell);
		if (refresh)
			UpdateAllCellData();
	}

	/// <summary>Calls UpdateData on each cell with its item.</summary>
	public void UpdateAllCellData()
	{
		for (int i = 0; i < cells.Count; i++)
			if (cells[i] != null)
				cells[i].UpdateData(items[i]);
	}

	/// <summary>For a prefab without a cell component (a blank stand-in): the game's cell class,
	/// the first UIReuseScrollViewCell subclass in an assembly built against this one.</summary>
	static Type FindCellType()
	{
		if (cellType != null)
			return cellType;
		string engine = typeof(UIReuseGrid).Assembly.GetName().Name;
		foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
		{
			if (a.IsDynamic || !a.GetReferencedAssemblies().Any(n => n.Name == engine))
				continue;
			Type[] types;
			try
			{
				types = a.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}
			cellType = types.FirstOrDefault(t => t.IsSubclassOf(typeof(UIReuseScrollViewCell)) && !t.IsAbstract);
			if (cellType != null)
				break;
		}
		return cellType;
	}
}
