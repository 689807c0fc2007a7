/*
 * Tracks bushes and which scene objects are hidden inside each bush, keyed by an integer bush id,
 * through one lazily created shared instance that Destroy clears. Each hidden object goes into
 * both a per-bush map and a flat list, so SetVisibleAllHideObj can toggle every hidden object's
 * renderer in one pass while still checking bush membership.
 */
using UnityEngine;
using System.Collections.Generic;

public class BushManager
{
	private static BushManager inst;
	private List<Bush_obj> bushList;
	private Dictionary<int, List<ObjBase>> bushHideObjMap;
	private List<ObjBase> hideObjList;
	
	public BushManager()
	{
		bushList = new List<Bush_obj>();
		bushHideObjMap = new Dictionary<int, List<ObjBase>>();
		hideObjList = new List<ObjBase>();
	}
	
	public static void Destroy()
	{
		inst = null;
	}
	
	public static BushManager GetInst()
	{
		if( inst == null )
			inst = new BushManager();
	
		return inst;
	}
	
	public void AddBush(Bush_obj bush)
	{
		bushList.Add(bush);
	}
	
	public List<Bush_obj> GetBushList()
	{
		return bushList;
	}
	
	public void AddBushHideObject(int bushId, ObjBase obj)
	{
		if( bushHideObjMap.ContainsKey(bushId) == false )
		{
			bushHideObjMap[bushId] = new List<ObjBase>();
		}
		
		bushHideObjMap[bushId].Add(obj);
		hideObjList.Add(obj);
	}
	
	public void RemoveBushHideObject(int bushId, ObjBase obj)
	{
		bushHideObjMap[bushId].Remove(obj);
		hideObjList.Remove(obj);
	}
	
	public List<ObjBase> GetBushHideObjectList(int bushId)
	{
		if( bushHideObjMap.ContainsKey(bushId) )
			return bushHideObjMap[bushId];
		
		return null;
	}
	
	public void SetVisibleAllHideObj(Unit unit, bool visible)
	{
		foreach(ObjBase obj in hideObjList)
		{
			// When hiding, an object in the same bush as the unit stays drawn, so the unit still
			// sees what shares its bush. When showing, every object is enabled.
			if( !visible && unit.bush != null && bushHideObjMap.ContainsKey(unit.bushId) && bushHideObjMap[unit.bushId].Contains(obj) )
				continue;
			
			obj.renderer.enabled = visible;
		}
	}
}
