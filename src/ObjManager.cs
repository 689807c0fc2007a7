/*
 * A lazily created singleton with two caches. One holds assets loaded from the object resource
 * folder by name. The other holds component lookups for each GameObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
internal class ObjManager
{
	public class ObjCache
	{
		public Renderer rend;

		public Collider2D collider;

		public ObjBase objBase;
	}

	private static ObjManager inst;

	private Dictionary<string, UnityEngine.Object> objCacheDic;

	private Dictionary<GameObject, ObjCache> ObjCacheIndexDic;

	public ObjManager()
	{
		objCacheDic = new Dictionary<string, UnityEngine.Object>();
		ObjCacheIndexDic = new Dictionary<GameObject, ObjCache>();
	}

	public static ObjManager GetInst()
	{
		if (inst == null)
		{
			inst = new ObjManager();
		}
		return inst;
	}

	/// <summary>
	/// A name that fails to load is cached as null and is not retried.
	/// </summary>
	public UnityEngine.Object GetObj(string objName)
	{
		if (!objCacheDic.ContainsKey(objName))
		{
			objCacheDic[objName] = Resources.Load("Maps/obj/" + objName);
		}
		return objCacheDic[objName];
	}

	/// <summary>
	/// Components are fetched once per GameObject. A missing component is stored as null, and
	/// entries are never removed.
	/// </summary>
	public ObjCache GetObjCache(GameObject obj)
	{
		if (!ObjCacheIndexDic.ContainsKey(obj))
		{
			ObjCache objCache = new ObjCache();
			objCache.objBase = obj.GetComponent<ObjBase>();
			objCache.rend = obj.GetComponent<Renderer>();
			objCache.collider = obj.GetComponent<Collider2D>();
			ObjCacheIndexDic[obj] = objCache;
		}
		return ObjCacheIndexDic[obj];
	}
}
