/*
 * Catalog entry for a pet with prices and skills; the constructor resolves skill ids through
 * SkillManager into a map keyed by skill type, a later id replacing an earlier one of the same
 * type. The gold price is the base of PetOwn's sell price.
 */
using UnityEngine;
using System.Collections.Generic;

public class Pet
{
	private int			_id;
	private string		_name;
	private string		_resName;
	private	int			_maxLevel;
	private	int			_limitLevel;
	private	int			_goldPrice;
	private	int			_gemPrice;
	private string 		_strExplain;

	private Dictionary<Skill.SkillType, Skill> _skillMap;

	public Pet(int id, string strPetName, string resName, int maxLevel, int limitLevel, int goldPrice, int gemPrice, int[] skillIdList, string strExplain)
	{
		_skillMap = new Dictionary<Skill.SkillType, Skill>();

		_id			= id;
		_name 		= strPetName; 
		_resName 	= resName;
		_maxLevel	= maxLevel;
		_limitLevel	= limitLevel;
		_goldPrice	= goldPrice;
		_gemPrice	= gemPrice;
		_strExplain = strExplain;

		if(skillIdList != null)
		{
			for(int i=0; i<skillIdList.Length; ++i)
			{
				Skill skillInfo = SkillManager.GetInst().GetSkill(skillIdList[i]);
				_skillMap[skillInfo.GetSkillType()] = skillInfo;
			}
		}
	}

	public int GetId()
	{
		return _id;
	}

	public int GetGoldPrice()
	{
		return _goldPrice;
	}

	public int GetGemPrice()
	{
		return _gemPrice;
	}


	public string GetName()
	{
		return _name;
	}

	public int GetMaxLevel()
	{
		// Read from ExpTable by pet id; the _maxLevel passed in is not used here.
		return ExpTable.GetInst().GetPetMaxLevel(_id);
	}

	public string GetResName()
	{
		return _resName;
	}

	public string GetExplain()
	{
		return _strExplain;
	}

	public int GetLimitLevel()
	{
		return _limitLevel;
	}

	public Dictionary<Skill.SkillType, Skill> GetSkillMap()
	{
		return _skillMap;
	}

	public Skill GetSkillInfo(Skill.SkillType eSkillType)
	{
		// Returns null when the pet has no skill of that type.
		if(_skillMap.ContainsKey(eSkillType))
		{
			return _skillMap[eSkillType];
		}
		return null;
	}
}
