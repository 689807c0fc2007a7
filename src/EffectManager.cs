/*
 * Lazily loads and caches effect, particle and shop-animation assets from Resources through one
 * shared instance, with separate dictionaries for each kind. Each getter loads a path only on the
 * first request for its key. Later requests get the cached object, a null result included.
 */
using UnityEngine;
using System.Collections.Generic;
using SmoothMoves;

public class EffectManager{
	/// <summary>
	/// Holds one effect's name, its SmoothMoves BoneAnimation, the time left and a blinking flag.
	/// </summary>
	public class EffectProp
	{
	    public string eff_name;
		public BoneAnimation eff_ani;
		public float eff_time_left;
		public bool is_blinking;
	}

	private static EffectManager inst;
	
	Dictionary<string, Object> effectDic;
	Dictionary<string, Object> effectParticleDic;
	Dictionary<string, Object> effectEtcDic;
	
	public EffectManager()
	{
		effectDic = new Dictionary<string, Object>();
		effectParticleDic = new Dictionary<string, Object>();
		effectEtcDic = new Dictionary<string, Object>();
	}

	public static EffectManager GetInst()
	{
		if( inst == null )
			inst = new EffectManager();
	
		return inst;
	}

	public Object GetEffectObj(string name)
	{
		if( effectDic.ContainsKey(name) == false )
			effectDic[name] = Resources.Load("Maps/effect/" + name + "/" + name);
		
		return effectDic[name];
	}
	
	/// <summary>
	/// Shares effectEtcDic with GetShopEquipAniObj, whose names are kept under their folder's, so a
	/// character and an equipment animation of one name stay apart.
	/// </summary>
	public Object GetShopCharAniObj(string name)
	{
		if( effectEtcDic.ContainsKey(name) == false )
			effectEtcDic[name] = Resources.Load("Effects/pickbox_char/" + name);
		
		return effectEtcDic[name];
	}
	
	public Object GetShopEquipAniObj(string name)
	{
		if( effectEtcDic.ContainsKey("pickbox_equip/" + name) == false )
			effectEtcDic["pickbox_equip/" + name] = Resources.Load("Effects/pickbox_equip/" + name);
		
		return effectEtcDic["pickbox_equip/" + name];
	}
	

	public Object GetParticleObj(string name)
	{
		// Particle prefabs sit directly under Effects/prefab, so the name is the whole remaining
		// path.
		if( effectParticleDic.ContainsKey(name) == false )
			effectParticleDic[name] = Resources.Load("Effects/prefab/" + name);
		
		return effectParticleDic[name];
	}
	
}
