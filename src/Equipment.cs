/*
 * Catalog entry for an equipment item; the constructor resolves skill ids through SkillManager
 * into a map keyed by skill type, a later id of the same type replacing an earlier one and a null
 * list leaving the map empty. The grade doubles as the class used for ExpTable lookups.
 */
using UnityEngine;
using System.Collections.Generic;

public class Equipment
{
	private int _id;
	private int _imgId;
	private string _name;
	private int _maxLevel;
	private int _grade;
	private string _strExplain;
	private string _strSkillView;
	private int _effectTarget;
	private Dictionary<Skill.SkillType, Skill> _skillMap;

	private int _seriesNo;

	public Equipment(int targetId, int targetImgId, string targetName, int targetGrade, int targetSeriesNo, int maxLevel, int[] skillIdList, string targetExplain, string targetSkillView, int targetEffectTarget)
	{
		_skillMap = new Dictionary<Skill.SkillType, Skill>();

		_id		= targetId;
		_imgId	= targetImgId;
		_name	= targetName;
		_grade	= targetGrade;
		_strExplain = targetExplain;
		_strSkillView = targetSkillView;
		_effectTarget = targetEffectTarget;
		_seriesNo = targetSeriesNo;
		_maxLevel = maxLevel;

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

	public int GetEffectTarget()
	{
		return _effectTarget;
	}

	public string GetName()
	{
		return _name;
	}

	public string GetSkillView()
	{
		return _strSkillView;
	}

	public string GetExplain()
	{
		return _strExplain;
	}

	public int GetImgId()
	{
		return _imgId;
	}

	public int GetMaxLevel()
	{
		// Read from ExpTable by grade; the _maxLevel given to the constructor is not used here.
		return ExpTable.GetInst().GetEquipMaxLevel(_grade);
	}

	public int GetSeriesNo()
	{
		return _seriesNo;
	}

	public int GetClass()
	{
		return _grade;
	}

	public Skill GetSkillInfo(Skill.SkillType in_type)
	{
		if(_skillMap.ContainsKey(in_type))
		{
			return _skillMap[in_type];
		}

		return null;
	}

	public Skill GetFirstSkill()
	{
		// Returns whatever entry the dictionary enumerates first, or null when there are no
		// skills.
		foreach(KeyValuePair<Skill.SkillType, Skill> pair in _skillMap)
		{
			return pair.Value;
		}
		return null;
	}
}
